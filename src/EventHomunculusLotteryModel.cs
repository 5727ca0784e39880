/*
 * Holds a lottery value and two EventHomunculusModel battle setups, one read from the
 * "homunculush" key and one from "santa".
 */
using System.Runtime.Serialization;

[System.Serializable]
public class EventHomunculusLotteryModel
{
    [DataMember(Name = "lottery")]
    public int Lottery;
    [DataMember(Name = "homunculush")]
    public EventHomunculusModel Homunculus;
    [DataMember(Name = "santa")]
    public EventHomunculusModel Santa;
}
