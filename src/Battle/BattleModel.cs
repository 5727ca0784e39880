/*
 * Holds one battle state as read from the server's JSON. The two players are stored as first and
 * after. PlayerData and EnemyData pick between them by comparing the first player's id with the id
 * the answer was made for. Cards are looked up by selectId across hands, energies, stock and the
 * field, or by field number in the field dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Battle
{
    /// <summary>
    /// The battle as the server sees it: both players, the field and the logs that led here.
    /// </summary>
    [Serializable]
    public class BattleModel
    {
        [DataMember(Name = "battle_id")]
        public string battleId;
        [DataMember(Name = "common")]
        public CommonModel common;
        [DataMember(Name = "first_user")]
        public PlayerData firstUser;
        [DataMember(Name = "after_user")]
        public PlayerData afterUser;
        // Keys are field ids as strings; an empty field is null.
        [DataMember(Name = "fields")]
        public Dictionary<string, CardStatus> fields;
        [DataMember(Name = "logs")]
        public List<BattleLogs> logs;
        [DataMember(Name = "log_history")]
        public List<BattleLogs> logHistory;

        [IgnoreDataMember]
        public PlayerData PlayerData { get { return common.IsFirst ? firstUser : afterUser; } }
        [IgnoreDataMember]
        public PlayerData EnemyData { get { return common.IsFirst ? afterUser : firstUser; } }
        [IgnoreDataMember]
        public bool IsCpu { get { return common.BattleType >= BattleType.CPU && common.BattleType <= BattleType.CPU_JUN_LESSON; } }

        public CardStatus GetCardStatus(long selectId)
        {
            // Searches both players' hands, energies and stock, then the field, and returns the
            // first card whose selectId matches, or null. The null check skips empty field slots.
            return new[] { firstUser, afterUser }
                .SelectMany(x => x.hands.Concat(x.energies).Concat(x.stock))
                .Concat(fields.Values)
                .FirstOrDefault(x => x != null && x.selectId == selectId);
        }

        public CardStatus GetFieldCardStatus(int fieldId)
        {
            CardStatus status;
            // Field 3 is looked up under the key "3"; a missing key leaves status null.
            fields.TryGetValue(fieldId.ToString(), out status);
            return status;
        }

        [Serializable]
        public class CommonModel
        {
            [DataMember(Name = "battle_type")]
            public BattleType BattleType;
            [DataMember(Name = "turn_number")]
            public int turnNumber;
            [DataMember(Name = "turn_user_id")]
            public long turnUserId;
            [DataMember(Name = "first_user_id")]
            public long firstUserId;
            // The user this answer was made for.
            [DataMember(Name = "self_user_id")]
            public long selfUserId;
            [DataMember(Name = "thinking_time")]
            public int thinkingTime;
            [DataMember(Name = "victory_reason")]
            public BattleVictoryReason VictoryReason;

            [IgnoreDataMember]
            public bool IsFirst { get { return firstUserId == selfUserId; } }
            [IgnoreDataMember]
            public bool IsSelfTurn { get { return turnUserId == selfUserId; } }

            public bool IsUserSelf(long userId)
            {
                return userId == selfUserId;
            }
        }
    }
}
