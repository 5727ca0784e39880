/*
 * One partner master row: id, name and image path, from JSON keys.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterPartnerModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "img_path")]
    public string ImgPath;
}
