/*
 * Swaps the displayed Live2D model while this trade page is visible. On show it enters shop mode
 * and loads a fixed character; on hide it plays a shop line, leaves shop mode and reloads the
 * model from the user's costume and partner. DisplayModelTask wraps the L2DDraw loader in an
 * observable so callers can yield until the load completes. The cross-fade is switched on at show
 * start and off at hide start.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

public class CardTradePage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBackButton
{
    [SerializeField]
    private UI_ButtonWithHelp _cardToCoin;

    [SerializeField]
    private UI_ButtonWithHelp _coinToCard;


    void Start()
    {
    }

    private IEnumerator DisplayModelTask(string inCharName, int inPartnerID)
    {
        // FromCoroutine hands the observer and cancellation token to Load, and StartAsCoroutine
        // lets this coroutine wait until that observable finishes.
        yield return Observable.FromCoroutine<string>(
            (observer, cancellationToken) => SingletonMonoBehaviour<L2DDraw>.Instance
                .Load(inCharName, inPartnerID, observer, cancellationToken)
        ).StartAsCoroutine();
    }

    public override IEnumerator OnShowAwake()
    {
        L2DDraw.SetShopMode();

        yield return DisplayModelTask("Doctor_1", 7);
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect(true);
        StartCoroutine(SingletonMonoBehaviour<L2DDraw>.Instance.SayShop(Random.Range(0, 1)));
    }

    protected override void OnHideStart()
    {
        base.OnHideStart();

        SingletonMonoBehaviour<L2DCrossFade>.Instance.CrossFadeDirect(false);
    }

    public override IEnumerator OnHideAwake()
    {
        // The closing shop line finishes before shop mode is unset and the model is swapped back.
        yield return SingletonMonoBehaviour<L2DDraw>.Instance.SayShop(2);

        L2DDraw.UnSetShopMode();

        yield return DisplayModelTask(
            SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumeMaster().Live2dPath,
            SingletonMonoBehaviour<UserDataRepository>.Instance.common.PartnerId
        );
    }

    string IRightNavigationParts.GetTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_Shop");
    }

    void IHelpParts.OnHelp()
    {
    }

    string ILowerSubTitleParts.GetSubTitle()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("SubTitle_CardTrade");
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }
}
