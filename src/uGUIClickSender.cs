/*
 * Holds a click flag that uGUIClickReciver polls, and OnPointerClick raises it only while isActive
 * is true.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// クリックされたらフラグを立てるスクリプト
/// </summary>
[RequireComponent(typeof(EventTrigger))]
public class uGUIClickSender : SingletonMonoBehaviour<uGUIClickSender>
{
	public bool isActive = false;
	public bool isClick = false;
	public void OnPointerClick(BaseEventData eventData)
	{
		// Clicks while inactive are dropped, not queued.
		if (!isActive)
			return;
		
		isClick = true;
	}
}
