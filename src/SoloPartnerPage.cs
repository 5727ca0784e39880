/*
 * Edits the partner and costume kept in UserDataRepository as editingPartner and editingCostume,
 * which the scroll cells change. Two per-frame watchers react: a new partner gets one of its own
 * costumes and switches to the costume list, and a new costume redraws the current list. OnPreShow
 * fetches the partners and partner quests, OnShowStart selects the ones saved in common, and
 * saving posts both ids and closes the page on success.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sifas.EnumDefine;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Partner select: the partner list (PartnerPage) or the chosen partner's costumes (Main), each cell a
/// PartnerOrCostumeItem; save sends the choice with POST commons.
/// </summary>
public class SoloPartnerPage : PagePresenter, IRightNavigationParts, IBackButton, IBgEffect
{
    [SerializeField]
    private InfiniteScrollEx _scroll;

    [SerializeField]
    private Button _partner;

    [SerializeField]
    private Button _save;

    void Start()
    {
        // Only switches the list; editingPartner is unchanged, so the partner watcher does not
        // fire.
        _partner.OnClickAsObservable().Subscribe(_ => Display(SoloPartnerPageDisplayType.PartnerPage)).AddTo(gameObject);
        _save.OnClickAsObservable().Subscribe(_ => StartCoroutine(OnSaveTask())).AddTo(gameObject);
        // A cell only sets the editing partner or costume; a new partner shows its costumes.
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.editingPartner)
            .Where(x => x != null)
            .Subscribe(x =>
            {
                // Fires on the first frame that sees a different non-null partner, not on each
                // assignment, so setting the same partner again does nothing.
                var costumes = PartnerCostumes();
                if (!costumes.Contains(UserDataRepository.Instance.editingCostume))
                {
                    // Keeps the costume if it belongs to the new partner; otherwise takes the
                    // first with Status 1, else the first one at all, else null when the partner
                    // has no costumes.
                    UserDataRepository.Instance.editingCostume = costumes.FirstOrDefault(c => c.Status == 1) ?? costumes.FirstOrDefault();
                }
                Display(SoloPartnerPageDisplayType.Main);
            }).AddTo(gameObject);
        // A costume change redraws whichever list is showing, read back from the repository.
        this.ObserveEveryValueChanged(_ => UserDataRepository.Instance.editingCostume)
            .Subscribe(_ => Display(UserDataRepository.Instance.soloPartnerPageDisplayType)).AddTo(gameObject);
    }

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
        var common = UserDataRepository.Instance.common;
        // Either may be null when common names no matching row; Display then draws nothing.
        UserDataRepository.Instance.editingPartner = UserDataRepository.Instance.partners.FirstOrDefault(x => x.PartnerId == common.PartnerId);
        UserDataRepository.Instance.editingCostume = UserDataRepository.Instance.costumes.FirstOrDefault(x => x.CostumeId == common.CostumeId);
        Display(SoloPartnerPageDisplayType.Main);
    }

    private UserCostumeModel[] PartnerCostumes()
    {
        return UserDataRepository.Instance.costumes
            .Where(x => x.GetCostumeMaster().PartnerId == UserDataRepository.Instance.editingPartner.PartnerId)
            .ToArray();
    }

    private void Display(SoloPartnerPageDisplayType type)
    {
        // Without a partner no costumes can be picked out, so nothing is drawn and the stored
        // display type stays as it was.
        if (UserDataRepository.Instance.editingPartner == null)
        {
            return;
        }
        UserDataRepository.Instance.soloPartnerPageDisplayType = type;
        // The partner list counts every partner; the costume list counts only the editing
        // partner's costumes.
        _scroll.RefreshItems(type == SoloPartnerPageDisplayType.PartnerPage ? UserDataRepository.Instance.partners.Length : PartnerCostumes().Length);
    }

    /// <summary>
    /// Saves an unlocked partner and costume; Home shows them from common.
    /// </summary>
    private IEnumerator OnSaveTask()
    {
        var partner = UserDataRepository.Instance.editingPartner;
        var costume = UserDataRepository.Instance.editingCostume;
        // Anything not at Status 1 makes the tap do nothing, with no message shown.
        if (partner.Status != 1 || costume == null || costume.Status != 1)
        {
            yield break;
        }
        var data = new Dictionary<string, string>
        {
            { "partner_id", partner.PartnerId.ToString() },
            { "costume_id", costume.CostumeId.ToString() },
        };
        var api = ObservableClient.Post<CommonResponse>("commons", data);
        using (GetGuardDisposable())
        {
            using (LoadingManager.Instance.GetLoadingDisposable())
            {
                yield return api;
            }
        }
        yield return ObservableClient.DialogHandler(api);
        // On error the edit is kept and the page stays open.
        if (api.HasError)
        {
            yield break;
        }
        // The new common replaces the stored one before the page closes.
        UserDataRepository.Instance.common = api.Result.Commons;
        UIManager.Instance.HidePage();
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
