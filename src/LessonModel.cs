/*
 * One lesson as served, mapped from snake_case JSON keys. Its reward is named by the ItemType and
 * ItemId pair together, and its progress by the Status code.
 */
using System;
using System.Runtime.Serialization;

/// <summary>
/// A lesson and its reward; Status 0 locked, 2 cleared.
/// </summary>
[Serializable]
public class LessonModel
{
    [DataMember(Name = "lesson_id")]
    public int LessonId;
    [DataMember(Name = "title")]
    public string Title;
    [DataMember(Name = "description")]
    public string Description;
    [DataMember(Name = "thumbnail_img_path")]
    public string ThumbnailImgPath;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "status")]
    public int Status;
}
