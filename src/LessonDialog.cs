/*
 * Shows a lesson's title, description and banner image in a dialog, and hides it through UIManager
 * from either the Cancel button or the back button. SetReceivableData must run before OnShowStart,
 * because showing reads the stored model.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System;
using Common;
using UniRx;
using UniRx.Triggers;

public class LessonDialog : DialogPresenter, IDataReceiver, IBackButton
{
    [SerializeField]
    Text _title;

    [SerializeField]
    Text _content;

    [SerializeField]
    Image _banner;

    [SerializeField]
    Button _cancel;

    LessonModel _model;

    void Start()
    {
        // AddTo(gameObject) disposes this click subscription when the dialog's GameObject is
        // destroyed.
        _cancel.OnClickAsObservable().Subscribe(
            _ => OnCancel()
        ).AddTo(gameObject);
    }

    void OnCancel()
    {
        UIManager.Instance.HideDialog();
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        _title.text = _model.Title;
        _content.text = _model.Description;
        AssetLoader.Instance.SetTextureAsObservable(_model.ThumbnailImgPath, ImageSize.UnSpecified, _banner).Subscribe();
    }

    // IDatasRecevier
    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        // If data is not a LessonDialogData, the as cast yields null and reading model throws
        // NullReferenceException.
        _model = (data as LessonDialogData).model;
    }

    // IBackButton
    void IBackButton.OnBack()
    {
        OnCancel();
    }
}
