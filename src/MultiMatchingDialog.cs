/*
 * Waiting dialog for a multiplayer match. It shows the player's costume and leader card beside a
 * spinning bar. When MatchingSuccess or SetEnemyCostumeInfo reports an opponent, the spinner fades
 * out, the enemy panel appears, Cancel turns grey and its click subscription is disposed. A null
 * CancelDispose then blocks the back button and starts a 30-second countdown in Update; when it
 * runs out, the countdown stops the ranked queue, disconnects Photon, reports the timeout and
 * enables Cancel again. Update also polls the room-name timeout and restarts the active
 * MultiRoomPage.
 */
using System;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Common;
using UnityEngine.UI;
using Battle;
using Battle.Network;

public class MultiMatchingDialog : DialogPresenter, IBackButton
{
    [SerializeField]
    Button _cancel;
    [SerializeField]
    GameObject _enemyInfo;
    [SerializeField]
    Image _myChara;
    [SerializeField]
    Image _enemyChara;
    [SerializeField]
    CardItemDeformed _myLeaderCard;
    [SerializeField]
    CardItemDeformed _enemyLeaderCard;
    [SerializeField]
    CanvasGroup _cg;
    [SerializeField]
    Transform _bar;
    /// <summary>
    /// Holds the current fade sequence, which ResetPlayingTweens ends before the next fade begins.
    /// </summary>
    private Sequence _playingSequence;
    /// <summary>
    /// Holds the endless spin of the bar, which the fade-in starts.
    /// </summary>
    private Tween _playingLoopTween;
    public enum MatchingType
    {
        RankMatch,
        FriendMatch,
        RoomMatch
    };

    /// <summary>
    /// This field is public, so it can be set from outside; it chooses which BattleStarter cancel
    /// coroutine OnCancel starts.
    /// </summary>
    public MatchingType _matchingType = MatchingType.RankMatch;

    /// <summary>
    /// Serves as a flag as well. Non-null means Cancel is live and matching is still waiting. Null
    /// means an opponent has arrived: back is ignored and Update counts down.
    /// </summary>
    private IDisposable CancelDispose;

    float MatchTimeOut_Timer = 30.0f; // 30秒 マッチング待機時間終了しても同じ部屋に入り続けた場合処理する
    const float MATCH_TIMEOUT = 30.0f;
    void Start()
    {
        CancelDispose = _cancel.OnClickAsObservable().Subscribe(
             _ => OnCancel()
         ).AddTo(gameObject);
        MatchTimeOut_Timer = MATCH_TIMEOUT;
        var CansleObj = gameObject.transform.Find("Bg").Find("Cancel").gameObject;
        // 255/255 is 1 on every channel, an opaque white tint for the enabled look; a match sets
        // 153/255, or 0.6 with alpha, for a grey see-through look. Find throws if the Bg/Cancel
        // path is missing.
        CansleObj.GetComponent<Image>().color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
    }
    void Update()
    {
        // The countdown runs only once Cancel has been disposed by a match report.
        if ((CancelDispose == null)
            && (MatchTimeOut_Timer >= 0))
        {
            float DeltaTime = Time.deltaTime;

            // At 60 fps, about 1800 frames of roughly 0.0167 s each pass before the timer drops
            // below zero.
            if ((MatchTimeOut_Timer -= DeltaTime) < 0.0f)
            {
                // Leaves the queue and the network first, then restores Cancel, its white tint and
                // a full 30 seconds, so that a later match can count down again.
                SingletonMonoBehaviour<PhotonManager>.Instance.StopRankedQueue();
                PhotonNetwork.Disconnect();
                SingletonMonoBehaviour<PhotonManager>.Instance.MatchTimeOut(); // あきらめて戻る
                CancelDispose = _cancel.OnClickAsObservable().Subscribe(
             _ => OnCancel()
         ).AddTo(gameObject);
                MatchTimeOut_Timer = MATCH_TIMEOUT;

                var CansleObj = gameObject.transform.Find("Bg").Find("Cancel").gameObject;
                CansleObj.GetComponent<Image>().color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
            }
        }

        // The room-name timeout is checked only while the enemy panel is hidden.
        if (!_enemyInfo.GetActive())
        {
            if (SingletonMonoBehaviour<PhotonManager>.Instance.ChkJoinRoomNameMatchTimeOut())
            {
                // Scans the loaded GameObjects and uses only the first active one named
                // "MultiRoomPage".
                GameObject[] gs = (GameObject[])FindObjectsOfType(typeof(GameObject));
                foreach (GameObject g in gs)
                {
                    if (g.activeInHierarchy)
                    {
                        if (g.name == "MultiRoomPage")
                        {
                            var MultiRoomPage = g.GetComponent<MultiRoomPage>();

                            // ここで部屋名が異なるのでゲームのやり直し処理をしたいのでこのタイミングで処理する
                            if (MultiRoomPage != null)
                            {
                                // This coroutine runs on this dialog, so it stops if the dialog's
                                // GameObject is deactivated or destroyed.
                                StartCoroutine(MultiRoomPage.ReStart());
                            }
                            break;
                        }

                    }
                }
            }
        }
    }

    protected override void OnShowStart()
    {
        base.OnShowStart();

        _enemyInfo.SetActive(false);
        AssetLoader.Instance.SetTextureAsObservable(SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumePath(), ImageSize.M, _myChara).Subscribe();
        _myLeaderCard.SetImformation(SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetLeaderCardMaster());

        InternalShow();
    }

