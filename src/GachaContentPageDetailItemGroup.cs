/*
 * Sets up one gacha detail panel from the detail at detailIndex: it fills the ticket count,
 * configures the draw buttons and hands each one the click callback. As in the button class, the
 * ID's digit count picks the layout. Three- and four-digit IDs use only the first button. Other
 * IDs use every button plus a title sprite, badge and help text that depend on whether the
 * displayed gacha has type 1.
 */
using UnityEngine.UI;
using System.Linq;

public class GachaContentPageDetailItemGroup : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField] GachaContentPageDetailItem[] _details;

    [UnityEngine.SerializeField] UI_SpriteSwitch _title;
    [UnityEngine.SerializeField] Text _ticket;
    [UnityEngine.SerializeField] UI_ButtonWithHelp _help;

    public void SetInformation(int detailIndex, System.Action<int, bool, UserGachaDetailModel> callback, UserGachaDetailModel[] gachaDetail)
    {
        var gachaModel = gachaDetail[detailIndex];
        switch (gachaModel.GachaId.ToString().Length)
        {
            case 3:
                _ticket.text = gachaModel.GetUserItemNum().ToString();
                // True is passed here, but the button ignores the flag for three- and four-digit
                // IDs.
                _details[0].SetInformation(detailIndex, true, gachaModel);
                _details[0].onSubmit = callback;
                break;
            case 4:
                _details[0].SetInformation(detailIndex, true, gachaModel);
                _details[0].onSubmit = callback;
                // A detail of item type 21 hides the ticket row even when type 1 details also
                // exist. When neither type appears, the row's visibility is left unchanged.
                if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details.Any(g=>g.ItemType == 21)) 
                {
                    _ticket.transform.parent.gameObject.SetActive(false);
                }
                else if(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Details.Any(g=>g.ItemType == 1))
                {
                    _ticket.transform.parent.gameObject.SetActive(true);
                    _ticket.text = $"{gachaModel.GetUserItemNum()}枚";
                }
                break;
            default:
                _title.Change(GetTitleSpriteKey(gachaModel));
                _ticket.text = gachaModel.GetUserItemNum().ToString();
                for (var i = 0; i < _details.Length; i++)
                {
                    // Only the first button is set up as a single draw; the rest are multiple
                    // draws.
                    _details[i].SetInformation(detailIndex, i == 0, gachaModel);
                    _details[i].onSubmit = callback;
                }

                if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
                {
                    // The ticket row shows only for item type 1, and the help text includes the
                    // detail's DrawNumber.
                    _ticket.transform.parent.gameObject.SetActive(gachaModel.ItemType == 1);
                    _help.SetHelpTextDirect(string.Format(SingletonMonoBehaviour<LangaugeManager>.Instance.LocalizeText("Help_GachaContent_DrawNumber"), gachaModel.DrawNumber));
                    _help.enabled = true;
                    _title.transform.Find("Badge").gameObject.SetActive(true);
                }
                else
                {
                    _ticket.transform.parent.gameObject.SetActive(true);
                    _help.enabled = false;
                    _title.transform.Find("Badge").gameObject.SetActive(false);
                }
                break;
        }
    }

    private int GetTitleSpriteKey(UserGachaDetailModel model)
    {
        if (SingletonMonoBehaviour<UserDataRepository>.Instance.displayingGacha.Type == 1)
        {
            // Type 1 gachas use title 1 for rare details and 0 otherwise; every other type uses 2.
            return model.IsRare == 1 ? 1 : 0;
        }
        else
        {
            return 2;
        }
    }
}
