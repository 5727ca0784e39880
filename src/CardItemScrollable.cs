/*
 * Lets a card item sit inside a ScrollRect. Clicks open a page or a dialog, and drag and scroll
 * events from the base trigger are passed on to _parentScroll.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;

public class CardItemScrollable : CardItemBase
{
    [SerializeField]
    protected ScrollRect _parentScroll;
    [SerializeField]
    protected Button _button;
    /// <summary>
    /// While this is true, the drag and scroll forwarding below is turned off.
    /// </summary>
    protected bool _draging = false;

    protected override void Start()
    {
        base.Start();

        this._button.OnClickAsObservable().Subscribe(_ =>
        {
            this.OnPointerClick();
        }).AddTo(this.gameObject);

        this._trigger.OnBeginDragAsObservable().Where(_ => {
            return _draging == false && _parentScroll != null;
        }).Subscribe(x =>
        {
            // The button stays disabled for the whole drag, so releasing after a scroll does not
            // count as a click.
            this._button.enabled = false;
            this._parentScroll.OnBeginDrag(x);
        });

        this._trigger.OnDragAsObservable().Where(_ => {
            return _draging == false && _parentScroll != null;
        }).Subscribe(x =>
        {
            this._parentScroll.OnDrag(x);
        });

        this._trigger.OnEndDragAsObservable().Where(_ => {
            return _draging == false && _parentScroll != null;
        }).Subscribe(x =>
        {
            this._button.enabled = true;
            this._parentScroll.OnEndDrag(x);
        });

        this._trigger.OnScrollAsObservable().Where(_ => {
            return _draging == false && _parentScroll != null;
        }).Subscribe(x =>
        {
            this._parentScroll.OnScroll(x);
        });
    }

    protected virtual void OnPointerClick ()
    {
        if (_displayTypeCache == DisplayType.CardPowerupList) {
            // The count is lowered by one before the powerup page opens with this model.
            this.evolutionsModel.Num--;
            SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.CardPowerup, true, new CardCardPowerupPageData () {eCardModel = this.evolutionsModel});
        }
        else {
            // Every other display type opens the card detail dialog for the master card.
            SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.CardDetail, new CardDetailDialogData () {displayType = this._displayTypeCache, cardMaster = masterModel}, false);
        }
    }
}
