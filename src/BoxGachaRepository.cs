/*
 * Response envelopes for box gacha API calls. Each extends ResponseBase and binds the JSON
 * "boxgacha" field, the first three to typed model arrays.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class BoxGachaResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "boxgacha")]
	public BoxGachaModel[] Boxgachas;
}
 
[Serializable]
public class BoxGachaDetailResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "boxgacha")]
	public BoxGachaDetailModel[] Boxgachas;
}

[Serializable]
public class BoxGachaBuyResponse : ResponseBase
{
	[System.Runtime.Serialization.DataMember(Name = "boxgacha")]
	public BoxGachaBuyModel[] Boxgachas;
}

[Serializable]
public class BoxGachaResetResponse : ResponseBase
{
	/// <summary>
	/// For a reset call the same "boxgacha" key carries a boolean instead of an array.
	/// </summary>
	[System.Runtime.Serialization.DataMember(Name = "boxgacha")]
	public bool Reset;
}
