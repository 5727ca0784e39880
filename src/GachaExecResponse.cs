/*
 * Reply body listing gacha results under the JSON key gachas.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class GachaExecResponse : ResponseBase
{
    [DataMember(Name = "gachas")]
    public UserGachaResultModel[] Gachas;
}
