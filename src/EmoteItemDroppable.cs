/*
 * The floating emote copy created by EmoteItem; SetInfo loads the given image path into its image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class EmoteItemDroppable : MonoBehaviour
{
	[SerializeField]
	private Image _emoteImage;
	private Vector3 _defaultPosition;
	private Vector3 _defaultMousePosition;
	private 	ObservableEventTrigger _triggerCache;


	// Use this for initialization
	void Start ()
	{
		// Adds a drag trigger component to the copy when it starts.
		this.gameObject.AddComponent<ObservableDragTrigger>();
	}

	void OnEnable()
	{
		
	}


	void Update ()
	{
		
	}

	public void SetInfo (string imgPath)
	{
		SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable (imgPath, ImageSize.UnSpecified, this._emoteImage).Subscribe();
	}
}
