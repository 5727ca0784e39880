/*
 * One reward entry from the server: its type and id, a display name, and how many there are.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UserRewardItem
{
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "item_name")]
    public string ItemName;
    [DataMember(Name = "item_num")]
    public int ItemNum;
}
