/*
 * Tells the player how many days remain on a monthly purchase, with twinkling stars. Submit opens
 * the shop top page and records Yes; Cancel and back record No. OnShowStart starts one looping
 * tween per star, and OnHideComplete kills them all, which sets each star's scale back to zero.
 */
using Common;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MonthlyContinuationDialogData : ReceivableDataBase
{
    public StonePopModel model;
}

public class MonthlyContinuationDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    Button _cancel;

    [SerializeField]
    Button _submit;

    [SerializeField]
    Transform[] _starImg;

    [SerializeField]
    Text _limit;

    [SerializeField]
    Text _text;

    MonthlyContinuationDialogData _data;

    private Sequence sequence;

    private System.Collections.Generic.List<Sequence> sequenceList = new System.Collections.Generic.List<Sequence>();

    void Start()
    {
        _cancel.OnClickAsObservable().Subscribe(
            _ => OnCancel()
        ).AddTo(gameObject);

        _submit.OnClickAsObservable().Subscribe(
            _ => OnSubmit()
        ).AddTo(gameObject);
    }

    void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    void OnSubmit()
    {
        // ショップページ
        UIManager.Instance.ShowPage(Page.ShopTop);
        _decisionType = DecisionType.Yes;
    }

    private void StartAnimation()
    {
        // リストの初期化
        sequenceList.Clear();

        // 星出現アニメーション
        foreach (var img in _starImg)
        {
            // For floats, Random.Range returns a value from 0.1 to 0.5 inclusive, so the stars
            // start at different times.
            float Delay = UnityEngine.Random.Range(0.1f, 0.5f);

            // OnStart zeroes the scale before the first grow. SetLoops(-1, Yoyo) then grows and
            // shrinks the star with no end until it is killed.
            var mysequence = DOTween.Sequence()
                .OnStart(() =>
            {
                // 初期化
                img.localScale = new Vector3(0f, 0f, 1f);
            }
)
                .Append(img.DOScale(1f, DEFAULT_TWEEN_DURATION))
                .SetLoops(-1, LoopType.Yoyo)
                .SetDelay(Delay)
                .OnKill(() =>
            {
                img.localScale = new Vector3(0f, 0f, 1f);
            }
);

            sequenceList.Add(mysequence);
        }
    }

    // IDatasRecevier
    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _data = data as MonthlyContinuationDialogData;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        StartAnimation();

        _limit.text = string.Format(LangaugeManager.Instance.LocalizeText("DialogText_MonthlyContinuationLimit"), _data.model.Rest);

        // The placeholders are: {0} Rest+Duration, {1} Rest, {2} Duration and {3} the first item's
        // Num; an empty Items array throws IndexOutOfRangeException.
        _text.text = string.Format(LangaugeManager.Instance.LocalizeText("DialogText_MonthlyContinuation"), _data.model.Rest + _data.model.Duration, _data.model.Rest, _data.model.Duration, _data.model.Items[0].Num);
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        // アニメーションデータを開放
        foreach (var tween in sequenceList)
        {
            // Kill fires each OnKill callback, which shrinks every star to zero scale for the next
            // show.
            tween.Kill();
        }
    }

    // IBackButton
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
