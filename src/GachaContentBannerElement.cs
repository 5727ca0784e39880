/*
 * Fills one rotating banner slot of the displayed gacha with the image path at the element's index
 * and keeps that index for clicks. Only the first slot can open the sleeve detail dialog for the
 * gacha's reward item.
 */
using UnityEngine.UI;
using UniRx;

public class GachaContentBannerElement : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField] Image img;
    [UnityEngine.SerializeField] Button button;

    private int index;

    private void Start()
    {
        button.OnClickAsObservable().Subscribe(_ =>
        {
            // Other indices ignore clicks even while the button is enabled.
            if (index == 0) 
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.SleeveDetail, new SleeveDetailDialogData()
                {
                    itemId = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward.ItemId,
                    itemType = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward.ItemType
                }, false);
            }
        }).AddTo(gameObject);
    }

    public void OnRefreshElement(LayoutElementEx element)
    {
        this.index = element.index;
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward != null) 
        {
            // The button is enabled only at index 0, and only when a reward exists with a nonzero
            // item ID. Every other case disables it.
            button.enabled = (index == 0) ? (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Reward.ItemId != 0) : false;
        }
        else 
        {
            button.enabled = false;
        }
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.RotatingBannerImgPath[index], ImageSize.UnSpecified, img).Subscribe();
    }

}
