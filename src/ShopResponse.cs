/*
 * Reply body listing the shops under the JSON key shops.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class ShopResponse : ResponseBase
{
    [DataMember(Name = "shops")]
    public UserShopModel[] Shops;
}
