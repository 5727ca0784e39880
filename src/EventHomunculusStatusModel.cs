/*
 * Holds three integer counters for the event status: self, total and point.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHomunculusStatusModel
{
    [DataMember(Name = "self")]
    public int Self;
    [DataMember(Name = "total")]
    public int Total;
    [DataMember(Name = "point")]
    public int Point;
}
