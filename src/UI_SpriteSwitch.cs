using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one of its sprites on the Image beside it.
/// </summary>
public class UI_SpriteSwitch : MonoBehaviour
{
    [SerializeField]
    private Sprite[] _sprites;

    public void Change(int index)
    {
        GetComponent<Image>().sprite = _sprites[index];
    }

    public int GetCount()
    {
        return _sprites.Length;
    }
}
