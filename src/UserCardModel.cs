using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// Copies of one card, owned or in a deck.
/// </summary>
[Serializable]
public class UserCardModel
{
    [DataMember(Name = "card_id")]
    public int CardId;
    [DataMember(Name = "num")]
    public int Num;

    public MasterCardModel GetCardMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.First(x => x.CardId == CardId);
    }
}
