/*
 * One skill master row: its id, its timing as text, and a description.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterSkillModel
{
    [DataMember(Name = "skill_id")]
    public int SkillId;
    [DataMember(Name = "timing")]
    public string Timing;
    [DataMember(Name = "description")]
    public string Description;
}
