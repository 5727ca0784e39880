/// <summary>
/// Picks which sprite switch shows the character at index: clear when cleared, silhouette when
/// silhouetted and not at nowIndex, and the normal character sprite otherwise. Each call changes
/// only one switch.
/// </summary>
public class EventValentineCharaItem : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField] UI_SpriteSwitch chara;
    [UnityEngine.SerializeField] UI_SpriteSwitch clear;
    [UnityEngine.SerializeField] UI_SpriteSwitch silhouette;

    public void SetInfo(int index, bool isClear, bool isSilhouette, int nowIndex)
    {
        if (isClear)
        {
            clear.Change(index);
        }
        else if (isSilhouette && index != nowIndex)
        {
            silhouette.Change(index);
        }
        else
        {
            chara.Change(index);
        }
    }
}
