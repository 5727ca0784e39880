using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's friends, one FriendItem row each, with follow and unfollow.
/// </summary>
public class FriendListPage : PagePresenter, IBackButton
{
    [SerializeField]
    private InfiniteScrollEx _scroll;

    public override IEnumerator OnPreShow()
    {
        var api = ObservableClient.Get<FriendResponse>("friends", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.friends = api.Result.Friends;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        SingletonMonoBehaviour<UserDataRepository>.Instance.displayingFriends = SingletonMonoBehaviour<UserDataRepository>.Instance.friends;
        Refresh();
    }

    private void Refresh()
    {
        _scroll.RefreshItems(SingletonMonoBehaviour<UserDataRepository>.Instance.displayingFriends.Length);
    }

    /// <summary>
    /// Sends status 1 to follow or 0 to unfollow; on success the row's status gains or loses
    /// "followed by me" (1 and 3).
    /// </summary>
    public IEnumerator OnClickFollow(string playerId, int status)
    {
        var data = new Dictionary<string, string>() { { "player_id", playerId }, { "status", status.ToString() } };

        var api = ObservableClient.Post<FriendResponse>("friends", data);
        using (GetGuardDisposable())
        using (SingletonMonoBehaviour<LoadingManager>.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        yield return ObservableClient.DialogHandler(api);

        if (!api.HasError)
        {
            var friend = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingFriends.First(x => x.PlayerId == playerId);
            friend.Status = status == 1 ? friend.Status | 1 : friend.Status & ~1;
            Refresh();
        }
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }
}
