/*
 * Top solo menu whose six buttons each open a solo sub-page through UIManager. Each time the page
 * is shown it resets quest data and sets isBattleResult to true. Going back hides the page, resets
 * quest data again and sets the flag to false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using BlueOnyx;
using Utf8Json;

public class SoloTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
    [SerializeField]
    UI_ButtonWithHelp _storyMain = null;

    [SerializeField]
    UI_ButtonWithHelp _storyPartner = null;

    [SerializeField]
    UI_ButtonWithHelp _lesson = null;

    [SerializeField]
    UI_ButtonWithHelp _aiBattle = null;

    [SerializeField]
    UI_ButtonWithHelp _partner = null;

    [SerializeField]
    UI_ButtonWithHelp _emote = null;
    
    void Start()
    {
        // Each button opens its own page; AddTo disposes the subscriptions with this GameObject.
        _storyMain.button.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloMainStory)).AddTo(gameObject);
        _storyPartner.button.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloPartnerStory)).AddTo(gameObject);
        _lesson.button.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloLesson)).AddTo(gameObject);
        _aiBattle.button.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloAiBattle)).AddTo(gameObject);
        _partner.button.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloPartner)).AddTo(gameObject);
        _emote.button.OnClickAsObservable().Subscribe(_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloEmote)).AddTo(gameObject);
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Runs on every show, so any quest selection from a sub-page is cleared when returning
        // here.
        SingletonMonoBehaviour<UserDataRepository>.Instance.ResetQuestData();
        SingletonMonoBehaviour<UserDataRepository>.Instance.isBattleResult = true;
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Solo");
    }

    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://help.example/webview/help/solo.html");
    }

    void IBackButton.OnBack()
    {
        // The page is hidden first, then quest data and the battle-result flag are reset.
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
        SingletonMonoBehaviour<UserDataRepository>.Instance.ResetQuestData();
        SingletonMonoBehaviour<UserDataRepository>.Instance.isBattleResult = false;
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.LightGreen;
    }
}
