/*
 * Asset holding one language's strings by key, along with which language it serves.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/LocalizeStringDictionary", fileName = "LocalizeStringDictionary")]
public class LocalizeStringDictionary : ScriptableObject
{
    [SerializeField] LangaugeManager.Langauge _langauge;
    [SerializeField] StringStringDictionary _localizationStrings;

    public LangaugeManager.Langauge GetLangauge()
    {
        return _langauge;
    }

    public string GetString(string key)
    {
        // An unknown key gives an empty string instead of an exception.
        return _localizationStrings.ContainsKey(key) ? _localizationStrings[key] : string.Empty;
    }
}
