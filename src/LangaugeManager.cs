using System.IO;
using UnityEngine;

/// <summary>
/// Texts by key for the chosen language. Each language's table is a LocalizeStringDictionary
/// stored as StreamingAssets/LocalizeStringDictionary_{Langauge}.json.
/// </summary>
public class LangaugeManager : SingletonMonoBehaviour<LangaugeManager>
{
    public enum Langauge
    {
        Japanese,
    }

    [SerializeField]
    private Langauge _langauge;

    private LocalizeStringDictionary _dictionary;

    /// <summary>
    /// A key missing from the table gives an empty string.
    /// </summary>
    public string LocalizeText(string key)
    {
        if (_dictionary == null)
        {
            var path = Path.Combine(Application.streamingAssetsPath, "LocalizeStringDictionary_" + _langauge + ".json");
            _dictionary = JsonUtility.FromJson<LocalizeStringDictionary>(File.ReadAllText(path));
        }
        return _dictionary.GetString(key);
    }
}
