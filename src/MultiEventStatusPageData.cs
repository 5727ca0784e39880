using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Assets;
using UniRx;

/// <summary>
/// マルチイベントリストページ(データ)
/// </summary>
public class MultiEventStatusPageData : ReceivableDataBase
{
	/// <summary>
	/// イベントId
	/// </summary>
	public int eventId;
	/// <summary>
	/// イベント種別
	/// </summary>
	public int eventType;
}
