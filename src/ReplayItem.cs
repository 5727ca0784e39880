/*
 * Scroll item whose UpdateItem leaves the row unchanged for any index.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ReplayItem : MonoBehaviour, IScrollItem
{

	void Start () {
		
	}

	public void UpdateItem (int count)
	{
	}
}
