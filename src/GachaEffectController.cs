using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the draw effect: each drawn card in order, then the completion callback.
/// </summary>
public class GachaEffectController : MonoBehaviour
{
    [SerializeField]
    private CardItemBase _card;

    [SerializeField]
    private GameObject _rare;

    /// <summary>
    /// Seconds each card stays on screen.
    /// </summary>
    private const float CARD_DISPLAY_SECONDS = 1f;

    public void RunGacha(GachaEffectOrderData[] datas, bool isNormal, Action onComplete)
    {
        StartCoroutine(RunGachaTask(datas, isNormal, onComplete));
    }

    private IEnumerator RunGachaTask(GachaEffectOrderData[] datas, bool isNormal, Action onComplete)
    {
        // The rare effect shows for a draw that is not a normal one.
        _rare.SetActive(!isNormal);
        foreach (var data in datas)
        {
            _card.SetInformation(data.cardModel, CardItemBase.DisplayType.GachaResult, true);
            yield return new WaitForSeconds(CARD_DISPLAY_SECONDS);
        }
        onComplete();
    }
}
