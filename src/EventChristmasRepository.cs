/*
 * Response envelopes for the Christmas event endpoints. Every class binds the JSON key
 * "multibattle", so the classes differ only in the model type that key is read into: lottery,
 * status, sock reward, progress, ranking or reward. Each holds a single model, not an array.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class EventChristmasLotteryResponse : ResponseBase
{
	/// <summary>
	/// The key is "multibattle" rather than an event-specific name, and the other five classes use
	/// the same key.
	/// </summary>
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventChristmasLotteryModel Lottery;
}

[Serializable]
public class EventChristmasStatusResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventChristmasStatusModel Status;
}

[Serializable]
public class EventChristmasSockRewardResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventChristmasGetSockRewardModel Reward;
}

[Serializable]
public class EventChristmasProgressResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventChristmasProgressModel Progress;
}

[Serializable]
public class EventChristmasRankingResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventChristmasRankingModel Ranking;
}

[Serializable]
public class EventChristmasRewardResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventChristmasRewardModel Reward;
}
