using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// A deck; Decks holds its card ids separated by commas, one id per copy.
/// </summary>
[Serializable]
public class UserDeckModel
{
    [DataMember(Name = "deck_id")]
    public int DeckId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "leader_card_id")]
    public int LeaderCardId;
    [DataMember(Name = "sleeve_id")]
    public int SleeveId;
    [DataMember(Name = "decks")]
    public string Decks;

    public void SetCardIdString(string decks)
    {
        Decks = decks;
    }

    /// <summary>
    /// One model per distinct card with Num copies, in order of first appearance; "5,7,5" gives
    /// card 5 with Num 2, then card 7 with Num 1.
    /// </summary>
    public UserCardModel[] GetUserCardModels()
    {
        return (Decks ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .GroupBy(int.Parse)
            .Select(x => new UserCardModel { CardId = x.Key, Num = x.Count() })
            .ToArray();
    }

    public UserCardSleeveModel GetUserCardSleeveModel()
    {
        return SingletonMonoBehaviour<UserDataRepository>.Instance.cardSleeves.First(x => x.SleeveId == SleeveId);
    }
}
