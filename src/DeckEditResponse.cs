using System;
using System.Runtime.Serialization;

/// <summary>
/// An auto-filled deck: its card ids and leader.
/// </summary>
[Serializable]
public class DeckEditResponse : ResponseBase
{
    [DataMember(Name = "decks")]
    public UserDeckModel Decks;
}
