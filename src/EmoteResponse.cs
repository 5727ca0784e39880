using System;
using System.Runtime.Serialization;

/// <summary>
/// エモート一覧レスポンス
/// </summary>
[Serializable]
public class EmoteResponse : ResponseBase
{
    /// <summary>
    /// エモート一覧
    /// </summary>
    [DataMember(Name = "emote")]
    public EmoteModel[] Emotes;
}
