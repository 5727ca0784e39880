/*
 * Script command that opens the tutorial window page, passing it the key from the Storage column
 * and the running engine.
 */
using UnityEngine;
using Utage;

/// <summary>
/// チュートリアルのウィンドウ開きます
/// </summary>
public class AdvTutorialWindow : AdvCommand
{
    public AdvTutorialWindow(StringGridRow row) : base(row)
    {
    }

    public override void DoCommand(AdvEngine engine)
    {
        Debug.Log("Tutorial Window Open.");
        // チュートリアルのキーを取得します
        var key = ParseCell<string>(AdvColumnName.Storage);
        // ウィンドウを開きます
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.TutorialWindow, false, new TutorialWindowPageData()
        {
            key = key,
            advEngine = engine
        });
    }
}
