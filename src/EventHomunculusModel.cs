/*
 * Describes one opponent setup: an AI battle id, a turn-of-speed value, and three image paths
 * covering a general image, the enemy image and the enemy name image.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHomunculusModel
{
    [DataMember(Name = "ai_battle_id")]
    public int AiBattleId;
    [DataMember(Name = "turn_of_speed")]
    public int TurnOfSpeed;
    [DataMember(Name = "image_path")]
    public string ImagePath;
    [DataMember(Name = "enemy_img_path")]
    public string EnemyImgPath;
    [DataMember(Name = "enemy_name_img_path")]
    public string EnemyNameImgPath;
}
