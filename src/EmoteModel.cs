using MessagePack;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Utf8Json;

[Serializable]
public class EmoteModel {
    /// <summary>
    /// エモートID
    /// </summary>
    [DataMember(Name = "emote_id")]
    public int EmoteId;

    /// <summary>
    /// 設定スロット
    /// </summary>
    [DataMember(Name = "slot")]
    public int Slot;

    /// <summary>
    /// Uses the first master emote, in master order, whose id equals EmoteId. It throws if
    /// none matches.
    /// </summary>
    public string GetImagePath() {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(it => it.EmoteId == EmoteId).ImgPath;
    }

    /// <summary>
    /// A voice counts as present only when the Voice string is neither null nor empty.
    /// </summary>
    public bool IsVoice() {
        return !string.IsNullOrEmpty(SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(it => it.EmoteId == EmoteId).Voice);
    }

    public string GetVoicePath() {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.FirstOrDefault(it => it.EmoteId == EmoteId).Voice;
    }
}
