/*
 * Shows a login bonus campaign: its title, its image, its start and end dates and a scrolling list
 * of reward cards placed near the card being granted now. rewardModels is the same array as the
 * model's Contents, so a NowGet change made in GetAnimationEnd is seen through both. Between
 * GetAnimationStart and GetAnimationEnd, vertical scrolling is off and Cancel is ignored.
 */
using System;
using System.Linq;
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LoginBonusDialogData : ReceivableDataBase
{
    public UserLoginBonusModel model;
}

public class LoginBonusDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    Button _cancel;

    [SerializeField]
    Text _title;

    [SerializeField]
    Text _limit;

    [SerializeField]
    Text _caution;

    [SerializeField]
    Image _image;

    [SerializeField]
    InfiniteScrollEx _scroll;

    [SerializeField]
    ScrollRect _scrollRect;

    private UserLoginBonusModel loginBonusModel;
    private LoginBonusModel[] rewardModels;

    private bool isAnimation; // カードを取得中かどうかのフラグ
    private bool isShowDialog; // 既にダイアログが開いているかどうか

    void Start()
    {
        isShowDialog = false;

        _cancel.OnClickAsObservable().Subscribe(
            _ => OnCancel()
        ).AddTo(gameObject);
    }

    void OnCancel()
    {
        // While a card animation runs, Cancel does nothing, so the decision stays unset.
        if (isAnimation)
        {
            return;
        }
        _decisionType = DecisionType.No;
        isShowDialog = false; // ダイアログが閉じた
    }

    // カードが取得可能ならモデルを取得
    public LoginBonusModel GetModel(int index)
    {
        // There is no bounds check; index must be below the length of Contents.
        return rewardModels[index];
    }

    // カード取得アニメーションの初期化
    public void GetAnimationStart()
    {
        isAnimation = true;
        // Turning vertical scrolling off stops the list from being dragged while a card animates.
        _scrollRect.vertical = false;
    }

    // カード取得アニメーション終了時
    public void GetAnimationEnd(int index)
    {
        isAnimation = false;
        _scrollRect.vertical = true;

        // Free_000の場合、NowGetは-1となるため0で上書き
        rewardModels[index].NowGet = 0;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        // 一度開けたか
        if (isShowDialog)
        {
            return;
        }

        _title.text = loginBonusModel.Text;
        // The image loads asynchronously; the dialog goes on filling in text without waiting for
        // it.
        AssetLoader.Instance.SetTextureAsObservable(loginBonusModel.ImagePath, ImageSize.UnSpecified, _image).Subscribe();

        // DateTime.Parse uses the current culture and throws FormatException on text it cannot
        // read.
        DateTime StartDate = DateTime.Parse(loginBonusModel.StartDate);
        DateTime EndDate = DateTime.Parse(loginBonusModel.EndDate);

        // In "yyyy/M/dd" the month has no leading zero, but the day always has two digits.
        _limit.text = string.Format("キャンペーン期間：{0}～{1}", StartDate.ToString("yyyy/M/dd"), EndDate.ToString("yyyy/M/dd"));
        _caution.text = "※お届け物よりお受け取りください";

        // 現在の報酬対象となるスクロールポジションを取得
        int NowItemIndex = loginBonusModel.Contents.Select((item, index) => new KeyValueStruct<int, LoginBonusModel>(index, item)).Where(item => item.Model.NowGet == 1).Select(item => item.Index).FirstOrDefault();

        // 最終配置 
        int EndItemIndex = loginBonusModel.Contents.Length - 1;

        // ダミーカードも含めてスクロールの拠点を設定
        _scroll.RefreshItems(loginBonusModel.Contents.Length);

        // スクロールバーの座標
        float ScrollPosition = 0f;

        // 初回のスクロールポジションを設定
        if (NowItemIndex <= 1)
        {
            // 最上部
            ScrollPosition = 0f;
        }
        else if (NowItemIndex >= EndItemIndex - 2)
        {
            // 最下部
            ScrollPosition = 100 * ((float)loginBonusModel.Contents.Length - 2);
        }
        else
        {
            // 現在のスロットのスクロールバー位置
            ScrollPosition = 100 * (NowItemIndex - 1);

            // ダミー二つ分加算して中心に配置
            ScrollPosition += 200f;
        }

        // Each card is 100 units. With 10 cards, EndItemIndex is 9: index 0 or 1 gives 0 (top);
        // index 3 gives 100*2+200 = 400; index 7 or more gives 100*8 = 800 (bottom). NowItemIndex
        // is the first card whose NowGet is 1, or 0 from FirstOrDefault when none is, which
        // scrolls to the top.
        _scroll.transform.localPosition = new Vector3(_scroll.transform.localPosition.x, ScrollPosition, _scroll.transform.localPosition.z);
    }

    // IBackButton
    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        loginBonusModel = (data as LoginBonusDialogData).model;
        // If data is not a LoginBonusDialogData, the as cast gives null and this throws
        // NullReferenceException. rewardModels keeps a reference to the model's Contents array.
        rewardModels = (data as LoginBonusDialogData).model.Contents;
    }
}
