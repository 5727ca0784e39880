/*
 * Response envelopes for the Halloween event's progress, ranking and reward calls, each binding
 * the JSON "multibattle" key to one model.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class EventHalloweenProgressResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventHalloweenProgressModel Progress;
}

[Serializable]
public class EventHalloweenRankingResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventHalloweenRankingModel Ranking;
}

[Serializable]
public class EventHalloweenRewardResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "multibattle")]
	public EventHalloweenRewardModel Reward;
}
