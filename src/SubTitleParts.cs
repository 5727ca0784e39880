/*
 * On every page change, places and fills the subtitle. Pages implementing IUpperSubTitleParts put
 * it at local y 371, and ILowerSubTitleParts pages put it at y 332; the x position is kept. Any
 * other page hides it.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SubTitleParts : PartsPresenter {
  const float UPPER_Y_VALUE = 371f;
  const float LOWER_Y_VALUE = 332f;

  [SerializeField]
  RectTransform _rect;
  [SerializeField]
  Text _title;

  void Start() {
    UIManager.Instance.pageChanged += OnPageChanged;
  }

  void OnPageChanged(PagePresenter page) {
    // The upper interface is tested first, so a page implementing both gets the upper position.
    if (page is IUpperSubTitleParts) {
      _rect.localPosition = new Vector2(_rect.localPosition.x, UPPER_Y_VALUE);
      _title.text = (page as IUpperSubTitleParts).GetSubTitle();
      gameObject.SetActive(true);
    } else if (page is ILowerSubTitleParts) {
      _rect.localPosition = new Vector2(_rect.localPosition.x, LOWER_Y_VALUE);
      _title.text = (page as ILowerSubTitleParts).GetSubTitle();
      gameObject.SetActive(true);
    } else {
      // Hiding leaves the previous subtitle text in place.
      gameObject.SetActive(false);
    }
  }
}
