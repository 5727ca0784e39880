/*
 * The answer to authentication. On top of ResponseBase it carries the auth record, partner
 * costumes, currencies, common data and a timestamp, each read from the JSON key its DataMember
 * names.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class AuthResponse : ResponseBase
{
    [DataMember(Name = "auth")]
    public UserAuthModel Auth;
    [DataMember(Name = "partnercostumes")]
    public UserCostumeModel[] PartnerCostumes;
    [DataMember(Name = "currencies")]
    public UserCurrencyModel[] Currencies;
    [DataMember(Name = "commons")]
    public UserCommonModel Commons;
    [DataMember(Name = "timestamp")]
    public long Timestamp;
}
