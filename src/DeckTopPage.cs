using System.Collections;
using UnityEngine;

/// <summary>
/// The player's decks, one DeckItem row each, read with the player's sleeves from the server on every show.
/// </summary>
public class DeckTopPage : PagePresenter, IBackButton
{
    [SerializeField]
    private InfiniteScrollEx _scroll;

    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<DeckResponse>("decks", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.decks = api.Result.Decks;
        SingletonMonoBehaviour<UserDataRepository>.Instance.cardSleeves = api.Result.Sleeves;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        _scroll.RefreshItems(SingletonMonoBehaviour<UserDataRepository>.Instance.decks.Length);
        _scroll.ResetNormalizedPosition();
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }
}
