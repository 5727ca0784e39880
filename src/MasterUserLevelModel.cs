using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// User level row, sorted by TotalExp, with the reward for reaching the level.
/// </summary>
[Serializable]
public class MasterUserLevelModel
{
    [DataMember(Name = "level")]
    public int Level;
    [DataMember(Name = "total_exp")]
    public int TotalExp;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "item_name")]
    public string ItemName;
    [DataMember(Name = "num")]
    public int Num;

    /// <summary>
    /// The exp at which the level below this one starts, i.e. the start of the bar that ends at
    /// TotalExp; 0 for the first level.
    /// </summary>
    public int GetMinExp()
    {
        var below = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterUserLevels.LastOrDefault(x => x.Level < Level);
        return below != null ? below.TotalExp : 0;
    }
}
