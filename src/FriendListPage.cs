/*
 * Lists either the player's friends, fetched on each show, or a list handed in through
 * FriendListPageData, which skips the fetch. The list that applies becomes displayingFriends,
 * which the scroll rows read by index. OnClickFollow confirms with a dialog and posts the new
 * status, then sets or clears the lowest status bit of that row locally and redraws without
 * fetching again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Players to list in place of the friends, such as a search result.
/// </summary>
public class FriendListPageData : ReceivableDataBase
{
    public UserFriendModel[] friends;
}

/// <summary>
/// The player's friends, one FriendItem row each, with follow and unfollow.
/// </summary>
public class FriendListPage : PagePresenter, IBackButton, IDataReceiver
{
    [SerializeField]
    private InfiniteScrollEx _scroll;

    /// <summary>
    /// Set by SetReceivableData; null means the fetched friends are shown.
    /// </summary>
    private UserFriendModel[] _searched;

    public override IEnumerator OnPreShow()
    {
        if (_searched != null)
        {
            yield break;
        }
        var api = ObservableClient.Get<FriendResponse>("friends", true);
        yield return api;

        SingletonMonoBehaviour<UserDataRepository>.Instance.friends = api.Result.Friends;
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        SingletonMonoBehaviour<UserDataRepository>.Instance.displayingFriends = _searched ?? SingletonMonoBehaviour<UserDataRepository>.Instance.friends;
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
        var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.FriendFollow, new FriendFollowDialogData()
        {
            displayType = status == 1 ? FriendFollowDialog.DisplayType.Follow : FriendFollowDialog.DisplayType.Remove
        });
        yield return dialog.WaitForDecide();
        SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        // Only an explicit No cancels; any other decision goes on to the post.
        if (dialog.decisionType == DecisionType.No)
        {
            yield break;
        }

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
            // First throws if playerId is not among the displayed rows, so the id must come from
            // one of them.
            var friend = SingletonMonoBehaviour<UserDataRepository>.Instance.displayingFriends.First(x => x.PlayerId == playerId);
            // Only the bit of value 1 changes and the other bits are kept: following a status-2
            // row gives 3, and unfollowing a status-3 row gives 2.
            friend.Status = status == 1 ? friend.Status | 1 : friend.Status & ~1;
            Refresh();
        }
    }

    void IDataReceiver.SetReceivableData(ReceivableDataBase data)
    {
        _searched = (data as FriendListPageData)?.friends;
    }

    void IBackButton.OnBack()
    {
        SingletonMonoBehaviour<UIManager>.Instance.HidePage();
    }
}
