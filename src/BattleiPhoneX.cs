/*
 * On tall displays, moves the battle layout to alternative positions at startup. The field
 * camera's field of view is set to 57, and each Transform in battleObject takes the world position
 * of its counterpart in iPhonePosition. On other displays Awake does nothing and the scene keeps
 * its authored layout.
 */
using UnityEngine;

// 縦長液晶対応
public class BattleiPhoneX : MonoBehaviour {
	[SerializeField]private Camera fieldCamera;
	[SerializeField]private BattleiPhoneX_UI battleObject;			//	バトルの変更オブジェクト対象
	[SerializeField]private BattleiPhoneX_UI iPhonePosition;		//	変更先の座標を確認

	// Use this for initialization
	void Awake () {
		if (Configs.IS_TALL_DISPLAY == true) {
			SetLayoutiPhoneX();	
		}
	}


	/// <summary>
	/// Only position is copied, so each target keeps its rotation, scale and parent. Every field of
	/// both BattleiPhoneX_UI instances must be assigned, or the copy fails at the first unassigned
	/// one.
	/// </summary>
	private void SetLayoutiPhoneX(){
		// FOV変更
		fieldCamera.fieldOfView = 57;

		// UI座標変更
		battleObject.playerChara.position = iPhonePosition.playerChara.position;
		battleObject.battlePartsPlayer.position = iPhonePosition.battlePartsPlayer.position;
		battleObject.hpBarPlayer.position = iPhonePosition.hpBarPlayer.position;
		battleObject.battleYou.position = iPhonePosition.battleYou.position;
		battleObject.playerTarget.position = iPhonePosition.playerTarget.position;

		battleObject.enemyChara.position = iPhonePosition.enemyChara.position;
		battleObject.battlePartsEnemy.position = iPhonePosition.battlePartsEnemy.position;
		battleObject.hpBarEnemy.position = iPhonePosition.hpBarEnemy.position;
		battleObject.battleEnemy.position = iPhonePosition.battleEnemy.position;
		battleObject.enemyTarget.position = iPhonePosition.enemyTarget.position;

		battleObject.logButton.position = iPhonePosition.logButton.position;
		battleObject.menuButton.position = iPhonePosition.menuButton.position;
		battleObject.emoteButton.position = iPhonePosition.emoteButton.position;
		battleObject.turnEndButton.position = iPhonePosition.turnEndButton.position;

		battleObject.battleNavi.position = iPhonePosition.battleNavi.position;
		battleObject.timerText.position = iPhonePosition.timerText.position;
		battleObject.playerDeck.position = iPhonePosition.playerDeck.position;

//		iPhone4SやAndroidでは、EmoteButtonの座標調整を行うと
//		ダイアログの座標もおかしくなるので、縦成分だけ変える
		battleObject.emoteSelectDlg.position = new Vector3(battleObject.emoteSelectDlg.position.x,iPhonePosition.emoteSelectDlg.position.y,0);
	}
}


//	縦長液晶用UIのクラス
[System.Serializable]
public class BattleiPhoneX_UI
{
	/// <summary>
	/// Serialized group of references that is used twice, once for the objects to move and once for
	/// markers holding the target positions, matched field by field.
	/// </summary>
	public Transform playerChara;
	public Transform battlePartsPlayer;
	public Transform hpBarPlayer;
	public Transform battleYou;
	public Transform playerTarget;

	public Transform enemyChara;
	public Transform battlePartsEnemy;
	public Transform hpBarEnemy;
	public Transform battleEnemy;
	public Transform enemyTarget;

	public Transform logButton;
	public Transform menuButton;
	public Transform emoteButton;
	public RectTransform emoteSelectDlg;
	public RectTransform turnEndButton;

	public Transform battleNavi;
	public Transform timerText;
	public Transform playerDeck;
}
