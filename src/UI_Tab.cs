using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab of a UI_TabGroup: a button whose image shows _onSprite while selected.
/// </summary>
public class UI_Tab : MonoBehaviour
{
    public Sprite _onSprite;
    public Sprite _offSprite;

    public void SetOn(bool on)
    {
        GetComponent<Image>().sprite = on ? _onSprite : _offSprite;
    }
}
