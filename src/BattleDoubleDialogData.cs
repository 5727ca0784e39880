/*
 * Carries the title, message, positive sprite index (0 assist, 1 give up) and per-button
 * interactivity for a two-button battle dialog, with both buttons enabled by default.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class BattleDoubleDialogData : ReceivableDataBase
{
    public string title;
    public string message;

    /// <summary>
    /// These constants are the values meant for posiviteSpriteType.
    /// </summary>
    public const int AssistSprite = 0;
    public const int GiveupSprite = 1;

    public int posiviteSpriteType;

    public bool positiveInteractable = true;
    public bool negativeInteractable = true;
}
