/*
 * One player's side of a battle as the server sends it, with each field read from the JSON key it
 * names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Battle
{
    /// <summary>
    /// One side of the battle as the server holds it.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        [DataMember(Name = "hp")]
        public int hp;
        [DataMember(Name = "max_hp")]
        public int maxHP;
        [DataMember(Name = "hands")]
        public List<CardStatus> hands;
        [DataMember(Name = "energies")]
        public List<CardStatus> energies;
        [DataMember(Name = "stock")]
        public List<CardStatus> stock;
        [DataMember(Name = "partner_path")]
        public string partnerPath;
        [DataMember(Name = "sleeve_path")]
        public string sleevePath;
        [DataMember(Name = "voice_path")]
        public string voicePath;

        /// <summary>
        /// Counts every card in energies, so that list must be non-null once the data has been
        /// read.
        /// </summary>
        [IgnoreDataMember]
        public int AvailableEnergyCount { get { return energies.Count; } }
    }
}
