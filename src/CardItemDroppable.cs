/*
 * A CardItemBase subclass whose OnEnable and Update hooks are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardItemDroppable : CardItemBase
{
	private Vector3 _defaultPosition;
	private Vector3 _defaultMousePosition;

	void OnEnable()
	{
		
	}


	void Update ()
	{
		
	}

}
