/*
 * Shows the loading page's tip sprite at this element's index, which must lie within _tipsSprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipsItem : MonoBehaviour
{
    [SerializeField]
    private LoadingPage loadingPage;

    [SerializeField]
    private Image tipsImg;

    public void OnRefreshElement(LayoutElementEx _element)
    {
        tipsImg.sprite = loadingPage._tipsSprites[_element.index];
    }
}
