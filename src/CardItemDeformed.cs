/*
 * Puts a card's S-size image onto a deformed graphic; the texture is set asynchronously after
 * SetImformation is called.
 */
using UnityEngine;
using UniRx;

/// <summary>
/// A small, deformed card image.
/// </summary>
public class CardItemDeformed : MonoBehaviour
{
    [SerializeField]
    private UI_GraphicDeform _card;

    public void SetImformation(MasterCardModel model)
    {
        // The subscription is not kept, so nothing here waits for or cancels the load.
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(model.ImgPath, ImageSize.S, _card).Subscribe();
    }
}
