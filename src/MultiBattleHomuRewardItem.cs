/*
 * Defines point reward entries. HomuRewardItem and HomuNextReward read the same six keys but
 * expose them under different field names: ItemNum versus Num, ItemName versus Text, and EventID
 * versus EventId. HalloweenRewardItem reuses HomuRewardItem without adding fields.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class HomuRewardItem
{
    [DataMember(Name = "event_id")]
    public int EventID;
    [DataMember(Name = "point")]
    public int Point;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "num")]
    public int ItemNum;
    [DataMember(Name = "text")]
    public string ItemName;
}
[System.Serializable]
public class HomuNextReward
{
    [DataMember(Name = "event_id")]
    public int EventId;
    [DataMember(Name = "point")]
    public int Point;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "num")]
    public int Num;
    [DataMember(Name = "text")]
    public string Text;
}
[System.Serializable]
public class HalloweenRewardItem : HomuRewardItem
{
}
