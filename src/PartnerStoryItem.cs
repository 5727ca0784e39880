/*
 * List entry for one partner. SetInformation caches the model, shows the partner's name and loads
 * its small image. The button opens the story list in partner mode for the cached partner id.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class PartnerStoryItem : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    [SerializeField]
    private Text _name;

    [SerializeField]
    private RawImage _charaImage;

    [SerializeField]
    private GameObject _lock;

    private UserPartnerModel _modelCache;

    void Start()
    {
        _button.OnClickAsObservable().Subscribe(_ => { SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.SoloStoryList, true, new SoloStoryListPageData() { displayType = SoloStoryListPage.DisplayType.Partner, partnerId = _modelCache.PartnerId }); })
            .AddTo(this.gameObject);
    }

    public void SetInformation(UserPartnerModel model)
    {
        // Cached so that the click handler reads the partner id current at the time of the tap.
        _modelCache = model;
        _name.text = _modelCache.GetPartnerMaster().Name;
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(_modelCache.GetPartnerMaster().ImgPath, ImageSize.S, _charaImage).Subscribe();
    }
}
