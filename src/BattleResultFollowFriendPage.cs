/*
 * Controls the follow-friend page shown after a battle. Before showing, OnPreShow looks up the
 * opponent by battleEnemyPid, stores the result in displayingFriends and shows or blanks the
 * page's parts from it. On show, Display either closes the page at once or refreshes the friend
 * item. Follow posts a friend request and then hides, and Not Follow just hides. When hiding
 * completes, OnHideComplete loads the Home scene, so every button ends there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class BattleResultFollowFriendPage : PagePresenter
{
    [SerializeField]
    private Button _follow;
    [SerializeField]
    private Button _notFollow;
    [SerializeField]
    private BattleResultFollowFriendUI resultUI;

    /// <summary>
    /// Both handlers end in HidePage. AddTo ties each subscription to this GameObject's lifetime.
    /// </summary>
    void Start()
    {
        _follow.OnClickAsObservable().Subscribe(_ =>
        {
            StartCoroutine(FollowFriend());
        }).AddTo(gameObject);
        _notFollow.OnClickAsObservable().Subscribe(_ =>
        {
            // 遷移しない
            UIManager.Instance.HidePage();

        }).AddTo(gameObject);
    }

    IEnumerator FollowFriend()
    {
        // Form fields for the friends POST: the opponent's player id from the repository, and
        // status 1 sent as a string.
        var data = new Dictionary<string, string>();
        data.Add("player_id", UserDataRepository.Instance.battleEnemyPid);
        data.Add("status", (1).ToString());
        // api処理中ローディングを回す(待機時間が発生する通信処理はapi処理より先にローディングを回すこと)
        var api = ObservableClient.Post<FriendResponse>("friends", data);
        using (GetGuardDisposable())
        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            yield return api;
        }

        // 遷移しない
        UIManager.Instance.HidePage();
    }

    // 表示処理
    void Display()
    {
        // When no follow prompt is needed, the page closes straight away and the Home scene loads
        // in OnHideComplete.
        if (!IsDispFollowPage())
        {
            // 遷移しない
            UIManager.Instance.HidePage();
            return;
        }

        // Passes 0, the same index IsDispFollowPage reads from displayingFriends.
        resultUI.friendItem.UpdateItem(0);
    }

    private IEnumerator CheckEnemy()
    {
        var api = ObservableClient.Get<FriendResponse>(string.Format("friends/search/{0}", UserDataRepository.Instance.battleEnemyPid));
        using (GetGuardDisposable())
        using (LoadingManager.Instance.GetLoadingDisposable())
        {
            yield return api;
        }
        // Shared dialog handling runs on the finished call before HasError is checked. On error
        // the scene returns to Home and displayingFriends is left unchanged.
        yield return ObservableClient.DialogHandler<FriendResponse>(api);
        if (api.HasError)
        {
            SceneManager.LoadScene(Scene.Home.ToString());
            yield break;
        }

        UserDataRepository.Instance.displayingFriends = api.Result.Friends;
    }

    // 表示するページか
    private bool IsDispFollowPage()
    {
        // Only the first entry of displayingFriends is inspected. A null entry or
        // IsDisplayFollow() returning true both mean the page is not shown.
        UserFriendModel target = UserDataRepository.Instance.displayingFriends[0];
        if (target == null || target.IsDisplayFollow())
        {
            return false;
        }
        return true;
    }

    // ページを表示/非表示
    private void SetPageDisp(bool disp)
    {
        // All six parts are toggled together, so the page is either fully visible or fully blank
        // before Display decides whether to close it.
        resultUI.resultTop.SetActive(disp);
        resultUI.frame.SetActive(disp);
        resultUI.pageTitle.SetActive(disp);
        resultUI.titleLine.SetActive(disp);
        resultUI.followBtn.SetActive(disp);
        resultUI.friendItem.gameObject.SetActive(disp);
    }

    /// <summary>
    /// ページ表示開始時に呼び出される関数
    /// </summary>
    protected override void OnShowStart()
    {
        base.OnShowStart();
        
        Display();
    }

    /// <summary>
    /// ページ表示前に呼び出される関数
    /// </summary>
    public override IEnumerator OnPreShow()
    {
        // The search has to finish and refresh displayingFriends before visibility is decided from
        // that list.
        yield return CheckEnemy();
        
        SetPageDisp(IsDispFollowPage());
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();
        // Loading Home after the hide completes ends this page's flow.
        SceneManager.LoadScene(Scene.Home.ToString());
    }
}
