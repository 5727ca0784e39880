using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// Card master row; the trigger skill is looked up in the skill master.
/// </summary>
[Serializable]
public class MasterCardModel
{
    [DataMember(Name = "card_id")]
    public int CardId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "ruby")]
    public string Ruby;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "element")]
    public int Element;
    [DataMember(Name = "race")]
    public int Race;
    [DataMember(Name = "cost")]
    public int Cost;
    [DataMember(Name = "power")]
    public int Power;
    [DataMember(Name = "rarity")]
    public int Rarity;
    [DataMember(Name = "level")]
    public int Level;
    [DataMember(Name = "trigger_skill_id")]
    public int TriggerSkillId;

    /// <summary>
    /// Null when the card has no trigger skill.
    /// </summary>
    public MasterSkillModel GetMasterTriggerSkill()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterSkills.FirstOrDefault(x => x.SkillId == TriggerSkillId);
    }
}
