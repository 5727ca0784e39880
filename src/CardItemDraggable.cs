/*
 * Lets a card be dragged out of a scrolling list as a floating copy while ordinary drags still
 * scroll the list. Pointer down stores the press, and begin drag checks the swipe direction and
 * length against _openDisplayType to decide between starting a card drag and handing the gesture
 * to _parentScroll. Once a drag starts, the copy follows the pointer until pointer up or end drag
 * destroys it. Tapping opens the card detail dialog, whose callback passes the chosen card to the
 * parent DeckEditPage.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;


public class CardItemDraggable : CardItemScrollable, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[SerializeField]
	private OpenDisplayType _openDisplayType;
	[SerializeField]
	private GameObject _parent;
	[SerializeField]
	private GameObject _droppableItemProto;
	/// <summary>
	/// Static, so every instance shares one floating copy and one source reference, and a new drag
	/// replaces them for all cards.
	/// </summary>
	public static GameObject droppableItem;
	public static GameObject droppableItemBase;

	public enum OpenDisplayType
	{
		DeckEditIn,
		DeckEditOut,
		Powerup,
		None
	}

	/// <summary>
	/// Overrides the base Start without calling it, so only the click subscription is made here and
	/// drag events arrive through the interface handlers below.
	/// </summary>
	protected override void Start ()
	{
		_button.OnClickAsObservable ().Subscribe (_ => {
			this.OnPointerClick ();
		}).AddTo (this.gameObject);
	}

	private const double LONG_PRESS_DCISION_TIME = 0.1;
	private PointerEventData _upDragPointerEventData;

	void IPointerDownHandler.OnPointerDown (PointerEventData eventData)
	{
		this._upDragPointerEventData = eventData;
	}


	void IPointerUpHandler.OnPointerUp (PointerEventData eventData)
	{
		// Clears the stored press only for the same pointer, so a second finger's release leaves
		// the first press in place.
		if (this._upDragPointerEventData != null && this._upDragPointerEventData.pointerId == eventData.pointerId) {
			this._upDragPointerEventData = null;
		}
		EndDrag (eventData);
	}


	PointerEventData _pointerEventData;
	[SerializeField]
	private float _upBasedBeginDragDegree = 60f;
	[SerializeField]
	private float _upBasedBeginDragDistance = 10f;


	void IBeginDragHandler.OnBeginDrag (PointerEventData eventData)
	{
		_button.enabled = false;
		if (_parentScroll != null) {
			_parentScroll.OnBeginDrag (eventData);
		}

		// Direction is judged from the stored press. Example: press at (100,100) and now at
		// (100,120) gives delta (0,20), cos 1 and 0 degrees, with squared length 400 > 100, so
		// DeckEditIn starts a drag.
		var delta = this._upDragPointerEventData.position - this._upDragPointerEventData.pressPosition;

		var sqrMag = delta.sqrMagnitude;
		var cos = Vector2.Dot (delta.normalized, Vector2.up);

		var degree = Mathf.Acos (cos) * Mathf.Rad2Deg;
		switch (this._openDisplayType) {
		case OpenDisplayType.DeckEditIn:
			if (degree < this._upBasedBeginDragDegree && sqrMag > this._upBasedBeginDragDistance * this._upBasedBeginDragDistance) {
				StartDrag (this._upDragPointerEventData);
			}
			break;
		case OpenDisplayType.DeckEditOut:
			// DeckEditOut needs more than 120 degrees from straight up, which is a mostly downward
			// swipe: delta (0,-20) gives 180 degrees and starts a drag.
			if (degree > this._upBasedBeginDragDegree * 2 && sqrMag > this._upBasedBeginDragDistance * this._upBasedBeginDragDistance) {
				StartDrag (this._upDragPointerEventData);
			}
			break;
		default:
			if (degree < this._upBasedBeginDragDegree && sqrMag > this._upBasedBeginDragDistance * this._upBasedBeginDragDistance) {
				StartDrag (this._upDragPointerEventData);
			}
			break;
		}
	}


	void IDragHandler.OnDrag (PointerEventData eventData)
	{
		var ret = UpdateDrag (eventData);
		if (!ret) {
			if (_parentScroll != null)
				_parentScroll.OnDrag (eventData);
		}
	}


	void IEndDragHandler.OnEndDrag (PointerEventData eventData)
	{
		_button.enabled = true;
		if (_pointerEventData != null) {
			EndDrag (eventData);
		}
		if (_parentScroll != null) {
			_parentScroll.OnEndDrag (eventData);
		}
	}


	private void StartDrag (PointerEventData eventData)
	{
		// This is recorded before the selection check, so in Powerup mode the pointer counts as
		// dragging even when no copy is created.
		_pointerEventData = eventData;

		if (_openDisplayType != OpenDisplayType.Powerup) {
			
			SetDisplay (false, SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.LeaderCardId);
		} else {
			if (evolutionsModel.isSelected) {
				return;
			}
			_parent.GetComponent<CardPowerupPage> ().CardItemBaseIndex = evolutionsModelIndex;
		}

		droppableItemBase = gameObject;
		droppableItem = Instantiate (_droppableItemProto, _droppableItemProto.transform.parent) as GameObject;
		droppableItem.transform.position = transform.position;
		if (_openDisplayType != OpenDisplayType.Powerup) {
			droppableItem.GetComponent<CardItemBase>().SetInformation (userModel, DisplayType.DeckEditDroppable, SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.LeaderCardId);
		} else {
			droppableItem.GetComponent<CardItemBase>().SetInformation (evolutionsModel, DisplayType.CardPowerupDroppable);
		}

		droppableItem.SetActive (true);
	}


	private bool UpdateDrag (PointerEventData eventData)
	{

		if (_pointerEventData == null || _pointerEventData.pointerId != eventData.pointerId) {
			return false;
		}

		Vector3 position = Vector2.zero;
		// Projects the screen point onto this card's RectTransform plane using the main camera, so
		// the copy stays on the card's plane.
		RectTransformUtility.ScreenPointToWorldPointInRectangle (GetComponent<RectTransform> (), eventData.position, Camera.main, out position);

		if (droppableItem != null) {
			droppableItem.transform.position = position;
		}
		return true;
	}


	private void EndDrag (PointerEventData eventData)
	{
		// Both pointer up and end drag call this, and clearing _pointerEventData below makes the
		// second call return here.
		if (_pointerEventData == null || _pointerEventData.pointerId != eventData.pointerId) {
			return;
		}

		if (_openDisplayType != OpenDisplayType.Powerup) {
			SetDisplay (true, SingletonMonoBehaviour<UserDataRepository>.Instance.editingDeck.LeaderCardId);
		}

		DestroyImmediate (droppableItem);
		_pointerEventData = null;
	}


	protected override void SetDisplay (bool enable, int leaderCardId)
	{
		// Hides the source card only when it is the last copy. Example: with Num 3 the card stays
		// shown while its copy is dragged.
		if (enable == false && userModel.Num == 1) {
			base.SetDisplay (false, leaderCardId);
		} else {
			base.SetDisplay (true, leaderCardId);
		}
	}


	protected override void OnPointerClick ()
	{
		SingletonMonoBehaviour<UIManager>.Instance.ShowDialog (Dialog.CardDetail, new CardDetailDialogData (){
			displayType = this._displayTypeCache,
			cardMaster = masterModel,
			openDisplayType = _openDisplayType,
			callback = cardId => {
				// Only the two deck-edit types act on the chosen card id, so Powerup and None
				// ignore the callback.
				switch (_openDisplayType) {
					case OpenDisplayType.DeckEditIn:
						_parent.GetComponent<DeckEditPage>().OnDropDeck(cardId);
						break;
					case OpenDisplayType.DeckEditOut:
						_parent.GetComponent<DeckEditPage>().OnDropList(cardId);
						break;
				}
			}
		}, false);
	}

	private void OnDisable()
	{
		// Because the copy is static, disabling any draggable card removes the current floating
		// copy.
		if (droppableItem != null) {
			DestroyImmediate (droppableItem);
		}
	}
}
