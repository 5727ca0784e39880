using System;
using System.Runtime.Serialization;

namespace Battle
{
    /// <summary>
    /// Answer of the battle API: the battle's state after the command.
    /// </summary>
    [Serializable]
    public class BattleResponse : ResponseBase
    {
        [DataMember(Name = "battle")]
        public BattleData battle;

        /// <summary>
        /// current: the state after the command; snapshot: the state the board is built from.
        /// </summary>
        [Serializable]
        public class BattleData
        {
            [DataMember(Name = "current")]
            public BattleModel current;
            [DataMember(Name = "snapshot")]
            public BattleModel snapshot;
        }
    }
}
