using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a god-rank place as digit sprites, one child image per digit from the left.
/// </summary>
public class RankNumberItem : MonoBehaviour
{
    [SerializeField] private FixedSpriteDictionary _rankNumberlist;
    [SerializeField] private Image[] _numbers;

    public void Clear()
    {
        foreach (var image in _numbers)
        {
            image.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Digits beyond the image count are left out; images after the last digit keep their state.
    /// </summary>
    public void Draw(int rank)
    {
        var digits = rank.ToString();
        for (int i = 0; i < digits.Length && i < _numbers.Length; i++)
        {
            _numbers[i].sprite = _rankNumberlist.GetSprite(digits[i] - '0');
            _numbers[i].gameObject.SetActive(true);
        }
    }
}
