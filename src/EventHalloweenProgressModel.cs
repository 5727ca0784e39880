/*
 * Describes event progress as a choco count plus an array of master entries. Each entry gives a
 * break count, an image path, a reward item as type, id and amount, a reward status and a current
 * value.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHalloweenProgressModel
{
    [DataMember(Name = "choco")]
    public int Choco;
    [DataMember(Name = "master")]
    public EventHalloweenProgressMasterModel[] Master;
}
[System.Serializable]
public class EventHalloweenProgressMasterModel
{
    [DataMember(Name = "break_num")]
    public int BreakNum;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "num")]
    public int Num;
    [DataMember(Name = "reward_status")]
    public int RewardStatus;
    [DataMember(Name = "now")]
    public int Now;
}
