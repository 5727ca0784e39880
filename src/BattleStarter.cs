using System;
using System.Collections;
using System.Linq;
using Battle;
using Battle.Network;
using UniRx;
using UnityEngine;

/// <summary>
/// Starts battles: AI and lesson battles are created on the server at once, PvP battles are
/// matched through Photon and reported through a MatchingCallback.
/// </summary>
public class BattleStarter : SingletonMonoBehaviour<BattleStarter>
{
    public enum ResultMatching
    {
        NoRoom,
        TimeOut,
        Success,
    }

    public delegate IEnumerator MatchingCallback(ResultMatching result, int partnerId, int leaderCardId, string costumePath);

    // 友達対戦の相手待ち秒数
    const float FriendMatchTimeOutSec = 30f;

    #region Server battle

    public IEnumerator StartAiBattle(AiBattleDifficulty difficulty, Action callback, BattleType type)
    {
        return StartAiBattle((int)difficulty, callback, type);
    }

    public IEnumerator StartAiBattle(int aiId, Action callback, BattleType type, string eventId = null)
    {
        return CreateBattle(ObservableClient.CreateBattleAsync(type, aiId.ToString(), eventId), battleId => Begin(battleId, callback));
    }

    public IEnumerator StartLessonBattle(int lessonId, Action callback, BattleType type)
    {
        return CreateBattle(ObservableClient.CreateBattleAsync(type, lessonId.ToString()), battleId => Begin(battleId, callback));
    }

    public IEnumerator StartBattle(string battleId, Action callback)
    {
        Begin(battleId, callback);
        yield break;
    }

    /// <summary>
    /// Run by the master client once both players are ready; callback sends the new battle id to the room.
    /// </summary>
    public IEnumerator CreatePVP(string playerId, string enemyPid, BattleType type, Action<string> callback)
    {
        return CreateBattle(ObservableClient.CreateBattleAsyncByPid(type, enemyPid), callback);
    }

    IEnumerator CreateBattle(ObservableYieldInstruction<BattleResponse> api, Action<string> onCreated)
    {
        yield return api;
        if (api.HasError)
        {
            yield return ObservableClient.DialogHandler(api);
            yield break;
        }
        onCreated(api.Result.battle.current.battleId);
    }

    void Begin(string battleId, Action callback)
    {
        UserDataRepository.Instance.battleId = battleId;
        callback();
    }

    #endregion

    #region Photon matching

    public IEnumerator StartRankMatchBattleMatching(MatchingCallback callback)
    {
        yield return Connect(BattleType.MATCH_RANK, callback);
        PhotonManager.Instance.StartRankedQueue();
    }

    /// <summary>
    /// Players who typed the same room id meet in one room.
    /// </summary>
    public IEnumerator CreateRoomMatchBattleRoom(string roomId, MatchingCallback callback)
    {
        yield return Connect(BattleType.MATCH_ROOM, callback);
        PhotonManager.Instance.JoinRoomNameMatch(roomId);
    }

    /// <summary>
    /// The inviting player opens the room "{inviter}_{invited}" and waits for the friend.
    /// </summary>
    public IEnumerator CreateFriendMatchBattleRoom(string friendPlayerId, MatchingCallback callback)
    {
        yield return Connect(BattleType.MATCH_FRIEND, callback);
        PhotonManager.Instance.CreateFriendRoom(FriendRoomName(MyPlayerId, friendPlayerId));
        yield return WaitOpponent(callback);
    }

    /// <summary>
    /// Joins the room the friend opened for this player; NoRoom when it is gone.
    /// </summary>
    public IEnumerator ReceiveFriendMatchBattle(string friendPlayerId, MatchingCallback callback)
    {
        yield return Connect(BattleType.MATCH_FRIEND, callback);
        var roomName = FriendRoomName(friendPlayerId, MyPlayerId);
        if (!PhotonNetwork.GetRoomList().Any(r => r.Name == roomName && r.PlayerCount == 1))
        {
            yield return callback(ResultMatching.NoRoom, 0, 0, null);
            yield break;
        }
        PhotonNetwork.JoinRoom(roomName);
        yield return WaitOpponent(callback);
    }

    /// <summary>
    /// Friends are inviting this player while their room for it is open.
    /// </summary>
    public IEnumerator GetPlayingFriend(Action<UserFriendModel[], string[]> callback)
    {
        yield return Connect();
        var suffix = FriendRoomName(string.Empty, MyPlayerId);
        var invitingIds = PhotonNetwork.GetRoomList()
            .Where(r => r.PlayerCount == 1 && r.Name.EndsWith(suffix))
            .Select(r => r.Name.Substring(0, r.Name.Length - suffix.Length))
            .ToArray();
        callback(UserDataRepository.Instance.friends.Where(f => invitingIds.Contains(f.PlayerId)).ToArray(), invitingIds);
    }

    public IEnumerator CancelRankMatchBattleMatching(Action callback)
    {
        PhotonManager.Instance.StopRankedQueue();
        yield return CancelMatching(callback);
    }

    public IEnumerator CancelFriendMatchBattleMatching(Action callback)
    {
        return CancelMatching(callback);
    }

    public IEnumerator CancelRoomMatchBattleMatching(Action callback)
    {
        return CancelMatching(callback);
    }

    IEnumerator CancelMatching(Action callback)
    {
        PhotonManager.Instance.SetMatchingCallback(null);
        PhotonNetwork.Disconnect();
        callback();
        yield break;
    }

    IEnumerator Connect(BattleType type, MatchingCallback callback)
    {
        yield return Connect();
        PhotonManager.Instance.SetMatchType(type);
        PhotonManager.Instance.SetMatchingCallback(callback);
    }

    IEnumerator Connect()
    {
        if (!PhotonNetwork.connected)
        {
            PhotonManager.Instance.ConnectPhoton();
            while (!PhotonNetwork.connectedAndReady)
            {
                yield return null;
            }
        }
        // ロビーのルーム一覧を少し待つ
        for (int i = 0; i < 5 && !PhotonManager.Instance.isRefreshRoomList; i++)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Ends quietly once the second player is in or the matching was cancelled (disconnected);
    /// otherwise leaves Photon and reports TimeOut. A match itself is reported by PhotonManager.
    /// </summary>
    IEnumerator WaitOpponent(MatchingCallback callback)
    {
        for (float t = 0; t < FriendMatchTimeOutSec; t += Time.deltaTime)
        {
            yield return null;
            if (!PhotonNetwork.connected || (PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount >= 2))
            {
                yield break;
            }
        }
        PhotonNetwork.Disconnect();
        yield return callback(ResultMatching.TimeOut, 0, 0, null);
    }

    static string FriendRoomName(string inviterId, string invitedId)
    {
        return inviterId + "_" + invitedId;
    }

    static string MyPlayerId
    {
        get { return UserDataRepository.Instance.common.PlayerId; }
    }

    #endregion
}
