/*
 * Loads one banner slot of a layout. It collects, in order, the non-empty main rotating banner
 * paths of all gachas and uses the one at the element's index, so indices count only gachas that
 * have such a path.
 */
using UnityEngine.UI;
using UniRx;
using System.Linq;

public class GachaBannerElement : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField] Image img;

    public void OnRefreshElement(LayoutElementEx element)
    {
        var ary = SingletonMonoBehaviour<UserDataRepository>.Instance.gachas.Where(x => !string.IsNullOrEmpty(x.MainRotatingBannerImgPath)).Select(x => x.MainRotatingBannerImgPath).ToArray();
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(ary[element.index], ImageSize.UnSpecified, img).Subscribe();
    }

}