    // マッチング成功時及び戦闘開始時に呼ばれる。
    public void MatchingSuccess(int partnerId, int leaderCardId, string costumePath)
    {
        // FirstOrDefault gives null for an unknown partnerId.
        MasterPartnerModel model = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterPartners.FirstOrDefault(x => x.Id == partnerId);
        // A costumePath is used before the partner's default image.
        if (costumePath != null)
        {
            AssetLoader.Instance.SetTextureAsObservable(costumePath, ImageSize.M, _enemyChara).Subscribe();
        }
        else if (model != null)
        {
            AssetLoader.Instance.SetTextureAsObservable(model.ImgPath, ImageSize.M, _enemyChara).Subscribe();
        }
        var enemyLeaderCardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == leaderCardId);
        if (enemyLeaderCardModel != null)
        {
            _enemyLeaderCard.SetImformation(enemyLeaderCardModel);
        }
        // 敵と見つかったら表示切り替え

        if (model != null && enemyLeaderCardModel != null)
        {
            // The enemy panel appears only if both the partner and the leader card are found;
            // otherwise the spinner keeps going, though Cancel is still disabled below.
            InternalHide();
            _enemyInfo.SetActive(true);
        }

        var CansleObj = gameObject.transform.Find("Bg").Find("Cancel").gameObject;
        CansleObj.GetComponent<Image>().color = new Color(153.0f / 255.0f, 153.0f / 255.0f, 153.0f / 255.0f, 153.0f / 255.0f);
        // Disposing ends click handling. Setting the field to null blocks back and starts the
        // countdown in Update.
        CancelDispose?.Dispose();
        CancelDispose = null;
    }

    // 相手の名前とコスチューム情報の表示
    public void SetEnemyCostumeInfo(int leaderCardId, string costumePath)
    {
        // Unlike MatchingSuccess, this loads costumePath without a null check and shows the enemy
        // panel even when the card is unknown.
        AssetLoader.Instance.SetTextureAsObservable(costumePath, ImageSize.M, _enemyChara).Subscribe();

        InternalHide();
        _enemyInfo.SetActive(true);
        var enemyLeaderCardModel = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards.FirstOrDefault(x => x.CardId == leaderCardId);
        if (enemyLeaderCardModel != null)
        {
            _enemyLeaderCard.SetImformation(enemyLeaderCardModel);
        }

        var CansleObj = gameObject.transform.Find("Bg").Find("Cancel").gameObject;
        CansleObj.GetComponent<Image>().color = new Color(153.0f / 255.0f, 153.0f / 255.0f, 153.0f / 255.0f, 153.0f / 255.0f);
        CancelDispose?.Dispose();
        CancelDispose = null;
    }

    private void OnCancel()
    {
        _decisionType = DecisionType.No;

        // Each cancel coroutine gets a callback that hides the dialog when the coroutine calls it;
        // the coroutines run on this dialog's MonoBehaviour.
        switch (_matchingType)
        {
            case MatchingType.RankMatch:
                StartCoroutine(SingletonMonoBehaviour<BattleStarter>.Instance.CancelRankMatchBattleMatching(() =>
                {
                    SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                }));
                break;
            case MatchingType.FriendMatch:
                StartCoroutine(SingletonMonoBehaviour<BattleStarter>.Instance.CancelFriendMatchBattleMatching(() =>
                {
                    SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                }));
                break;
            case MatchingType.RoomMatch:
                StartCoroutine(SingletonMonoBehaviour<BattleStarter>.Instance.CancelRoomMatchBattleMatching(() =>
                {
                    SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                }));
                break;
        }

        // This fade-out starts at once, before any cancel coroutine calls back.
        InternalHide();
    }

    void IBackButton.OnBack()
    {
        // マッチング接続後はキャンセルボタンの操作を受け付けないようにする
        if (CancelDispose != null)
        {
            // After a match, CancelDispose is null, so back does nothing here.
            OnCancel();
        }
    }

    private void InternalShow()
    {
        ResetPlayingTweens();
        _cg.alpha = 0f;
        // Fades in over 0.1 s, then spins the bar -360 degrees each second, linearly; Incremental
        // loops keep adding rotation without end. OnStart activates the group's object when the
        // sequence begins.
        _playingSequence = DOTween.Sequence()
            .Append(DOTween.To(
                () => _cg.alpha,
                (float x) => _cg.alpha = x,
                1f,
                0.1f))
            .AppendCallback(() => _playingLoopTween = _bar.DORotate(new Vector3(0, 0, -360f), 1f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental).Play())
            .OnStart(() => _cg.gameObject.SetActive(true));
    }

    private void InternalHide()
    {
        ResetPlayingTweens();
        // Fades out over 0.1 s and deactivates the group when the fade finishes.
        _playingSequence = DOTween.Sequence()
            .Append(DOTween.To(
                () => _cg.alpha,
                (float x) => _cg.alpha = x,
                0f,
                0.1f))
            .OnComplete(() => _cg.gameObject.SetActive(false));
    }

    private void ResetPlayingTweens()
    {
        // Kill(true) completes a tween before killing it, so a fade cut short jumps to its target
        // alpha and runs its callbacks, such as InternalHide's deactivation.
        if (_playingSequence != null && _playingSequence.IsPlaying())
        {
            _playingSequence.Kill(true);
        }
        if (_playingLoopTween != null && _playingLoopTween.IsPlaying())
        {
            _playingLoopTween.Kill(true);
        }
    }
}
