using System;
using System.Runtime.Serialization;

/// <summary>
/// One tutorial window page; WindowType is "1" to "3" or another window number as text.
/// </summary>
[Serializable]
public class MasterTutorialTextModel
{
    [DataMember(Name = "tutorial_key")]
    public string TutorialKey;
    [DataMember(Name = "window_type")]
    public string WindowType;
    [DataMember(Name = "title")]
    public string Title;
    [DataMember(Name = "description_main")]
    public string DescriptionMain;
    [DataMember(Name = "description_sub")]
    public string DescriptionSub;
    [DataMember(Name = "image_path")]
    public string ImagePath;
}
