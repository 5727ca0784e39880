/*
 * Holds one box gacha entry's data and works out how many of its required item the player
 * currently owns. GetUserItemNum reads the UserDataRepository singleton, so that repository must
 * be loaded before it is called.
 */
using System.Linq;
using System.Runtime.Serialization;

[System.Serializable]
public class BoxGachaModel
{
    [DataMember(Name = "set_item_id")]
    public int SetItemId;
    [DataMember(Name = "icon_image_path")]
    public string IconImaPath;
    [DataMember(Name = "cutin_image_path")]
    public string CutinImaPath;
    [DataMember(Name = "name")]
    public string Name;
    [DataMember(Name = "item_type")]
    public int ItemType;
    [DataMember(Name = "item_id")]
    public int ItemId;
    [DataMember(Name = "num")]
    public int Num;
    [DataMember(Name = "end_date")]
    public string EndDate;
    /// <summary>
    /// 必要なアイテムの所持数を取得する
    /// </summary>
    /// <returns>所持している数</returns>
    public int GetUserItemNum()
    {
        var userItemNum = 0;
        // ItemType 1 is looked up by ItemId in the user's item list. Every other ItemType is
        // matched against a currency's Type, and ItemId is ignored; e.g. ItemType 3 returns the
        // Num of the first currency whose Type is 3.
        if (this.ItemType == 1)
        {
            var userItem = SingletonMonoBehaviour<UserDataRepository>.Instance.items.FirstOrDefault(x => x.ItemId == ItemId);
            // A missing entry counts as zero rather than failing, and if several entries match,
            // only the first one's Num is used.
            userItemNum = userItem == null ? 0 : userItem.Num;
        }
        else
        {
            var userItem = SingletonMonoBehaviour<UserDataRepository>.Instance.currencies.FirstOrDefault(x => x.Type == ItemType);
            userItemNum = userItem == null ? 0 : userItem.Num;
        }
        return userItemNum;
    }
}
