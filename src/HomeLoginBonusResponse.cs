using System;
using System.Runtime.Serialization;

/// <summary>
/// ホームログインボーナスのレスポンス
/// </summary>
[Serializable]
public class HomeLoginBonusResponse : ResponseBase
{
    /// <summary>
    /// ログインボーナス配列
    /// </summary>
    [DataMember(Name = "home")]
    public UserLoginBonusModel[] home;
}
