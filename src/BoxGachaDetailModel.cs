/*
 * Extends UserItemModel with an integer rest count read from "rest" and a float rate read from
 * "rate".
 */
using System.Runtime.Serialization;

[System.Serializable]
public class BoxGachaDetailModel : UserItemModel
{
    [DataMember(Name = "rest")]
    public int Rest;
    [DataMember(Name = "rate")]
    public float Rate;
}
