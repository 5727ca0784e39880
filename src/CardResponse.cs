using System;
using System.Runtime.Serialization;

/// <summary>
/// The player's cards, the ones that can be powered up, and after a power-up the card it made.
/// </summary>
[Serializable]
public class CardResponse : ResponseBase
{
    [DataMember(Name = "cards")]
    public UserCardModel[] Cards;
    [DataMember(Name = "evolutions")]
    public EvolutionsCardModel[] Evolutions;
    [DataMember(Name = "powerup_card_id")]
    public int PowerupCardId;
}
