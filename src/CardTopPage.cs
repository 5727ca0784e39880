/*
 * Serves as the card hub page: Start subscribes four buttons so a click either asks the UIManager
 * singleton to show another page or opens an external web page. The card list and power-up buttons
 * open the same CardList page and differ only in the displayType they pass in CardListPageData.
 * The interface methods supply the navigation title, the help page, the blue background and the
 * BGM.
 */
using System.Collections;
using UniRx;
using UnityEngine;

public class CardTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBgEffect
{
    [SerializeField]
    private UI_ButtonWithHelp _deck;

    [SerializeField]
    private UI_ButtonWithHelp _cardList;

    [SerializeField]
    private UI_ButtonWithHelp _powerUp;

    [SerializeField]
    private UI_ButtonWithHelp _recipe;

    private void Start()
    {
        // Each subscription is tied to this GameObject with AddTo, so it is disposed when the
        // object is destroyed.
        _deck.button
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.DeckTop, true, null);
            }).AddTo(gameObject);

        _cardList.button
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(
                    Page.CardList,
                    true,
                    new CardListPageData
                    {
                        displayType = CardListPage.DisplayType.CardList,
                    }
                );
            }).AddTo(gameObject);

        _powerUp.button
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(
                    Page.CardList,
                    true,
                    new CardListPageData
                    {
                        displayType = CardListPage.DisplayType.CardPowerupList,
                    }
                );
            }).AddTo(gameObject);

        _recipe.button
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                Application.OpenURL("https://appmedia.jp/revolve/904552");
            }).AddTo(gameObject);
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Card");
    }

    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://app-help.example/webview/help/card.html");
    }

    public override IEnumerator OnShowAwake()
    {
        // The base show step runs to completion before the music starts.
        yield return base.OnShowAwake();

        SingletonMonoBehaviour<Assets.CRISoundPlayer>.Instance.PlayBgm("BGM_02", true);
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Blue;
    }
}
