/*
 * PagePresenter makes a page fade the alpha of _cg in after the base show sequence and out after
 * the base hide sequence, and sets the canvas group and active state at each start and end phase.
 * PresentBoxPage builds on it to list presents split by State: the tab index picks which State is
 * shown, Refresh writes the filtered array to displayingPresents in the repository and sizes the
 * scroll from it, and Receive or AllReceiveTask post to the server, reload currencies and
 * presents, then call Refresh again. The receiveTask flag lets only one receive run at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

// Presenterの継承class
public abstract class PagePresenter : PresenterBase
{
	/// <summary>
	/// Appends the fade after the base sequence, so it runs once whatever the base queues has
	/// finished; it tweens from the current alpha up to 1.
	/// </summary>
	protected override Sequence GetShowSequence ()
	{
		return base.GetShowSequence ()
			.Append (DOTween.To (() => _cg.alpha, x => _cg.alpha = x, 1f, DEFAULT_TWEEN_DURATION));
	}
	protected override Sequence GetHideSequence ()
	{
		return base.GetHideSequence ()
			.Append (DOTween.To (() => _cg.alpha, x => _cg.alpha = x, 0f, DEFAULT_TWEEN_DURATION));
	}

	protected override void OnShowStart ()
	{
		base.OnShowStart ();

		// The page is activated with alpha 0 and the flag off, so the fade-in starts from
		// invisible.
		SetCanvasGroup (0f, false);
		SetGameObject (true);
	}
	protected override void OnShowComplete ()
	{
		base.OnShowComplete ();

		// Alpha 1 with the flag on is set only here, after the fade has finished.
		SetCanvasGroup (1f, true);
		SetGameObject (true);
	}
	protected override void OnHideStart ()
	{
		base.OnHideStart ();

		// The flag is turned off as hiding begins while the page stays visible for the fade-out.
		SetCanvasGroup (1f, false);
		SetGameObject (true);
	}
	protected override void OnHideComplete ()
	{
		base.OnHideComplete ();

		SetCanvasGroup (0f, false);
		// The object is deactivated only after the fade-out completes, so it never vanishes
		// mid-tween.
		SetGameObject (false);
	}
}

public class PresentBoxPage : PagePresenter,
    IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
    [SerializeField]
    UI_TabGroup _tab;
    [SerializeField]
    InfiniteScrollEx _scroll;

    [SerializeField]
    Text _badge;
    [SerializeField]
    Button _allReceive;
    /// <summary>
    /// Last tab index passed to Refresh, reused after a receive and by the help button.
    /// </summary>
    int _indexCache;
    /// <summary>
    /// Set while a receive is in flight; both receive coroutines exit at once while it is true.
    /// </summary>
    bool receiveTask;

    void Start ()
    {
        // Each tab change refilters the list for the new index.
        _tab.OnTabChanged += (index, ui) => Refresh (index);

        _allReceive
            .OnClickAsObservable ()
            .Subscribe (_ => StartCoroutine (AllReceiveTask ()))
            .AddTo (gameObject);
    }

    void Refresh (int index)
    {
        _indexCache = index;
        // Tab 0 shows presents with State 1; any other index shows State 0. For example, index 1
        // gives displayState 0.
        var displayState = index == 0 ? 1 : 0;

        // The scroll's item count comes from this array, so it must be filled before RefreshItems.
        SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPresents = SingletonMonoBehaviour<UserDataRepository>.Instance.presents
            .Where (x => x.State == displayState)
            .ToArray ();

        _scroll.RefreshItems (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPresents.Length);
        _scroll.ResetNormalizedPosition ();

        // The badge counts State 1 presents across the whole list, whatever tab is open, and its
        // parent is hidden when the count is 0.
        var badgeCount = SingletonMonoBehaviour<UserDataRepository>.Instance.presents.Count (x => x.State == 1);
        _badge.text = badgeCount.ToString ();
        _badge.transform.parent.gameObject.SetActive (badgeCount > 0);

        // The receive-all button shows only on tab 0 and only when that tab has at least one item.
        _allReceive.gameObject.SetActive (displayState == 1 && SingletonMonoBehaviour<UserDataRepository>.Instance.displayingPresents.Length > 0);
    }

    IEnumerator AllReceiveTask ()
    {
        if (receiveTask)
        {
            yield break;
        }
        receiveTask = true;

        var api = ObservableClient.Post<PresentBoxResponse> ($"presentboxes/all");
        // The guard and loading disposables cover only the network wait; DialogHandler then runs
        // after both are released.
        using (GetGuardDisposable ())
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable ())
                yield return api;

        yield return ObservableClient.DialogHandler (api);

        // On any failure the flag is cleared before exit, or every later receive would return
        // early.
        if (api.HasError)
        {
            receiveTask = false;
            yield break;
        }

        var currenciesApi = ObservableClient.Get<CurrencyResponse> ("currencies");
        using (GetGuardDisposable ())
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable ())
                yield return currenciesApi;

        yield return ObservableClient.DialogHandler (currenciesApi);

        if (currenciesApi.HasError)
        {
            receiveTask = false;
            yield break;
        }

        var upd = ObservableClient.Get<PresentBoxResponse> ($"presentboxes");
        using (GetGuardDisposable ())
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable ())
                yield return upd;

        yield return ObservableClient.DialogHandler (upd);

        if (upd.HasError)
        {
            receiveTask = false;
            yield break;
        }

        // Both lists are replaced only after all three requests succeed, so a failure partway
        // leaves the repository unchanged.
        SingletonMonoBehaviour<UserDataRepository>.Instance.presents = upd.Result.Presentboxes;
        SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;

        Refresh (_indexCache);
        // The flag stays set until the end of the frame, so a second tap handled in that frame
        // still hits the early exit.
        yield return new WaitForEndOfFrame ();

        receiveTask = false;
    }

    public override IEnumerator OnPreShow ()
    {
        var api = ObservableClient.Get<PresentBoxResponse> ("presentboxes", true);

        yield return api;

        // Fills presents before the page shows, which OnShowStart's Refresh needs.
        SingletonMonoBehaviour<UserDataRepository>.Instance.presents = api.Result.Presentboxes;
    }

    protected override void OnShowStart ()
    {
        base.OnShowStart ();

        // Clears a flag left set by a receive cut off when the page was hidden, then opens tab 0.
        receiveTask = false;
        Refresh (0);
    }

    string IRightNavigationParts.GetTitle ()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText ("Title_PresentBox");
    }

    void IHelpParts.OnHelp ()
    {
        // Tab 0 opens one help section and every other tab opens a second one.
        if (_indexCache == 0)
        {
            Application.OpenURL ("http://game.example/webview/help/home.html#sub07");
        }
        else
        {
            Application.OpenURL ("http://game.example/webview/help/home.html#sub08");
        }
    }

    void IBackButton.OnBack ()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage ();
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor ()
    {
        return BgEffectParts.ColorCategory.Green;
    }

    public IEnumerator Receive (UserPresentBoxModel model)
    {
        if (receiveTask)
        {
            yield break;
        }
        receiveTask = true;

        // Claims the single present by its Id.
        var api = ObservableClient.Post<PresentBoxResponse> ($"presentboxes/{model.Id}");
        using (GetGuardDisposable ())
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable ())
                yield return api;

        yield return ObservableClient.DialogHandler (api);

        if (api.HasError)
        {
            receiveTask = false;
            yield break;
        }

        var currenciesApi = ObservableClient.Get<CurrencyResponse> ("currencies");
        using (GetGuardDisposable ())
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable ())
                yield return currenciesApi;

        yield return ObservableClient.DialogHandler (currenciesApi);

        if (currenciesApi.HasError)
        {
            receiveTask = false;
            yield break;
        }

        // Only this model's State is changed locally rather than reloading the list. Refresh
        // filters presents by State, so the item leaves the State 1 tab only if model is one of
        // the objects held in presents.
        model.State = 0;
        SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;

        Refresh (_indexCache);
        yield return new WaitForEndOfFrame ();

        receiveTask = false;
    }

}
