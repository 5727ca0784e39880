using MessagePack;
using System;
using System.Runtime.Serialization;
using Utf8Json;

/// <summary>
/// Shared item fields. LoginBonusModel inherits them, so changing a DataMember name here changes
/// the login bonus payload too.
/// </summary>
[Serializable]
public class UserItemModel {
    /// <summary>
    /// アイテムタイプ
    /// 2:経験値,4:ゴールド,6:エーテル,12:バトルポイント
    /// </summary>
    [DataMember(Name = "item_type")]
    public int ItemType;

    /// <summary>
    /// アイテムID
    /// </summary>
    [DataMember(Name = "item_id")]
    public int ItemId;

    /// <summary>
    /// アイテム数
    /// </summary>
    [DataMember(Name = "num")]
    public int Num;

    /// <summary>
    /// アイテム名
    /// </summary>
    [DataMember(Name = "item_name")]
    public string ItemName;
}
