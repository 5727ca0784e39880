/*
 * Data handed to a tutorial window page: two keys, an adventure engine and a callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Utage;

public class TutorialWindowPageData : ReceivableDataBase
{
	public string key;
	public string tutorialKey;
	public AdvEngine advEngine;
	public System.Action callback;
}
