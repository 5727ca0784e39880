/*
 * One partner story quest row, shaped like MasterQuestModel but tied to a partner through
 * PartnerId rather than to a chapter.
 */
using System;
using System.Runtime.Serialization;

/// <summary>
/// Partner story quest master row.
/// </summary>
[Serializable]
public class MasterPartnerQuestModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "partner_id")]
    public int PartnerId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "release_condition")]
    public string ReleaseCondition;
    [DataMember(Name = "user_img_path")]
    public string UserImgPath;
    [DataMember(Name = "enemy_img_path")]
    public string EnemyImgPath;
    [DataMember(Name = "user_name_img_path")]
    public string UserNameImgPath;
    [DataMember(Name = "enemy_name_img_path")]
    public string EnemyNameImgPath;
    /// <summary>
    /// StartAdv and EndAdv are held as the strings served; nothing here reads them.
    /// </summary>
    [DataMember(Name = "start_adv")]
    public string StartAdv;
    [DataMember(Name = "end_adv")]
    public string EndAdv;
}
