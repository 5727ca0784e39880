/*
 * Reply body listing present box entries under key presentboxes.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class PresentBoxResponse : ResponseBase
{
    [DataMember(Name = "presentboxes")]
    public UserPresentBoxModel[] Presentboxes;
}
