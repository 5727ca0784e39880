/*
 * Renders one selectable cell in a grid that lists either partners or the costumes of the partner
 * being edited, depending on the repository's soloPartnerPageDisplayType. UpdateItem stores the
 * cell's index and fills the name, lock overlay, image and frame from the matching list. A tap
 * writes the entry at that same index back to the repository as editingPartner or editingCostume.
 * Costume indexes point into the filtered costume list, so the filters in OnSelect and
 * SetCostumeInformation must stay identical for a tap to pick the costume that was shown.
 */
using System.Linq;
using Sifas.EnumDefine;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

#pragma warning disable
public class PartnerOrCostumeItem : MonoBehaviour, IScrollItem
{
    [SerializeField] private Button _button;
    [SerializeField] private Text _name;
    [SerializeField] private GameObject _lock;
    [SerializeField] private Sprite _normal;
    [SerializeField] private Sprite _selected;
    [SerializeField] private Image _frame;
    [SerializeField] private Image _item;
    
    /// <summary>
    /// List position last bound by UpdateItem; a tap reads it.
    /// </summary>
    private int _indexCache;

    private void Start()
    {
        //初期化
        _button.OnClickAsObservable().Subscribe(_ =>
        {
            OnSelect();
        }).AddTo(gameObject);
    }

    private void OnSelect()
    {
        if (UserDataRepository.Instance.soloPartnerPageDisplayType == SoloPartnerPageDisplayType.PartnerPage)
        {
            UserDataRepository.Instance.editingPartner = UserDataRepository.Instance.partners[_indexCache];
        }
        else
        {
            // If editingPartner has id 5 and the costumes belong to partners 5, 7 and 5 in that
            // order, index 1 picks the third costume overall, the second one for partner 5.
            UserDataRepository.Instance.editingCostume = UserDataRepository.Instance.costumes
                .Where(x => x.GetCostumeMaster().PartnerId == UserDataRepository.Instance.editingPartner.PartnerId)
                .ToArray()[_indexCache];
        }
    }

    
    private void SetPartnerInformation(int index)
    {
        var partner = UserDataRepository.Instance.partners[index];

        _name.text = partner.GetPartnerMaster().Name;
        // The frame shows the selected sprite only when this entry's id matches the one being
        // edited.
        SetSelect(UserDataRepository.Instance.editingPartner.PartnerId == partner.PartnerId);
        // Any status other than 1 shows the lock overlay.
        _lock.SetActive(partner.Status != 1);
        AssetLoader.Instance.SetTextureAsObservable(partner.GetPartnerMaster().ImgPath, ImageSize.S, _item)
            .Subscribe();
    }

    
    private void SetCostumeInformation(int index)
    {
        var costume = UserDataRepository.Instance.costumes
            .Where(x => x.GetCostumeMaster().PartnerId == UserDataRepository.Instance.editingPartner.PartnerId)
            .ToArray()[index];
        
        _name.text = costume.GetCostumeMaster().Name;
        SetSelect(UserDataRepository.Instance.editingCostume.CostumeId == costume.CostumeId);
        _lock.SetActive(costume.Status != 1);
        AssetLoader.Instance.SetTextureAsObservable(costume.GetCostumeMaster().ImgPath, ImageSize.S, _item)
            .Subscribe();
    }

    private void SetSelect(bool selected)
    {
        _frame.sprite = selected ? _selected : _normal;
    }

    public void UpdateItem(int count)
    {
        _indexCache = count;

        //状態によって表示を変える
        if (UserDataRepository.Instance.soloPartnerPageDisplayType == SoloPartnerPageDisplayType.PartnerPage)
        {
            SetPartnerInformation(_indexCache);
        }
        else
        {
            SetCostumeInformation(_indexCache);
        }
    }
}
