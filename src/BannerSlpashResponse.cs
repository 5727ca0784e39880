using System;
using System.Runtime.Serialization;

/// <summary>
/// バナー一覧を取得するレスポンス
/// </summary>
[Serializable]
public class BannerSlpashResponse : ResponseBase
{
    /// <summary>
    /// バナー一覧
    /// </summary>
    [DataMember(Name = "banner")]
    public UserBannerSplashModel[] Banner;
}
