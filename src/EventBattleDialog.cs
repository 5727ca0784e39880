/*
 * Shows a pre-battle dialog with the player's costume image and name plate on the left and an
 * event enemy on the right. OnShowStart fills these from the lottery model and event type that
 * SetReceivableData stored beforehand. Battle start hides the dialog and records Yes. Deck edit
 * hides it and opens the deck page without recording a choice. Cancel and the back button open a
 * nested confirm panel with a fade-and-scale tween: its yes button records No and hides the whole
 * dialog, and its no button only closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using System.IO;
using Layout;
using TMPro;
using Extensions;
using DG.Tweening;
public class EventBattleDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Button _deckEdit;
    [SerializeField]
    private Button _battleStart;

    [SerializeField]
    private Button _confirmYes;
    [SerializeField]
    private Button _confirmNo;

    [SerializeField]
    private Image _leftC;    
    [SerializeField]
    private Image _rightC;    
    [SerializeField]
    private Image _leftName;    
    [SerializeField]
    private Image _rightName; 

    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _missionText;

    [SerializeField]
    private Text _confirmText;
    [SerializeField]
    private GameObject _confirm; //複数の遷移を扱うときは、型を気にしていまうとやりにくくなるので割り切ってGameObjectとして変数を雑に扱う
    /// <summary>
    /// The show and hide tweens animate this group's alpha and scale, while _confirm is only
    /// switched active before and after them.
    /// </summary>
    [SerializeField]
    private CanvasGroup _confirmCanvasGroup;
    
    /// <summary>
    /// Both are set only by SetReceivableData and read by OnShowStart, so the data must arrive
    /// before the dialog is shown.
    /// </summary>
    private EventHomunculusLotteryModel lotteryModel;
    private int eventType;

    private void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(_ => OnCancel()).AddTo(gameObject);
        _deckEdit.OnClickAsObservable().Subscribe(_ => OnDeckEdit()).AddTo(gameObject);
        // This path skips the confirm panel: it hides the dialog, then records Yes.
        _battleStart.OnClickAsObservable().Subscribe(_ => { 
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            _decisionType = DecisionType.Yes;
        }).AddTo(gameObject);

        // Yes on the confirm panel means leaving the battle. After the fade-out finishes, the
        // panel is deactivated, No is recorded and the whole dialog is hidden.
        _confirmYes.OnClickAsObservable().Subscribe(_ =>
        {
            GetHideConfirmDialog().OnComplete(() => {
                _confirm.SetActive(false);
                _decisionType = DecisionType.No;
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            });
        }).AddTo(gameObject);
        // No on the confirm panel only fades it out and deactivates it, leaving the battle dialog
        // open with no decision recorded.
        _confirmNo.OnClickAsObservable().Subscribe(_ => { 
            GetHideConfirmDialog().OnComplete(() => {
                _confirm.SetActive(false);
            });
        }).AddTo(gameObject);        
    }
    private void OnCancel()
    {
        ShowConfirmDialog();
    }
    /// <summary>
    /// 確認ダイアログを表示
    /// </summary>
    void ShowConfirmDialog()
    {
        // OnStart activates the panel and shrinks it to MIN_TRANSFORM_SCALE_VALUE. Join then runs
        // the scale to Vector3.one at the same time as the appended fade of alpha to 1.
        DOTween.Sequence().OnStart(() =>
        {
            _confirm.SetActive(true);
            _confirmCanvasGroup.transform.localScale = MIN_TRANSFORM_SCALE_VALUE;
        })
        .Append(DOTween.To(() => _confirmCanvasGroup.alpha, x => _confirmCanvasGroup.alpha = x, 1.0f, DEFAULT_TWEEN_DURATION))
        .Join(_confirmCanvasGroup.transform.DOScale(Vector3.one, DEFAULT_TWEEN_DURATION));
    }

    /// <summary>
    /// 確認ダイアログを非表示
    /// </summary>
    /// <returns></returns>
    Sequence GetHideConfirmDialog()
    {
       // The sequence is returned rather than given a callback, so each caller attaches its own
       // OnComplete. The panel stays active until that callback deactivates it, so the fade stays
       // visible.
       return DOTween.Sequence()
       .Append(DOTween.To(() => _confirmCanvasGroup.alpha, x => _confirmCanvasGroup.alpha = x, 0.0f, DEFAULT_TWEEN_DURATION))
       .Join(_confirmCanvasGroup.transform.DOScale(MIN_TRANSFORM_SCALE_VALUE, DEFAULT_TWEEN_DURATION));
    }    
    
    private void OnDeckEdit()
    {
        // Hides this dialog without setting _decisionType, then opens the deck page.
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.DeckTop, true);
    }


    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Builds the name-plate path by replacing the costume file's base name with Name, e.g.
        // chara/c01/Costume05.png becomes chara/c01/Name.png. Replace changes every occurrence of
        // that base name in the path.
        var leftStr = string.Format("{0}", Path.GetFileNameWithoutExtension(UserDataRepository.Instance.common.GetCostumePath()));
        var rightStr = string.Format("Name");
        var costumeNamePath = UserDataRepository.Instance.common.GetCostumePath().Replace(leftStr, rightStr);
        // Subscribe with no handlers only starts each load; results and errors are not observed
        // here.
        AssetLoader.Instance.SetTextureAsObservable(UserDataRepository.Instance.common.GetCostumePath(), ImageSize.M, _leftC).Subscribe();//直リンク指定なので特殊で
        AssetLoader.Instance.SetTextureAsObservable(costumeNamePath, ImageSize.UnSpecified, _leftName).Subscribe();//直リンク指定なので特殊で 
        // Only event types 5 and 7 are handled. Any other value leaves the title, confirm text,
        // right-side images and mission panel as they were.
        switch (eventType)
        {
            //ホムンクルス出現
            case 5:
                _title.text = string.Format("ホムンクルス出現");
                _confirmText.text = string.Format("ウサギホムンクルスから逃げますか？\n※出現確率は初期値に戻ります");
                // An empty or null enemy path falls back to a path under partner/homeA, for both
                // the body image and the name plate.
                if(!string.IsNullOrEmpty(lotteryModel.Homunculus.EnemyImgPath))
                {
                    AssetLoader.Instance.SetTextureAsObservable(this.lotteryModel.Homunculus.EnemyImgPath, ImageSize.M, _rightC).Subscribe();
                }
                else
                {
                    AssetLoader.Instance.SetTextureAsObservable("partner/homeA/{0}01.png", ImageSize.M, _rightC).Subscribe();
                }

                if(!string.IsNullOrEmpty(lotteryModel.Homunculus.EnemyNameImgPath))
                {                    
                    AssetLoader.Instance.SetTextureAsObservable(this.lotteryModel.Homunculus.EnemyNameImgPath, ImageSize.UnSpecified, _rightName).Subscribe();//直リンク指定なので特殊で 
                }
                else
                {                    
                    AssetLoader.Instance.SetTextureAsObservable("partner/homeA/Name.png", ImageSize.UnSpecified, _rightName).Subscribe();//直リンク指定なので特殊で 
                }
                // The mission panel is shown only in this branch. The Homunculus TurnOfSpeed is
                // inserted into the localized EventHomu_MissionText format.
                _missionText.transform.parent.gameObject.SetActive(true);
                _missionText.text = string.Format(LangaugeManager.Instance.LocalizeText("EventHomu_MissionText"), this.lotteryModel.Homunculus.TurnOfSpeed);
                break;

            //サンタ出現
            case 7:
                // The Santa branch uses the same image fallbacks as the Homunculus branch but
                // clears the title and hides the mission panel.
                _title.text = string.Format("");
                _confirmText.text = string.Format("バトルをやめておきますか？");
                if(!string.IsNullOrEmpty(lotteryModel.Santa.EnemyImgPath))
                {
                    AssetLoader.Instance.SetTextureAsObservable(this.lotteryModel.Santa.EnemyImgPath, ImageSize.M, _rightC).Subscribe();
                }
                else
                {
                    AssetLoader.Instance.SetTextureAsObservable("partner/homeA/{0}01.png", ImageSize.M, _rightC).Subscribe();
                }

                if(!string.IsNullOrEmpty(lotteryModel.Santa.EnemyNameImgPath))
                {                    
                    AssetLoader.Instance.SetTextureAsObservable(this.lotteryModel.Santa.EnemyNameImgPath, ImageSize.UnSpecified, _rightName).Subscribe();//直リンク指定なので特殊で 
                }
                else
                {                    
                    AssetLoader.Instance.SetTextureAsObservable("partner/homeA/Name.png", ImageSize.UnSpecified, _rightName).Subscribe();//直リンク指定なので特殊で 
                }

                _missionText.transform.parent.gameObject.SetActive(false);
                break;    
        }
    }
    /// <summary>
    /// Back acts like the cancel button: it opens the confirm panel instead of closing the dialog.
    /// </summary>
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // data must be an EventBattleDialogData; any other type makes the as-cast null and the
        // field access throws.
        this.lotteryModel = (data as EventBattleDialogData).lotteryModel;
        this.eventType = (data as EventBattleDialogData).eventType;
    }
}
