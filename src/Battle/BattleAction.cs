/*
 * Carries one battle log entry from the server. Every field is read from the JSON key named by its
 * DataMember attribute. Fields a command leaves out keep their defaults of 0, false or null.
 * GetMasterCard looks up the card id in the master data held by MasterDataRepository.
 */
using System;
using System.Runtime.Serialization;

namespace Battle
{
    /// <summary>
    /// What one battle log entry did; each command fills only the fields it needs.
    /// </summary>
    [Serializable]
    public class BattleAction
    {
        /// <summary>
        /// The user whose command made this entry; BattleModel.CommonModel.IsUserSelf tells the
        /// player's own moves from the enemy's.
        /// </summary>
        [DataMember(Name = "user_id")]
        public long userId;
        /// <summary>
        /// Matches CardStatus.selectId, the key that BattleModel.GetCardStatus searches by.
        /// </summary>
        [DataMember(Name = "select_id")]
        public long selectId;
        [DataMember(Name = "card_id")]
        public int cardId;
        [DataMember(Name = "card_owner_user_id")]
        public long cardOwnerUserId;
        [DataMember(Name = "target_user_id")]
        public long targetUserId;
        [DataMember(Name = "cost")]
        public int cost;
        [DataMember(Name = "power")]
        public int power;
        [DataMember(Name = "action_flg")]
        public bool ActionFlg;
        [DataMember(Name = "is_token")]
        public bool IsToken;
        [DataMember(Name = "cut_in_flg")]
        public bool CutInFlg;
        [DataMember(Name = "from")]
        public CardLocate From;
        [DataMember(Name = "to")]
        public CardLocate To;
        /// <summary>
        /// place, attacker_place and defender_place are the same keys InputCommand sends, each a
        /// FieldController.fieldNumber.
        /// </summary>
        [DataMember(Name = "place")]
        public int place;
        [DataMember(Name = "attacker_place")]
        public int attackerPlace;
        [DataMember(Name = "defender_place")]
        public int defenderPlace;
        [DataMember(Name = "damage")]
        public int damage;
        [DataMember(Name = "heal_point")]
        public int healPoint;
        [DataMember(Name = "production_id")]
        public int productionId;
        [DataMember(Name = "particle_id")]
        public int particleId;
        [DataMember(Name = "effect_id")]
        public int effectId;
        [DataMember(Name = "skill_id")]
        public int skillId;
        // Select ids of the cards that may be chosen.
        [DataMember(Name = "selects")]
        public long[] selects;
        [DataMember(Name = "cue_name")]
        public string cueName;
        [DataMember(Name = "cue_sheet")]
        public string cueSheet;
        [DataMember(Name = "parameter")]
        public string parameter;
        [DataMember(Name = "before")]
        public int before;
        [DataMember(Name = "after")]
        public int after;
        [DataMember(Name = "wait_seconds")]
        public float waitSeconds;
        [DataMember(Name = "tutorial_dialog")]
        public string tutorialDialog;
        [DataMember(Name = "target_type")]
        public string targetType;
        [DataMember(Name = "target_name")]
        public string targetName;
        [DataMember(Name = "message")]
        public string message;

        /// <summary>
        /// Null when cardId is not in the card master (a face-down card).
        /// </summary>
        public MasterCardModel GetMasterCard()
        {
            // A linear search over all master cards in which the first match wins.
            return Array.Find(SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards, x => x.CardId == cardId);
        }
    }
}
