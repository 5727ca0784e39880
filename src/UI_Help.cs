using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The help balloon that UI_ButtonWithHelp shows while its icon is held.
/// </summary>
public class UI_Help : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    public void SetHelpText(string text)
    {
        _text.text = text;
    }
}
