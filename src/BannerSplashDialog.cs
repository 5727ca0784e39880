/*
 * Shows a splash banner image with a labelled button. Pressing the button follows the banner's
 * link and then records Yes, while back records No. The banner model arrives through
 * SetReceivableData. On show, the button text is set, the image is loaded asynchronously, and the
 * layout is refitted after a frame.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BannerSplashDialogData : ReceivableDataBase
{
    public UserBannerSplashModel splashModel;
}

public class BannerSplashDialog : DialogPresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private Button _cancel;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private ContentSizeFitter _contentSizeFitter;

    private UserBannerSplashModel splashModel;

    // Use this for initialization
    void Start()
    {
        // The button held in _cancel starts the link coroutine and leads to Yes, not No.
        _cancel.OnClickAsObservable().Subscribe(_ => StartCoroutine(Link())).AddTo(this.gameObject);
    }

    private IEnumerator Link()
    {
        // Yes is recorded only after the Link enumerator for the model's link and content id has
        // finished.
        yield return Link(splashModel.Link, splashModel.ContentId);
        _decisionType = DecisionType.Yes;
    }

    IEnumerator Wait()
    {
        // The fitter is disabled until the end of the frame, then re-enabled and forced to lay out
        // vertically, so the size reflects the new label text.
        _contentSizeFitter.enabled = false;
        yield return new WaitForEndOfFrame();
        _contentSizeFitter.enabled = true;
        _contentSizeFitter.SetLayoutVertical();
    }

    void OnCancel()
    {
        _decisionType = DecisionType.No;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        var text = _cancel.GetComponentInChildren<Text>();
        text.text = splashModel.Text;

        StartCoroutine(Wait());
        // The empty Subscribe starts the image load, and the result is ignored.
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(splashModel.ImagePath, ImageSize.UnSpecified, _image).Subscribe();
    }

    void IBackButton.OnBack()
    {
        OnCancel();
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        splashModel = (data as BannerSplashDialogData).splashModel;
    }
}
