/*
 * Reply body listing the user's currencies and items, from JSON keys.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class CurrencyResponse : ResponseBase
{
    [DataMember(Name = "currencies")]
    public UserCurrencyModel[] Currencies;
    [DataMember(Name = "items")]
    public UserItemModel[] Items;
}
