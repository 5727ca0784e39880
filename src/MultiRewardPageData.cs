/*
 * MessagePack-serializable data handed to the reward page.
 */
using MessagePack;
using UnityEngine;
using UnityEngine.UI;

// メッセージデータを受け取るクラス
// PageDataは必ずReceivablePageDataにする
[MessagePackObject]
public class MultiRewardPageData : ReceivableDataBase
{

    /// <summary>
    /// MessagePack matches fields by these numeric keys, so changing a key breaks
    /// already-serialized data.
    /// </summary>
    [Key(0)]
    //  表示タイプ
    public MultiRewardPage.DisplayType displayType;
    //　今開催してるイベントタイプ
    [Key(10)]
    public int eventId = 0;
//  タブインデックス
    [Key(30)]
    public int tabIndex = 0;
    //  画像
    [Key(40)]
    public string bannerPath;
}
