/*
 * Response binding the JSON "story" key to a story battle result.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class StoryBattleResultResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "story")]
	public UserStoryBattleResultModel BattleResult;
}
