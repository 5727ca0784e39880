/*
 * One costume master row. PartnerId ties it to a partner, and SoloPartnerPage lists a partner's
 * costumes by matching that value.
 */
using System;
using System.Runtime.Serialization;

/// <summary>
/// Partner costume master row.
/// </summary>
[Serializable]
public class MasterCostumeModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "partner_id")]
    public int PartnerId;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "live2d_path")]
    public string Live2dPath;
}
