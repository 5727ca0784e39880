using System;
using System.Runtime.Serialization;

/// <summary>
/// Shops carries the store product id to purchase.
/// </summary>
[Serializable]
public class ShopBuyResponse : ResponseBase
{
    [DataMember(Name = "shops")]
    public string Shops;
}
