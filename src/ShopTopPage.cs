/*
 * Runs the shop top page. The gem button starts OnGemTask. When no shops are on sale, that task
 * shows an end-of-service notice. Otherwise it makes sure a birth date is stored, asking for it
 * with an entry dialog and a confirm dialog, and then opens the ShopContent page. The deck button
 * opens GachaTop in Deck mode. OnShowAwake fetches shopModels, and OnShowStart and OnGemTask both
 * read it, so they depend on that fetch having finished during the show sequence.
 */
using Assets;
using Common;
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ショップの画面
/// </summary>
public class ShopTopPage : PagePresenter, IRightNavigationParts, IHelpParts, IBgEffect
{
    #region SerialzieField

    /// <summary>
    /// 夜光石購入を開く
    /// </summary>
    [SerializeField]
    private UI_ButtonWithHelp _gem;

    /// <summary>
    /// デッキを開く
    /// </summary>
    [SerializeField]
    private UI_ButtonWithHelp _deck;

    /// <summary>
    /// NEWアイコン的な
    /// </summary>
    [SerializeField]
    private GameObject _icon;

    #endregion

    #region Instance

    /// <summary>
    /// Set only by OnShowAwake from the shops response and null before it runs. OnGemTask and
    /// OnShowStart dereference it without a null check.
    /// </summary>
    private UserShopModel[] shopModels;

    #endregion

    #region Function

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {
        // ボタン押下
        _gem.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                // Runs as a coroutine on this component, so the task lives only as long as this
                // behaviour keeps running.
                StartCoroutine(OnGemTask());

            })
            .AddTo(gameObject);

        _deck.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                UIManager.Instance.ShowPage(Page.GachaTop, true, new GachaTopPageData { displayType = GachaTopPage.DisplayType.Deck });

            })
            .AddTo(gameObject);
    }

    #region Task

    /// <summary>
    /// 夜光石を押下した際のタスク
    /// </summary>
    /// <returns>The task.</returns>
    private IEnumerator OnGemTask()
    {
        // The guard is held for the whole task, dialogs included, and is released on every exit
        // path, including the early yield breaks.
        using (GetGuardDisposable())
        {
            // 販売している夜光石がない場合終了サービス通知を表示する
            if (shopModels.Length == 0)
            {
                // An empty shop list blocks purchasing entirely: the user only gets this fixed
                // notice and the task ends.
                var message = "2019年4月23日(火)23:59をもちまして\nサービスを終了させて頂くこととなりました。\n\nそのため夜光石等の購入を停止しております。";
                var dialog = UIManager.Instance.ShowDialog(Dialog.Single, new SingleDialogData { errorCode = 0, text = message });

                yield return dialog.WaitForDecide();

                UIManager.Instance.HideDialog();
                yield break;
            }

            // 生年月日をPlayerPrefsに持っていなければ生年月日入力ダイアログを表示
            var birthdayString = PlayerPrefs.GetString("prefix_playerprefs_birthday", string.Empty);
            // The birth date is asked for only when the stored value is missing or empty; once
            // saved, later taps go straight to the shop content page.
            if (string.IsNullOrEmpty(birthdayString))
            {
                // 生年月日入力を表示
                var dialog = UIManager.Instance.ShowDialog(Dialog.AgeVerification) as AgeVerificationDialog;

                // 決定するかキャンセルを待つ
                yield return dialog.WaitForDecide();

                UIManager.Instance.HideDialog();

                // Cancelling stores nothing, so the entry dialog appears again on the next tap.
                if (dialog.decisionType == DecisionType.No)
                {
                    // キャンセル処理なので処理終了
                    yield break;
                }

                // 生年月日の確認ダイアログを表示
                var confirm = UIManager.Instance.ShowDialog(Dialog.AgeVerificationConfirm, new AgeVerificationConfirmDialogData { year = dialog.GetYear(), month = dialog.GetMonth(), day = dialog.GetDay() });

                yield return confirm.WaitForDecide();

                UIManager.Instance.HideDialog();

                // Rejecting the confirmation also ends the task without storing anything.
                if (confirm.decisionType == DecisionType.No)
                {
                    yield break;
                }

                // Builds a zero-padded year-month-day string; for example year "2000", month "1",
                // day "5" gives "20000105". int.Parse throws if a dialog value is not numeric,
                // which ends the coroutine before the value is saved.
                birthdayString = string.Format("{0:D4}{1:D2}{2:D2}"
                    , int.Parse(dialog.GetYear()), int.Parse(dialog.GetMonth()), int.Parse(dialog.GetDay()));

                Debug.Log(birthdayString);

                // 生年月日が取得できていればPlayerPrefsに保存
                PlayerPrefs.SetString("prefix_playerprefs_birthday", birthdayString);
            }

            // 問題が無ければ夜光石表示ページに遷移
            UIManager.Instance.ShowPage(Page.ShopContent, true);
        }
    }

    #endregion

    #endregion

    #region Event

    string IRightNavigationParts.GetTitle()
    {
        return LangaugeManager.Instance.LocalizeText("Title_Shop");
    }

    void IHelpParts.OnHelp()
    {
        Application.OpenURL("http://help.example/webview/help/shop.html");
    }

    #endregion


    public override IEnumerator OnShowAwake()
    {
        yield return base.OnShowAwake();

        CRISoundPlayer.Instance.PlayBgm("BGM_02");

        // 販売中の夜光石取得
        var api = ObservableClient.Get<ShopResponse>(string.Format("shops/19000101"), true);

        yield return api;

        // Replaces the whole array on every show, so the icon check and the gem task always use
        // the latest response.
        shopModels = api.Result.Shops;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // 夜光石販売終了しているか
        if (shopModels.Any(x => x.Id == 1001))
        {
            _icon.gameObject.SetActive(!UserDataRepository.Instance.purchasedStone);
        }
        else
        {
            _icon.gameObject.SetActive(false);
        }
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.Blue;
    }


}
