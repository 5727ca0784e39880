/*
 * Fetches the main-story quests on each show and gives each one its chapter id. It then lists the
 * master chapters that still hold a quest whose State is not 4, in chapter Id order.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Main story: one ChapterItem per chapter that has a quest to show.
/// </summary>
public class SoloMainStoryPage : PagePresenter, IRightNavigationParts, IBackButton, IBgEffect
{
    [SerializeField]
    private InfiniteScrollEx _scroll;

    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<QuestResponse>("story/main", true);
        yield return api;
        UserDataRepository.Instance.quests = api.Result.Quests;
        // SetChapterId has to run on every quest before OnShowStart groups them by chapter; ToList
        // only gives ForEach a list to run over.
        UserDataRepository.Instance.quests.ToList().ForEach(x => x.SetChapterId());
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();
        var quests = UserDataRepository.Instance.quests.Where(x => x.State != 4).ToArray();
        // Example: quests in chapters 1 and 3, with every chapter-3 quest in State 4, give one
        // row, chapter 1.
        UserDataRepository.Instance.displayingChapters = MasterDataRepository.Instance.master.MasterChapters
            .Where(c => quests.Any(q => q.ChapterId == c.Id))
            .OrderBy(c => c.Id)
            .ToArray();
        _scroll.RefreshItems(UserDataRepository.Instance.displayingChapters.Length);
        _scroll.ResetNormalizedPosition();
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
