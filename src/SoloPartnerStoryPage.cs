/*
 * Fetches partner quests with partners embedded and stores both lists in UserDataRepository. Each
 * show destroys the earlier clones, then clones a hidden prototype once for every stored partner
 * that owns at least one stored quest. The page interfaces supply the title, the back action and a
 * light green background.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Partner stories: one PartnerStoryItem per partner who has stories.
/// </summary>
public class SoloPartnerStoryPage : PagePresenter, IRightNavigationParts, IBackButton, IBgEffect
{
    [SerializeField]
    private PartnerStoryItem _itemPrototype;

    private readonly List<PartnerStoryItem> _items = new List<PartnerStoryItem>();

    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<PartnerQuestResponse>("story/partner?embed=partners", true);
        yield return api;
        UserDataRepository.Instance.partnerQuests = api.Result.PartnerQuests;
        UserDataRepository.Instance.partners = api.Result.Partners;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        // Clones from an earlier show are destroyed so that showing again does not stack items;
        // the prototype is never in _items, so it survives.
        _items.ForEach(x => Destroy(x.gameObject));
        _items.Clear();
        _itemPrototype.gameObject.SetActive(false);
        var partnerIds = UserDataRepository.Instance.partnerQuests.Select(x => x.GetQuestMaster().PartnerId).ToArray();
        // Filtering partners rather than quests gives one item per partner however many quests it
        // has, in the partners list's order; First inside GetQuestMaster throws if a quest has no
        // master row.
        foreach (var partner in UserDataRepository.Instance.partners.Where(x => partnerIds.Contains(x.PartnerId)))
        {
            var item = Instantiate(_itemPrototype, _itemPrototype.transform.parent);
            item.name = _itemPrototype.name + _items.Count;
            item.gameObject.SetActive(true);
            item.SetInformation(partner);
            _items.Add(item);
        }
    }

    string IRightNavigationParts.GetTitle()
    {
        return LangaugeManager.Instance.LocalizeText("Title_Solo");
    }

    void IBackButton.OnBack()
    {
        UIManager.Instance.HidePage();
    }

    BgEffectParts.ColorCategory IBgEffect.GetBgColor()
    {
        return BgEffectParts.ColorCategory.LightGreen;
    }
}
