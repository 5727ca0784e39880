using System;
using System.Runtime.Serialization;

namespace Battle
{
    /// <summary>
    /// One entry of the battle log: the BattleCommand number and what it did.
    /// </summary>
    [Serializable]
    public class BattleLogs
    {
        [DataMember(Name = "action")]
        public int action;
        [DataMember(Name = "text")]
        public BattleAction text;
    }
}
