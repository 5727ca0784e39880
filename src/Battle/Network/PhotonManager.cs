/*
 * Runs the networking side of a two-player battle over Photon: it connects, finds or creates rooms
 * (keyword rooms and ranked rooms filtered by tier), and exchanges text commands with the opponent
 * through a MessageRPCView. SendCommand builds each message as a BattleRPCCommand name plus
 * "_"-joined arguments, and ResponseMessage splits incoming text the same way and dispatches on
 * the parsed command. Before each Photon request, single-shot Action fields are registered;
 * ExecDelegate runs and clears them when the matching Photon callback arrives, so a newer request
 * replaces a pending one. Matchmaking runs in this order: the joining non-master sends Prepare,
 * the master replies Ready, the joiner sends Start, and the master creates the battle and
 * broadcasts SceneChange. Health check, gameover, turn end and handshake each pair a ping with a
 * timeout coroutine that the pong stops or flags; turn end and handshake retry before reporting
 * failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using MessagePack;

namespace Battle.Network
{
    //-----------------------------------------------------------------------
    /// <summary>
    /// Photonサーバとの通信を行う【Serverへ】
    /// </summary>
    //-----------------------------------------------------------------------
    public class PhotonManager : SingletonMonoBehaviour<PhotonManager>
    {
        /// <summary>
        /// Replaced in Awake by the MessageRPCView found under the instantiated rpcPrefab, so any
        /// value assigned in the inspector is overwritten.
        /// </summary>
        [SerializeField] public MessageRPCView view;
        [SerializeField] public GameObject rpcPrefab;

		/// <summary>
		/// Set true by OnReceivedRoomListUpdate and cleared by ConnectPhoton and after each ranked
		/// round; IsReady and _RankCoroutine wait on it before trusting GetRoomList.
		/// </summary>
		public bool isRefreshRoomList = false;                          // 現在有効なルームを一度でも取得したかどうか
        /// <summary>
        /// Holds the first element of the create-failure payload; the friend-room failure dialog
        /// reads it to choose its text.
        /// </summary>
        private int RoomCraeteErrCode;                                  //Room作成失敗時のエラーコード
        private string battleID = "111111";                             // バトルID

        private static Action zo;
        private static Action zp;

        /// <summary>
        /// Recorded only when JoinRoomNameMatch_JoinOrCreate picks an existing room to join.
        /// </summary>
        private string JoinhRoomName = string.Empty;                    // 自分がJoinしようとしているルーム名
        /// <summary>
        /// Countdown in seconds used by ChkJoinRoomNameMatchTimeOut; zero or below means no
        /// countdown is running. The JoinRoomNameMatch callbacks arm it.
        /// </summary>
        private float RoomMatchTimeOutTM = 0f;                          //TimeOut用の時間カウント
        private string RoomMatchKeyWord;                        //最後に作ったマッチキーワード名

        /// <summary>
        /// Single-shot callbacks: ExecDelegate runs each at most once and then nulls it, and
        /// assigning a new one drops whatever was pending.
        /// </summary>
        private Action onCreateRoomSuccess = null;                      // ルーム作成成功
        private Action onCreateRoomFailed = null;                       // ルーム作成失敗
        private Action onJoinRoomSuccess = null;                        // ルームに参加が成功したら呼ばれる
        private Action onJoinRoomFailed = null;                         // ルームに参加が失敗が失敗したら呼ばれる
        private Action onJoinLobby = null;                              // ロビーに参加したら呼ばれる
        private Action onRandomJoinFailed = null;                       // 入れるルームがなかったら呼ばれる

        /// <summary>
        /// Kept so that StopRankedQueue stops the same enumerator that StartRankedQueue started.
        /// </summary>
        private IEnumerator rankCoroutine;                              // マッチング用のタイマー              
        public Action onTurnEnd;
        /// <summary>
        /// Passed to CreatePVP when the master handles Start, and checked on SceneChange to decide
        /// whether the battle path is saved to PlayerPrefs.
        /// </summary>
        [SerializeField] private BattleType matchType;
        /// <summary>
        /// Started as a coroutine with a result, a partner id, a leader card id and a costume path;
        /// timeouts pass 0, 0 and null.
        /// </summary>
        private BattleStarter.MatchingCallback matchCallback;           // マッチング完了後に呼ばれるコールバック

        /// <summary>
        /// Each timer field stores the enumerator handed to StartCoroutine so the matching Stop
        /// method can cancel it.
        /// </summary>
        private IEnumerator healthCheckTimer;                           // タイムアウト用のタイマー
        private Action onHealthCheckSuccss;                             // HealthCheck成功したら呼ばれる
        private Action onHealthCheckFailed;                             // HealthCheck失敗したら呼ばれる

        private IEnumerator gameoverTimer;                              // タイムアウト用のタイマー
        private Action onGameoverSuccss;                                // gameover成功したら呼ばれる
        private Action onGameoverFailed;                                // gameover失敗したら呼ばれる

        private IEnumerator turnEndTimer;                               // turnEndタイムアウト用のタイマー
        /// <summary>
        /// TurnEndTimer checks this after its wait; a success sets it true, so a timeout that fires
        /// afterwards does nothing.
        /// </summary>
        private bool abortTurnEndTimer = false;                         // ターンエンドのタイマーを中止するためのフラグ
        private Action onTurnEndScuccess;                               // turnEnd成功したら呼ばれる
        private Action onTurnEndFailed;                                 // turnEnd失敗したら呼ばれる
        /// <summary>
        /// With a limit of 3, one turn end sends up to four pings: the first, then retries at
        /// counts 1, 2 and 3. The failure action runs on the timeout seen at count 3, about 12
        /// seconds after the first ping.
        /// </summary>
        private int maxRetry = 3;                                       // ターンエンドリトライ上限回数
        /// <summary>
        /// Reset only in OnTurnEndSuccess; StartTurnEnd leaves it unchanged.
        /// </summary>
        private int retryCount = 0;                                     // ターンエンドのリトライ回数

        private IEnumerator selfCheckCoroutine;                         // セルフチェック用のタイマー

        /// <summary>
        /// Handshake mirrors the turn-end scheme, with its own flag, callbacks and counter.
        /// </summary>
        private IEnumerator handshakeTimer;                             // handshakeタイムアウト用のタイマー
        private bool abortHandshake = false;                            // handshakeのタイマーを中止するためのフラグ
        private Action onHandshakeSuccess;                              // handshake成功したら呼ばれる
        private Action onHandshakeFailed;                               // handshake失敗したら呼ばれる
        /// <summary>
        /// A limit of 1 allows one retry: ping, 3 s timeout, retry, 3 s timeout, then the failure
        /// action.
        /// </summary>
        private int maxHandShakeRetry = 1;                              // hangdshakeリトライ回数
        private int handshakeRetryCount = 0;                            // hangdshakeのリトライ回数


        /// <summary>
        /// base.Awake runs first to set up the singleton. The RPC view is then created as a child
        /// of this object, and ResponseMessage is registered before any network traffic can arrive.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            var obj = Instantiate(rpcPrefab, this.transform);
            view = obj.GetComponentInChildren<MessageRPCView>();
            SetupRPCCallback();
        }

        public void SetupRPCCallback()
        {
            view.SetRPCCallback(ResponseMessage);
        }

        // Use this for initialization
        void Start ()
        {
        }
	    
        // Update is called once per frame
        void Update ()
        {
		}

        /// <summary>
        /// Clears the ready flag and the keyword-match countdown, so IsReady stays false until a
        /// fresh room list arrives after this connection.
        /// </summary>
        public void ConnectPhoton()
        {
            isRefreshRoomList = false;
            RoomMatchTimeOutTM = 0;
            // The fixed version string is the game version Photon uses to group clients, so only
            // clients connecting with the same string can see each other's rooms.
            PhotonNetwork.ConnectUsingSettings("v1.0");
            Debug.Log("Photon Connecting...");
        }

        /// <summary>
        /// Requires both a ready Photon connection and at least one room-list update since the last
        /// ConnectPhoton.
        /// </summary>
        public bool IsReady()
        {
            return PhotonNetwork.connectedAndReady == true && isRefreshRoomList == true;         
        }

        private void OnConnectedToMaster()
        {
            Debug.Log("On Connected Master");    
        }

        /// <summary>
        /// Photon calls these handlers by method name. Here the RPC callback is registered again in
        /// case the view changed, and then any pending lobby action runs.
        /// </summary>
        void OnJoinedLobby()
        {
            Debug.Log("PhotonManager OnJoinedLobby");
            view.SetRPCCallback(ResponseMessage);
            Debug.Log("Lobby is default=" + PhotonNetwork.lobby.IsDefault);
            Debug.Log("Lobby=" + PhotonNetwork.lobby.Name);

            ExecDelegate(ref onJoinLobby);      // 登録されているActionを実行
        }
       
        void OnCreatedRoom()
        {
            ExecDelegate(ref onCreateRoomSuccess);      // 登録されているActionを実行
        }

        void OnJoinedRoom()
        {
            Debug.Log("PhotonManager OnJoinedRoom");
            Debug.Log(" Im Maser? " + PhotonNetwork.isMasterClient);
            ExecDelegate(ref onJoinRoomSuccess);        // 登録されているActionを実行

            // Only the joining side (the non-master) opens the matchmaking exchange. It sends its
            // costume first so the master's matching dialog can show it, then sends Prepare, which
            // makes the master answer with Ready.
            if(!PhotonNetwork.isMasterClient)
            {
                SendCostumePath();
                SendCommand(BattleRPCCommand.Prepare, PhotonTargets.Others);
            }
        }

        /// <summary>
        /// Photon passes the error code as the first array element; it is stored before the failure
        /// action runs because the friend-room failure dialog reads it.
        /// </summary>
        private void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            RoomCraeteErrCode = Convert.ToInt32(codeAndMsg[0]);
            Debug.Log("PhotonManager OnPhotonCreateRoomFailed");
            ExecDelegate(ref onCreateRoomFailed);        // 登録されているActionを実行
        }

        /// <summary>
        /// A failed direct join fires the same action as a failed random join, so the keyword
        /// fallbacks registered by JoinFriendRoom and JoinRoomNameMatch also run here.
        /// </summary>
        void OnPhotonJoinRoomFailed()
        {
            Debug.Log("PhotonManager OnPhotonJoinRoomFailed");
            ExecDelegate(ref onRandomJoinFailed);       // 登録されているActionを実行
        }

        void OnDisconnectedFromPhoton()
        {
            Debug.Log("PhotonManager OnDisconnectedFromPhoton");
        }

        public void OnSendMessage()
        {
            view.SendMessageRPC(string.Empty, PhotonTargets.Others);
        }

        void OnPhotonRandomJoinFailed()
        {
            Debug.Log("On Photon Random Join Failed");
            ExecDelegate(ref onRandomJoinFailed);       // 登録されているActionを実行
        }
        
        // 登録されている Action が nullでないならば
        // 登録されている Action を実行し、nullにする
        private void ExecDelegate(ref Action action)
        {
            if (action != null)      // 登録されている Action が nullでないならば
            {
                action();           // 登録されている Action を実行し
                action = null;      // nullにする
            }
        }

        // 合言葉による出会い
        public void JoinFriendRoom(string keyword, Action onJoinFriendRoomFinished = null)
        {
            // Tries to join a room named exactly after the keyword; if the join fails, the failure
            // action creates a friend room with that name instead.
            onJoinRoomSuccess = () =>
            {  // ルームに入ったら呼ばれるAction
                Debug.Log("join room success");
                Debug.Log("RoomName => " + PhotonNetwork.room.Name);
                return;
            };

            onRandomJoinFailed = () =>
            { // ルーム取得失敗時に呼ばれるAction

                Debug.Log("join room failed");
                CreateFriendRoom(keyword);   // ルーム作成
            };

            PhotonNetwork.JoinRoom(keyword);   // 存在しない場合は CreateFriendRoom(keyword);  に進行
        }

        /// <summary>
        /// ランクマッチのPhoton側の処理
        /// </summary>
        public void StartRankedQueue()
        {
            Debug.Log("Start Ranked Queue");
            rankCoroutine = _RankCoroutine();
            StartCoroutine(rankCoroutine);
        }

        /// <summary>
        /// ランクマッチの待機を停止するタイマー
        /// </summary>
        public void StopRankedQueue()
        {
            if(rankCoroutine != null)
            {
                StopCoroutine(rankCoroutine);
            }
        }

        /// <summary>
        /// 部屋名をキーにマッチングを行う処理
        /// </summary>
        public void JoinRoomNameMatch(string keyword, Action onJoinFriendRoomFinished = null)
        {

            // Registers actions only where none is pending, so an action set earlier for the same
            // event is kept. A successful join arms a 30–90 s countdown, and a failed join arms a
            // 0.5–1 s countdown, which makes ChkJoinRoomNameMatchTimeOut report a timeout almost
            // immediately.
            if(onJoinRoomSuccess == null){
                onJoinRoomSuccess = () =>
                {  // ルームに入ったら呼ばれるAction
                    Debug.Log("join room success");
                    Debug.Log("RoomName => " + PhotonNetwork.room.Name);
                    RoomMatchTimeOutTM = UnityEngine.Random.Range(30f,90f);
                    return;
                };
            }

            if(onRandomJoinFailed == null){
                onRandomJoinFailed = () =>
                { // ルーム取得失敗時に呼ばれるAction

                    Debug.Log("join room failed");
                    RoomMatchTimeOutTM = UnityEngine.Random.Range(0.5f,1f);
                };
            }

            // Cleared before the request so that a countdown left over from an earlier attempt
            // cannot report a timeout for this one; only the callbacks above re-arm it.
            RoomMatchTimeOutTM = 0f;                    //強制タイムアウト成立防止のためにリセット
            RoomMatchKeyWord = keyword;

            JoinRoomNameMatch_JoinOrCreate(keyword);
        }
        
        /// <summary>
        /// Photon.Requestの部屋情報を強制的に取得　→　検索して部屋を見つけたらJOIN　見つからなかったら作成
        /// </summary>
        /// <param name="keyword"></param>
        private void JoinRoomNameMatch_JoinOrCreate(string keyword)
        {
            // 既存部屋の検索
            string userPid = SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId;
            // Rooms created by this method are named keyword + PlayerId. A candidate is therefore
            // matched by total length and keyword prefix: with keyword "abc" and an 8-character
            // id, only 11-character names starting with "abc" qualify. This works only when the
            // creator's id is as long as this player's.
            int targetLength = userPid.Length + keyword.Length;
            RoomInfo[] rooms = PhotonNetwork.GetRoomList();

            // The first room with that shape and at most one player is joined. If the loop finds
            // none, a friend room named keyword + own PlayerId is created, which later searchers
            // will match.
            for (int i = 0; i < rooms.Length; i++)
            {
                if (rooms[i].Name.Length == targetLength
                        && rooms[i].Name.Substring(0, keyword.Length) == keyword
                            && rooms[i].PlayerCount <= 1)
                {
                    //募集の還る部屋がが見つかったらJOIN
                    PhotonNetwork.JoinRoom(rooms[i].Name);
                    Debug.Log("JOIN ROOM : " + rooms[i].Name);
                    JoinhRoomName = rooms[i].Name;
                    return;
                }
            }

            //見つからないかったらCREATE
            CreateFriendRoom(keyword + userPid);
            Debug.Log("CREATE ROOM : " + keyword + userPid);                        
        }

        /// <summary>
        /// RoomJoinMatchのタイムアウト監視処理
        /// </summary>
        public bool ChkJoinRoomNameMatchTimeOut()
        {
            // Meant to be polled every frame. It returns true exactly once, on the frame the
            // countdown crosses zero, and false afterwards because the value stays at or below
            // zero. For example, an armed 0.7 s countdown yields true after about 0.7 s of frame
            // time.
            if (RoomMatchTimeOutTM <= 0) return false;

            RoomMatchTimeOutTM -= Time.deltaTime;
            if (RoomMatchTimeOutTM <= 0)
            {
                if(PhotonNetwork.room != null){
                    Debug.Log(PhotonNetwork.room.ToString());
                }
                return true;
            }
            return false;
        }

        public IEnumerator _RankCoroutine()
        {
            // Each of the five rounds waits up to 2.5 s for a room list, tries each ranked room
            // within the current tier window one second apart, creates its own ranked room, waits
            // 10 s, leaves that room and widens the window. The queue ends early only when a join
            // succeeds or a Prepare arrives, because both call StopRankedQueue.
            int myRank = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchStatus.Hierarchy;  // 自分のランク ( ティア + 階級)
            float interval = 10.0f;         // 次に行う処理までの時間
            int maxTryCount = 5;           // おおむね5回位で最低一人とはしたい
            int currentDiff = 0;            // mmrの下限上限差分

            int iRange =  GetMatchRange(myRank);     //今居るランクからテーブル上一番遠いランクを検知して索敵範囲の総讐を取得

            // Splits the farthest table distance into five growing steps. For example, iRange 12
            // gives a step of 12/5+1 = 3, so the windows are ±3, 6, 9, 12 and 15, and the last
            // window always reaches at least iRange.
            int iDff_V = (iRange / maxTryCount) + 1;  //何かしら取得できる問うと思われる範囲を一つずつ小さなレンジを段階的に大きくしていく

            currentDiff += iDff_V;
            for (int i = 0; i < maxTryCount; i++)
            {
                int ChkCnt=0;
                // Polls every 0.5 s, at most five times, for a fresh room list; after about 2.5 s
                // it goes on with whatever list Photon holds.
                while(!isRefreshRoomList && ChkCnt < 5){
                    ChkCnt++;
                    yield return new WaitForSeconds(0.5f);
                }

                // ルーム一覧を取得
                List<RoomInfo> rooms = GetValidRankedRoom(myRank, currentDiff);

                // 一つ一つのルームにJoin
                foreach (RoomInfo room in rooms)
                {
                    // Reassigned before every join attempt because ExecDelegate clears it after a
                    // success; a successful join stops this coroutine during its next wait.
                    onJoinRoomSuccess = () =>
                    {
                        StopRankedQueue();
                        return;
                    };

                    PhotonNetwork.JoinRoom(room.Name);

                    // Gives the join request a second to resolve before the next room is tried.
                    yield return new WaitForSeconds(1.0f);
                }

                // ルーム作成
                CreateRankedRoom(myRank);

                // 一定時間待つ
                yield return new WaitForSeconds(interval);

                // Leaves the room created this round so the next round can search again with a
                // wider window.
                PhotonNetwork.LeaveRoom();
                    
                // Cleared so the next round waits for a room list received after leaving.
                isRefreshRoomList = false;
                // diffを増やす
                currentDiff += iDff_V;
            }

            // 一致する対戦相手が見つかりませんでした
            if(matchCallback != null){
                // Reached only when all five rounds pass without the queue being stopped, so the
                // caller gets a TimeOut result with no opponent data.
                StartCoroutine(matchCallback(BattleStarter.ResultMatching.TimeOut, 0, 0, null));
            }
        }

        /// <summary>
        /// Photonマッチング範囲の総范囲費を取得
        /// </summary>
        /// <param name="MyRank"></param>
        /// <returns></returns>
        private int GetMatchRange(int MyRank)
        {
            // Returns the largest absolute distance between MyRank and any entry of MatchingTBL,
            // plus one. For example, a table {1, 5, 9} with rank 4 gives distances 3, 1 and 5, so
            // the result is 6; an empty table gives 1.
            int[] rankTBL = SingletonMonoBehaviour<UserDataRepository>.Instance.rankMatchStatus.MatchingTBL;
            int iMax = 0;
            for (int i = 0; i < rankTBL.Length; i++)
            {
                int dif = Math.Abs(rankTBL[i] - MyRank);
                if(dif > iMax)
                {
                    iMax = dif;
                }
            }

            return iMax + 1;
        }

        /// <summary>
        /// Keeps rooms that have fewer than two players, carry both lobby properties, have
        /// match_type "ranked" and a tier within ±diff inclusive. For example, tier 10 with diff 3
        /// accepts tiers 7 through 13. The tier is unboxed as int, which matches how
        /// CreateRankedRoom stores it.
        /// </summary>
        private List<RoomInfo> GetValidRankedRoom(int tier, int diff)
        {
            // Reads only properties listed in CustomRoomPropertiesForLobby, since those are the
            // only ones sent with the lobby room list.
            RoomInfo[] rooms = PhotonNetwork.GetRoomList();
            List<RoomInfo> validRoomList = new List<RoomInfo>();

            foreach (RoomInfo r in rooms)
            {
                object roomTier = null;
                object matchType = null;

                // プレイヤー2的に入ってたら次に進む
                if (r.PlayerCount >= 2)
                {
                    // Rooms with two players are already full because ranked and friend rooms are
                    // created with MaxPlayers 2.
                    continue;
                }

                // ティアが取得できなかったら次に進む
                if (r.CustomProperties.TryGetValue("tier", out roomTier) == false)
                {
					continue;
				}

                // ルーム条件フィルタ
                if (r.CustomProperties.TryGetValue("match_type", out matchType) == false)
                {
                    continue;
                }
                // Friend rooms also publish match_type, with "friend", so this check keeps them
                // out of ranked matching.
                if((string)matchType != "ranked")
                {
                    continue;
                }

                // tier条件フィルタ
                int trgRank = (int)roomTier;

                if(
                    ((tier - diff) <= trgRank) && (trgRank <= (tier + diff)) 
                            && ChkMatchTBL(trgRank)
                )
                {
                    validRoomList.Add(r);
                }
            }

            return validRoomList;
        }

        /// <summary>
        /// テーブルを使ったマッチング参照処理
        /// </summary>
        /// <param name="trgRank"></param>
        /// <returns></returns>
        private bool ChkMatchTBL(int trgRank)
        {
            return true;
        }
        

        /// <summary>
        /// 合言葉対戦用のルーム作成
        /// </summary>
        public void CreateFriendRoom(string roomName, Action onCreateFriendRoomFinished = null)
        {
            Debug.Log("Create Friend Room");

            // The room is visible and open so others can find it in the room list. Only match_type
            // is published to the lobby, and that is enough to keep the room out of ranked
            // searches.
            RoomOptions roomOptions = new RoomOptions()
            {
                IsVisible = true,
                IsOpen = true,
                MaxPlayers = 2,
                CustomRoomProperties = new ExitGames.Client.Photon.Hashtable
                {
                    { "match_type", "friend" }       // friend
                },
                CustomRoomPropertiesForLobby = new string[] { "match_type" }   // Lobbyで LobbyやRoomで公開するCustomProperies
            };

            // ルーム作成失敗時の処理
            onCreateRoomFailed = () =>  // ルーム作成失敗コールバック
            {
                Debug.Log("Create Ranked Room Failed");
                // On failure, the current matching is cancelled through BattleStarter, and the
                // dialog shows once that cancellation completes.
                StartCoroutine( SingletonMonoBehaviour<BattleStarter>.Instance.CancelRoomMatchBattleMatching(() =>
                {
                    string errMsg = string.Empty;
                    errMsg = "ルームの作成に失敗しました。";
                    // The stored create-failure code selects the more specific "name already in
                    // use" message; any other code keeps the generic one.
                    if(RoomCraeteErrCode == 32766){
                        errMsg = "そのルーム名は既に使用されています\n別のルーム名を使用してください。";
                    }

                    SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
                    var connectNetworkDialog = (SingleDialog)SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.Single, new SingleDialogData { text = errMsg, errorCode = 0 }, false);
                    // Marks the error dialog so it closes itself.
                    connectNetworkDialog.SetSelfCloseFLG(true);
                    return;
                }));
            };

            Guid guid = Guid.NewGuid();

            // ルーム作成成功時の処理
            onCreateRoomSuccess = () =>
            {
                Debug.Log("Create Ranked Room Success =>" + guid.ToString());
                return;
            };

            // Uses the caller's name unchanged, so creation fails when a room with that name
            // already exists and the failure action above runs.
            PhotonNetwork.CreateRoom(roomName, roomOptions, null);
        }

        /// <summary>
        /// ランクマッチ用のルーム作成
        /// </summary>
        public void CreateRankedRoom(int tier)
        {
            Debug.Log("Create Ranked Room");
            // Publishes both match_type and tier to the lobby, because GetValidRankedRoom filters
            // on both from the room list alone.
            RoomOptions roomOptions = new RoomOptions()
            {
				IsVisible = true,
                IsOpen = true,
                MaxPlayers = 2,
                CustomRoomProperties = new ExitGames.Client.Photon.Hashtable
                {
                    { "match_type", "ranked" },       // ranked
                    { "tier", tier }                        // バトル到達の総合ティアレベル
                },
                CustomRoomPropertiesForLobby = new string[] { "match_type", "tier" }   // Lobbyで LobbyやRoomで公開するCustomProperies
            };
            Debug.Log("Create Ranked Room!");

			Guid guid = Guid.NewGuid();

			// ルーム作成成功時の処理
			onCreateRoomSuccess = () =>
			{
                Debug.Log("Create Ranked Room Success =>" + guid.ToString());
                return;
			};



			// ルーム作成失敗時の処理
			onCreateRoomFailed = () =>  // ルーム作成失敗コールバック
            {
                Debug.Log("Create Ranked Room Failed");
                return;
            };

			// A new GUID for each room, so ranked room names do not collide; rooms are found only
			// through their published properties.
			PhotonNetwork.CreateRoom(guid.ToString(), roomOptions, null);
			
        }

        /// <summary>
        /// ルーム一覧取得成功時のコールバック
        /// </summary>
		public void OnReceivedRoomListUpdate()
		{
            // Set before the empty check, so an empty list still counts as refreshed and releases
            // the waits in IsReady and _RankCoroutine.
            isRefreshRoomList = true;
			RoomInfo[] rooms = PhotonNetwork.GetRoomList();
			if (rooms.Length == 0)
			{
                Debug.Log("ルームが一つもありません");
                return;
			}

			for (int i = 0; i < rooms.Length; i++)
			{

                Debug.Log("RoomName:" + rooms[i].name);
			}
		}

        /// <summary>
        /// RPCで送信を行います
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="tgt"></param>
        /// <param name="arg"></param>
        public void SendCommand(BattleRPCCommand cmd, PhotonTargets tgt = PhotonTargets.All, string arg = "")
        {
            // Wire format is the enum name, plus "_" and arg when arg is not empty. For example,
            // EmotePlay with "3" becomes "EmotePlay_3". The receiver splits on "_", so an arg that
            // contains underscores arrives as several fields.
            string packet = cmd.ToString();
            if (arg != string.Empty) {
                packet += "_" + arg;
            }
            Debug.Log("Send Command");
            view.SendMessageRPC(packet, tgt);
        }
		public void SendCommandReady()
		{
            // カード情報を確認
            // ユーザーidもしくはエネミーidをもらう.
            BattleRPCCommand aCmd = BattleRPCCommand.Ready;
            // Builds "Ready_playerId_partnerId_leaderCardId_costumePath"; the receiver needs all
            // five fields, with partnerId and leaderCardId parsing as integers.
            string packet = aCmd.ToString();
            string playerID = SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId;
            string enemyID = SingletonMonoBehaviour<UserDataRepository>.Instance.common.PartnerId.ToString();
            string cardID = SingletonMonoBehaviour<UserDataRepository>.Instance.common.LeaderCardId.ToString();
			string costumePath = SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumePath();
			packet = packet + "_" + playerID + "_" + enemyID + "_" + cardID + "_" + costumePath;

            Debug.Log("Send Command Ready");
            view.SendMessageRPC(packet, PhotonTargets.Others);
		}

		public void SendCostumePath()
        {
            string cardID = SingletonMonoBehaviour<UserDataRepository>.Instance.common.LeaderCardId.ToString();
            string costumePath = SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumePath();
            // Sent as "CostumePath_cardId_path", so the receiver finds the card id in args[1] and
            // the path in args[2].
            string packet = cardID + "_" + costumePath;
            string debugPath = SingletonMonoBehaviour<UserDataRepository>.Instance.common.GetCostumePath();
            SendCommand(BattleRPCCommand.CostumePath, PhotonTargets.Others, packet);
            Debug.Log("***** : Send CostumePath -> " + packet);
        }

        private void SendMessageRPC(string text)
        {
            view.SendMessageRPC("rpc test message", PhotonTargets.All);
        }

        public void SetMatchType(BattleType type)
        {
            this.matchType = type;
        }
        
		/// <summary>
		/// マッチング完了後に呼ばれる関数をセットする
		/// </summary>
		/// <param name="cb"></param>
		public void SetMatchingCallback(BattleStarter.MatchingCallback cb)
        {
            this.matchCallback = cb;
        }

        /// <summary>
        /// Ready通信を行う
        /// </summary>
		public void OnRpcReady()
		{
			// The master sends its Ready data, and the non-master sends Start with its own
			// PlayerId. Start goes to All, but only the master acts on it.
			if (PhotonNetwork.isMasterClient == true)
			{
				SendCommandReady();

			}
			else
			{
				var id = SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId;
				SendCommand(BattleRPCCommand.Start, PhotonTargets.All, id);   // 対戦相手情報をマスタークライアントへ送る
			}

		}

		/// <summary>
		/// PhotonViewが受信次第に呼び出されるコールバック
		/// </summary>
		/// <param name="rpcMess"></param>
		private void ResponseMessage(MessageRPCView.RpcMessage rpcMess)
        {
            // An empty text such as the one OnSendMessage sends splits into a single empty field,
            // which TryParseCommand rejects with a warning.
            if (rpcMess == null || rpcMess.text == null)
            {
                return;
            }

            Debug.Log("ResponseMessage: " + rpcMess.text);

            string[] args = rpcMess.text.Split('_');

            string cmd = args[0];

            BattleRPCCommand command;
            // Unknown or malformed command names are logged and dropped instead of throwing inside
            // the RPC callback.
            if (!TryParseCommand(cmd, out command))
            {
                Debug.LogWarning("Unknown RPC command: " + cmd);
                return;
            }

            switch (command)
            {
                // Received by the master when a player joins its room, so its ranked search stops
                // and it answers with its Ready data.
                case BattleRPCCommand.Prepare:{
                    StopRankedQueue();
                    SendCommandReady();
                }
                break;

                case BattleRPCCommand.Ready:
                {
                    if (args.Length < 5)
                    {
                        Debug.LogWarning("Invalid Ready message");
                        break;
                    }
                    string receivedPid = args[1];
                    string partnerID = args[2];
                    string leaderCardId = args[3];
                    string costumePath = args[4];
                    int result;
                    int leaderCard;
                    // Both numeric fields must parse, otherwise the message is dropped without
                    // touching battleEnemyPid or the match callback.
                    if (!int.TryParse(partnerID, out result) || !int.TryParse(leaderCardId, out leaderCard))
                    {
                        Debug.LogWarning("Invalid Ready message");
                        break;
                    }
                    // The sender's PlayerId becomes the opponent id before the match callback
                    // runs.
                    SingletonMonoBehaviour<UserDataRepository>.Instance.battleEnemyPid = receivedPid;

                    if (this.matchCallback != null)
                    {
                        StartCoroutine(this.matchCallback(BattleStarter.ResultMatching.Success, result, leaderCard, costumePath));
                    }
                }
                break;

                case BattleRPCCommand.Start:
                {
                    if (PhotonNetwork.isMasterClient)   // マスタークライアントの場合
                    {
                        if (args.Length < 2)
                        {
                            Debug.LogWarning("Invalid Start message");
                            break;
                        }
						// Closing the room before the battle is created keeps any third client
						// from joining while the scene change is pending.
						PhotonNetwork.room.IsOpen = false;  // バトル画面へ遷移するときにRoom入室拒否フラグを閉じる
						
                        string receivedPid = args[1];
                        SingletonMonoBehaviour<UserDataRepository>.Instance.battleEnemyPid = receivedPid;
                        var playerId = SingletonMonoBehaviour<UserDataRepository>.Instance.common.PlayerId; // 自分のid
                        // When CreatePVP hands back the battle id, SceneChange goes to All,
                        // including the master itself, so both clients store the same id and load
                        // the battle scene through the same handler.
                        Action<string> sceneChangeAndStart = (battleId) =>
                        {
                            Debug.Log("battle create finish");
                            SendCommand(BattleRPCCommand.SceneChange, PhotonTargets.All, battleId);
                        };
                        // バトルを作成する
                        StartCoroutine(SingletonMonoBehaviour<BattleStarter>.Instance.CreatePVP(playerId, receivedPid, matchType, sceneChangeAndStart));

                    }
                }
                break;

                case BattleRPCCommand.SceneChange:
                {
                    if (args.Length < 2)
                    {
                        Debug.LogWarning("Invalid SceneChange message");
                        break;
                    }
                    string receivedBattleID = args[1];

                    // Stored before the scene load so the battle scene can read it; ranked matches
                    // also save eventID/battleId under a PlayerPrefs key.
                    SingletonMonoBehaviour<UserDataRepository>.Instance.battleId = receivedBattleID;
                    
                    //PlayerPrefsにオフライン保持用のバトルログパスとバトルログを陥没
                    switch (matchType)
                    {
                        case BattleType.MATCH_RANK:{
                            PlayerPrefs.SetString("prefix_playerprefs_battle_result",
                            SingletonMonoBehaviour<UserDataRepository>.Instance.eventID + "/" + SingletonMonoBehaviour<UserDataRepository>.Instance.battleId);
                        } 
                        break;
                    }

                    // スタートシーンを呼び出す
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
                }
                break;

                // ターン情報
                case BattleRPCCommand.TurnEnd:{
                        // A plain TurnEnd only re-enables input through BattleManager and sends no
                        // reply; TurnEndPing does the same and also answers.
                        Debug.Log("Turn End Command");

                        //相手ターン中に押下可能解除の設定だけやっておく
                        SingletonMonoBehaviour<BattleManager>.Instance.OnEnemySendCommand();
                    }
                    break;

                // バトルオーバー情報
                case BattleRPCCommand.BattleEnd:{
                        // マスタークライアントである場合
                        if (PhotonNetwork.isMasterClient) {
                        }
                    }
                    break;

                case BattleRPCCommand.Abort:{
                    }
                    break;

                // ヘルスチェックRPCのリクエスト受信
                case BattleRPCCommand.HealthCheckPing:{
                        // Replies only to the other client; the pong ends the sender's 5 s
                        // health-check timer.
                        SendCommand(BattleRPCCommand.HealthCheckPong, PhotonTargets.Others);
                    }
                    break;

                // ヘルスチェックRPCのレスポンス受信
                case BattleRPCCommand.HealthCheckPong:{
                        OnHealthCheckSuccess();
                    }
                    break;

				// gameover確認PINGの受信
				case BattleRPCCommand.GameoverPing:
					{
						SendCommand(BattleRPCCommand.GameoverPong, PhotonTargets.Others);
					}
					break;

                // gameover確認RPCのレスポンス受信
                case BattleRPCCommand.GameoverPong:
                    {
                        Debug.Log("<color=green>TurnEnd - 対戦相手からの応答を確認 =</color>");
                        // Stops the gameover timer and runs the registered success action.
                        OnGameoverSuccess();
                    }
                    break;

                // TurnEnd確認PINGの受信
                case BattleRPCCommand.TurnEndPing: {
                        Debug.Log("<color=cyan> Get TurnEndPing =</color>");
                        // The pong is sent before local input is unlocked, so the sender's
                        // turn-end timer stops as early as possible.
                        SendCommand(BattleRPCCommand.TurnEndPong, PhotonTargets.Others);

                        //相手ターン中に押下可能解除の設定だけやっておく
                        SingletonMonoBehaviour<BattleManager>.Instance.OnEnemySendCommand();
                    }
                    break;

                // TurnEndRPCのレスポンス受信
                case BattleRPCCommand.TurnEndPong:{
                        Debug.Log("<color=cyan> Get TurnEndPong - 対戦相手が戦況を更新しました =</color>");
                        OnTurnEndSuccess();
                    }
                    break;

                // Handshake PINGRPCの受信
                case BattleRPCCommand.HandshakePing:{
                        // The pong goes to All, so the responding client also gets its own pong
                        // and runs OnHandshakeSuccess, which consumes any handshake success action
                        // pending on its side.
                        SendCommand(BattleRPCCommand.HandshakePong, PhotonTargets.All);
                    }
                    break;
                // Handshake PONG受領
                case BattleRPCCommand.HandshakePong:{
                        OnHandshakeSuccess();
                    }
                    break;

                //エモート表示シンクロ命令受領
                case BattleRPCCommand.EmotePlay:
                {
                    // PlayerPrefs.GetInt returns 0 for a missing key, so incoming emotes are shown
                    // only once that preference has been set to a non-zero value.
                    if(PlayerPrefs.GetInt("prefix_playerprefs_emote") == 0){
                        Debug.Log("Emote prohibited");
                    }else{
                        int emoteId;
                        // Requires an integer emote id in args[1]; the false argument marks the
                        // emote as the opponent's.
                        if (args.Length > 1 && int.TryParse(args[1], out emoteId))
                        {
                            SingletonMonoBehaviour<BattleManager>.Instance.PlayEmote(emoteId, false);
                            Debug.Log("***** : Receive Emote Play -> " + args[1]);
                        }
                        else
                        {
                            Debug.LogWarning("Invalid EmotePlay message");
                        }
                    }
                }
                break;

                //マルチマッチング画面から先んじてServer送信のミッシングを回避する
                case BattleRPCCommand.CostumePath:{
                    int costumeCardId;
                    // Needs both the card id and the path; a message with a non-numeric card id is
                    // dropped.
                    if (args.Length < 3 || !int.TryParse(args[1], out costumeCardId))
                    {
                        Debug.LogWarning("Invalid CostumePath message");
                        break;
                    }
                    // Searches every GameObject for an active one named "MultiMatchingDialog" and
                    // stops at the first name match, even when it has no MultiMatchingDialog
                    // component. If no such dialog is open, the costume data is discarded.
                    UnityEngine.Object[] gameList = GameObject.FindObjectsOfType(typeof(GameObject));
                    foreach(GameObject o in gameList) {
                        if (o.activeInHierarchy && o.name == "MultiMatchingDialog") {
                            MultiMatchingDialog d = o.GetComponent<MultiMatchingDialog>();
                            if (d != null) {
                                d.SetEnemyCostumeInfo(costumeCardId, args[2]);
                            }
                            break;
                        }
                    }
                }
                break;
            }           
        }

        /// <summary>
        /// Enum.Parse is case-insensitive here and also accepts numeric strings, so "7" parses as
        /// HealthCheckPing. A number outside the named values parses too but matches no case in
        /// ResponseMessage. Empty or unknown names return false.
        /// </summary>
        private static bool TryParseCommand(string text, out BattleRPCCommand command)
        {
            command = default(BattleRPCCommand);
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            try
            {
                command = (BattleRPCCommand)System.Enum.Parse(typeof(BattleRPCCommand), text, true);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits, lets one more frame pass, then always runs the action; it can be cancelled only
        /// by stopping the coroutine through its stored enumerator.
        /// </summary>
        private IEnumerator Timer(float waitSec, Action action)
        {
            yield return new WaitForSeconds(waitSec);
            Debug.Log("<color=green> Coroutine Timeout =</color>");
            yield return null;
            action();
        }
        
        /// <summary>
        /// ヘルスチェック 開始
        /// </summary>
        public void StartHealthCheck(Action onSuccess, Action onFailed)
        {
            // The ping is answered with a pong that calls OnHealthCheckSuccess. If no pong arrives
            // within 5 s, the failure action runs instead.
            Debug.Log("Start HealthCheck");

            const float timeout = 5.0f;     // タイムアウト時間(秒)
            onHealthCheckFailed = onFailed;
            onHealthCheckSuccss = onSuccess;
            // The timer is created and the callbacks stored before the ping goes out, so a reply
            // always finds the current success action.
            healthCheckTimer = Timer(timeout, OnHealthCheckFailed);

            SendCommand(BattleRPCCommand.HealthCheckPing, PhotonTargets.Others);
            StartCoroutine(healthCheckTimer);
        }

        private void StopHealthCheck()
        {
            if (healthCheckTimer != null)
            {
                StopCoroutine(healthCheckTimer);
            }
        }

        /// <summary>
        /// Runs only the failure action; the success action stays registered, so a pong arriving
        /// later still runs it.
        /// </summary>
        private void OnHealthCheckFailed()
        {
            ExecDelegate(ref onHealthCheckFailed);      // 登録されているActionを実行
        }

        private void OnHealthCheckSuccess()
        {
            // The timer is stopped before the success action runs, so the timeout cannot also fire
            // for this check.
            StopHealthCheck();                          // タイムアウト停止
            ExecDelegate(ref onHealthCheckSuccss);      // 登録されているActionを実行
        }

        /// <summary>
        /// TurnEnd送信前のGameOver確認処理
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFailed"></param>
        public void StartGameover(Action onSuccess, Action onFailed)
        {
            // Same 5 s ping/pong pattern as the health check, using GameoverPing and GameoverPong.
            Debug.Log("Start Gameover");

            const float timeout = 5.0f;     // タイムアウト時間(秒)
            onGameoverSuccss = onSuccess;
            onGameoverFailed = onFailed;
            gameoverTimer = Timer(timeout, OnGameoverFailed);

            SendCommand(BattleRPCCommand.GameoverPing, PhotonTargets.Others);
            StartCoroutine(gameoverTimer);
        }

        private void StopGameover()
        {
            if (gameoverTimer != null)
            {
                StopCoroutine(gameoverTimer);
            }
        }

        /// <summary>
        /// As with the health check, a timeout leaves the success action registered.
        /// </summary>
        private void OnGameoverFailed()
        {
            ExecDelegate(ref onGameoverFailed);      // 登録されているActionを実行
        }

        private void OnGameoverSuccess()
        {
            StopGameover();                          // タイムアウト停止
            ExecDelegate(ref onGameoverSuccss);      // 登録されているActionを実行
        }

		public void SetTurnEndTimerAbortFlag(bool b)
		{
            Debug.Log("change abort turn end timer to");
            Debug.Log(b);
			abortTurnEndTimer = b;
		}

        /// <summary>
        /// ターンエンド 開始
        /// </summary>
        public void StartTurnEnd(Action onSuccess, Action onFailed)
        {
            // Resets the abort flag, stores both actions and starts a 3 s TurnEndTimer after
            // sending TurnEndPing; a TurnEndPong sets the flag so the timeout is ignored.
            Debug.Log("<color=green>TurnEnd - 対戦相手にターンエンド通知を行います =</color>");

            abortTurnEndTimer = false;
            SetTurnEndTimerAbortFlag(false);
            const float timeout = 3.0f;     // タイムアウト時間(秒)
            onTurnEndScuccess = onSuccess;
            onTurnEndFailed = onFailed;
            turnEndTimer = TurnEndTimer(timeout, OnTurnEndFailed);
            SendCommand(BattleRPCCommand.TurnEndPing, PhotonTargets.Others);
            StartCoroutine(turnEndTimer);
        }

		/// <summary>
		/// Increments the counter first, so OnTurnEndFailed compares the number of retries already
		/// sent with maxRetry. The stored actions are reused.
		/// </summary>
		public void RetryTurnEnd()
		{
            Debug.Log("<color=green>TurnEnd - リトライ処理を開始します =</color>");
            retryCount++;
            Debug.Log(retryCount);
            SetTurnEndTimerAbortFlag(false);
			const float timeout = 3.0f;     // タイムアウト時間(秒)
			turnEndTimer = TurnEndTimer(timeout, OnTurnEndFailed);
			SendCommand(BattleRPCCommand.TurnEndPing, PhotonTargets.Others);
			StartCoroutine(turnEndTimer);
		}

        /// <summary>
        /// Sets the abort flag as well as stopping the coroutine, so a timer that has already
        /// passed its wait still skips its action.
        /// </summary>
        private void StopTurnEnd()
        {
            SetTurnEndTimerAbortFlag(true);
            if (turnEndTimer != null)
            {
                StopCoroutine(turnEndTimer);
                Debug.Log("<color=green>TurnEnd Timer停止 =</color>");
            }
        }

        /// <summary>
        /// Called by the timer on timeout. It stops the timer, then either retries or runs the
        /// failure action once retryCount has reached maxRetry.
        /// </summary>
        private void OnTurnEndFailed()
        {
            StopTurnEnd();                          // タイムアウト停止
            Debug.Log("<color=green>TurnEnd - 相互通信失敗 =</color>");
            if (retryCount >= maxRetry){
                Debug.Log("<color=green>TurnEnd - 相互通信失敗 リトライ回数上限です =</color>");
                ExecDelegate(ref onTurnEndFailed);      // 登録されているActionを実行
            }else{
                Debug.Log("<color=green>TurnEnd - 相互通信失敗 リトライします =</color>");
                RetryTurnEnd();
            }
        }

        /// <summary>
        /// Sets only the abort flag and leaves the coroutine running; the timer then wakes, sees
        /// the flag and ends without calling the failure action.
        /// </summary>
        private void OnTurnEndSuccess()
        {
            Debug.Log("<color=green> TurnEnd - 相互通信成功 =</color>");
            SetTurnEndTimerAbortFlag(true);
            retryCount = 0;
            ExecDelegate(ref onTurnEndScuccess);      // 登録されているActionを実行
        }

        private IEnumerator TurnEndTimer(float waitSec, Action action)
        {
            yield return new WaitForSeconds(waitSec);

            Debug.Log("<color=green> Coroutine Timeout =</color>");
            yield return null;
            Debug.Log("<color=green> AbortFlag=</color>");
            Debug.Log(abortTurnEndTimer);
            // Checked after the wait and one extra frame, so a success arriving any time before
            // this point still cancels the timeout.
            if(!abortTurnEndTimer){
                action();
            }
        }

        /// <summary>
		/// セルフチェック 開始
		/// </summary>
        public void StartSelfCheck(Action onDisconnected)
        {
            // Polls the connection every 5 s until a disconnect is seen. Call StopSelfCheck only
            // after this has run, because it passes the stored enumerator straight to
            // StopCoroutine.
            selfCheckCoroutine = _SelfCheck(onDisconnected);
            StartCoroutine(selfCheckCoroutine);
        }

        public void StopSelfCheck()
        {
            Debug.Log("<color=purple> Photon network disconnected!! </color>");
            StopCoroutine(selfCheckCoroutine);
        }

        private IEnumerator _SelfCheck(Action onDisconnected)
        {
            Debug.Log("<color=purple> Photon Network Self check start!! </color>");
            while (true)
            {
                yield return new WaitForSeconds(5.0f);

                // 自身が切断されているか
                if(PhotonNetwork.connected)
                {
                    Debug.Log("<color=purple> Photon Network is ALIVE </color>");
                    yield return null;
                }
                else
                {
                    // The callback runs once and the coroutine ends; with a null callback the loop
                    // keeps polling.
                    if(onDisconnected != null)
                    {
                        // コールバック
                        Debug.Log("<color=purple> Photon network disconnected!! </color>");
                        onDisconnected();
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// ハンドシェイクのタイマーを中止するためのフラグをセットする
        /// </summary>
        /// <param name="b"></param>
        public void SetHandshakeTimerAbortFlag(bool b)
        {
            // TurnEnd and handshake each have their own abort flag, so one sequence cannot cancel
            // the other's timer.
            Debug.Log("change handshake flag to");
            Debug.Log(b);
            this.abortHandshake = b;
        }

        /// <summary>
        /// 戦闘情報を同期する 
        /// </summary>
        public void StartHandshake(Action onSuccess, Action onFailed)
        {
            // The retry counter is not reset here, only on success.
            Debug.Log("<color=magenta> - 疎通確認 =</color>");

            this.onHandshakeSuccess = onSuccess;    // 成功時に呼ばれるAction
            this.onHandshakeFailed = onFailed;      // 失敗時に呼ばれるAction

            SendHandshakePing();
        }

        /// <summary>
        /// Incremented before the ping is sent, so OnHandshakeFailed compares the number of retries
        /// already made with maxHandShakeRetry.
        /// </summary>
        public void RetryHandshake()
        {
            Debug.Log("<color=magenta> - RETRY 疎通確認 =</color>");

            // リトライカウントを上げる
            handshakeRetryCount++;
            Debug.Log(handshakeRetryCount);

            // リトライ処理
            SendHandshakePing();
        }

        /// <summary>
        /// 疎通確認リクエスト送信
        /// </summary>
        private void SendHandshakePing()
        {
            // 時間関連フラグの初期化
            SetHandshakeTimerAbortFlag(false);

            // タイムアウト時間
            const float timeout = 3.0f;     

            // 失敗した時に呼ばれる処理
            handshakeTimer = HandshakeTimer(timeout, OnHandshakeFailed);

            // The timer is built before the ping goes out and started after it, with the abort
            // flag already cleared, so a pong arriving at any point is honoured.
            SendCommand(cmd: BattleRPCCommand.HandshakePing, tgt: PhotonTargets.Others);

            // ハンドシェイクのタイマーを起動する
            StartCoroutine(this.handshakeTimer);
        } 

        private void StopHandshake()
        {
            SetHandshakeTimerAbortFlag(true);

            if (this.handshakeTimer != null)
            {
                StopCoroutine(this.handshakeTimer);
                Debug.Log("<color=magenta> - Stop handshake timer =</color>");
              
            }
        }

        /// <summary>
        /// 疎通確認失敗
        ///         タイムアウトを止める
        ///         登録されているActionを次実行する
        /// </summary>
        private void OnHandshakeFailed()
        {
            // Stops the timer first; then, after one retry (the limit), runs the failure action,
            // otherwise it pings again.
            StopHandshake();   // タイムアウトを停止する

            Debug.Log("<color=magenta> - handshake 失敗 =</color>");
            if(handshakeRetryCount >= maxHandShakeRetry)
            {
                Debug.Log("<color=magenta> - handshake リトライ回数上限です =</color>");
                ExecDelegate(ref this.onHandshakeFailed);      // 登録されているActionを実行
            }
            else
            {
                Debug.Log("<color=magenta> - handshake リトライします =</color>");
                RetryHandshake();
            }
        }

        /// <summary>
        /// 疎通確認成功
        ///         タイムアウトを止める
        ///         リトライ情報を破棄
        ///         登録されているActionを次実行する
        /// </summary>
        private void OnHandshakeSuccess()
        {
            Debug.Log("<color=magenta> - handshake 相互通信成功 =</color>");
            // Sets only the abort flag; the running HandshakeTimer sees it after its wait and
            // skips the failure action.
            SetHandshakeTimerAbortFlag(true);
            handshakeRetryCount = 0;
			ExecDelegate(ref this.onHandshakeSuccess);      // 登録されているActionを実行
        }

        /// <summary>
        /// タイマー起動
        /// </summary>
        /// <param name="waitSec"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        private IEnumerator HandshakeTimer(float waitSec, Action action)
        {
            yield return new WaitForSeconds(waitSec);

            yield return null;
            // Read after the wait and one extra frame, so a pong arriving inside the 3 s window
            // suppresses the failure action.
            if (!this.abortHandshake)   // 中止フラグが立っていない場合
            {
				// waitSec秒の間リクエストが返ってこなかったらfailedAction実行
                action();
            }
        }

        /// <summary>
        /// 相手側にエモートを表示させる
        /// </summary>
        /// <param name="iEmoteID"></param>
        public void SendEmotePlay(int iEmoteID)
		{
			// Sends the id to the opponent and plays the emote locally with true. The local emote
			// is not gated by the emote preference that the receiving side checks.
			SendCommand(BattleRPCCommand.EmotePlay, PhotonTargets.Others, iEmoteID.ToString());
			SingletonMonoBehaviour<BattleManager>.Instance.PlayEmote(iEmoteID, true);
            Debug.Log("***** : Send Emote Play -> " + iEmoteID.ToString());
		}

		public void MatchTimeOut()
		{
			// Reports a TimeOut result with zero ids and a null path, as the ranked queue does
			// when its last round ends.
			if(this.matchCallback != null){
				StartCoroutine(this.matchCallback(BattleStarter.ResultMatching.TimeOut, 0, 0, null));
			}
		}

        /// <summary>
        /// Members travel as their names, not their numbers, so renaming one changes the message
        /// format both clients must share. Because numeric text also parses, the explicit values
        /// are part of that format too.
        /// </summary>
        public enum BattleRPCCommand
        {
            Prepare = 0,
            Ready = 1,
            Start = 2,
            SceneChange = 3,
            TurnEnd = 4,
            BattleEnd = 5,
            Abort = 6,
            HealthCheckPing = 7,
            HealthCheckPong = 8,
            GameoverPing = 9,
            GameoverPong = 10,
            TurnEndPing = 11,
            TurnEndPong = 12,
            HandshakePing = 13,
            HandshakePong = 14,
            EmotePlay = 15,
            CostumePath = 16,
        }
    }
}
