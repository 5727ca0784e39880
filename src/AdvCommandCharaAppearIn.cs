/*
 * Script command that fills in the appearance screen's description from the Text column and picks
 * the character through an engine parameter, then starts the entrance.
 */
using UnityEngine;
using Utage;

/// <summary>
/// キャラの存在をAdvで表示
/// </summary>
public class AdvCommandCharaAppearIn : AdvCommand
{
    AdvCharaAppearance charaAppear;

    public AdvCommandCharaAppearIn(StringGridRow row, AdvCharaAppearance setCharaAppear) : base(row)
    {
        charaAppear = setCharaAppear;
    }

    /// <summary>
    /// 実行
    /// </summary>
    public override void DoCommand(AdvEngine engine)
    {
        Debug.Log("CharaAppear In.");
        // 説明文
        charaAppear.SetDescription(ParseCell<string>(AdvColumnName.Text));
        // キャラ取得
        var charaKey = ParseCell<string>(AdvColumnName.Storage);
        // The Storage column holds a parameter name, and that parameter's integer value is the
        // character id.
        var charaId = engine.Param.GetParameterInt(charaKey);
        charaAppear.SetChara(charaId);
        charaAppear.InAnim();
    }
}
