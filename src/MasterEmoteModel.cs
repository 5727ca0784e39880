using System;
using System.Runtime.Serialization;
/// <summary>
/// エモートマスターデータモデル
/// </summary>
[Serializable]
public class MasterEmoteModel
{
    /// <summary>
    /// エモートID
    /// </summary>
    [DataMember(Name = "emote_id")]
    public int EmoteId;

    /// <summary>
    /// 画像Path
    /// </summary>
    [DataMember(Name = "img_path")]
    public string ImgPath;

    /// <summary>
    /// シート画像
    /// </summary>
    [DataMember(Name = "sheet")]
    public string Sheet;

    /// <summary>
    /// ボイス
    /// </summary>
    [DataMember(Name = "voice")]
    public string Voice;

    /// <summary>
    /// A null or empty Voice both mean no voice, so a missing "voice" key and an empty string
    /// behave alike.
    /// </summary>
    public bool IsVoice(){
        return !string.IsNullOrEmpty(Voice);
    }
}
