/*
 * Holds a sleeve id from the server and finds its master sleeve row, throwing if none matches.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

[Serializable]
public class UserCardSleeveModel
{
    [DataMember(Name = "sleeve_id")]
    public int SleeveId;

    public MasterCardSleeveModel GetCardSleeveMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCardSleeves.First(x => x.Id == SleeveId);
    }
}
