/*
 * Script command that starts the character-appearance exit animation. It reads no columns from its
 * row.
 */
using UnityEngine;
using Utage;

/// <summary>
/// キャラの退場アニメをAdvで表示
/// </summary>
public class AdvCommandCharaAppearOut : AdvCommand
{
    AdvCharaAppearance charaAppear;

    public AdvCommandCharaAppearOut(StringGridRow row, AdvCharaAppearance setCharaAppear) : base(row)
    {
        charaAppear = setCharaAppear;
    }

    /// <summary>
    /// 実行
    /// </summary>
    public override void DoCommand(AdvEngine engine)
    {
        Debug.Log("CharaAppear Out.");
        charaAppear.OutAnim();
    }
}
