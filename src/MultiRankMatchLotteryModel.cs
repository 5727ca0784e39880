/*
 * Wraps a single AI id read from the "ai_id" key.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class MultiRankMatchLotteryModel
{
    [DataMember(Name = "ai_id")]
    public int AiId;
}
