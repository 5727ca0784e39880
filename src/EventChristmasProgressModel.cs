/*
 * Pairs a toy count with an array of progress master entries, whose type takes every field of
 * EventHalloweenProgressMasterModel and adds none.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventChristmasProgressModel
{
    [DataMember(Name = "toy")]
    public int Toy;
    [DataMember(Name = "master")]
    public EventChristmasProgressMasterModel[] Master;
} 

[System.Serializable]
public class EventChristmasProgressMasterModel : EventHalloweenProgressMasterModel
{
}
