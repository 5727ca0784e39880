/*
 * Reply body holding one gacha's content under the key gachas.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class GachaDetailResponse : ResponseBase
{
    [DataMember(Name = "gachas")]
    public UserGachaContentModel Gachas;
}
