/*
 * Describes one point reward: the point value, the item, its count and whether it was received,
 * and reports whether its ItemType is one of four types.
 */
using MessagePack;
using System;
using System.Runtime.Serialization;
using Utf8Json;

[Serializable]
public class MultiBattleRankMatchPointRewardModel
{
    /// <summary>
    /// ポイント報酬のポイント
    /// </summary>
    [DataMember(Name = "point")]
    public int Point;

    /// <summary>
    /// アイテムタイプ
    /// 0:見た目で判断してくだされ
    /// </summary>
    [DataMember(Name = "item_type")]
    public int ItemType;

    /// <summary>
    /// アイテムID
    /// </summary>
    [DataMember(Name = "item_id")]
    public int ItemId;

    /// <summary>
    /// アイテム名
    /// </summary>
    [DataMember(Name = "item_name")]
    public string ItemName;

    /// <summary>
    /// 報酬の個数
    /// </summary>
    [DataMember(Name = "num")]
    public int Num;

    /// <summary>
    /// 受取ずみかどうか
    /// </summary>
    [DataMember(Name = "is_get")]
    public bool IsGet;

    /// <summary>
    /// True only for item types 2, 4, 6 and 12, the same set LoginBonusModel accepts; any other
    /// value, including 0, gives false.
    /// </summary>
    public bool IsEnableInfo()
    {
        switch (ItemType)
        {
            case 2:
            case 4:
            case 6:
            case 12:
                return true;
        }
        return false;
    }
}
