using System;
using System.Runtime.Serialization;

/// <summary>
/// What every API response carries besides its own data: a message to show, a notification and
/// an error.
/// </summary>
[Serializable]
public class ResponseBase
{
    [DataMember(Name = "message")]
    public string Message;
    [DataMember(Name = "notifications")]
    public NotificationModel Notifications;
    [DataMember(Name = "errors")]
    public ErrorModel Errors;

    /// <summary>
    /// Code 100000 sends the player back to the title.
    /// </summary>
    [Serializable]
    public class NotificationModel
    {
        [DataMember(Name = "code")]
        public int Code;
        [DataMember(Name = "message")]
        public string Message;
    }

    /// <summary>
    /// An API error. For a battle command that needs a target (code 90000) it also names the
    /// selecting card and the cards it may choose.
    /// </summary>
    [Serializable]
    public class ErrorModel
    {
        [DataMember(Name = "code")]
        public int Code;
        [DataMember(Name = "message")]
        public string Message;
        [DataMember(Name = "select_id")]
        public long selectId;
        [DataMember(Name = "candidates")]
        public long[] candidates;
    }
}
