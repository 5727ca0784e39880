using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// A partner of the player; Status 1 means unlocked.
/// </summary>
[Serializable]
public class UserPartnerModel
{
    [DataMember(Name = "partner_id")]
    public int PartnerId;
    [DataMember(Name = "status")]
    public int Status;

    public MasterPartnerModel GetPartnerMaster()
    {
        return SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartners.First(x => x.Id == PartnerId);
    }
}
