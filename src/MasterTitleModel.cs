using System;
using System.Runtime.Serialization;

/// <summary>
/// Title master row; BeforeAfterFlg tells which half of a title it forms (1 first, 2 second).
/// </summary>
[Serializable]
public class MasterTitleModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "title")]
    public string Title;
    [DataMember(Name = "before_after_flg")]
    public int BeforeAfterFlg;
    [DataMember(Name = "reward_group_id")]
    public int RewardGroupId;
}
