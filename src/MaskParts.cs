/*
 * Fades the mask image out over 0.5 seconds on the first page change, then deactivates it after
 * the same delay. The handler unsubscribes itself so this happens once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MaskParts : PartsPresenter
{
    [SerializeField]
    Image _mask;

    void Start()
    {
        UIManager.Instance.pageChanged += OnPageChanged;
    }

    void OnPageChanged(PagePresenter page)
    {
        UIManager.Instance.pageChanged -= OnPageChanged;
        _mask.CrossFadeAlpha(0f, 0.5f, false);
        DOVirtual.DelayedCall(0.5f, () => _mask.gameObject.SetActive(false));
    }
}
