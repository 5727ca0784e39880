/*
 * Extends UserItemModel with an item image path read from the "item_img_path" key.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventChristmasGetSockRewardModel : UserItemModel
{
    [DataMember(Name = "item_img_path")]
    public string ImgPath;
}
