using System;
using System.Runtime.Serialization;

/// <summary>
/// 協力ランクマッチの抽選一覧を取得するレスポンス
/// </summary>
[Serializable]
public class MultiRankMatchLotteryResponse : ResponseBase
{
    /// <summary>
    /// 抽選一覧
    /// </summary>
    [DataMember(Name = "multibattle")]
    public MultiRankMatchLotteryModel Lottery;
}
