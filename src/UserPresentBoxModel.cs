using System;
using System.Runtime.Serialization;

/// <summary>
/// A present; State 1 is unreceived. The times are unix seconds.
/// </summary>
[Serializable]
public class UserPresentBoxModel : UserItemModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "state")]
    public int State;
    [DataMember(Name = "text")]
    public string Text;
    [DataMember(Name = "receipt_dt")]
    public uint ReceiptDt;
    [DataMember(Name = "updated_at")]
    public uint UpdatedAt;
}
