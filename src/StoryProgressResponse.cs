/*
 * Response body carrying the player's story progress under the key story.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class StoryProgressResponse : ResponseBase
{
    [DataMember(Name = "story")]
    public UserStoryProgressModel Story;
}
