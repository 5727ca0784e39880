using System;
using System.Runtime.Serialization;

/// <summary>
/// ホーム石情報取得のレスポンス
/// </summary>
[Serializable]
public class HomeStonePopResponse : ResponseBase
{
    /// <summary>
    /// 魔法石
    /// </summary>
    [DataMember(Name = "home")]
    public UserStonePopModel home;
}
