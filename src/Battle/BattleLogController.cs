/*
 * Replays a list of BattleLogs entries one at a time as on-screen battle events. CommandAction
 * reads the entry at logIndex, casts its action to BattleCommand and starts the matching handler
 * coroutine. Every handler ends by calling NextCommand (or Finished), which pauses 0.2 seconds,
 * advances logIndex and dispatches the next entry, so only one entry plays at a time. Playback
 * ends when the index runs past the list, or at GAME_OVER or SETTLEMENT, and then the onFinished
 * callback given to StartPlayBattleLogs runs once. Most pauses go through LogWaitSEC, which
 * SetSkipWait can cut short for three seconds, and DrawSkip can cut draw animations. Handlers work
 * through the BattleManager, CardManager and FieldManager singletons and the serialized dialog,
 * effect, timer and focus components.
 */
using System.Collections;
using System.Collections.Generic;
using Assets;
using DG.Tweening;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// A scene component that Start publishes in the static Instance, so other code can call
    /// SetSkipWait, DrawSkip or StartPlayBattleLogs. All playback state is per instance and is
    /// reset only by StartPlayBattleLogs and Finished.
    /// </summary>
    public class BattleLogController : MonoBehaviour
    {
        /// <summary>
        /// Used only by the tutorial handlers to limit what the player may select: the turn end
        /// button only, a first card and second field, or one named button.
        /// </summary>
        [SerializeField]
        private InputController inputController;
        /// <summary>
        /// Opens card detail and skill dialogs. Some handlers wait for the dialog coroutine to
        /// complete, while Use, Trigger and SummonAnimation open a dialog and carry on.
        /// </summary>
        [SerializeField]
        private BattleDialog battleDialog;
        /// <summary>
        /// Plays particles, number popups, battle effects and target lines for most handlers; the
        /// numeric ids passed to it come from the log entry or are fixed in this class.
        /// </summary>
        [SerializeField]
        private Effect effect;
        /// <summary>
        /// Set for the active side at turn start, and used as the focus target when a tutorial
        /// highlights turn end.
        /// </summary>
        [SerializeField]
        private TurnEndButton turnEndButton;
        /// <summary>
        /// Rewound before the turn-start movie, started after it, and stopped at TURN_END.
        /// </summary>
        [SerializeField]
        private BattleTimer timer;
        /// <summary>
        /// Only used to play NAVI_VOICE entries, whose coroutine is waited for.
        /// </summary>
        [SerializeField]
        private BattleNavi battleNavi;
        /// <summary>
        /// Camera focus used by the highlight helpers and ButtonHighlight; Unhighlight resets it.
        /// </summary>
        [SerializeField]
        private FocusTarget focusTarget;
        /// <summary>
        /// Assigned in Start and cleared in OnDestroy, so it is null before this component's Start
        /// has run and after it is destroyed.
        /// </summary>
        public static BattleLogController Instance = null;

        /// <summary>
        /// Index of the entry now playing. It can equal logs.Count for one step, which is how the
        /// end of the list is detected.
        /// </summary>
        private int logIndex;
        /// <summary>
        /// Never null once StartPlayBattleLogs has run, because a null argument is replaced by an
        /// empty list.
        /// </summary>
        private List<BattleLogs> logs;
        /// <summary>
        /// Handle of the running DRAW handler so DrawSkip can stop it. NextCommandCoroutine clears
        /// it at the start of every step, so it is non-null only while a draw is playing.
        /// </summary>
        private Coroutine drawCoroutine;
        /// <summary>
        /// Once DrawSkip sets it, it stays true until Finished, so every later DRAW in the same
        /// playback takes the instant path.
        /// </summary>
        private bool isDrawSkip;
        /// <summary>
        /// Callback from StartPlayBattleLogs; Finished invokes it once and then clears it.
        /// </summary>
        private System.Action onCommandFinished;

        /// <summary>
        /// True from StartPlayBattleLogs until Finished; SetSkipWait does nothing while it is
        /// false.
        /// </summary>
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// While true, LogWaitSEC returns without waiting, so the timed pauses collapse; Update
        /// clears it when fSkipWaitFlg_Timer runs out.
        /// </summary>
        private bool IsSkipWait { get; set; }
		/// <summary>
		/// Seconds left in the current skip window; SetSkipWait sets it to 3 and Update counts it
		/// down by frame time.
		/// </summary>
		private float fSkipWaitFlg_Timer;

		/// <summary>
		/// Opens a window of about three seconds in which timed pauses are skipped. Ignored in
		/// tutorial and lesson battles, on turn 0 when BattleManager reports IsFirst, and when
		/// nothing is playing. Calling it again during an open window restarts the three seconds
		/// rather than adding to them.
		/// </summary>
		public void SetSkipWait()
		{
            // チュートリアル戦はスキップを認めない
            if ( SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle )
            {
                return;
            }
            if ( SingletonMonoBehaviour<BattleManager>.Instance.IsLesson )
            {
                return;
            }

            // 始まった直後のスキップはユーザーから指摘がくるので禁止
            if ( SingletonMonoBehaviour<BattleManager>.Instance.CurrentTurn == 0 &&
                 SingletonMonoBehaviour<BattleManager>.Instance.IsFirst )
            {
                Debug.LogWarning ( "0T skip is  prohibited" );
                return;
            }

			// Only a running playback can be skipped; the request is not kept for a later
			// playback.
			if( IsPlaying == true )
			{
				IsSkipWait = true;
				fSkipWaitFlg_Timer = 3.0f;	// 強制で3秒経過したらスキップをOFFにする
			}
		}

		/// <summary>
		/// Runs every frame but only acts while a skip window is open.
		/// </summary>
		private void Update()
		{
			if( IsSkipWait == true )
			{
				// Frame-time countdown: at 60 frames per second, about 180 frames pass before the
				// 3 second window closes.
				fSkipWaitFlg_Timer -= Time.deltaTime;
				if( fSkipWaitFlg_Timer <= 0.0f )
				{
					// Clamped to zero so the timer is not left negative for the next SetSkipWait.
					fSkipWaitFlg_Timer = 0.0f;
					IsSkipWait = false;
				}
			}
		}

		/// <summary>
		/// Instance is published here rather than in Awake, so it is not available during other
		/// components' Awake.
		/// </summary>
		private void Start()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Exposes IsSkipWait, whose setter is private, to other code.
        /// </summary>
        public bool ChkWaitSkip()
        {
            return IsSkipWait;
        }

        /// <summary>
        /// Read-only view of the current entry index; after playback runs off the end of the list
        /// it equals logs.Count.
        /// </summary>
        public int LogIndex
		{
			get { return logIndex; }
		}

		/// <summary>
		/// Starts playback at the given index and runs the first entry at once through
		/// CommandAction. The index is not checked: one at or past the end plays nothing and
		/// finishes after the usual 0.2 second step.
		/// </summary>
		public void StartPlayBattleLogs(List<BattleLogs> logs, int logIndex, System.Action onFinished)
        {
            IsPlaying = true;
            // A null list is treated as empty, so the length checks in CommandAction and
            // NextCommandCoroutine need no null test.
            if (logs == null)
            {
                logs = new List<BattleLogs>();
            }
            this.logs = logs;
            this.logIndex = logIndex;
            this.onCommandFinished = onFinished;
            CommandAction();
        }

        /// <summary>
        /// Ends playback by clearing IsPlaying and the draw skip, then calls the callback once.
        /// Reached from NextCommandCoroutine when the index has passed the list, or directly from
        /// GameOver and Settlement, which stop even if entries remain. IsSkipWait is not touched
        /// here; it times out in Update.
        /// </summary>
        private void Finished()
        {
            IsPlaying = false;
            isDrawSkip = false;
            if (onCommandFinished != null)
            {
                onCommandFinished();
                // Cleared after the call, so a later Finished with no new StartPlayBattleLogs
                // calls nothing.
                onCommandFinished = null;
            }
        }

        /// <summary>
        /// Dispatches the entry at logIndex to its handler coroutine. Each handler has to end with
        /// NextCommand or Finished, because nothing else moves the index; a handler that keeps
        /// yielding holds the whole playback on its entry.
        /// </summary>
        private void CommandAction()
        {
            // End of list: three entries played from index 0 reach logIndex 3 here, NextCommand
            // then finds 3 < 3 false and calls Finished, so the end takes two 0.2 second steps.
            if (logs.Count <= logIndex)
            {
                Debug.LogFormat("logs.Count: {0}, logIndex: {1}", this.logs.Count, this.logIndex);
                NextCommand();
                return;
            }
            // The stored action is an int cast to BattleCommand; any value with no case goes to
            // the default branch.
            var command = (BattleCommand)logs[logIndex].action;
            var action = logs[logIndex].text;

            // JsonUtility.ToJson serialises the entry's payload for this debug line only.
            Debug.LogFormat("command: {0}\n{1}", command, JsonUtility.ToJson(action));

            switch (command)
            {
                case BattleCommand.TURN_START:
                    StartCoroutine(TurnStart(action));
                    break;
                case BattleCommand.DRAW:
                    // StartCoroutine runs Draw up to its first yield before returning, so by the
                    // time this handle is stored the card is already in the hand; only the
                    // animation remains for DrawSkip to stop.
                    drawCoroutine = StartCoroutine(Draw(action));
                    break;
                case BattleCommand.SUMMON:
                    StartCoroutine(Summon(action));
                    break;
                case BattleCommand.ATTACK:
                    // These commands have no handler here; they log an error and advance at once
                    // so playback does not stop on them.
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
                case BattleCommand.TRIGGER:
                    StartCoroutine(Trigger(action));
                    break;
                case BattleCommand.ENERGY:
                    StartCoroutine(Energy(action));
                    break;
                case BattleCommand.DESTROY:
                    StartCoroutine(Destroy(action));
                    break;
                case BattleCommand.DAMAGE:
                    StartCoroutine(Damage(action));
                    break;
                case BattleCommand.USE:
                    StartCoroutine(Use(action));
                    break;
                case BattleCommand.RETURN_DECK:
                    StartCoroutine(ReturnDeck(action));
                    break;
                // Repeated non-local skill entries are collapsed by ChkSkillDlg_SKIP: only the
                // last matching one shows its dialog, the earlier ones just advance.
                case BattleCommand.SKILL:
                    if ( !ChkSkillDlg_SKIP() )
                    {
                        StartCoroutine(Skill(action));
                    }
                    else
                    {
                        NextCommand();
                    }
                    break;
                case BattleCommand.PRODUCTION:
                    StartCoroutine(Production(action));
                    break;
                case BattleCommand.TARGET:
                    StartCoroutine(Target(action));
                    break;
                case BattleCommand.CHECK:
                    StartCoroutine(Check(action));
                    break;
                case BattleCommand.CHECK_VIEW:
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
                case BattleCommand.SELECTS:
                    StartCoroutine(Selects(action));
                    break;
                case BattleCommand.RETURN_HAND:
                    StartCoroutine(ReturnHand(action));
                    break;
                case BattleCommand.RETURN_TO_DECK:
                    StartCoroutine(ReturnToDeck(action));
                    break;
                case BattleCommand.HEAL:
                    StartCoroutine(Heal(action));
                    break;
                case BattleCommand.VOICE:
                    StartCoroutine(Voice(action));
                    break;
                case BattleCommand.NAVI_VOICE:
                    StartCoroutine(NaviVoice(action));
                    break;
                case BattleCommand.LOCK:
                    StartCoroutine(Lock(action));
                    break;
                case BattleCommand.UNLOCK:
                    StartCoroutine(Unlock(action));
                    break;
                case BattleCommand.TRIGGER_USED:
                    StartCoroutine(TriggerUsed(action));
                    break;
                case BattleCommand.CHOICE_ENERGY:
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
                case BattleCommand.CHOICE_HAND:
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
                case BattleCommand.DELETE:
                    StartCoroutine(Delete(action));
                    break;
                case BattleCommand.GAME_OVER:
                    StartCoroutine(GameOver(action));
                    break;
                case BattleCommand.RETURN:
                    StartCoroutine(Return(action));
                    break;
                case BattleCommand.STATUS_CHANGE:
                    StartCoroutine(StatusChange(action));
                    break;
                case BattleCommand.SHIELD:
                    StartCoroutine(Shield(action));
                    break;
                case BattleCommand.PERM_TRIGGER:
                    StartCoroutine(PermTrigger(action));
                    break;
                case BattleCommand.PLAY_BATTLE_EFFECT:
                    StartCoroutine(PlayBattleEffect(action));
                    break;
                case BattleCommand.OPEN_CARD_DETAIL_DIALOG:
                    StartCoroutine(OpenCardDetailDialog(action));
                    break;
                case BattleCommand.OPEN_CARD_SKILL_DIALOG:
                    StartCoroutine(OpenCardSkillDialog(action));
                    break;
                case BattleCommand.WAIT:
                    StartCoroutine(Wait(action));
                    break;
                case BattleCommand.PLAY_PARTICLE:
                    StartCoroutine(PlayParticle(action));
                    break;
                case BattleCommand.PLAY_SE:
                    StartCoroutine(PlaySE(action));
                    break;
                case BattleCommand.OPEN_TUTORIAL_DIALOG:
                    StartCoroutine(OpenTutorialDialog(action));
                    break;
                case BattleCommand.HIGHLIGHT:
                    StartCoroutine(Highlight(action));
                    break;
                case BattleCommand.TUTORIAL_SELECTOR:
                    StartCoroutine(TutorialSelector(action));
                    break;
                case BattleCommand.BUTTON_HIGHLIGHT:
                    StartCoroutine(ButtonHighlight(action));
                    break;
                case BattleCommand.NEXT_PHASE:
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
                case BattleCommand.TURN_END:
                    StartCoroutine(TurnEnd(action));
                    break;
                case BattleCommand.SETTLEMENT:
                    StartCoroutine(Settlement(action));
                    break;
                case BattleCommand.GIVE_UP:
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
                case BattleCommand.COMMENT:
                    // The entry's message is only written to the Unity log.
                    Debug.Log(action.message);
                    NextCommand();
                    break;
                default:
                    Debug.LogError("未使用or未実装コマンド.");
                    NextCommand();
                    break;
            }
        }

        /// <summary>
        /// Every handler advances through here; the step runs as its own coroutine so the 0.2
        /// second gap spans frames.
        /// </summary>
        private void NextCommand()
        {
            StartCoroutine(NextCommandCoroutine());
        }

        /// <summary>
        /// Each step re-lays out the hand through SetHandCardPosition, pauses 0.2 seconds (cut
        /// short in a skip window), then advances or finishes.
        /// </summary>
        private IEnumerator NextCommandCoroutine()
        {
            // Cleared first so that DrawSkip during any non-draw step only sets its flag and never
            // stops a coroutine that has already ended.
            drawCoroutine = null;

            SingletonMonoBehaviour<CardManager>.Instance.SetHandCardPosition();

            yield return LogWaitSEC(0.2f);

            // Compares the index before incrementing, so logIndex can reach logs.Count;
            // CommandAction treats that as the end of the list and comes back here, where this
            // test fails and Finished runs.
            if (logIndex < logs.Count)
            {
                ++logIndex;
                CommandAction();
            }
            else
            {
                Finished();
            }
        }

        /// <summary>
        /// Switches draws to the instant path for the rest of this playback. Only the first call
        /// acts. If a draw is running it is stopped mid-animation and the log moves on; the card is
        /// already in the hand because Draw sets it up before its first yield.
        /// </summary>
        public void DrawSkip()
        {
            if (!isDrawSkip)
            {
                isDrawSkip = true;
                if (drawCoroutine != null)
                {
                    StopCoroutine(drawCoroutine);
                    // A stopped Draw never reaches its own NextCommand, so the advance has to be
                    // made here.
                    NextCommand();
                }
            }
        }

        // スキルダイアログスキップ判定 カード選択はスキップされない
        private bool ChkSkillDlg_SKIP()
        {
            // Returns true when the SKILL entry at logIndex should not open its dialog. The local
            // user's skills always play. For others the whole rest of the list is scanned, not
            // just the next entry: opponent SKILL entries at 5 and 9 with the same cardId,
            // selectId and userId make 5 skip and 9 play, since nothing after 9 matches.
            int cardId = logs[logIndex].text.cardId;
            long selectId = logs[logIndex].text.selectId;
            long userId = logs[logIndex].text.userId;

            // 選択中はスキップしない
            if ( SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf( userId ) )
            {
                return false;
            }

            // 同じ行動が直後に来たらスキップ
            for ( int loop = logIndex+1; loop < logs.Count; loop++ )
            {
                if ( logs[loop].action == (int)BattleCommand.SKILL &&
                     logs[loop].text.cardId == cardId &&
                     logs[loop].text.selectId == selectId &&
                     logs[loop].text.userId == userId )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the turn-end button and rewinds the timer before the turn-start movie, and starts
        /// the timer for that side only after the movie has played, then tells BattleManager the
        /// turn has begun.
        /// </summary>
        private IEnumerator TurnStart(BattleAction action)
        {
            bool isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            turnEndButton.Set(isSelf);
            timer.TurnBackTime();
            yield return BattleMovie.TurnStart(isSelf);
            timer.Fire(isSelf);
            SingletonMonoBehaviour<BattleManager>.Instance.OnTurnStart(isSelf);
            NextCommand();
        }


        /// <summary>
        /// Draws one card for the side named by userId: lowers the deck, reuses or creates the card
        /// object, applies action flag, cost, power and master data, and puts it in the hand.
        /// Without a draw skip it tweens to the origin, and for the local user turns to zero
        /// rotation after half a second.
        /// </summary>
        private IEnumerator Draw(BattleAction action)
        {
            bool isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf).Remove();
            SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf).DrawCardEffect();

            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);
            if (card == null)
            {
                // A card unknown to CardManager is created; a known one is taken out first so that
                // the AddCard below re-adds it as a hand card.
                card = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(action.selectId, isSelf);
            }
            else
            {
                SingletonMonoBehaviour<CardManager>.Instance.RemoveCard(card);
            }
            card.isActionFlag = action.ActionFlg;
            card.SetStatus(action.cost, action.power);
            card.SetHand();
            card.locate = CardLocate.Hand;
            SingletonMonoBehaviour<CardManager>.Instance.AddCard(card, isSelf);
            // Read after AddCard, so the sorting order is one above the hand count that already
            // includes the new card.
            var handMax = SingletonMonoBehaviour<CardManager>.Instance.GetHandCardsCount(isSelf);
            card.SetOrderInLayer(handMax + 1);
            card.SetMasterData(action.GetMasterCard());
            card.SetTexture(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf));

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_02");

            if (!isDrawSkip)
            {
                card.transform.DOScale(1.0f, 0.2f).SetEase(Ease.OutQuad);
                card.transform.DOMove(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.OutQuad);
                if (isSelf)
                {
                    yield return LogWaitSEC(0.5f);
                    card.transform.DORotate(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.OutQuad);
                    yield return LogWaitSEC(0.3f);
                }
                else
                {
                    yield return LogWaitSEC(0.2f);
                }
            }
            else
            {
                // The instant path leaves positioning to CardManager.CardPosition with the hand
                // count from above instead of tweening, and waits one frame.
                SingletonMonoBehaviour<CardManager>.Instance.CardPosition(isSelf, handMax, 5, ref card, 0);
                yield return null;
            }
            NextCommand();
        }

        /// <summary>
        /// Plays a card onto slot action.place. A deck or energy origin lowers that pile's count;
        /// other origins change no count here. A card unknown to CardManager is built hidden, added
        /// as a hand card, and has its texture loaded before the shared SetSummonData and
        /// SummonAnimation run.
        /// </summary>
        private IEnumerator Summon(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);

            if (action.From == CardLocate.Deck)
            {
                DeckController deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf);
                deck.Remove();
            }
            else if (action.From == CardLocate.Energy)
            {
                var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);
                energy.Remove();
            }

            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);
            if (card == null)
            {
                card = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(action.selectId, isSelf);
                card.SetHand();
                card.gameObject.SetActive(false);
                SingletonMonoBehaviour<CardManager>.Instance.AddCard(card, isSelf);
                card.SetMasterData(action.GetMasterCard());
                // Waits for the texture so the card is drawn correctly once SummonAnimation shows
                // it.
                yield return card.SetTextureCoroutine(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf), true);
            }
            yield return SetSummonData(field, card, action.cost, action.power, action.IsToken);
            // Summons from the log always open the info dialog and use the entry's cut-in flag.
            yield return SummonAnimation(field, action.CutInFlg, isSelf, true);

            NextCommand();
        }

        /// <summary>
        /// Places a card in a trigger slot. Known cards are reused and unknown ones created with
        /// their texture loaded; the object is made active either way. Only the local user's
        /// triggers open the detail dialog.
        /// </summary>
        private IEnumerator Trigger(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);
            if (card == null)
            {
                card = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(action.selectId, isSelf);
                card.SetHand();
                SingletonMonoBehaviour<CardManager>.Instance.AddCard(card, isSelf);
                card.SetMasterData(action.GetMasterCard());
                yield return card.SetTextureCoroutine(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf), true);
            }
            card.gameObject.SetActive(true);
            card.SetStatus(action.cost, action.power);
            card.isToken = action.IsToken;
            card.locate = CardLocate.Trigger;
            if (isSelf)
            {
                battleDialog.OpenTriggerCardDetailDialog(card.GetMasterCard());
            }
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            field.SetCard(card);
            field.UpdateCardStatus();
            card.SetTrigger(field.trans.position);

            // Running tweens are killed first so none of them overrides this move; the zero-length
            // DOScale sets 0.8 at once.
            card.transform.DOKill(false);
            card.transform.DOScale(0.8f, 0.0f);
            card.transform.DOMove(field.trans.position, 0.3f).SetEase(Ease.OutQuad);

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_77");

            yield return LogWaitSEC(0.3f);

            NextCommand();
        }


        /// <summary>
        /// Turns a card into energy and plays the energy effect from where the card was seen. Hand
        /// or waiting cards use their UI position converted to field space, field cards their
        /// summon object's position; a null card or any other location leaves the origin at
        /// Vector3.zero. Attack and trigger cards are removed, others only relabelled Energy.
        /// </summary>
        private IEnumerator Energy(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);
            var pos = Vector3.zero;
            if (card != null)
            {
                card.gameObject.SetActive(false);
                if(card.locate == CardLocate.Hand || card.locate == CardLocate.Wait)
                {
                    // 手札操作は見た目に合わせて手札座標から取る
                    pos = SingletonMonoBehaviour<BattleManager>.Instance.UIToFieldPoint ( card.transform.position );
                }
                else if(card.summon != null)
                {
                    // 場上操作はサモン座標から取る
                    pos = card.summon.transform.position;
                }
                
                if (card.summon != null)
                {
                    card.summon.gameObject.SetActive(false);
                }

                if (card.locate == CardLocate.Attack || card.locate == CardLocate.Trigger)
                {
                    card.Remove();
                }
                else
                {
                    card.locate = CardLocate.Energy;
                }
            }
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_38");
            var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);
            // The handler waits for the energy effect and count change before advancing.
            yield return energy.PlayEffectsAndAddCount(pos);

			NextCommand();
        }

        /// <summary>
        /// A missing slot or empty slot is logged and skipped. Tokens, whether flagged on the card
        /// or on the entry, are removed; other cards keep their object with the summon hidden and
        /// locate None, and the slot is reset.
        /// </summary>
        private IEnumerator Destroy(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            if (field == null)
            {
                Debug.LogError("[DESTROY] field is null. place: " + action.place);
                NextCommand();
                yield break;
            }
            if (field.card == null)
            {
                Debug.LogError("[DESTROY] field.card is null. place: " + action.place);
                NextCommand();
                yield break;
            }
            effect.PlayParticle(997, field.trans.position);
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_03");
            if (field.card.isToken || action.IsToken)
            {
                field.card.Remove();
            }
            else
            {
                field.card.SummonActive(false);
                field.card.locate = CardLocate.None;
                field.Reset();
            }

            NextCommand();
        }

        /// <summary>
        /// Plays an attack from attackerPlace to defenderPlace. Against a player slot the damage
        /// number shows at its UI position, the screen shakes, and the HP of the side named by
        /// userId drops 0.2 seconds after the hit. Against a card slot only the effect plays; no HP
        /// or card stats change here.
        /// </summary>
        private IEnumerator Damage(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var attackerField = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.attackerPlace);
            var defenderField = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.defenderPlace);
            var attackerPosition = attackerField.trans.position;
            var defenderPosition = defenderField.trans.position;
            if (defenderField.GetLocate() == CardLocate.Player)
            {
                var defenderUIPosition = defenderPosition;
                // Player slots are positioned in UI space, so the position is converted for the
                // field-space battle effect while the original is kept for the UI number.
                defenderPosition = SingletonMonoBehaviour<BattleManager>.Instance.UIToFieldPoint(defenderPosition);

                effect.PlayDamageNumberEffect(action.damage, defenderUIPosition);
                effect.PlayBattleEffect(action.productionId, attackerPosition, defenderPosition);
                SingletonMonoBehaviour<BattleManager>.Instance.DamageShake(0.2f);
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_11");

                yield return LogWaitSEC(0.2f);

                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_28");
                SingletonMonoBehaviour<BattleManager>.Instance.GetHP(isSelf).Damage(action.damage);

                yield return LogWaitSEC(0.5f);// 見た目だけの待ち
            }
            else
            {
                effect.PlayBattleEffect(action.productionId, attackerPosition, defenderPosition);

                yield return LogWaitSEC(0.5f);// 見た目だけの待ち
            }

			NextCommand();
        }

        /// <summary>
        /// Shows the heal number at the player's slot, applies the heal 0.2 seconds later and holds
        /// 0.5 more; both waits shrink in a skip window.
        /// </summary>
        private IEnumerator Heal(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var pos = SingletonMonoBehaviour<FieldManager>.Instance.GetPlayer(isSelf).trans.position;
            effect.PlayHealNumberEffect(action.healPoint, pos);
            yield return LogWaitSEC(0.2f);
            SingletonMonoBehaviour<BattleManager>.Instance.GetHP(isSelf).Heal(action.healPoint);
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_55");
            yield return LogWaitSEC(0.5f);// 見た目だけの待ち

            NextCommand();
        }

        /// <summary>
        /// Opens the trigger detail dialog without waiting for it, then advances after one frame.
        /// </summary>
        private IEnumerator Use(BattleAction action)
        {
            battleDialog.OpenTriggerCardDetailDialog(action.GetMasterCard());
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Moves one energy into the deck for the side named by userId.
        /// </summary>
        private IEnumerator ReturnDeck(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            yield return MoveCardFromEnergyToDeck(isSelf);
            NextCommand();
        }

        /// <summary>
        /// Plays the skill particle at action.place and holds one second, then waits until the
        /// skill dialog coroutine completes; only the one-second hold goes through LogWaitSEC.
        /// </summary>
        private IEnumerator Skill(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId);
            effect.PlayParticle(action.particleId, action.place);
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_119");
            yield return LogWaitSEC(1.0f);

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_121");
            yield return battleDialog.OpenCardSkillDialog(action.cardId, action.skillId);
            NextCommand();
        }

        /// <summary>
        /// Shows nothing; it spends one frame and advances.
        /// </summary>
        private IEnumerator Production(BattleAction action)
        {
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Draws a target line from the acting card's summon only when the target slot is on the
        /// local side, then holds 0.3 seconds; other targets just take one frame.
        /// </summary>
        private IEnumerator Target(BattleAction action)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId);
            var startPos = card.summon.transform.position + new Vector3(0, 1, 0);
            var targetField = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            if ( targetField.isSelf )
            {
                effect.DrawTargetLineEffect(card.summon, targetField);
                yield return LogWaitSEC(0.3f);
            }
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Shows the card's detail dialog and waits for that coroutine; an unknown card is logged
        /// and skipped.
        /// </summary>
        private IEnumerator Check(BattleAction action)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId);
            if (card == null)
            {
                Debug.LogError("[CHECK] card is null. select_id: " + action.selectId);
                NextCommand();
                yield break;
            }
            yield return battleDialog.OpenCurrentCardDetailDialogCoroutine(card, true);
            NextCommand();
        }

        /// <summary>
        /// Opens the field selector with the entry's selects list when the card is not one of the
        /// player's and the battle is not against the CPU. It does not call NextCommand, so no
        /// later entry plays from this chain and IsPlaying stays true.
        /// </summary>
        private IEnumerator Selects(BattleAction action)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetPlayerCard(action.selectId);
            if (card == null && !SingletonMonoBehaviour<BattleManager>.Instance.IsCpu)
            {
                SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.SelectFromList(action.selects);
            }
            yield return null;
        }

        /// <summary>
        /// Takes a field card back to the hand. Tokens are just removed. Other cards change back to
        /// hand form at the slot's x with y -3 for the local side or 3 for the other, are
        /// re-registered, get the entry's stats and action flag, and scale up; locate becomes Hand
        /// only after the 0.3 second hold. The slot is reset in both cases.
        /// </summary>
        private IEnumerator ReturnHand(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);
            if (card.isToken)
            {
                card.Remove();
            }
            else
            {
                card.ChangeCard(new Vector3(field.transform.position.x, isSelf ? -3 : 3, 0));
                SingletonMonoBehaviour<CardManager>.Instance.RemoveCard(card);
                SingletonMonoBehaviour<CardManager>.Instance.AddCard(card, isSelf);
                card.isActionFlag = action.ActionFlg;
                card.SetStatus(action.cost, action.power);
                card.SetOrderInLayer(SingletonMonoBehaviour<CardManager>.Instance.GetHandCardsCount(isSelf) + 1);
                card.transform.DOScale(1.0f, 0.2f).SetEase(Ease.OutQuad);

                if (isSelf)
                {
                    card.transform.DORotate(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.OutQuad);
                }
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_02");

                yield return LogWaitSEC(0.3f);

                card.locate = CardLocate.Hand;
            }
            field.Reset();

            NextCommand();
        }

        /// <summary>
        /// Sends a card from its slot to the deck; the source zone comes from the slot's locate,
        /// not from the entry.
        /// </summary>
        private IEnumerator ReturnToDeck(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);

            yield return MoveCardFromFieldToDeck(field, card, isSelf);
            NextCommand();
        }

        /// <summary>
        /// Plays a voice cue. A cue name starting with LE uses the LEVOICE sheet, any other uses
        /// the entry's cueSheet. The optional delay uses WaitForSeconds, so a skip window does not
        /// shorten it.
        /// </summary>
        private IEnumerator Voice(BattleAction action)
        {
            if ( ChkDummyWaitTime( action ) )
            {
                // The float Random.Range includes both ends, giving a delay from 1.5 to 3.0
                // seconds.
                float fWait = Random.Range( 1.5f , 3.0f);
                yield return new WaitForSeconds(fWait);
            }
            var cueSheet = action.cueName.StartsWith("LE") ? "LEVOICE" : action.cueSheet;
            var cueName = action.cueName;
            Debug.LogFormat("[PlayVoice] {0} : {1}", cueSheet, cueName);
            SingletonMonoBehaviour< CRISoundPlayer >.Instance.PlayVoice( cueName, cueSheet );
            yield return null;
            NextCommand();
        }

        // 相手のターンを受け取っている間はわずかな時間止める
        private bool ChkDummyWaitTime( BattleAction action )
        {
            // True only for an opponent voice in a CPU battle, past the first eleven entries, when
            // the previous entry was DRAW or TURN_END. The logIndex > 10 test also keeps logIndex
            // - 1 inside the list.
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            if ( !isSelf && SingletonMonoBehaviour<BattleManager>.Instance.IsCpu && logIndex > 10)
            {
                var prevCommand = (BattleCommand)logs[logIndex - 1].action;
                if ( prevCommand == BattleCommand.DRAW )
                {
                    return true;
                }
                if ( prevCommand == BattleCommand.TURN_END )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits for the navigator voice coroutine, then advances.
        /// </summary>
        private IEnumerator NaviVoice(BattleAction action)
        {
            yield return battleNavi.PlayNaviVoice(action);
            NextCommand();
        }

        /// <summary>
        /// Only asks the slot to refresh its trigger lock state; the entry supplies nothing beyond
        /// the slot. A missing slot is logged and skipped.
        /// </summary>
        private IEnumerator Lock(BattleAction action)
        {
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            if (field == null)
            {
                Debug.LogError("[DESTROY] field is null. place: " + action.place);
                NextCommand();
                yield break;
            }
            field.UpdateUserTriggerLock();
            NextCommand();
        }

        /// <summary>
        /// Same steps as Lock: the slot refreshes its own trigger lock state.
        /// </summary>
        private IEnumerator Unlock(BattleAction action)
        {
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            if (field == null)
            {
                Debug.LogError("[DESTROY] field is null. place: " + action.place);
                NextCommand();
                yield break;
            }
            field.UpdateUserTriggerLock();
            NextCommand();
        }

        /// <summary>
        /// Shows nothing; it spends one frame and advances.
        /// </summary>
        private IEnumerator TriggerUsed(BattleAction action)
        {
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Removes the slot's card with no effect or sound, whether or not it is a token.
        /// </summary>
        private IEnumerator Delete(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            field.card.Remove();
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Reports the result with whether userId is the local user, then ends with Finished
        /// instead of NextCommand, so entries after this one never play.
        /// </summary>
        private IEnumerator GameOver(BattleAction action)
        {
            SingletonMonoBehaviour<BattleManager>.Instance.OnGameOver(
                SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId));
            yield return null;
            Finished();
        }

        /// <summary>
        /// Moves a card between zones by the entry's To value, with ownership from cardOwnerUserId
        /// rather than userId. An unsupported To logs a NotSupportedException and playback still
        /// advances.
        /// </summary>
        private IEnumerator Return(BattleAction action)
        {
            var isCardOwner = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.cardOwnerUserId);
            var selectId = action.selectId;
            var from = action.From;
            var to = action.To;

            switch (action.To)
            {
                case CardLocate.Deck:
                    yield return MoveCardToDeck(action.From, isCardOwner, action.selectId);
                    break;

                case CardLocate.Hand:
                    yield return MoveCardToHand(action.From, isCardOwner, action.selectId, action.cost, action.power, action.GetMasterCard());
                    break;

                case CardLocate.Energy:
                    yield return MoveCardToEnergy(action.From, isCardOwner, action.selectId);
                    break;

                case CardLocate.Trigger:
                    yield return MoveCardToTrigger(action.From, isCardOwner, action.selectId);
                    break;

                default:
                    Debug.LogException(new System.NotSupportedException());
                    break;
            }

            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Applies a parameter change to a card and shows it. The particle needs the card's slot
        /// and is skipped with a warning if it has none; the rise and fall effects play only for
        /// power, but the rise and fall sounds follow before and after for any parameter, and an
        /// unchanged value plays neither.
        /// </summary>
        private IEnumerator StatusChange(BattleAction action)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId);
            if (card == null)
            {
                Debug.LogError("[STATUS_CHANGE] card is null. select_id: " + action.selectId);
                NextCommand();
                yield break;
			}
			card.StatusChange(action.parameter, action.after);

			var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(card);
			if( field == null )
			{
				Debug.LogWarning("[STATUS_CHANGE] field is null.");
			}
			else
			{
				effect.PlayParticle(1, field.trans.position + new Vector3(0, 0.5f, 0));
				if (action.parameter == "power")
				{
					// powerが変化したらエフェクト再生
					// パワー上昇
					if (action.before < action.after)
					{
						effect.PlayBattleEffect(25, field.trans.position);
					}
					// パワー減少
					else if (action.before > action.after)
					{
						effect.PlayBattleEffect(26, field.trans.position);
					}
				}
			}

			//  パワー上昇
			if ( action.before < action.after )
			{
				SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe( "SE_47" );
			}
			// パワー減少
			else if ( action.before > action.after )
			{
				SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe( "SE_16" );
			}

			yield return LogWaitSEC(0.5f);// 見た目だけの待ち

			NextCommand();
        }

        /// <summary>
        /// Plays the shield effect at action.place. Any positive waitSeconds gives a fixed 0.5
        /// second hold; zero or less gives none.
        /// </summary>
        private IEnumerator Shield(BattleAction action)
        {
            effect.PlayBattleEffect(27, action.place);
            if (action.waitSeconds > 0f)
                yield return LogWaitSEC(0.5f);

            NextCommand();
        }

        /// <summary>
        /// Re-summons a known card into the slot with its current cost and power instead of values
        /// from the entry; there is no cut-in, but the info dialog still opens. An unknown card is
        /// logged and skipped.
        /// </summary>
        private IEnumerator PermTrigger(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId, isSelf);
            if (card == null)
            {
                Debug.LogError("[PermTrigger] card is null. select_id: " + action.selectId);
                NextCommand();
                yield break;
            }

            yield return SetSummonData(field, card, card.GetCost(), card.GetPower(), action.IsToken);
            yield return SummonAnimation(field, false, isSelf, true);
            NextCommand();
        }

        /// <summary>
        /// Effect id and position both come from the entry; one frame passes before advancing.
        /// </summary>
        private IEnumerator PlayBattleEffect(BattleAction action)
        {
            effect.PlayBattleEffect(action.effectId, action.place);
            yield return null;
            NextCommand();
        }

        private IEnumerator OpenCardDetailDialog(BattleAction action)
        {
            yield return battleDialog.OpenCardDetailDialog(action.selectId);
            NextCommand();
        }

        private IEnumerator OpenCardSkillDialog(BattleAction action)
        {
            yield return battleDialog.OpenCardSkillDialog(action.cardId, action.skillId);
            NextCommand();
        }

        /// <summary>
        /// The only handler whose pause length comes from the entry; zero or less adds nothing
        /// beyond the usual 0.2 second step.
        /// </summary>
        private IEnumerator Wait(BattleAction action)
        {
            if (action.waitSeconds > 0f)
                yield return LogWaitSEC(action.waitSeconds);
            NextCommand();
        }

        /// <summary>
        /// Particle id and position come from the entry.
        /// </summary>
        private IEnumerator PlayParticle(BattleAction action)
        {
            effect.PlayParticle(action.particleId, action.place);
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// The entry's cueName is played as a sound effect.
        /// </summary>
        private IEnumerator PlaySE(BattleAction action)
        {
            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe(action.cueName);
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Shows the tutorial page for the entry's key and waits until the page's callback sets
        /// isDone. This wait ignores skip windows, so playback stays here until that callback runs.
        /// </summary>
        private IEnumerator OpenTutorialDialog(BattleAction action)
        {
            var isDone = false;
            var data = new TutorialWindowPageData
            {
                key = action.tutorialDialog,
                callback = () => isDone = true,
            };
            SingletonMonoBehaviour<UIManager>.Instance.ShowPage(Page.TutorialWindow, true, data);
            yield return new WaitUntil(() => isDone);
            NextCommand();
        }

        /// <summary>
        /// Focuses on a field slot, card, deck, energy or the turn-end button. For turn_end, input
        /// is limited to that button and the focus is left in place; every other type, an unknown
        /// one included, holds 1.5 seconds and then resets the focus.
        /// </summary>
        private IEnumerator Highlight(BattleAction action)
        {
            bool targetIsUserSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.targetUserId);

            switch (action.targetType)
            {
                case "field":
                    yield return HighlightField(action.place);
                    break;
                case "card":
                    yield return HighlightCard(action.selectId);
                    break;
                case "deck":
                    yield return HighlightDeck(targetIsUserSelf);
                    break;
                case "energy":
                    yield return HighlightEnergy(targetIsUserSelf);
                    break;
                case "turn_end":
                    inputController.TurnEndOnlySelectable = true;
                    yield return HighlightTurnEndButton();
                    break;
                default:
                    Debug.LogException(new System.NotSupportedException());
                    break;
            }

            if (action.targetType != "turn_end")
            {
                yield return LogWaitSEC(1.5f);
                yield return Unhighlight();
            }

            NextCommand();
        }

        /// <summary>
        /// Sets up a two-step tutorial selection: the card becomes FirstSelectable and the slot
        /// SecondSelectable, with hand selection mode on when the card is in the hand or waiting.
        /// The focus is left on the card.
        /// </summary>
        private IEnumerator TutorialSelector(BattleAction action)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(action.selectId);
            // Assigned before the null check, so an unknown card leaves FirstSelectable null.
            inputController.FirstSelectable = card;
            if (card == null)
            {
                Debug.LogError("[TUTORIAL_SELECTOR] card is null. select_id: " + action.selectId);
                NextCommand();
                yield break;
            }
            var cardInHand = card.locate == CardLocate.Hand || card.locate == CardLocate.Wait;
            inputController.DeselectAndSetHandSelectionMode(cardInHand);

            yield return LogWaitSEC(0.3f);

            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(action.place);
            inputController.SecondSelectable = field;

            yield return HighlightCard(card.selectId);

            NextCommand();
        }

        /// <summary>
        /// Limits input to the named button and focuses on it, then holds 0.5 seconds.
        /// </summary>
        private IEnumerator ButtonHighlight(BattleAction action)
        {
            var targetButton = BattleButton.Get(action.targetName);
            inputController.ButtonOnlySelectable = targetButton.name;
            var targetObject = targetButton.gameObject;
            // The field camera is used when the button shares its layer, otherwise the UI camera.
            var targetCamera = (targetObject.layer == SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera.gameObject.layer)
                ? SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera
                : SingletonMonoBehaviour<BattleManager>.Instance.UICamera;
            focusTarget.SetTarget(targetCamera, targetObject);

            yield return LogWaitSEC(0.5f);

            NextCommand();
        }

        /// <summary>
        /// Stops the timer before BattleManager handles the turn end for the side named by userId.
        /// </summary>
        private IEnumerator TurnEnd(BattleAction action)
        {
            var isSelf = SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId);
            timer.Stop();
            SingletonMonoBehaviour<BattleManager>.Instance.OnTurnEnd(isSelf);
            yield return null;
            NextCommand();
        }

        /// <summary>
        /// Same steps as GameOver: reports the result and ends playback, skipping any remaining
        /// entries.
        /// </summary>
        private IEnumerator Settlement(BattleAction action)
        {
            SingletonMonoBehaviour<BattleManager>.Instance.OnGameOver(
                SingletonMonoBehaviour<BattleManager>.Instance.IsUserSelf(action.userId));
            yield return null;
            Finished();
        }

        /// <summary>
        /// Passes selectId 0 because the Energy branch of MoveCardToDeck uses no card.
        /// </summary>
        private IEnumerator MoveCardFromEnergyToDeck(bool isSelf)
        {
            yield return MoveCardToDeck(CardLocate.Energy, isSelf, 0L);
        }

        /// <summary>
        /// Uses the slot's locate as the source zone and its current card's selectId.
        /// </summary>
        private IEnumerator MoveCardFromFieldToEnergy(FieldController field, bool isSelf)
        {
            yield return MoveCardToEnergy(field.GetLocate(), isSelf, field.card.selectId);
        }

        /// <summary>
        /// Uses the slot's locate as the source zone.
        /// </summary>
        private IEnumerator MoveCardFromFieldToDeck(FieldController field, BattleCardItem card, bool isSelf)
        {
            yield return MoveCardToDeck(field.GetLocate(), isSelf, card.selectId);
        }

        /// <summary>
        /// Takes one card out of its source zone, records where it was, then plays the deck effect
        /// from that point while the deck count rises. Pile sources lower their count, hand and
        /// field sources remove the card object, and pile and field points are raised 0.5 units. An
        /// unsupported source logs an exception and the effect starts from Vector3.zero, still
        /// adding to the deck.
        /// </summary>
        private IEnumerator MoveCardToDeck(CardLocate from, bool isSelf, long selectId)
        {
            var position = Vector3.zero;
            switch (from)
            {
                case CardLocate.Deck:
                    var deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf);
                    position = deck.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    deck.Remove();
                    break;
                case CardLocate.Hand:
                    var handCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    // Hand cards are in UI space, so their position is converted to field space
                    // first.
                    position = SingletonMonoBehaviour<BattleManager>.Instance.UIToFieldPoint(handCard.transform.position);
                    handCard.Remove();
                    break;
                case CardLocate.Attack:
                case CardLocate.Trigger:
                    var fieldCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(fieldCard);
                    position = field.trans.position + new Vector3(0f, 0.5f, 0f);
                    fieldCard.Remove();
                    break;
                case CardLocate.Energy:
                    var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);
                    position = energy.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    energy.Remove();
                    break;
                default:
                    Debug.LogException(new System.NotSupportedException());
                    break;
            }

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_29");

            {
                var deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf);
                yield return deck.PlayEffectsAndAddCount(position);
            }
        }

        /// <summary>
        /// Takes the card out of its source zone, then builds or reuses the hand card the same way
        /// Draw does on its instant path. A Hand source has no case and logs an exception.
        /// </summary>
        private IEnumerator MoveCardToHand(CardLocate from, bool isSelf, long selectId, int cost, int power, MasterCardModel masterCard)
        {
            var position = Vector3.zero;
            switch (from)
            {
                case CardLocate.Deck:
                    var deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf);
                    position = deck.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    deck.Remove();
                    break;
                case CardLocate.Attack:
                case CardLocate.Trigger:
                    var fieldCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(fieldCard);
                    position = field.trans.position + new Vector3(0f, 0.5f, 0f);
                    fieldCard.Remove();
                    break;
                case CardLocate.Energy:
                    var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);
                    position = energy.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    energy.Remove();
                    break;
                default:
                    Debug.LogException(new System.NotSupportedException());
                    break;
            }

            {
                // The local user's returned cards get isActionFlag true, the opponent's false.
                var actionFlg = isSelf;
                var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId, isSelf);
                if (card == null)
                {
                    card = SingletonMonoBehaviour<CardManager>.Instance.CreateCard(selectId, isSelf);
                }
                else
                {
                    SingletonMonoBehaviour<CardManager>.Instance.RemoveCard(card);
                }
                card.isActionFlag = actionFlg;
                card.SetStatus(cost, power);
                card.SetHand();
                card.locate = CardLocate.Hand;
                SingletonMonoBehaviour<CardManager>.Instance.AddCard(card, isSelf);
                var handCardsCount = SingletonMonoBehaviour<CardManager>.Instance.GetHandCardsCount(isSelf);
                card.SetOrderInLayer(handCardsCount + 1);
                card.SetMasterData(masterCard);
                card.SetTexture(SingletonMonoBehaviour<BattleManager>.Instance.GetPlayerData(isSelf));

                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_02");

                SingletonMonoBehaviour<CardManager>.Instance.CardPosition(isSelf, handCardsCount, 5, ref card, 0.0f);
                yield return null;
            }


        }


        /// <summary>
        /// Same pattern as MoveCardToDeck but ends in the energy effect; for field cards the origin
        /// is the card object's own position rather than its slot's.
        /// </summary>
        private IEnumerator MoveCardToEnergy(CardLocate from, bool isSelf, long selectId)
        {
            var position = Vector3.zero;
            switch (from)
            {
                case CardLocate.Deck:
                    var deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf);
                    position = deck.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    deck.Remove();
                    break;
                case CardLocate.Hand:
                    var handCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    position = SingletonMonoBehaviour<BattleManager>.Instance.UIToFieldPoint(handCard.transform.position);
                    handCard.Remove();
                    break;
                case CardLocate.Attack:
                case CardLocate.Trigger:
                    var fieldCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    position = fieldCard.transform.position + new Vector3(0f, 0.5f, 0f);
                    fieldCard.Remove();
                    break;
                case CardLocate.Energy:
                    var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);
                    position = energy.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    energy.Remove();
                    break;
                default:
                    Debug.LogException(new System.NotSupportedException());
                    break;
            }

            SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_29");

            {
                var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);

                yield return energy.PlayEffectsAndAddCount(position);
            }
        }

        /// <summary>
        /// Only takes the card out of its source zone and waits one frame; nothing is placed in a
        /// trigger slot and no sound plays.
        /// </summary>
        private IEnumerator MoveCardToTrigger(CardLocate from, bool isSelf, long selectId)
        {
            var position = Vector3.zero;
            switch (from)
            {
                case CardLocate.Deck:
                    var deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(isSelf);
                    position = deck.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    deck.Remove();
                    break;
                case CardLocate.Hand:
                    var handCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    position = SingletonMonoBehaviour<BattleManager>.Instance.UIToFieldPoint(handCard.transform.position);
                    handCard.Remove();
                    break;
                case CardLocate.Energy:
                    var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(isSelf);
                    position = energy.GetPosition() + new Vector3(0f, 0.5f, 0f);
                    energy.Remove();
                    break;
                case CardLocate.Attack:
                case CardLocate.Trigger:
                    var fieldCard = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                    position = fieldCard.transform.position + new Vector3(0f, 0.5f, 0f);
                    fieldCard.Remove();
                    break;
                default:
                    Debug.LogException(new System.NotSupportedException());
                    break;
            }
            yield return null;
        }

        /// <summary>
        /// Binds a card to a slot and builds its summon object. The card's previous slot, if any,
        /// is reset first so it no longer holds the card; then locate, status and token come from
        /// the arguments, isActionFlag is forced true, and the summon's texture is loaded before
        /// returning. Master data is read through field.card, which SetCard has just made this
        /// card.
        /// </summary>
        private IEnumerator SetSummonData(FieldController field, BattleCardItem card, int cost, int power, bool isToken)
        {
            var prevField = SingletonMonoBehaviour<FieldManager>.Instance.GetField(card);
            if (prevField != null)
            {
                prevField.Reset();
            }
            field.SetCard(card);
            field.UpdateCardStatus();
            card.locate = field.GetLocate();
            card.SetStatus(cost, power);
            card.isToken = isToken;
            card.isActionFlag = true;
            card.CreateSummonObject();
            card.summon.SetMasterData(field.card.GetMasterCard());
            yield return card.summon.SetTextureCoroutine(true);
        }

        /// <summary>
        /// Same binding without yielding, taking a CardStatus; the slot status comes from
        /// cardStatus and the summon texture is set synchronously.
        /// </summary>
        public static void SetSummonData(FieldController field, BattleCardItem card, CardStatus cardStatus)
        {
            var prevField = SingletonMonoBehaviour<FieldManager>.Instance.GetField(card);
            if (prevField != null)
            {
                prevField.Reset();
            }
            field.SetCard(card);
            field.UpdateCardStatus(cardStatus);
            card.locate = field.GetLocate();
            card.SetStatus(cardStatus.cost, cardStatus.power);
            card.isToken = cardStatus.IsToken;
            card.isActionFlag = true;
            card.CreateSummonObject();
            card.summon.SetMasterData(field.card.GetMasterCard());
            card.summon.SetTexture();
        }

        /// <summary>
        /// Lifts the card to the slot's UI position, plays a rarity-based particle, spins the card
        /// above the slot, then hides it and drops the summon onto the slot over one second. The
        /// spin gives rarity full turns in 0.5 + 0.2 × rarity seconds: rarity 3 gives 1080 degrees
        /// over 1.1 seconds. A cut-in or rarity 4 or more adds the camera move, a closing particle
        /// and a second sound.
        /// </summary>
        private IEnumerator SummonAnimation(FieldController field, bool cutIn, bool isSelf, bool infoDialog)
        {
            if (cutIn)
            {
                yield return BattleMovie.BattleSpecial(isSelf);
            }

			if( infoDialog )
			{
				if (field.GetLocate() == CardLocate.Attack)
				{
					battleDialog.OpenAttackCardDetailDialog(field.card.GetMasterCard());
				}
				else if (field.GetLocate() == CardLocate.Trigger)
				{
					battleDialog.OpenTriggerCardDetailDialog(field.card.GetMasterCard());
				}
			}

            // The slot's field position is converted to UI space because the card is drawn on the
            // hand layer for this lift.
            var cardUpPosition = SingletonMonoBehaviour<BattleManager>.Instance.FieldToUIPoint(field.trans.position);

            field.card.HandCardLayer();
            field.card.transform.DOMove(cardUpPosition, 0.3f).SetEase(Ease.OutCubic);
            field.card.transform.DORotate(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.OutCubic);
            field.card.transform.DOScale(1.0f, 0.3f);

            yield return LogWaitSEC(0.4f);

            // Particle id is 10 plus the card's rarity, so rarity 3 gives 13.
            effect.PlayParticle(10 + field.card.GetRarity(), field.transform.position);

            var summonCardStartPosition = field.transform.position + new Vector3(0, 2, 0);
            var summonCardEndPosition = field.transform.position;

            // !(rarity < 4) means rarity 4 or more; a cut-in forces this path whatever the rarity.
            var useLegendRareEffect = cutIn || !(field.card.GetRarity() < 4);

            if (useLegendRareEffect)
            {
                var cameraPosition = summonCardStartPosition;
                var cameraTargetPosition = field.transform.position + new Vector3(2f, 0f, -5f);

                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_76");

                SingletonMonoBehaviour<BattleManager>.Instance.GetFieldCameraController().Summon(cameraPosition, cameraTargetPosition, 0.5f);
            }

            field.card.SummonCardLayer();
            // Running tweens are killed, then zero-length tweens snap position, scale and rotation
            // before the spin starts.
            field.card.transform.DOKill(false);
            field.card.transform.DOMove(summonCardStartPosition, 0);
            field.card.transform.DOScale(0.8f, 0);
            field.card.transform.DORotate(new Vector3(0, 0, 0), 0.0f);
            // RotateMode.FastBeyond360 lets DOTween rotate past 360 degrees, so the whole turns
            // are spun instead of ending where they started with no motion.
            field.card.transform.DORotate(new Vector3(0, field.card.GetRarity() * 360, 0), 0.5f + field.card.GetRarity() * 0.2f, RotateMode.FastBeyond360);

            // The hold matches the spin length; a skip window cuts it short while the spin tween
            // keeps running.
            yield return LogWaitSEC(0.5f + field.card.GetRarity() * 0.2f);



            field.card.gameObject.SetActive(false);

            if (useLegendRareEffect)
            {
                SingletonMonoBehaviour<BattleManager>.Instance.GetFieldCameraController().SetDefault(0.5f, 1.0f);
                effect.PlayParticle(996, summonCardStartPosition);
            }

            // 伝説レアリティの時は別SE
            if ( !useLegendRareEffect )
            {
                // The special path already played SE_76 at the camera move, so both paths play
                // SE_76 once and only the special path adds SE_75.
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_76");
            }
            else
            {
                SingletonMonoBehaviour<CRISoundPlayer>.Instance.PlaySe("SE_75");
            }

            field.card.SummonActive(true);
            field.card.summon.transform.DOKill(false);
            field.card.summon.transform.DOMove(summonCardStartPosition, 0);
            field.card.summon.transform.DOMove(summonCardEndPosition, 1.0f).SetEase(Ease.OutQuad);

            // The static Summon then sets the same end state directly; the summon's drop tween was
            // started just before.
            Summon(field);
        }

        /// <summary>
        /// Puts the card and its summon into their final on-field state with no animation: the card
        /// object hidden at the slot with 0.8 scale and zero rotation, the summon shown at the slot
        /// position.
        /// </summary>
        public static void Summon(FieldController field)
        {
            field.card.SummonCardLayer();
            field.card.transform.position = field.transform.position;
            field.card.transform.localScale = Vector3.one * 0.8f;
            field.card.transform.eulerAngles = Vector3.zero;
            field.card.gameObject.SetActive(false);
            field.card.SummonActive(true);
            field.card.summon.transform.position = field.transform.position;
        }

        /// <summary>
        /// Player slots are focused through the UI camera, others through the field camera. An
        /// occupied attack or trigger slot with a summon aims at the summon raised 0.5 units,
        /// otherwise at the slot itself; then holds 0.5 seconds.
        /// </summary>
        public IEnumerator HighlightField(int place)
        {
            var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(place);

            var targetCamera = field.GetLocate() == CardLocate.Player
                ? SingletonMonoBehaviour<BattleManager>.Instance.UICamera
                : SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera;

            Vector3 targetPosition;
            if ((field.GetLocate() == CardLocate.Attack || field.GetLocate() == CardLocate.Trigger)
                && field.card != null && field.card.summon != null)
            {
                var targetObject = field.card.summon.gameObject;
                targetPosition = focusTarget.GetTargetPosition(targetCamera, targetObject) + new Vector3(0, 0.5f, 0);
            }
            else
            {
                var targetObject = field.gameObject;
                targetPosition = focusTarget.GetTargetPosition(targetCamera, targetObject);
            }
            focusTarget.SetTarget(targetPosition);

            yield return LogWaitSEC(0.5f);
        }

        /// <summary>
        /// Hand and waiting cards are focused through the UI camera, others through the field
        /// camera; field cards with a summon aim at the summon raised 0.5 units. Then holds 0.5
        /// seconds.
        /// </summary>
        public IEnumerator HighlightCard(long selectId)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);

            var targetCamera = (card.locate == CardLocate.Hand || card.locate == CardLocate.Wait)
                ? SingletonMonoBehaviour<BattleManager>.Instance.UICamera
                : SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera;

            Vector3 targetPosition;
            if ((card.locate == CardLocate.Attack || card.locate == CardLocate.Trigger)
                && card.summon != null)
            {
                var targetObject = card.summon.gameObject;
                targetPosition = focusTarget.GetTargetPosition(targetCamera, targetObject) + new Vector3(0, 0.5f, 0);
            }
            else
            {
                var targetObject = card.gameObject;
                targetPosition = focusTarget.GetTargetPosition(targetCamera, targetObject);
            }
            focusTarget.SetTarget(targetPosition);

            yield return LogWaitSEC(0.5f);
        }

        /// <summary>
        /// Focuses the field camera on the chosen side's deck and holds 0.5 seconds.
        /// </summary>
        public IEnumerator HighlightDeck(bool targetIsUserSelf)
        {
            var deck = SingletonMonoBehaviour<BattleManager>.Instance.GetDeck(targetIsUserSelf);
            var targetCamera = SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera;
            var targetObject = deck.gameObject;
            focusTarget.SetTarget(targetCamera, targetObject);

            yield return LogWaitSEC(0.5f);
        }

        /// <summary>
        /// Focuses the field camera on the chosen side's energy and holds 0.5 seconds.
        /// </summary>
        public IEnumerator HighlightEnergy(bool targetIsUserSelf)
        {
            var energy = SingletonMonoBehaviour<BattleManager>.Instance.GetEnergy(targetIsUserSelf);
            var targetCamera = SingletonMonoBehaviour<BattleManager>.Instance.FieldCamera;
            var targetObject = energy.gameObject;
            focusTarget.SetTarget(targetCamera, targetObject);

            yield return LogWaitSEC(0.5f);
        }

        /// <summary>
        /// Focuses the UI camera on the turn-end button and holds 0.5 seconds; Highlight does not
        /// reset this focus.
        /// </summary>
        public IEnumerator HighlightTurnEndButton()
        {
            var targetCamera = SingletonMonoBehaviour<BattleManager>.Instance.UICamera;
            var targetObject = turnEndButton.gameObject;
            focusTarget.SetTarget(targetCamera, targetObject);

            yield return LogWaitSEC(0.5f);
        }

        /// <summary>
        /// Clears the focus and holds 0.5 seconds so the camera can return before the next entry.
        /// </summary>
        public IEnumerator Unhighlight()
        {
            focusTarget.ResetTarget();

            yield return LogWaitSEC(0.5f);
        }

		/// <summary>
		/// The shared timed pause: counts fWait down by frame time, one frame per loop, and stops
		/// early once IsSkipWait is true. A pause of zero or less, or one started inside a skip
		/// window, skips the loop. At 30 frames per second, 0.5 seconds takes about 15 frames.
		/// </summary>
		private IEnumerator LogWaitSEC( float fWait )
		{
			while( fWait > 0.0f && IsSkipWait == false )
			{
				fWait -= Time.deltaTime;
				yield return null;
			}

			yield break;
		}
	}
}
