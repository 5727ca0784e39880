/*
 * Reply body with the user's decks and card sleeves, from matching JSON keys.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class DeckResponse : ResponseBase
{
    [DataMember(Name = "decks")]
    public UserDeckModel[] Decks;
    [DataMember(Name = "sleeves")]
    public UserCardSleeveModel[] Sleeves;
}
