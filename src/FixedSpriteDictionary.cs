/*
 * Inspector-edited asset that maps integer keys to sprites. GetSprite returns whatever TryGetValue
 * leaves in the out value.
 */
using UnityEngine;

/// <summary>
/// マスターで決められているKey-Valueデータ
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObject/FixedSpriteDictionary", fileName = "FixedSpriteDictionary")]
public class FixedSpriteDictionary : ScriptableObject
{
    [SerializeField] IntSpriteDictionary _sprites;

    public Sprite GetSprite(int key)
    {
        Sprite dest;
        _sprites.TryGetValue(key, out dest);
        return dest;
    }
}
