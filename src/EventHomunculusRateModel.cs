/*
 * Wraps a single integer rate value read from the "rate" key.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHomunculusRateModel
{
    [DataMember(Name = "rate")]
    public int Rate;
}
