using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card's details in the battle: image, name, cost, power and the trigger skill's text.
/// </summary>
public class BattleCardItemDetail : MonoBehaviour
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _name;
    [SerializeField]
    private Text _cost;
    [SerializeField]
    private Text _power;
    [SerializeField]
    private Text _skill;

    /// <summary>
    /// The battle shows one layout, so the display type changes nothing.
    /// </summary>
    public void SetInformation(MasterCardModel model, CardItemBase.DisplayType displayType)
    {
        _name.text = model.Name;
        _cost.text = model.Cost.ToString();
        _power.text = model.Power.ToString();
        var skill = model.GetMasterTriggerSkill();
        _skill.text = skill != null ? skill.Description : string.Empty;
        SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(model.ImgPath, ImageSize.M, _image).Subscribe();
    }
}
