/*
 * Runs one card battle scene from loading to the result screen. Start loads login, master and
 * sound data, may show a lesson window, then sends REFRESH; the reply supplies `current` (latest
 * server state) and `snapshot`. The snapshot lays out HP, energy, decks, hands and field, and the
 * log controller replays `current.logs`. Each replay ends in OnLogCommandExecFinished, which asks
 * the server to play a CPU turn or hands control to inputCommand. SendBattleCommand replaces both
 * models on every success and maps server errors to dialogs or select mode. Game over reports to a
 * result endpoint chosen by user data flags, and PageResult picks the result page by the same
 * flags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Assets;
using Battle.Input;
using Battle.Network;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx.Triggers;
using Debug = UnityEngine.Debug;

namespace Battle
{
    /// <summary>
    /// Scene singleton that other battle components reach through
    /// SingletonMonoBehaviour&lt;BattleManager&gt;.Instance, and the static helpers lower down use
    /// the same route. It holds the serialized scene references and the two server models that
    /// every query property reads.
    /// </summary>
    public class BattleManager : SingletonMonoBehaviour<BattleManager>
    {
        /// <summary>
        /// Matched against the user's tutorialKey by IsTutorial; LessonPrefix does the same for
        /// IsLesson. A key with neither prefix makes both false.
        /// </summary>
        const string TutorialPrefix = "tutorial_";
        const string LessonPrefix = "lesson_";
        /// <summary>
        /// Seconds HandshakeCheck waits between handshake attempts.
        /// </summary>
        float pollingInterval = 10f;

        [SerializeField] BattleApiProvider battleApiProvider;
        [SerializeField] BattleLogController battleLogController;
        [SerializeField] InputController inputController;
        [SerializeField] InputCommand inputCommand;
        [SerializeField] BattleDialog battleDialog;
        [SerializeField] Camera fieldCamera;
        public Camera FieldCamera { get { return fieldCamera; } }
        public FieldCamera GetFieldCameraController() { return fieldCamera.GetComponent<FieldCamera>(); }
        [SerializeField] Camera uiCamera;
        public Camera UICamera { get { return uiCamera; } }
        [SerializeField] StatusHp playerHp;
        [SerializeField] StatusHp enemyHp;
        [SerializeField] EmotePlayObj playerEmote;    // Player 側エモは直属のスクリプトで Sprite は都度設定
        [SerializeField] EmotePlayObj enemyEmote;     // Enemy 側エモは直属のスクリプトで Sprite は都度設定
        [SerializeField] GameObject emoteButton;
        [SerializeField] StatusEnergy playerEnergy;
        [SerializeField] StatusEnergy enemyEnergy;
        [SerializeField] DeckController playerDeck;
        [SerializeField] DeckController enemyDeck;
        [SerializeField] FieldSelector fieldSelector;
        public FieldSelector FieldSelector { get { return fieldSelector; } }
        [SerializeField] GameObject playerPartnerImage;
        [SerializeField] GameObject enemyPartnerImage;
        [SerializeField] Transform battleUI;
        [SerializeField] Transform battleField;
        public Transform BattleField { get { return battleField; } }
        /// <summary>
        /// Replaced on every successful command in SendBattleCommand, so the properties around it
        /// always reflect the latest reply. Of these properties, only BattleType checks it for
        /// null.
        /// </summary>
        [SerializeField] BattleModel current;
        public int CurrentTurn { get { return current.common.turnNumber; } }
        /// <summary>
        /// Set beside `current` on every success, but read only in OnBattleStart to build the
        /// opening layout before `current.logs` is replayed.
        /// </summary>
        [SerializeField] BattleModel snapshot;
        public bool IsFirst { get { return current.common.IsFirst; }}
        /// <summary>
        /// Local turn flag, seeded from the server in OnBattleStart and then moved by OnTurnStart
        /// and OnTurnEnd. OnGiveup and ActionUpdate read it, while OnLogCommandExecFinished reads
        /// the server's `current.common.IsSelfTurn` instead.
        /// </summary>
        public bool IsSelfTurn { get; private set; }
        public PlayerData PlayerData { get { return current.PlayerData; } }
        public PlayerData EnemyData { get { return current.EnemyData; } }
        public bool IsCpu { get { return current.IsCpu; } }
        public bool IsUserSelf(long userId) { return current.common.IsUserSelf(userId); }
        public CardStatus GetCardStatus(long selectId) { return current.GetCardStatus(selectId); }
        public CardStatus GetFieldCardStatus(int fieldId) { return current.GetFieldCardStatus(fieldId); }
        [SerializeField] BattleTimer timer;
        [SerializeField] BattleInEffect battleInEffect;
        [SerializeField] BattleButton menuButton;
        /// <summary>
        /// Set at the start of OnGameOverCoroutine. It ends the HandshakeCheck loop and stops
        /// OnSelfHeathCheckFailed from opening its dialog.
        /// </summary>
        bool isBattleEnd = false;
        public bool IsTutorial { get { return SingletonMonoBehaviour<UserDataRepository>.Instance.tutorialKey.StartsWith(TutorialPrefix); } }
        public bool IsLesson { get { return SingletonMonoBehaviour<UserDataRepository>.Instance.tutorialKey.StartsWith(LessonPrefix); } }
        /// <summary>
        /// Falls back to UNKNOWN while no model has arrived, so IsTutorialBattle and the two checks
        /// below are false until the first REFRESH.
        /// </summary>
        public BattleType BattleType { get { return current != null ? current.common.BattleType : BattleType.UNKNOWN; } }
        public bool IsTutorialBattle { get { return BattleType == BattleType.CPU_TUTORIAL || BattleType == BattleType.CPU_JUN_LESSON; } }
        /// <summary>
        /// The four user flags are checked first, so any one of them keeps the time limit even for
        /// a CPU battle type. For example, a battle of type CPU with isRankMatchCPU set returns
        /// false and keeps its thinking time. Only CPU, CPU_QUEST and CPU_PARTNER_QUEST can return
        /// true.
        /// </summary>
        private bool isCPU_Battle_TimeLimitOFF()
        {
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.isRankMatchCPU) return false;
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHomunculusResult) return false;
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHalloweenResult) return false;
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.isChristmasResult) return false;
            if (this.BattleType == BattleType.CPU)              return true;
            if (this.BattleType == BattleType.CPU_QUEST)        return true;
            if (this.BattleType == BattleType.CPU_PARTNER_QUEST)return true;
            return false;
        }
        /// <summary>
        /// Emotes are allowed in the three human match types, and in a CPU battle only when
        /// isRankMatchCPU is set. That rank-match CPU case therefore also keeps its time limit in
        /// the check above.
        /// </summary>
        private bool isEmoteEnable()
        {
            if (this.BattleType == BattleType.MATCH_RANK)       return true;
            if (this.BattleType == BattleType.MATCH_ROOM)       return true;
            if (this.BattleType == BattleType.MATCH_FRIEND)     return true;
            if (this.BattleType == BattleType.CPU && SingletonMonoBehaviour<UserDataRepository>.Instance.isRankMatchCPU) return true;
            return false;
        }

        /// <summary>
        /// Unity runs this as a coroutine. For a lesson, the battle begins only when the tutorial
        /// window invokes its BattleStart callback, after a 0.5 s pause. Otherwise BattleStart runs
        /// as soon as Init finishes.
        /// </summary>
        IEnumerator Start()
        {
            yield return Init();

            Debug.Log("IsTutorial: " + IsTutorial);
            Debug.Log("IsLesson: " + IsLesson);
            if (IsLesson)
            {
                yield return new WaitForSeconds(0.5f);
                var data = new TutorialWindowPageData
                {
                    key = SingletonMonoBehaviour<UserDataRepository>.Instance.tutorialKey, 
                    callback = BattleStart
                };
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.TutorialWindow, true, data);
            }
            else
            {
                BattleStart();
            }
        }

        /// <summary>
        /// Input stays locked until OnBattleStart finishes the intro. The UI is pushed to z −9 and
        /// the field raised to y 20, the start positions BattleStartMovie tweens back to the
        /// origin. The loads run one after another, and the final WaitUntil holds until the sound
        /// player reports itself initialised.
        /// </summary>
        IEnumerator Init()
        {
            inputController.InputLock();
            battleUI.position = new Vector3(0, 0, -9);
            battleField.position = new Vector3(0, 20, 0);

            yield return SingletonMonoBehaviour<UserDataRepository>.Instance.LoginTask();
            yield return SingletonMonoBehaviour<MasterDataRepository>.Instance.MasterDataLoadAll();
            yield return SingletonMonoBehaviour<CRISoundPlayer>.Instance.SoundDataLoadAll();
            yield return new WaitUntil(() => SingletonMonoBehaviour<CRISoundPlayer>.Instance.isInit);
        }

        /// <summary>
        /// Passing a callback makes SendBattleCommand skip its own log replay. OnBattleStart then
        /// replays the logs itself, starting from index 0.
        /// </summary>
        void BattleStart()
        {
            BattleBGM.PlayNormalBGM();

            SendBattleCommand(BattleApiCommand.REFRESH, null, () => { StartCoroutine(OnBattleStart()); });
        }

        IEnumerator OnBattleStart()
        {
            // Tutorial and lesson battles zero the thinking time and disable the menu button. Only
            // this copy of the model changes; later replies carry their own value. Zero is what
            // timer.SetTimeLimit receives below.
            if (IsTutorialBattle)
            {
                current.common.thinkingTime = 0;
                menuButton.Interactable = false;
            }
            
            Debug.Log("BattleType: " + BattleType);

            if (IsLesson)
            {
                current.common.thinkingTime = 0;
                menuButton.Interactable = false;
            }

            // Plain CPU and quest battles also get zero here, unless one of the flags in
            // isCPU_Battle_TimeLimitOFF is set.
            if (isCPU_Battle_TimeLimitOFF())
            {
                current.common.thinkingTime = 0;
            }

            // Must run before InitBattleEnvironment, which reads the button's active state to
            // decide whether emote sprites are loaded at all.
            if (isEmoteEnable())
            {
                emoteButton.SetActive(true);
            }
            else
            {
                emoteButton.SetActive(false);
            }

            IsSelfTurn = current.common.IsSelfTurn;
            timer.SetTimeLimit(current.common.thinkingTime);

            PlayBattleStartVoice();

            // Textures for both sides are loaded before InitBattleEnvironment, which reads
            // PlayerData and EnemyData for partner art and decks.
            yield return SingletonMonoBehaviour<BattleResources>.Instance.LoadObjects();
            yield return SingletonMonoBehaviour<BattleResources>.Instance.LoadTextures(PlayerData);
            yield return SingletonMonoBehaviour<BattleResources>.Instance.LoadTextures(EnemyData);
            yield return InitBattleEnvironment();

            // Status comes before field, so deck counters start at stock plus hand before
            // AddCardToHand takes one off per hand card. For example, 20 in stock and 5 in hand
            // give 25, which drops to 20 after the hands are laid out.
            InitializeBattleStatus(snapshot);
            InitializeBattleField(snapshot);
            RefreshPlayerData(snapshot);

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_116");
            // The intro sound plays, then the entry effect and the start movie, then a 2 s pause.
            // Only after all of that is input unlocked.
            yield return battleInEffect.Play();

            yield return BattleMovie.BattleStart();
            yield return new WaitForSeconds(2.0f);

            inputController.InputUnlock();

            // Records how many history entries existed when the battle opened.
            logIndex = current.logHistory.Count;
            // Replays the opening logs from index 0. When the replay finishes,
            // OnLogCommandExecFinished runs and the turn loop starts.
            battleLogController.StartPlayBattleLogs(current.logs, 0, OnLogCommandExecFinished);

            // Only human battles watch the connection: a failed self check goes to
            // OnSelfHeathCheckFailed, and HandshakeCheck polls in the background.
            if (!IsCpu)
            {
                PhotonManager.Instance.StartSelfCheck(() =>
                {
                    BattleManager.Instance.OnSelfHeathCheckFailed();
                });

                StartCoroutine(HandshakeCheck());
            }
        }


        /**
         *  パケットが3回来なかったら切断だと判断する
         *  ここに入った場合は、回復はできない
         */
        public void OnSelfHeathCheckFailed()
        {
            // The dialog appears only in a human battle that has not ended. Closing it loads the
            // Home scene, so the battle is abandoned rather than resumed.
            UnityEngine.Debug.LogError("PHOTON NETWORK DISCONNECTED!!");
            if (!IsCpu && !isBattleEnd)
            {
                StartCoroutine(battleDialog.OpenTimeoutDialogCoroutine(()=> {
                    SceneManager.LoadScene(Scene.Home.ToString());
                }));
            }

        }

        /**
         * HandShakeは回線が切れているときは行わない
         */
        IEnumerator HandshakeCheck()
        {
            // Each pass waits pollingInterval (10 s) before starting a handshake, and isBattleEnd
            // is tested only at the top of the loop. A failed handshake sends REFRESH so the
            // client pulls the server state again.
            while (!isBattleEnd)
            {
                yield return new WaitForSeconds(pollingInterval);
                PhotonManager.Instance.StartHandshake(() =>
                {
                    Debug.Log("<color=magenta> - HANDSHAKE SUCCESS =</color>");
                },
                () =>
                {
                    Debug.Log("<color=magenta> - HANDSHAKE FAILED... =</color>");
                    inputCommand.SendCommand(BattleApiCommand.REFRESH);
                });
            }

        }

        public void OnTurnStart(bool isSelf)
        {
            // The flag is set before ActionUpdate, because ActionUpdate passes IsSelfTurn to the
            // card and field managers.
            IsSelfTurn = isSelf;
            ActionUpdate();
        }

        public void OnTurnEnd(bool isSelf)
        {
            // Only the player's own turn end clears the flag. The opponent's turn end leaves it
            // alone until the next OnTurnStart sets it.
            if (isSelf)
            {
                IsSelfTurn = false;
            }
        }
        int logIndex;

        /**
         * On EnemySendCommand
         * 対戦相手が端末から送信されたときの処理
         * PHOTONからよばれる
         */
        public void OnEnemySendCommand()
        {

            // The opponent's command arrives only as a notice, so a REFRESH is sent to fetch the
            // resulting state from the server.
            inputCommand.SendCommand(BattleApiCommand.REFRESH);
        }


        /***
         * Battle Start Init
         */
        IEnumerator InitBattleEnvironment()
        {
            // Partner art, then deck sleeves, then emote sprites (only when the emote button is
            // active). FieldInit runs last and is told whether this side moves first.
            yield return LoadPartner();
            yield return LoadSleeve();
            if (emoteButton.GetActive())
            {
                yield return LoadEmoteSprite();
            }

            SingletonMonoBehaviour<FieldManager>.Instance.FieldInit(IsFirst);
        }


        /***
         * On Log Command Exec Finished
         * 
         * BattleLogControllerからコマンドの処理が終わったタイミングで来たらここの処理
         * 
         */
        public void OnLogCommandExecFinished()
        {
            // Runs after every log replay, at battle start and after each command. It validates
            // the model, refreshes what can be acted on, and then branches on the server's turn
            // owner. In a CPU battle on the opponent's turn, it sends SKIP_CPU so the server plays
            // that turn. If that command returns through SendBattleCommand without a callback, its
            // logs are replayed and this method runs again.
            Debug.Log("LogExec Finished");
            Validate(current);
            ActionUpdate();
            RefreshPlayerData(current);

            Debug.Log(current.common.IsSelfTurn ? "My Turn" : "Wait For Enemy Turn End");

            // AI戦用コード
            if (IsCpu && !current.common.IsSelfTurn)
            {
                Debug.Log("Exec cpu turn");
                inputCommand.SendCommand(BattleApiCommand.SKIP_CPU);
            }
            else
            {
                inputCommand.CommandHandler();
            }
        }

        private void RefreshPlayerData(BattleModel battle)
        {
            // Only logs. The first/second label comes from IsFirst, and the turn label compares
            // turnUserId with firstUserId.
            Debug.LogFormat("{0}\nTurn:{1} {2}", (IsFirst ? "先攻" : "後攻"), battle.common.turnNumber, ((battle.common.turnUserId == battle.common.firstUserId) ? "先攻のターン" : "後攻のターン"));
        }

        void ActionUpdate()
        {
            // Recomputes what the player's cards and the field allow, using the local IsSelfTurn
            // flag.
            SingletonMonoBehaviour<CardManager>.Instance.ActionUpdate(PlayerData, IsSelfTurn);
            SingletonMonoBehaviour<FieldManager>.Instance.ActionUpdate(current, IsSelfTurn);
        }
        void ActionReset()
        {
            // Clears action highlights on cards and field. StartSelectsMode calls it before a
            // selection.
            SingletonMonoBehaviour<CardManager>.Instance.ActionReset(PlayerData);
            SingletonMonoBehaviour<FieldManager>.Instance.ActionReset();
        }
        /// <summary>
        /// Clears the card selection, the field selector and the field state. It sends no command
        /// itself.
        /// </summary>
        public void PressedTurnEnd()
        {
            SingletonMonoBehaviour<CardManager>.Instance.ResetCardSelect();
            fieldSelector.Reset();
            FieldReset();
        }
        public void FieldReset()
        {
            SingletonMonoBehaviour<FieldManager>.Instance.FieldReset();
        }

        public void OffCardSelector()
        {
            SingletonMonoBehaviour<CardManager>.Instance.OffCardSelector(EnemyData);
        }

        /***
         * Send Battle Command
         */
        public void SendBattleCommand(BattleApiCommand cmd, Dictionary<string, string> args = null, System.Action callback = null)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Wrapperを作ってprocessの終わり（成功・失敗どちらも）でstopWatchを止める
            System.Action finished = () =>
            {
                stopWatch.Stop();
                Debug.Log("通信時間: " + stopWatch.Elapsed);
            };

            battleApiProvider.SendCommand(cmd, args,
                () =>
                {
                    finished();

                    current = battleApiProvider.CurrenModelt;
                    snapshot = battleApiProvider.SnapshotModel;

                    if (callback != null)
                    {
                        callback();
                    }
                    else
                    {
                        // LogIndex belongs to the log controller and marks how far the history has
                        // already been played.
                        var history = current.logHistory;
                        int index = battleLogController.LogIndex;
                        battleLogController.StartPlayBattleLogs(history, index, () =>
                        {
                            Debug.Log("play command logs finished");
                            OnLogCommandExecFinished();
                        });
                    }

                    // In human battles, every command except REFRESH notifies the opponent, not
                    // only turn-end commands. Both the success and failure callbacks only log.
                    if (!IsCpu && cmd != BattleApiCommand.REFRESH)
                    {
                        PhotonManager.Instance.StartTurnEnd(() =>
                        {
                            Debug.Log("<color=green>TurnEnd - 対戦相手にターンエンド通知に成功しました =</color>");
                        },
                        () =>
                        {
                            Debug.Log("<color=green>TurnEnd - リトライします =</color>");
                        });
                    }

                },
                (error) =>
                {
                    finished();

                    // Only ApiException codes are acted on. Codes not listed in the switch fall to
                    // default and are ignored.
                    if (error is ApiException)
                    {
                        var apiException = error as ApiException;
                        switch (apiException.error.Code)
                        {
                            case 90000: // SELECT ERROR
                                // The server names the card needing a choice and the allowed
                                // candidates. SelectionData keeps these with the original command
                                // and arguments, so the choice stays tied to the command that
                                // required it.
                                var id = apiException.error.selectId;
                                var candidates = apiException.error.candidates;
                                var selection = new SelectionData(cmd, args, id, candidates);
                                inputController.StartSelectMode(selection);
                                break;

                            case 90001: // PLACE ERROR
                                battleDialog.OpenMessageDialog(apiException.error.Message);
                                break;

                            case 90002: // ENERGY ERROR
                                battleDialog.OpenMessageDialog("エナジーが不足しています。");
                                break;

                            case 90010: // Timeout
                                // A server-side timeout ends the battle for this client: after the
                                // dialog, the Home scene loads.
                                StartCoroutine(battleDialog.OpenTimeoutDialogCoroutine(()=> {
                                    SceneManager.LoadScene(Scene.Home.ToString());
                                }));
                                break;

                            case 90020: // ACTION ERROR
                                battleDialog.OpenMessageDialog("このアニマは今攻撃することができません。");
                                break;
                            default:
                                break;
                        }
                    }
                });
        }

        /// <summary>
        /// Locks input, clears the emote dialog and closes the battle, then adds 1 s for a winner.
        /// Exactly one branch then runs, in this priority: lesson, quest, rank match, room, friend,
        /// homunculus, Halloween, Christmas. Any API error is logged and ends the coroutine; the
        /// event-style branches also send the player to the title scene with a message.
        /// </summary>
        IEnumerator ServerRequestResult(bool winner)
        {
            inputController.InputLock();
            SingletonMonoBehaviour<UIManager>.Instance.ClrEmoteDLG();

            yield return ObservableClient.CloseBattleAsync(SingletonMonoBehaviour<UserDataRepository>.Instance.battleId);
            
            if (winner) yield return new WaitForSeconds(1f);

            int lessonId = 0;
            // GetCurrentTutorialType fills lessonId through the ref argument; that id builds the
            // lesson result path.
            if (UserDataRepository.TUTORIAL_TYPE.Lesson == SingletonMonoBehaviour<UserDataRepository>.Instance.GetCurrentTutorialType(ref lessonId))
            {
                var api = ObservableClient.Get<LessonResultResponse>($"lesson/result/{lessonId}");
                yield return api;
                yield return ObservableClient.DialogHandler(api);
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    yield break;
                }
                SingletonMonoBehaviour<UserDataRepository>.Instance.lessonResult = api.Result.Lesson;

                // The tracking event is sent only when the stored lesson entry's Status is not 2.
                var lessonModel = SingletonMonoBehaviour<UserDataRepository>.Instance.lessonModel.FirstOrDefault(x => x.LessonId == lessonId);
                if (lessonModel.Status != 2)
                {
                    AppsflyerSettings.OnTracking(AppsFlyerEventType.Lesson_Clear, lessonId);
                }

            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.IsPlayingQuest())
            {
                // The last path segment is 3 for a win and 2 for a loss; a won quest ends in `/3`.
                var api = ObservableClient.Get<StoryBattleResultResponse>($"story/progress/{SingletonMonoBehaviour<UserDataRepository>.Instance.token}/{(winner ? 3 : 2)}");
                yield return api;
                yield return ObservableClient.DialogHandler(api);
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    yield break;
                }

                SingletonMonoBehaviour<UserDataRepository>.Instance.storyBattleResult = api.Result.BattleResult;
                // battleId is overwritten with the id from the story result, replacing the one
                // used to close the battle.
                SingletonMonoBehaviour<UserDataRepository>.Instance.battleId = api.Result.BattleResult.BattleId.ToString();

                // Quest and partner quest are mutually exclusive here: the partner quest is
                // checked only when no quest is set. Each sends its win or lose event only when
                // its State is not 2.
                if (SingletonMonoBehaviour<UserDataRepository>.Instance.playingQuest != null)
                {
                    if (SingletonMonoBehaviour<UserDataRepository>.Instance.playingQuest.State != 2)
                    {
                        AppsflyerSettings.OnTracking(winner ? AppsFlyerEventType.Quest_Win : AppsFlyerEventType.Quest_Lose, SingletonMonoBehaviour<UserDataRepository>.Instance.playingQuest.QuestId);
                    }
                }
                else if (SingletonMonoBehaviour<UserDataRepository>.Instance.playingPartnerQuest != null)
                {
                    if (SingletonMonoBehaviour<UserDataRepository>.Instance.playingPartnerQuest.State != 2)
                    {
                        AppsflyerSettings.OnTracking(winner ? AppsFlyerEventType.PartnerQuest_Win : AppsFlyerEventType.PartnerQuest_Lose, SingletonMonoBehaviour<UserDataRepository>.Instance.playingPartnerQuest.QuestId);
                    }
                }
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isBattleResult)
            {
                // The event id comes from the first schedule entry with EventType 1. The
                // homunculus, Halloween and Christmas branches use 5, 6 and 7 the same way.
                var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 1).EventId;
                var api = ObservableClient.Get<MultiBattleRankMatchResultResponse>($"multibattle/rankmatch/battle_result/{eventId}/{SingletonMonoBehaviour<UserDataRepository>.Instance.battleId}");
                yield return api;
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    // タイトル転送するエラー
                    if (api.Error.Message.Contains("70020"))
                    {
                        PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                        yield return ChangeSceneTitle("日付が変わりました。\nタイトル画面へ戻ります", 0);
                    }
                    else
                    {
                        yield return ChangeSceneTitle(api.Error.Message, 0);
                    }
                    yield break;
                }
                // On success the saved result key is deleted and the rank result is stored for the
                // result page. The homunculus, Halloween and Christmas branches repeat this
                // pattern.
                PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel = api.Result.RankMatchResult;
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isRoomMatchResult)
            {
                // Room and friend results return DefaultResponse, so after the error check nothing
                // is stored.
                var api = ObservableClient.Get<DefaultResponse>($"multibattle/roommatch/battle_result/{SingletonMonoBehaviour<UserDataRepository>.Instance.battleId}");
                yield return api;
                yield return ObservableClient.DialogHandler(api);
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    yield break;
                }
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isFriendMatchResult)
            {
                var api = ObservableClient.Get<DefaultResponse>($"multibattle/friendmatch/battle_result/{SingletonMonoBehaviour<UserDataRepository>.Instance.battleId}");
                yield return api;
                yield return ObservableClient.DialogHandler(api);
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    yield break;
                }
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHomunculusResult)
            {
                var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 5).EventId;
                var api = ObservableClient.Get<MultiBattleRankMatchResultResponse>($"multibattle/homunculus/battle_result/{eventId}/{SingletonMonoBehaviour<UserDataRepository>.Instance.battleId}");
                yield return api;
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    // タイトル転送するエラー
                    if (api.Error.Message.Contains("70020"))
                    {
                        PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                        yield return ChangeSceneTitle("日付が変わりました。\nタイトル画面へ戻ります", 0);
                    }
                    else
                    {
                        yield return ChangeSceneTitle(api.Error.Message, 0);
                    }
                    yield break;
                }
                PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel = api.Result.RankMatchResult;
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHalloweenResult)
            {
                var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 6).EventId;
                var api = ObservableClient.Get<MultiBattleRankMatchResultResponse>($"multibattle/halloween/battle_result/{eventId}/{SingletonMonoBehaviour<UserDataRepository>.Instance.battleId}");
                yield return api;
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    // タイトル転送するエラー
                    if (api.Error.Message.Contains("70020"))
                    {
                        PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                        yield return ChangeSceneTitle("日付が変わりました。\nタイトル画面へ戻ります", 0);
                    }
                    else
                    {
                        yield return ChangeSceneTitle(api.Error.Message, 0);
                    }
                    yield break;
                }
                PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel = api.Result.RankMatchResult;
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isChristmasResult)
            {
                var eventId = SingletonMonoBehaviour<UserDataRepository>.Instance.multiBattleHomeModel.Schedule.FirstOrDefault(x => x.EventType == 7).EventId;
                var api = ObservableClient.Get<MultiBattleRankMatchResultResponse>($"multibattle/xmas/battle_result/{eventId}/{SingletonMonoBehaviour<UserDataRepository>.Instance.battleId}");
                yield return api;
                if (api.HasError)
                {
                    Debug.LogError(api.Error);
                    // タイトル転送するエラー
                    if (api.Error.Message.Contains("70020"))
                    {
                        PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                        yield return ChangeSceneTitle("日付が変わりました。\nタイトル画面へ戻ります", 0);
                    }
                    else
                    {
                        yield return ChangeSceneTitle(api.Error.Message, 0);
                    }
                    yield break;
                }
                PlayerPrefs.DeleteKey("prefix_playerprefs_battle_result");
                SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchResultModel = api.Result.RankMatchResult;
            }
        }

        /// <summary>
        /// Player then enemy partner images load one after the other at size M, straight into each
        /// object's SpriteRenderer.
        /// </summary>
        IEnumerator LoadPartner()
        {
            {
                var illust = playerPartnerImage.GetComponent<SpriteRenderer>();
                yield return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(PlayerData.partnerPath, ImageSize.M, illust).StartAsCoroutine();
            }
            {
                var illust = enemyPartnerImage.GetComponent<SpriteRenderer>();
                yield return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(EnemyData.partnerPath, ImageSize.M, illust).StartAsCoroutine();
            }
        }

        IEnumerator LoadSleeve()
        {
            // Sleeves load player first, then enemy, each from its own side's data.
            yield return playerDeck.LoadDeck(PlayerData);
            yield return enemyDeck.LoadDeck(EnemyData);
        }

        /// <summary>
        /// Entry i holds the sprite for MasterEmotes[i]. PlayEmote depends on this index match, so
        /// the array is filled only by LoadEmoteSprite.
        /// </summary>
        GameObject[] EmoteImgStore;
        /// <summary>
        /// Template cloned once per master emote; the clone must carry a SpriteRenderer.
        /// </summary>
        [SerializeField] private GameObject OrgEmoteImgStore;
        /// <summary>
        /// Needs a child object named EmoStore under this manager, which becomes the parent of
        /// every clone. The images load one at a time, one wait per emote, so the time grows with
        /// the master emote count.
        /// </summary>
        IEnumerator LoadEmoteSprite()
        {

            GameObject HldObj = this.transform.Find("EmoStore").gameObject;
            int EmoteMstSz = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes.Length;
            EmoteImgStore = new GameObject[EmoteMstSz];
            
            for(int EmoteMstLp = 0; EmoteMstLp < EmoteMstSz; ++EmoteMstLp)
            {
                EmoteImgStore[EmoteMstLp] = Instantiate(OrgEmoteImgStore) as GameObject;
                MasterEmoteModel EmoMstDat = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes[EmoteMstLp];
                var IMG = EmoteImgStore[EmoteMstLp].GetComponent<SpriteRenderer>();
                yield return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(EmoMstDat.ImgPath, ImageSize.UnSpecified, IMG).StartAsCoroutine();
                EmoteImgStore[EmoteMstLp].transform.SetParent(HldObj.transform);
            }

        }

        /// <summary>
        /// The UI slides from z −9 to the origin over 1 s. After the 1 s delay, the field drops
        /// from y 20 to the origin over another 1 s as sound SE_118 plays. The two moves take about
        /// 2 s in total.
        /// </summary>
        public void BattleStartMovie()
        {
            DOTween.To(() => battleUI.position, (x) => { battleUI.position = x; }, new Vector3(0, 0, 0), 1f).SetEase(Ease.OutQuad);
            fieldCamera.GetComponent<FieldCamera>().SetDefault(1, 0);
            float time = 1f;
            Observable.Timer(System.TimeSpan.FromSeconds(time))
                .Subscribe(_ =>
                {
                    SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_118");
                });

            DOTween.To(() => battleField.position, (x) => { battleField.position = x; }, new Vector3(0, 0, 0), 1f).SetEase(Ease.OutCubic).SetDelay(time).OnComplete(() => { });
        }

        /// <summary>
        /// In human battles the opponent is told the game is over, but success and failure both
        /// continue into the same coroutine. The result flow therefore never depends on that
        /// notice.
        /// </summary>
        public void OnGameOver(bool winner)
        {
            Debug.Log("GameOver!");
            if (!IsCpu)
            {
                PhotonManager.Instance.StartGameover(() =>
                {
                    Debug.Log("Gameover success!");
                    StartCoroutine(OnGameOverCoroutine(winner));
                },
                () =>
                {
                    Debug.Log("Gameover failed..");
                    StartCoroutine(OnGameOverCoroutine(winner));
                });
            }
            else
            {
                StartCoroutine(OnGameOverCoroutine(winner));
            }

        }

        /// <summary>
        /// isBattleEnd is set first, which stops the handshake loop and the disconnect dialog. The
        /// give-up dialog is shown only to the winner; a timeout shows the matching dialog to
        /// either side. Reporting the result and the end movie run as separate coroutines, not
        /// awaited here, and the network disconnects 1 s later.
        /// </summary>
        public IEnumerator OnGameOverCoroutine(bool winner)
        {
            isBattleEnd = true;
            if (winner && current.common.VictoryReason == BattleVictoryReason.GiveUp)
            {
                yield return battleDialog.OpenEnemyGiveUpDialogCoroutine();
            }

            if (current.common.VictoryReason == BattleVictoryReason.Timeout)
            {
                if (winner)
                {
                    yield return battleDialog.OpenEnemyTimeoutDialogCoroutine();
                }
                else
                {
                    yield return battleDialog.OpenTimeoutDialogCoroutine();
                }
            }

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.BGMStop();
            timer.Stop();

            StartCoroutine(ServerRequestResult(winner));

            StartCoroutine(BattleMovie.BattleEnd(winner));
            
            // A tutorial win raises the tutorial progress to 3 only when it is below 3, so the
            // tracking event is sent once.
            if (winner && IsTutorial && SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial < 3)
            {
                SingletonMonoBehaviour<UserDataRepository>.Instance.common.Tutorial = 3;
                AppsflyerSettings.OnTracking(AppsFlyerEventType.Tutorial_Battle);
            }

            yield return new WaitForSeconds(1.0f);
            PhotonNetwork.Disconnect();
            yield return null;
        }

        /// <summary>
        /// Shakes the main camera for the given seconds: strength 0.2 on x and y, vibrato 10,
        /// randomness 90, no snapping, fading out.
        /// </summary>
        public void DamageShake(float _time)
        {
            Camera.main.transform.DOShakePosition(_time, new Vector3(0.2f, 0.2f, 0), 10, 90, false, true);
        }

        /// <summary>
        /// A null object returns at once. Enumerating a Transform yields only its direct children,
        /// and the recursion covers every deeper level.
        /// </summary>
        public static void SetLayer(GameObject gobject, int layerNo)
        {
            if (gobject == null)
            {
                return;
            }
            // 対象のゲームオブジェクトのレイヤーを変更
            gobject.layer = layerNo;

            // 対象の子孫のゲームオブジェクトをすべて取得して、レイヤーを変更
            foreach (Transform n in gobject.transform)
            {
                SetLayer(n.gameObject, layerNo);
            }
        }


        /// <summary>
        /// selectId is not read; entering select mode only resets action highlights.
        /// </summary>
        public void StartSelectsMode(long selectId)
        {
            ActionReset();
        }

        /***
         * On GiveUp 
         * Giveupボタンが押されたタイミングでサーバーへ送信
         */
        public void OnGiveup()
        {
            if (!IsSelfTurn)
            {
                Debug.LogError("自分のターンにはギブアップボタン押せない");
                return;
            }

            battleDialog.OpenGiveUpConfirmDialog(() =>
            {
                inputCommand.SendCommand(BattleApiCommand.GIVE_UP);
            });
        }

        /***
         * On Settings
         * バトル中に設定ボタンが押されたら
         */
        public void OnSettings()
        {
            SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.MenuSetting, false, null);
        }

        /***
         * バトル終了時の結果表示ページの遷移先
         */
        public void PageResult(bool setWinner)
        {
            int iType = 0;
            if (SingletonMonoBehaviour<UserDataRepository>.Instance.GetCurrentTutorialType(ref iType) == UserDataRepository.TUTORIAL_TYPE.Lesson)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultLesson, false, null);
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.IsPlayingQuest())
            {
                if (setWinner)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultStory, false, new BattleResultStoryPageData
                    {
                        winner = setWinner,
                        alreadyLevelup = false
                    });
                }
                else
                {
                    SceneManager.LoadScene(Scene.Home.ToString());
                }
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isBattleResult)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultRankmatch, false, new BattleResultRankmatchPageData
                {
                    winner = setWinner,
                    alreadyRankup = false
                });
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHomunculusResult)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultRankmatch, false, new BattleResultRankmatchPageData
                {
                    winner = setWinner,
                    alreadyRankup = false
                });
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isHalloweenResult)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultRankmatch, false, new BattleResultRankmatchPageData
                {
                    winner = setWinner,
                    alreadyRankup = false
                });
            }
            else if (SingletonMonoBehaviour<UserDataRepository>.Instance.isChristmasResult)
            {
                SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.BattleResultRankmatch, false, new BattleResultRankmatchPageData
                {
                    winner = setWinner,
                    alreadyRankup = false
                });
            }
            else
            {
                SceneManager.LoadScene(Scene.Home.ToString());
            }
        }

        /// <summary>
        /// These four helpers pick the player's or the opponent's object by side; static code
        /// reaches them through the singleton.
        /// </summary>
        public StatusHp GetHP(bool isSelf) { return isSelf ? playerHp : enemyHp; }
        public StatusEnergy GetEnergy(bool isSelf) { return isSelf ? playerEnergy : enemyEnergy; }
        public DeckController GetDeck(bool isSelf) { return isSelf ? playerDeck : enemyDeck; }
        public PlayerData GetPlayerData(bool isSelf) { return isSelf ? PlayerData : EnemyData; }

        /// <summary>
        /// IsFirst comes from `current`, but the values come from the given model. For example,
        /// when IsFirst is false, the player is afterUser. Deck counts start at stock plus hand.
        /// </summary>
        void InitializeBattleStatus(BattleModel battle)
        {
            var playerData = IsFirst ? battle.firstUser : battle.afterUser;
            var enemyData = IsFirst ? battle.afterUser : battle.firstUser;
            playerHp.Set(playerData.hp, playerData.maxHP);
            enemyHp.Set(enemyData.hp, enemyData.maxHP);
            playerEnergy.Set(playerData.AvailableEnergyCount);
            enemyEnergy.Set(enemyData.AvailableEnergyCount);
            playerDeck.Set(playerData.stock.Count + playerData.hands.Count);
            enemyDeck.Set(enemyData.stock.Count + enemyData.hands.Count);
        }


        /// <summary>
        /// Lays out first-player hands, then second-player hands, then the field cards. Field keys
        /// must be numeric strings for int.Parse, and null entries mark empty places, which are
        /// skipped.
        /// </summary>
        void InitializeBattleField(BattleModel battle)
        {
            Debug.Log("battle.first_user.hands");
            foreach (var CardStatus in battle.firstUser.hands)
            {
                Debug.Log(JsonUtility.ToJson(CardStatus, true));
                AddCardToHand(CardStatus);
            }
            Debug.Log("battle.after_user.hands");
            foreach (var CardStatus in battle.afterUser.hands)
            {
                Debug.Log(JsonUtility.ToJson(CardStatus, true));
                AddCardToHand(CardStatus);
            }

            Debug.Log("battle.fields");
            foreach (var entry in battle.fields)
            {
                Debug.LogFormat("{0}\n{1}", entry.Key, (entry.Value == null) ? "null" : JsonUtility.ToJson(entry.Value, true));
                var place = int.Parse(entry.Key);
                var cardStatus = entry.Value;
                if (cardStatus == null) continue;
                PlaceCard(place, cardStatus);
            }
        }

        /// <summary>
        /// Static, so it reaches the manager through the singleton. An existing card object is
        /// taken out of the card manager and re-added, so it is registered once and now placed in
        /// the hand. Only the player's own cards get the action flag, cost and power.
        /// </summary>
        static void AddCardToHand(CardStatus cardStatus)
        {
            bool isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(cardStatus.userId);

            // Every card dealt to a hand takes one card off that side's deck counter, so the deck
            // display has to be set from the stock count plus the hand count before the hands are laid out.
            SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf).Remove();

            BattleCardItem battleCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(cardStatus.selectId, isSelf);
            if (battleCard == null)
            {
                battleCard = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(cardStatus.selectId, isSelf);
            }
            else
            {
                SingletonMonoBehaviour<CardManager>.Instance.RemoveCard(battleCard);
            }

            if (isSelf)
            {
                battleCard.isActionFlag = cardStatus.CanPlace;
                battleCard.SetStatus(cardStatus.cost, cardStatus.power);
            }

            battleCard.SetHand();
            battleCard.locate = CardLocate.Hand;

            SingletonMonoBehaviour<CardManager>.Instance.AddCard(battleCard, isSelf);

            int handCount = SingletonMonoBehaviour<CardManager>.Instance.GetHandCardsCount(isSelf);
            battleCard.SetOrderInLayer(handCount + 1);  // カードの初期値の opOrderInLayer が1なので、下のレイヤーにカードが、すれて出されないよう +1 して表示。カードの枚数は +1 しない数で表示しているので、カードの表示枚数は一致する
            battleCard.SetMasterData(cardStatus.GetMasterCard());
            battleCard.SetTexture(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf));
            SingletonMonoBehaviour<CardManager>.Instance.CardPosition(isSelf, handCount, 5/*init*/, ref battleCard, 0.0f);
        }


        /// <summary>
        /// Only Attack and Trigger places get a card; a field of any other kind is left empty here.
        /// </summary>
        static void PlaceCard(int place, CardStatus cardStatus)
        {
            FieldController field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(place);
            if (field.GetLocate() == CardLocate.Attack)
            {
                PlaceAttackCard(field, cardStatus);
            }
            else if (field.GetLocate() == CardLocate.Trigger)
            {
                PlaceTriggerCard(field, cardStatus);
            }
        }

        /// <summary>
        /// A new attack card is created hidden and registered. The summon is then handed to
        /// BattleLogController, the same path the log replay uses.
        /// </summary>
        static void PlaceAttackCard(FieldController field, CardStatus cardStatus)
        {
            bool isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(cardStatus.userId);
            BattleCardItem battleCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(cardStatus.selectId, isSelf);
            if (battleCard == null)
            {
                battleCard = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(cardStatus.selectId, isSelf);
                battleCard.gameObject.SetActive(false);
                SingletonMonoBehaviour<CardManager>.Instance.AddCard(battleCard, isSelf);
                battleCard.SetMasterData(cardStatus.GetMasterCard());
                battleCard.SetTexture(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf));
            }

            BattleLogController.SetSummonData(field, battleCard, cardStatus);
            BattleLogController.Summon(field);
        }

        /// <summary>
        /// Unlike attack cards, a trigger card is placed directly: it is bound to the field, set to
        /// the field's position and scaled to 0.8.
        /// </summary>
        static void PlaceTriggerCard(FieldController field, CardStatus cardStatus)
        {
            bool isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(cardStatus.userId);
            BattleCardItem battleCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(cardStatus.selectId, isSelf);
            if (battleCard == null)
            {
                battleCard = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(cardStatus.selectId, isSelf);
                SingletonMonoBehaviour<CardManager>.Instance.AddCard(battleCard, isSelf);
                battleCard.SetMasterData(cardStatus.GetMasterCard());
                battleCard.SetTexture(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf));
            }

            field.SetCard(battleCard);
            field.UpdateCardStatus(cardStatus);
            battleCard.locate = field.GetLocate();
            battleCard.SetTrigger(field.transform.position);
            battleCard.transform.position = field.transform.position;
            battleCard.transform.localScale = Vector3.one * 0.8f;
        }


        /// <summary>
        /// The argument is a point seen by the field camera. It is projected to screen space and
        /// back out through the UI camera, at a depth equal to the negated UI camera z. With the UI
        /// camera at z −10, the depth is 10, which lands the point on the z 0 plane.
        /// </summary>
        public Vector3 FieldToUIPoint(Vector3 uiPoint)
        {
            var worldToScreenPosition = RectTransformUtility.WorldToScreenPoint(fieldCamera, uiPoint);
            var screenPoint = new Vector3(worldToScreenPosition.x, worldToScreenPosition.y, -uiCamera.transform.position.z);
            return uiCamera.ScreenToWorldPoint(screenPoint);
        }

        /// <summary>
        /// The inverse of FieldToUIPoint: it projects through the UI camera and back out through
        /// the field camera, at the depth given by the field camera's z.
        /// </summary>
        public Vector3 UIToFieldPoint(Vector3 uiPoint)
        {
            var worldToScreenPosition = RectTransformUtility.WorldToScreenPoint(uiCamera, uiPoint);
            var screenPoint = new Vector3(worldToScreenPosition.x, worldToScreenPosition.y, -fieldCamera.transform.position.z);
            return fieldCamera.ScreenToWorldPoint(screenPoint);
        }


        // Validate
        // Debug用

        void Validate(BattleModel battle)
        {
            ValidateCount(battle);

            foreach (var userCard in battle.PlayerData.hands)
            {
                var playerCard = SingletonMonoBehaviour<CardManager>.Instance.GetPlayerCard(userCard.selectId);
                ValidateCard(userCard, playerCard);
            }
            foreach (var userCard in battle.EnemyData.hands)
            {
                var enemyCard = SingletonMonoBehaviour<CardManager>.Instance.GetEnemyCard(userCard.selectId);
                ValidateCard(userCard, enemyCard);
            }
            foreach (var entry in battle.fields)
            {
                var fieldId = int.Parse(entry.Key);
                var serverCard = entry.Value;
                ValidateField(fieldId, serverCard);
            }
        }

        /// <summary>
        /// Pairs each server value with its client counterpart: thinking time with the timer, HP
        /// with the HP gauges, stock with the deck counters, hand sizes with the card manager, and
        /// energy with the energy gauges.
        /// </summary>
        void ValidateCount(BattleModel battle)
        {
            System.Func<string, object, object, string> logfmt = (title, server, client) =>
            {
                return string.Format("[validate error]\n{0}(server: {1}, client: {2})", title, server, client);
            };


            var thinkingTimeServer = battle.common.thinkingTime;
            var timeclient = timer.TimeLimit;

            var hpServerPlayer = battle.PlayerData.hp;
            var hpClientPlayer = SingletonMonoBehaviour<BattleManager>.Instance.GetHP(true).Value;

            var hpServerEnemy = battle.EnemyData.hp;
            var hpClientEnemy = SingletonMonoBehaviour<BattleManager>.Instance.GetHP(false).Value;


            var stockServerPlayer = battle.PlayerData.stock.Count;
            var stockClientPlayer = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(true).Count;

            var stockServerEnemy = battle.EnemyData.stock.Count;
            var stockClientEnemy = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(false).Count;

            var handCountServerPlayer = battle.PlayerData.hands.Count;
            var handCountClientPlayer = SingletonMonoBehaviour<CardManager>.Instance.GetHandCardsCount(true);

            var handCountServerEnemy = battle.EnemyData.hands.Count;
            var handCountClientEnemy = SingletonMonoBehaviour<CardManager>.Instance.GetHandCardsCount(false);

            var energyServerPlayer = battle.PlayerData.AvailableEnergyCount;
            var energyClientPlayer = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(true).Count;

            var energyServerEnemy = battle.EnemyData.AvailableEnergyCount;
            var energyClientEnemy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(false).Count;
        }

        /// <summary>
        /// Returns when either the server or the client card is null. The message builder reports
        /// selectId 0 and the name "null" when the server card is missing.
        /// </summary>
        void ValidateCard(CardStatus serverCard, BattleCardItem clientCard)
        {
            System.Func<string, object, object, string> logfmt = (title, server, client) =>
            {
                var id = (serverCard != null) ? serverCard.selectId : 0;
                var name = (serverCard != null) ? serverCard.GetMasterCard().Name : "null";
                return string.Format("[validate error] selectId: {0}, name: {1}\t{2}(server: {3}, client: {4})", id, name, title, server, client);
            };

            if (serverCard == null)
            {
                return;
            }
            if (clientCard == null)
            {
                return;
            }
            
        }

        void ValidateField(int fieldId, CardStatus serverCard)
        {
            System.Func<string, object, object, string> logfmt = (title, server, client) =>
            {
                var name = (serverCard != null) ? serverCard.GetMasterCard().Name : "null";
                return string.Format("[validate error] fieldId: {0}, name: {1}\t{2}(server: {3}, client: {4})", fieldId, name, title, server, client);
            };

            FieldController field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(fieldId);
            if (field == null)
            {
                return;
            }

            // Only the last two digits of the id choose the place kind. For example, 203 gives 3
            // (Attack), 105 gives 5 (Trigger), 107 gives AssistItem and 199 gives SelectHolder.
            // Any other value gets the enum's zero value and returns at the check below.
            int fieldNoLow = fieldId % 100;
            CardLocate locate = (fieldNoLow >= 1 && fieldNoLow <= 3) ? CardLocate.Attack
                                                          : (fieldNoLow >= 4 && fieldNoLow <= 6) ? CardLocate.Trigger
                                                          : (fieldNoLow == 7) ? CardLocate.AssistItem
                                                          : (fieldNoLow == 99) ? CardLocate.SelectHolder
                                                          : default(CardLocate);
            if ((int)locate == 0)
            {
                return;
            }
            
            ValidateCard(serverCard, field.card);
        }


        public void OnPlayerTimeout()
        {
            // The player's timeout is handled entirely by the input controller.
            inputController.OnPlayerTimeout();
        }

        public void OnEnemyTimeout()
        {
            StartCoroutine(_OnEnemyTimeout());
        }

        IEnumerator _OnEnemyTimeout()
        {
            // Waits 3 s before asking the server to apply the opponent's timeout.
            yield return new WaitForSeconds(3f);
            inputCommand.SendCommand(BattleApiCommand.TRY_TIMEOUT);
        }


        // 雑音声再生
        void PlayBattleStartVoice()
        {
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayVoice("revolve", current.PlayerData.voicePath);
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayVoice("revolve", current.EnemyData.voicePath);
        }

        // ポケットスペースでの暇つぶし時のスタック回避対策
        public void OnApplicationPause(bool pauseStatus)
        {
            // Unity calls this on pause and resume. On resume, a health check runs; success sends
            // REFRESH so the client catches up on anything missed while paused, and failure does
            // nothing here.
            if (pauseStatus)
            {
                Debug.Log("applicationWillResignActive or onPause");
            }
            else
            {
                Debug.Log("applicationDidBecomeActive or onResume");

                PhotonManager.Instance.StartHealthCheck(()=> {
                    inputCommand.SendCommand(BattleApiCommand.REFRESH);
                },()=> {
                });
            }
        }

        /// <summary>
        /// Looks the emote up by id in the master list and takes the sprite at the same index of
        /// EmoteImgStore, so LoadEmoteSprite must have run. The scan does not stop at a match: with
        /// a repeated id, the last match's sprite is used and each match's voice plays. With no
        /// match, a null sprite is passed.
        /// </summary>
        public void PlayEmote(int iEmoteID, bool bPlayer)
        {
            int EmoteMstSz = SingletonMonoBehaviour < MasterDataRepository>.Instance.master.MasterEmotes.Length;
            Sprite spriteObj = null;
            for(int EmoteMstLp = 0; EmoteMstLp < EmoteMstSz; ++EmoteMstLp)
            {
                if(SingletonMonoBehaviour < MasterDataRepository>.Instance.master.MasterEmotes[EmoteMstLp].EmoteId == iEmoteID)
                {
                    spriteObj = EmoteImgStore[EmoteMstLp].GetComponent<SpriteRenderer>().sprite;
                    
                    if(SingletonMonoBehaviour < MasterDataRepository>.Instance.master.MasterEmotes[EmoteMstLp].IsVoice())
                    {
                        string voice = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes[EmoteMstLp].Voice;
                        string sheet = SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterEmotes[EmoteMstLp].Sheet;
                        SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlayVoice(voice,sheet);
                    }
                }
            }

            // bPlayer chooses which side's emote object shows the sprite.
            if (bPlayer)
            {
                playerEmote.EmoteOn(spriteObj);
            }
            else
            {
                enemyEmote.EmoteOn(spriteObj);
            }
        }

        public bool IsSelfEmotePlay()
        {
            // True while the player's emote object is active, meaning an emote is still on screen.
            if (playerEmote.gameObject.GetActive()) return true;
            return false;
        }
    }
}
