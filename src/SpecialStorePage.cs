/*
 * Shows a scrolling list of box gacha entries loaded from the server before the page appears, and
 * lets the player buy, inspect or reset each one. OnBuy checks the cached currency, asks for
 * confirmation, calls the buy endpoint, takes the cost off locally, plays a cut-in slide and then
 * fades in the result panel. Closing that panel fades it out, hides it and reloads currencies in
 * UpdateItem. UpdateItem is what clears isTask after a successful purchase, so a new purchase
 * cannot start until the result panel has been closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UniRx;
using DG.Tweening;
using System.Linq;

public class SpecialStorePage : PagePresenter, IRightNavigationParts, IHelpParts, ILowerSubTitleParts, IBgEffect {

	[SerializeField]
	private Button _close = null;
	[SerializeField]
	private Button _resultClose = null;
	[SerializeField]
	private Image _cutIn = null;

	[SerializeField]
	private InfiniteScrollEx _scroll = null;

	[SerializeField]
	private SpecialStoreResult _result = null;

	[SerializeField]
	private CanvasGroup _resultCanvasGroup = null;

	/// <summary>
	/// Filled in OnPreShow. GetModel and RefreshDisplay index into it, so they must not run before
	/// OnPreShow has finished.
	/// </summary>
	private BoxGachaModel[] models;

	/// <summary>
    /// タスク中かどうか
    /// </summary>
    private bool isTask;

	/// <summary>
	/// The result panel starts at 95% scale and grows to full size as it fades in, then shrinks
	/// back to 95% as it fades out.
	/// </summary>
	private readonly Vector3 MIN_TRANSFORM_SCALE_VALUE = Vector3.one * 0.95f;

	/////////////////////////////////////////////
	// MonoBehaviour methods　
	/////////////////////////////////////////////

	private void Start () {

		// Hides the whole page, not just the result panel.
		_close.OnClickAsObservable().Subscribe(_ => {

			SingletonMonoBehaviour<UIManager>.Instance.HidePage();

		}).AddTo(gameObject);

		// The panel is deactivated only after the fade-out completes, so the fade stays visible.
		// The currency reload that follows is what ends the purchase task.
		_resultClose.OnClickAsObservable().Subscribe(_ => {

			_result.OnClose();

			GetHideResultDialog().OnComplete(() => {

				_result.gameObject.SetActive(false);
				StartCoroutine(UpdateItem());

			});

		}).AddTo(gameObject);
			
	}

	/// <summary>
    /// スクロール対象の要素を返す
    /// </summary>
    public BoxGachaModel GetModel(int index) {

        // Called by scroll items, so index must lie between 0 and models.Length - 1, the count
        // passed to RefreshItems.
        return this.models[index];

    }

	/// <summary>
    /// ボタンを押したときのリアクションです
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public IEnumerator OnBuy(BoxGachaModel model){

        //指定したボックスガチャを購入する

        if (isTask) {
            // A second tap during a running purchase returns at once and shows no dialog.
            yield break;
        }

        isTask = true;

        // The guard is held through the whole flow, including dialogs and the cut-in, and is
        // released on every early yield break.
        using (GetGuardDisposable()) {


            // This is the cached currency entry whose Type matches the gacha's item type. Its Num
            // appears in the confirmation text.
            var cModel = SingletonMonoBehaviour<UserDataRepository>.Instance.currencies.FirstOrDefault(x => x.Type == model.ItemType);


            //足りていない場合
            if (model.GetUserItemNum() < model.Num) {

                //[チップ]/[ガチャ]が足りませんので、「ストアにてチケットをご購入してください」

                DialogPresenter yesNodialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double,
                    new DoubleDialogData{
                        text = SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_NotEnoughCurrency")
                    }, false);

                // When the player lacks currency, Yes opens the shop top page and No only closes
                // the dialog. Both paths clear isTask and stop.
                yield return yesNodialog.WaitForDecide();

                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

                if (yesNodialog.decisionType == DecisionType.Yes) {

                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.ShopTop);

                }

                isTask = false;

                yield break;

            }

            //確認ダイアログを表示し、ガチャを回させる
            DialogPresenter confirmdialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Double,
            new DoubleDialogData{
                text = string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("DialogText_GachaConfirm"), cModel.Num, (cModel.Num - model.Num))
            }, false);

            // The confirmation shows the current count and the count after buying, e.g. holding 10
            // with a cost of 3 shows 10 and 7.
            yield return confirmdialog.WaitForDecide();

            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();


            // Declining clears isTask so another purchase can start.
            if (confirmdialog.decisionType == DecisionType.No) {
                isTask = false;
                yield break;
            }

            var api = ObservableClient.Get<BoxGachaBuyResponse>($"boxgacha/buy/{model.SetItemId}");

            // The loading indicator covers only the network wait, not the dialog handling that
            // follows.
            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable()) {

                yield return api;

            }

            // DialogHandler is awaited before HasError is checked, so any dialog it raises for the
            // response finishes first.
            yield return ObservableClient.DialogHandler(api);

            // On error nothing is deducted and the flag is cleared.
            if (api.HasError) {

                Debug.Log(api.Error.Message);

                isTask = false;

                yield break;

            }

            //チケット数を更新
            SingletonMonoBehaviour<UserDataRepository>.Instance.currencies
                    .FirstOrDefault(x => x.Type == model.ItemType).Num -= model.Num;

            // By this point the cached currency has already been reduced by the cost. The server
            // value replaces it later in UpdateItem.
            var buyModels = api.Result.Boxgachas;

            // The texture must be loaded before sizing, since the size comes from mainTexture.
            yield return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(model.CutinImaPath, ImageSize.UnSpecified, _cutIn)
                .ToYieldInstruction();

            RectTransform rect = _cutIn.GetComponent<RectTransform>();
            // The rect takes the texture's pixel size, e.g. an 800x200 texture gives a sizeDelta
            // of 800x200.
            rect.sizeDelta = new Vector2(_cutIn.mainTexture.width, _cutIn.mainTexture.height);

            bool isEnd = false;

            // The image starts off the right edge at x = Screen.width and becomes opaque instantly
            // through a zero-duration tween. It slides linearly to 0, holds for one second, then
            // slides to -Screen.width while fading out.
            DOTween.Sequence()
                .OnStart(() => {

                    _cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y, _cutIn.transform.localPosition.z);

                    DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 1f, 0f);

                })
                .Append(_cutIn.transform.DOLocalMoveX(0f, DEFAULT_TWEEN_DURATION).SetEase(Ease.Linear))
                .AppendInterval(1f)
                .Append(_cutIn.transform.DOLocalMoveX(-Screen.width, DEFAULT_TWEEN_DURATION))
                .Join(DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0f, DEFAULT_TWEEN_DURATION))
                .OnComplete(() => {

                    // Puts the image back off-screen and transparent, so the next cut-in starts
                    // from the same state.
                    _cutIn.transform.localPosition = new Vector3(Screen.width, _cutIn.transform.localPosition.y, _cutIn.transform.localPosition.z);

                    DOTween.ToAlpha(() => _cutIn.color, color => _cutIn.color = color, 0f, 0f);

                    isEnd = true;

                });

            // The sequence itself is not yielded, so the coroutine waits on the flag set in
            // OnComplete.
            yield return new WaitUntil(() => isEnd);

            // isTask stays true here and is cleared only when the result panel is closed.
            ShowConfirmDialog(buyModels);

        }

    }


    /// <summary>
    /// Reloads all currencies and clears isTask on both the error and success paths.
    /// </summary>
    private IEnumerator UpdateItem () {

		//所持アイテム数を取得する
        var currenciesApi = ObservableClient.Get<CurrencyResponse>("currencies");

        using (GetGuardDisposable()) {

            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable()) {

				yield return currenciesApi;

			}

			yield return ObservableClient.DialogHandler(currenciesApi);

			if (currenciesApi.HasError) {

				isTask = false;

                yield break;

			}

            // Replaces the whole array, overwriting the local deduction made in OnBuy.
            SingletonMonoBehaviour<UserDataRepository>.Instance.currencies = currenciesApi.Result.Currencies;

            isTask = false;

		}

	}

	/// <summary>
	/// Despite its name, this shows the result panel. It activates the panel, sets it to 95% scale
	/// and fills it with the won items, then tweens alpha to 1 and scale to 1 together.
	/// </summary>
	private void ShowConfirmDialog (BoxGachaBuyModel[] models) {

		DOTween.Sequence()
			.OnStart(() => {

				_result.gameObject.SetActive(true);

				_resultCanvasGroup.transform.localScale = MIN_TRANSFORM_SCALE_VALUE;

                _result.OnShow(models);

			})
			.Append(DOTween
				.To(() => _resultCanvasGroup.alpha, x => _resultCanvasGroup.alpha = x, 1f, DEFAULT_TWEEN_DURATION))
			.Join(_resultCanvasGroup.transform
				.DOScale(Vector3.one, DEFAULT_TWEEN_DURATION));

	}

	/// <summary>
	/// Returns the sequence so the caller can attach OnComplete. Alpha goes to 0 and scale to 95%
	/// at the same time.
	/// </summary>
	private Sequence GetHideResultDialog () {

		return DOTween.Sequence()
			.Append(DOTween
				.To(() => _resultCanvasGroup.alpha, x => _resultCanvasGroup.alpha = x, 0f, DEFAULT_TWEEN_DURATION))
			.Join(_resultCanvasGroup.transform
				.DOScale(MIN_TRANSFORM_SCALE_VALUE, DEFAULT_TWEEN_DURATION));
	}

    public IEnumerator OnShowContent(BoxGachaModel model){

		BoxGachaDetailModel[] details;

		// Here the loading indicator also wraps DialogHandler, unlike in OnBuy and OnReset.
		using (GetGuardDisposable()) {

			using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable()) {

				//賞品の確率や、どんな賞品があるかを取ってくる処理

				var api = ObservableClient.Get<BoxGachaDetailResponse>($"boxgacha/details/{model.SetItemId}");

				yield return api;

				yield return ObservableClient.DialogHandler(api);

				if (api.HasError) {

					// On error no content dialog is shown.
					yield break;

				}

				details = api.Result.Boxgachas;

			}

		}

        // The content dialog opens only after the guard and the loading indicator are released.
        SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.SpecialStoreContent, 
                                            new SpecialStoreContentDialogData{details = details}, false);

    }

    //ガチャリセットを行う
    public IEnumerator OnReset(BoxGachaModel model){

        // This flow does not check or set isTask.
        using (GetGuardDisposable()) {

            var api = ObservableClient.Get<BoxGachaResetResponse>($"boxgacha/reset/{model.SetItemId}");

            using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable()) {

                yield return api;

            }

            yield return ObservableClient.DialogHandler(api);

            if (api.HasError) {

                yield break;

            }

            // The Reset flag picks the success or failure text. The single dialog shows it with
            // error code 0 and waits until it is closed.
            var resultText = api.Result.Reset ? "リセット成功" : "リセット失敗";

            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single,
                new SingleDialogData{
                    text = resultText,
                    errorCode = 0
                }, false);

            yield return dialog.WaitForDecide();

            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

        }
    }

    private void RefreshDisplay() {

        // The scroll gets one item per model and jumps back to its start.
        _scroll.RefreshItems(this.models.Length);
        _scroll.ResetNormalizedPosition();

    }

    /////////////////////////////////////////////
	// PagePresenter methods 　
	/////////////////////////////////////////////

    public override IEnumerator OnPreShow () {

		var api = ObservableClient.Get<BoxGachaResponse>("boxgacha", true);

		yield return api;

        // Runs before the page shows, so RefreshDisplay in OnShowStart sees the loaded list.
        models = api.Result.Boxgachas;

	}


    protected override void OnShowStart () {

        base.OnShowStart();

        // Reset on every show, so a flow left unfinished when the page was hidden does not block
        // buying later.
        this.isTask = false;

        RefreshDisplay();

    }

    /////////////////////////////////////////////
    // IRightNavigationParts
    /////////////////////////////////////////////

    public string GetTitle () {

        return SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Title_SpecialStore");

    }

    public string GetSubTitle () {

        // The subtitle is a fixed string, while the title is localized.
        return "商品一覧";

    }

    /////////////////////////////////////////////
    // IHelpParts
    /////////////////////////////////////////////

    void IHelpParts.OnHelp () {

        // Opens the help page outside the app.
        Application.OpenURL("https://game.example/webview/event_reward/1.html");

    }

    /////////////////////////////////////////////
	// IBgEffect
	/////////////////////////////////////////////

    BgEffectParts.ColorCategory IBgEffect.GetBgColor () {

        // This page always uses the yellow background color.
        return BgEffectParts.ColorCategory.Yellow;

    }
}
