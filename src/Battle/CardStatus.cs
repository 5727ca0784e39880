using System;
using System.Runtime.Serialization;

namespace Battle
{
    /// <summary>
    /// A card of the battle as the server sends it in a player's hands and energies and on the fields.
    /// </summary>
    [Serializable]
    public class CardStatus
    {
        [DataMember(Name = "user_id")]
        public long userId;
        [DataMember(Name = "select_id")]
        public long selectId;
        [DataMember(Name = "card_id")]
        public int cardId;
        [DataMember(Name = "cost")]
        public int cost;
        [DataMember(Name = "power")]
        public int power;
        [DataMember(Name = "can_place")]
        public bool CanPlace;
        [DataMember(Name = "is_token")]
        public bool IsToken;

        /// <summary>
        /// Null when the card id is not in the card master.
        /// </summary>
        public MasterCardModel GetMasterCard()
        {
            return Array.Find(SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards, x => x.CardId == cardId);
        }
    }
}
