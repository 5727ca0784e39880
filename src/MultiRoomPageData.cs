/*
 * Carries the display mode that MultiRoomPage reads on receipt.
 */
using UnityEngine;

public class MultiRoomPageData : ReceivableDataBase
{
	public MultiRoomPage.DisplayType displayType;
}
