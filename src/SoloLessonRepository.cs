/*
 * Response envelopes for solo lessons, binding the JSON "lesson" key to a lesson list or one
 * result.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class LessonResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "lesson")]
	public LessonModel[] Lesson;
}

[Serializable]
public class LessonResultResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "lesson")]
	public LessonResultModel Lesson;
}
