/*
 * Shows the player's profile and statistics. OnPreShow requests the details with embedded commons,
 * titles and story, card and partner counts, stores commons and titles in the repository and keeps
 * the whole response in _detailCache. OnShowStart then fills every text from those, so it relies
 * on OnPreShow having finished. The partner and level buttons open other pages. The name and title
 * buttons open dialogs, post the edited values to "commons" and, on success, write them back to
 * the repository and the text. On a failed post the same coroutine starts again, reopening the
 * dialog until the player succeeds or chooses No.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class ProfilePage : PagePresenter,
    IRightNavigationParts, IHelpParts, IBackButton, IBgEffect
{
    [SerializeField]
    Button _partnerChange;

    [SerializeField]
    Button _changeName;

    [SerializeField]
    Button _changeTitle;

    [SerializeField]
    Button _levelDetail;

    [SerializeField]
    Text _playerId;

    [SerializeField]
    Text _name;

    [SerializeField]
    Text _title;

    [SerializeField]
    Text _level;

    [SerializeField]
    Text _login;

    [SerializeField]
    Text _continuousLogin;

    [SerializeField]
    Text _clearStory;

    [SerializeField]
    Text _getCard;

    [SerializeField]
    Text _getTitle;

    [SerializeField]
    Text _getPartner;

    [SerializeField]
    Text _totalBattles;

    [SerializeField]
    Text _totalVictories;

    [SerializeField]
    Text _maxContests;

    [SerializeField]
    Text _minTurn;

    [SerializeField]
    Text _destructionAnima;

    [SerializeField]
    Text _maxDamage;

    [SerializeField]
    Image _chara;

    /// <summary>
    /// Response from OnPreShow, read by OnShowStart for login, battle and count figures.
    /// </summary>
    DetailResponse _detailCache;

    void Start ()
    {
        _partnerChange
            .OnClickAsObservable ()
            .Subscribe (_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage (Page.SoloPartner))
            .AddTo (gameObject);

        _changeName
            .OnClickAsObservable ()
            .Subscribe (_ => StartCoroutine (OnNameChangeTask ()))
            .AddTo (gameObject);
        _changeTitle
            .OnClickAsObservable ()
            .Subscribe (_ => StartCoroutine (OnTitleChangeTask ()))
            .AddTo (gameObject);

        _levelDetail
            .OnClickAsObservable ()
            .Subscribe (_ => SingletonMonoBehaviour<UIManager>.Instance.ShowPage (Page.LevelTop))
            .AddTo (gameObject);
    }

    IEnumerator OnNameChangeTask ()
    {
        // The current name is the initial value and input is capped at 8 characters.
        var dialog = (InputDialog)SingletonMonoBehaviour<UIManager>.Instance.ShowDialog (Dialog.Input, new InputDialogData ()
        {
            title = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText ("DialogTitle_ChangeUserName"),
            introText = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText ("DialogText_ChangeUserName"),
            initialValue = SingletonMonoBehaviour<UserDataRepository>.Instance.common.Name,
            maxLength = 8
        });

        yield return dialog.WaitForDecide ();
        // The dialog is hidden before checking the choice, so it closes on both Yes and No.
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog ();

        if (dialog.decisionType == DecisionType.No)
        {
            yield break;
        }

        // The name posted is the repository's editingString, not a value read from the dialog
        // object.
        var data = new Dictionary<string, string> ()
        {
            { "name", SingletonMonoBehaviour<UserDataRepository>.Instance.editingString }
        };

        var api = ObservableClient.Post<DefaultResponse> ("commons", data);

        // Only the input guard wraps the request here; no loading indicator is shown.
        using (GetGuardDisposable ())
            yield return api;

        yield return ObservableClient.DialogHandler (api);

        if (!api.HasError)
        {
            // The repository and the label are updated only after the server accepted the change.
            SingletonMonoBehaviour<UserDataRepository>.Instance.common.Name = SingletonMonoBehaviour<UserDataRepository>.Instance.editingString;
            _name.text = SingletonMonoBehaviour<UserDataRepository>.Instance.common.Name;
        }
        else
        {
            // Any error, after DialogHandler has shown it, restarts the whole flow and reopens the
            // input dialog.
            StartCoroutine (OnNameChangeTask ());
        }
    }

    IEnumerator OnTitleChangeTask ()
    {
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog (Dialog.Title);
        yield return dialog.WaitForDecide ();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog ();

        if (dialog.decisionType == DecisionType.No)
        {
            yield break;
        }

        // Both title ids from the editingTitleIds pair are sent as strings, Item1 as the before id
        // and Item2 as the after id.
        var data = new Dictionary<string, string> ()
        {
            { "before_title_id", SingletonMonoBehaviour<UserDataRepository>.Instance.editingTitleIds.Item1.ToString () },
            { "after_title_id", SingletonMonoBehaviour<UserDataRepository>.Instance.editingTitleIds.Item2.ToString () }
        };

        var api = ObservableClient.Post<DefaultResponse> ("commons", data);

        using (GetGuardDisposable ())
            yield return api;

        yield return ObservableClient.DialogHandler (api);

        if (!api.HasError)
        {
            SingletonMonoBehaviour<UserDataRepository>.Instance.common.BeforeTitleId = SingletonMonoBehaviour<UserDataRepository>.Instance.editingTitleIds.Item1;
            SingletonMonoBehaviour<UserDataRepository>.Instance.common.AfterTitleId = SingletonMonoBehaviour<UserDataRepository>.Instance.editingTitleIds.Item2;
            // Capping best-fit at the current font size stops the title from growing. Best fit
            // turns on only above 12 characters, so a 13-character title may shrink while a
            // 12-character one keeps its size.
            _title.resizeTextMaxSize = _title.fontSize;
            _title.text = SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetTitleString ();
            _title.resizeTextForBestFit = _title.text.Length > 12;
        }
        else
        {
            StartCoroutine (OnTitleChangeTask ());
        }
    }

    public override IEnumerator OnPreShow ()
    {
        // The trailing true argument is passed to Get here and in the other OnPreShow methods, but
        // not in the other requests.
        var api = ObservableClient.Get<DetailResponse> ("details?embed=commons,titles,story/number,cards/number,partners/number", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.common = api.Result.Commons;
        SingletonMonoBehaviour<UserDataRepository>.Instance.titles = api.Result.Titles;

        // The full result is kept because OnShowStart needs fields that are not stored in the
        // repository.
        _detailCache = api.Result;
    }

    protected override void OnShowStart ()
    {
        base.OnShowStart ();
        // Subscribing with no handler starts the costume texture load into _chara; the page does
        // not wait for it.
        ObservableExtensions.Subscribe<Unit>(SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable<Image>(SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumePath(), ImageSize.M, _chara));

        // The localized text is a format string that receives the player id.
        _playerId.text = string.Format (SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText ("ProfileText_PlayerId"), SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId);
        _name.text = SingletonMonoBehaviour<UserDataRepository>.Instance.common.Name;
        _title.resizeTextMaxSize = _title.fontSize;
        _title.text = SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetTitleString ();
        _title.resizeTextForBestFit = _title.text.Length > 12;
        _level.text = SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetUserLevelMaster ().Level.ToString ();
        _login.text = _detailCache.Details.LoginDays.ToString ();
        _continuousLogin.text = _detailCache.Details.LoginContinuousDays.ToString ();
        _clearStory.text = _detailCache.QuestNumber.ToString ();
        _getCard.text = _detailCache.CardNumber.ToString ();
        // The title count is read from the repository's titles list, which OnPreShow just
        // replaced.
        _getTitle.text = SingletonMonoBehaviour<UserDataRepository>.Instance.titles.Count ().ToString ();
        _getPartner.text = _detailCache.PartnerNumber.ToString ();
        _totalBattles.text = _detailCache.Details.TotalNumberOfBattles.ToString ();
        _totalVictories.text = _detailCache.Details.TotalNumberOfVictories.ToString ();
        _maxContests.text = _detailCache.Details.MaximumNumberOfContests.ToString ();
        _minTurn.text = _detailCache.Details.InterpersonalMinimumNumberOfTurn.ToString ();
        _destructionAnima.text = _detailCache.Details.TotalAnimaDestructionNumber.ToString ();
        _maxDamage.text = _detailCache.Details.InterpersonalMaximumNumberOfDamageInTurn.ToString ();
    }

    string IRightNavigationParts.GetTitle ()
    {
        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText ("Title_Profile");
    }

    void IHelpParts.OnHelp ()
    {
        // Opens a fixed help section; this page has no tabs.
        Application.OpenURL ("http://game.example/webview/help/menu.html#sub01");
    }

    void IBackButton.OnBack ()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage ();
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor ()
    {
        return BgEffectParts.ColorCategory.LightGreen;
    }
}
