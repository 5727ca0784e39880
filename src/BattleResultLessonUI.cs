/*
 * Scene references for the lesson reward view.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BattleResultLessonUI
{
    public GameObject uiObject;
    public Image rewardIcon;    
    public Text rewardNum;
}
