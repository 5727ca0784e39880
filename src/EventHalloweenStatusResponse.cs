/// <summary>
/// Response body holding one status model, mapped from the "multibattle" key.
/// </summary>
[System.Serializable]
public class EventHalloweenStatusResponse : ResponseBase {
    /// <summary>
    /// The serialized key deliberately differs from the field name.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute(Name = "multibattle")]
    public EventHalloweenStatusModel Status;
}
