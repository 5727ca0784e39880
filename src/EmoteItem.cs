/*
 * An emote tile that either plays its voice on tap or can be dragged out as a floating copy, with
 * other drags passed to _parentScroll. OnSetInfo fills it from the parent's emote deck and
 * OnRefreshElement fills it from the parent's emote list; both look up the master emote by id.
 * Begin drag checks the stored press against _openDisplayType. StartDrag then creates the shared
 * copy, UpdateDrag moves it and EndDrag destroys it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using DG.Tweening;

public class EmoteItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[SerializeField]
	private SoloEmotePage _parent;
	[SerializeField]
	private OpenDisplayType _openDisplayType;
	[SerializeField]
	private ScrollRect _parentScroll;

	[SerializeField]
	private Sprite _default;

	[SerializeField]
	private Image _emoteImage;
	[SerializeField]
	private Image _voice;
	[SerializeField]
	private Button _button;

	[SerializeField]
	private GameObject _droppableItemProto;
	/// <summary>
	/// Static and shared by every emote item, so only one floating copy exists at a time.
	/// </summary>
	public static GameObject droppableItem;
	public static GameObject droppableItemBase;

	public enum OpenDisplayType
	{
        EmotoEditIn,
        EmotoEditOut
    }

	private int emoteID;
	private MasterEmoteModel masterEmote;
	private float _upBasedBeginDragDegree = 60f;
	private float _upBasedBeginDragDistance = 10f;

	// Use this for initialization
	void Start ()
	{
		this._button.OnClickAsObservable ().Subscribe (_ => {
			this.OnPointerClick ();
		}).AddTo (this.gameObject);
	}

	public void OnSetInfo (int index)
	{
		emoteID = _parent.GetEmoteDeck (index);
		masterEmote = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault (x => x.EmoteId == emoteID);
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable (masterEmote.ImgPath, ImageSize.UnSpecified, this._emoteImage).Subscribe();
		_voice.gameObject.SetActive (!string.IsNullOrEmpty (masterEmote.Voice));
		// The tap button works only for emotes that have a voice, matching the voice icon.
		_button.enabled = !string.IsNullOrEmpty (masterEmote.Voice);
	}

	public void OnRefreshElement (LayoutElementEx _element)
	{
		// Same lookup as OnSetInfo, but indexed into the emote list by the layout element's index.
		int index = _element.index;
		emoteID = _parent.GetEmoteList (index);
		masterEmote = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault (x => x.EmoteId == emoteID);
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable (masterEmote.ImgPath, ImageSize.UnSpecified, this._emoteImage).Subscribe();
		_voice.gameObject.SetActive (!string.IsNullOrEmpty (masterEmote.Voice));
		_button.enabled = !string.IsNullOrEmpty (masterEmote.Voice);
	}

	public int GetEmoteID ()
	{
		return emoteID;
	}

	private void OnPointerClick ()
	{
		if (!string.IsNullOrEmpty(masterEmote.Voice)) {
			StartCoroutine (_parent.PlayVoice (masterEmote.Voice, masterEmote.Sheet));
		}
	}

	private PointerEventData _upDragPointerEventData;

	void IPointerDownHandler.OnPointerDown (PointerEventData eventData)
	{
		this._upDragPointerEventData = eventData;
	}


	void IPointerUpHandler.OnPointerUp (PointerEventData eventData)
	{
		// Only a release from the same pointer clears the stored press.
		if (this._upDragPointerEventData != null && this._upDragPointerEventData.pointerId == eventData.pointerId) {
			this._upDragPointerEventData = null;
		}
		EndDrag (eventData);
	}

	PointerEventData _pointerEventData;

	void IBeginDragHandler.OnBeginDrag (PointerEventData eventData)
	{
		_button.enabled = false;
		if (_parentScroll != null) {
			_parentScroll.OnBeginDrag (eventData);
		}

		var delta = this._upDragPointerEventData.position - this._upDragPointerEventData.pressPosition;

		var sqrMag = delta.sqrMagnitude;
		var cos = Vector2.Dot (delta.normalized, Vector2.up);

		var degree = Mathf.Acos (cos) * Mathf.Rad2Deg;
		switch (this._openDisplayType) {
			case OpenDisplayType.EmotoEditIn:
				// EmotoEditIn accepts a mostly upward or mostly downward swipe longer than 10
				// units. Example: delta (0,-20) is 180 degrees and starts a drag, while delta
				// (15,0) is 90 degrees, starts nothing and scrolls the list.
				if (degree < this._upBasedBeginDragDegree) {
					if (sqrMag > this._upBasedBeginDragDistance * this._upBasedBeginDragDistance) {
						StartDrag (this._upDragPointerEventData);
					}
				} else if (degree > this._upBasedBeginDragDegree * 2) {
					if (sqrMag > this._upBasedBeginDragDistance * this._upBasedBeginDragDistance) {
						StartDrag (this._upDragPointerEventData);
					}
				}
				break;

			case OpenDisplayType.EmotoEditOut:
				// EmotoEditOut starts a drag on any begin drag, with no direction or distance
				// check.
				StartDrag (this._upDragPointerEventData);
				break;
		}
	}


	void IDragHandler.OnDrag (PointerEventData eventData)
	{
		var ret = UpdateDrag (eventData);
		// When this tile owns no drag for the pointer, the movement goes to the scroll view.
		if (!ret) {
			if (_parentScroll != null)
				_parentScroll.OnDrag (eventData);
		}
	}


	void IEndDragHandler.OnEndDrag (PointerEventData eventData)
	{
		// Begin drag disabled the button so that the release does not trigger a voice.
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
		_pointerEventData = eventData;

		droppableItemBase = gameObject;
		droppableItem = Instantiate (_droppableItemProto, _droppableItemProto.transform.parent) as GameObject;
		droppableItem.transform.position = transform.position;
		droppableItem.GetComponent<EmoteItemDroppable>().SetInfo (masterEmote.ImgPath);

		droppableItem.SetActive (true);
	}


	private bool UpdateDrag (PointerEventData eventData)
	{

		if (_pointerEventData == null || _pointerEventData.pointerId != eventData.pointerId) {
			return false;
		}

		Vector3 position = Vector2.zero;
		// Converts the pointer to a world point on this tile's plane using the main camera.
		RectTransformUtility.ScreenPointToWorldPointInRectangle (GetComponent<RectTransform> (), eventData.position, Camera.main, out position);

		if (droppableItem != null) {
			droppableItem.transform.position = position;
		}
		return true;
	}


	private void EndDrag (PointerEventData eventData)
	{
		// Pointer up and end drag both call this, and clearing _pointerEventData makes the second
		// call return here.
		if (_pointerEventData == null || _pointerEventData.pointerId != eventData.pointerId) {
			return;
		}

		DestroyImmediate (droppableItem);
		_pointerEventData = null;
	}

	void OnDisable ()
	{
		if (droppableItem != null) {
			DestroyImmediate (droppableItem);
		}

		// Restores the default sprite so that a reused tile does not keep its last emote image.
		_emoteImage.sprite = _default;
	}
		

}
