/*
 * One chapter master row; SoloMainStoryPage lists chapters in Id order when a remaining quest
 * belongs to them.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class MasterChapterModel
{
    [DataMember(Name = "id")]
    public int Id;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "img_path")]
    public string ImgPath;
    [DataMember(Name = "sound_path")]
    public string SoundPath;
}
