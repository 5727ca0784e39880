/*
 * Reply body with the gacha list, along with the user's items and currencies in the same response.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class GachaResponse : ResponseBase
{
    [DataMember(Name = "gachas")]
    public UserGachaModel[] Gachas;
    [DataMember(Name = "items")]
    public UserItemModel[] Items;
    [DataMember(Name = "currencies")]
    public UserCurrencyModel[] Currencies;
}
