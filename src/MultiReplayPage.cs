/*
 * Presents the multiplayer result replay page. It returns localized title and subtitle strings
 * from LangaugeManager, closes itself through UIManager.HidePage when back is pressed, and selects
 * a red background effect. Start and OnHelp have empty bodies.
 */
using UnityEngine;

/// <summary>
/// 結果リプレイページ
/// </summary>
public class MultiReplayPage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton, IBgEffect
{
    //===================================
    // MonoBehaviourメソッド
    //===================================
    /// <summary>
    /// 起動時処理
    /// </summary>
    private void Start()
    {

    }

    //=========================================
    // IRightNavigationPartsインターフェイスの実装
    //=========================================
    /// <summary>
    /// ナビゲーションのタイトル名を返します
    /// </summary>
    public string GetTitle()
    {
        //  タイトル
        return LangaugeManager.Instance.LocalizeText("Title_Multi");
    }

    /// <summary>
    /// ヘルプボタンが押された時の命令
    /// </summary>
    public void OnHelp()
    {
    }

    //===================================
    // ILowerSubTitleインターフェイスの実装
    //===================================
    public string GetSubTitle()
    {
        //  結果リプレイ
        return LangaugeManager.Instance.LocalizeText("SubTitle_Replay");
    }

    /// <summary>
    /// 戻るボタンを押した時
    /// </summary>
    public void OnBack()
    {
        //  LiveResultに戻る
        UIManager.Instance.HidePage();
    }

    /// <summary>
    /// Explicit interface implementation, so GetBgColor can only be called through an IBgEffect
    /// reference, not on a MultiReplayPage variable.
    /// </summary>
    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        // The same color is returned every time, whatever the page's state.
        return BgEffectParts.ColorCategory.Red;
    }
}
