/*
 * Renders one lesson row from the lesson list in UserDataRepository at the given index, with its
 * title, reward icon and status marks. The info button opens the lesson dialog for the cached
 * model, and the go button runs the parent page's StartLesson coroutine for it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class LessonItem : MonoBehaviour, IScrollItem
{
	[SerializeField]
	private SoloLessonPage _parent;

	[SerializeField]
	private Text _title;

	[SerializeField]
	private Button _info;

	[SerializeField]
	private Button _go;

	[SerializeField]
	private GameObject _itemBG;

	[SerializeField]
	private Image _reward;

	[SerializeField]
	private Image _clear;

	[SerializeField]
	private Image _lock;

	private LessonModel _model;

	void Start ()
	{
		//全部元からアサインしたので大丈夫
		_info.OnClickAsObservable ().Subscribe (_ => OnInfo ()).AddTo (this.gameObject);
		_go.OnClickAsObservable ().Subscribe (_ => 
		{
			StartCoroutine (this._parent.StartLesson (this._model));
		}).AddTo (this.gameObject);
	}

	void OnInfo ()
	{
		UIManager.Instance.ShowDialog (Dialog.Lesson, new LessonDialogData
		{
			model = _model
		}, false);
	}

	public void UpdateItem (int count)
	{
		_model = UserDataRepository.Instance.lessonModel[count];
		_title.text = string.Format ("{0}", _model.Title);
		AssetLoader.Instance.SetTextureAsObservable (_reward, _model.ItemType, _model.ItemId, ImageSize.UnSpecified).Subscribe ();
		// Status drives the marks: 2 hides the background and shows the clear mark, and 0 shows
		// the lock. For example, status 1 shows the background with neither mark.
		_itemBG.SetActive (_model.Status != 2);
		_clear.gameObject.SetActive (_model.Status == 2);
		_lock.gameObject.SetActive (_model.Status == 0);
	}
}
