/*
 * Turns pointer input into battle actions. Start subscribes clicks, long presses and drags,
 * filtered by the CanInput and CanOperate gates. The handlers turn them into card or field
 * selection, placing, attacking, trigger use or target picks; most are checked with a static
 * InputCommand test before being sent through inputCommand. Tap play keeps its state in
 * selectedCard and selectedField, and drag play in dragCard and dragField; Deselect and CancelDrag
 * clear these and reset the shared field selector. StartSelectMode switches clicks to target
 * picking until Select sends the choice. FirstSelectable, SecondSelectable, TurnEndOnlySelectable
 * and ButtonOnlySelectable narrow what a click may hit, and TurnEnd clears all four.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Battle
{
    public class InputController : MonoBehaviour
    {
        [SerializeField]
        Input.ObservableInput input;

        [SerializeField]
        BattleLogController battleLogController;

        [SerializeField]
        Input.InputCommand inputCommand;

        [SerializeField]
        BattleDialog battleDialog;

        [SerializeField]
        Effect effect;

        [SerializeField]
        BattleApiProvider api;

        [SerializeField]
        ObjectsActiveChecker dialogActiveChecker;

        [SerializeField]
        ObjectsActiveChecker pageActiveChecker;

        /// <summary>
        /// True from StartSelectMode until Select or TurnEnd; while set, clicks pick a target id
        /// instead of playing cards, and the drag subscriptions in Start drop every event.
        /// </summary>
        public bool SelectionMode { get; private set; }

        /// <summary>
        /// Screen-space gap between the dragged card and the pointer, captured at drag start and
        /// added back in OnDrag so the card does not jump under the pointer.
        /// </summary>
        Vector3 cardOffset;
        /// <summary>
        /// Pending target request; Select reads its command, args and selectId, then sets it to
        /// null.
        /// </summary>
        SelectionData selectionData;

        /// <summary>
        /// Tap-to-tap selection: OnClickCard sets selectedCard to one of the player's own cards,
        /// and OnClickField sets selectedField to one of the player's own attack fields that can
        /// attack.
        /// </summary>
        BattleCardItem selectedCard;
        FieldController selectedField;

        /// <summary>
        /// Drag sources, holding only the player's own card or field; kept apart from the tap
        /// selection so Deselect skips the visual unselect on an object that is still being
        /// dragged.
        /// </summary>
        BattleCardItem dragCard;
        FieldController dragField;

        /// <summary>
        /// Whether the hand is raised; changing it through SetHandSelectionMode makes CardManager
        /// reposition the hand cards.
        /// </summary>
        public bool IsHandsMode { get; private set; }

        bool inputLock = false;

        /// <summary>
        /// Base gate for every input: false while locked, while the API is connecting, or while any
        /// checked dialog or page object is active.
        /// </summary>
        public bool CanInput
        {
            get
            {
                return !inputLock &&
                       !api.Connecting &&
                       !dialogActiveChecker.IsActive &&
                       !pageActiveChecker.IsActive;
            }
        }

        /// <summary>
        /// Adds the game conditions to CanInput: it must be the player's own turn and the battle
        /// log must not be playing. Clicks that fail only this gate are deferred by
        /// OnClick_WaitSkip.
        /// </summary>
        public bool CanOperate
        {
            get
            {
                return CanInput && SingletonMonoBehaviour<BattleManager>.Instance.IsSelfTurn && !battleLogController.IsPlaying;
            }
        }

        /// <summary>
        /// Always true, so every background tap calls DrawSkip.
        /// </summary>
        public bool CanDrawSkip
        {
            get { return true; }
        }

        /// <summary>
        /// False in tutorial battles, so there a background tap keeps the current selection and the
        /// hand position.
        /// </summary>
        public bool CanDeselect
        {
            get { return !SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle; }
        }

        /// <summary>
        /// While FirstSelectable is set, SelectedFilter lets through only that card, or the field
        /// holding it, as the first pick, and after that only the SecondSelectable field;
        /// OnClickCard and OnClickField move the log highlight along this path.
        /// </summary>
        public BattleCardItem FirstSelectable { get; set; }
        public FieldController SecondSelectable { get; set; }

        /// <summary>
        /// Restrict clicks to the turn-end button or to the button with this name; SelectedFilter
        /// checks both before FirstSelectable, and TurnEnd clears both.
        /// </summary>
        public bool TurnEndOnlySelectable { get; set; }
        public string ButtonOnlySelectable { get; set; }

        /// <summary>
        /// Makes CanInput false, so the Start filters drop every event until InputUnlock.
        /// </summary>
        public void InputLock()
        {
            inputLock = true;
        }

        public void InputUnlock()
        {
            inputLock = false;
        }

        /// <summary>
        /// Invalid data returns without touching any state. Otherwise it clears the tap and drag
        /// state, turns off the selector on every card, then marks as selectable each candidate id
        /// that resolves to a card, plus the field holding it. Ids that give no card are skipped.
        /// </summary>
        public void StartSelectMode(SelectionData selectionData)
        {
            if (!selectionData.Validate())
            {
                return;
            }

            Debug.Log("StartSelectMode");

            SelectionMode = true;
            this.selectionData = selectionData;
            Deselect();
            CancelDrag();

            // 選択可能なカードを拾う
            var enableCandidates = selectionData.candidates.Select(x => SingletonMonoBehaviour<CardManager>.Instance.GetCard(x))
                                                            .Where(x => x != null);

            // Every card is reset first so cards from an earlier request do not stay selectable.
            foreach (var card in SingletonMonoBehaviour<CardManager>.Instance.GetCards())
            {
                card.isSelect = false;
                card.OffSelector();
            }

            foreach (var card in enableCandidates)
            {
                card.isSelect = true;
                // 手札/ハンガー対応
                card.OnSelector();

                // When GetField returns null, only the card itself gets a selector.
                var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(card);
                if (field != null)
                {
                    field.isSelect = true;
                    field.OnSelector();
                }
            }
        }

        /// <summary>
        /// Turn end started by the player; ignored unless both gates pass. TurnEnd runs first, so
        /// the command is sent before the selections are cleared.
        /// </summary>
        public void OnTurnEnd()
        {
            if (!CanInput)
            {
                return;
            }

            if (!CanOperate)
            {
                return;
            }

            TurnEnd();
            Deselect();
            CancelDrag();
        }

        /// <summary>
        /// Same sequence as OnTurnEnd but without the gates, so a timeout ends the turn even while
        /// input is locked, a dialog is open or the log is playing.
        /// </summary>
        public void OnPlayerTimeout()
        {
            TurnEnd();
            Deselect();
            CancelDrag();
        }

        /// <summary>
        /// Click and long press need only CanInput. Drag start, drag and drop also need CanOperate,
        /// and are dropped in selection mode and in tutorial battles.
        /// </summary>
        void Start()
        {
            input.OnClick.Where(_ => CanInput).Subscribe(OnClick);
            input.OnLongPress.Where(_ => CanInput).Subscribe(OnLongPress);
            input.OnDragStart.Where(_ => CanInput && CanOperate && !SelectionMode && !SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle).Subscribe(OnDragStart);
            input.OnDrag.Where(_ => CanInput && CanOperate && !SelectionMode && !SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle).Subscribe(OnDrag);
            input.OnDrop.Where(_ => CanInput && CanOperate && !SelectionMode && !SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle).Subscribe(OnDrop);
        }

        bool debugGUI = false;
        /// <summary>
        /// Overlay shown only in debug builds. A toggle button shows or hides the selected card and
        /// field ids and each term of CanInput and CanOperate as OK or NG. GUI.color is restored at
        /// the end.
        /// </summary>
        void OnGUI()
        {
            if (!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }

            // Scales the fixed layout coordinates to the screen; on a screen 1024 pixels wide the
            // x scale is 1024 / 512 = 2, so a label at x = 50 is drawn at 100.
            Vector3 scale = new Vector3(Screen.width / 512f, Screen.height / 908.8f, 1f);
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);

            Color tmp = GUI.color;
            GUI.color = Color.white;

            string okColor = "<color=lime>OK</color>";
            string ngColor = "<color=red>NG</color>";

            if (GUI.Button(new Rect(50, 20f, 200f, 20f), (debugGUI ? "close" : "open") + " input debug GUI"))
            {
                debugGUI = !debugGUI;
            }

            if (!debugGUI)
            {
                return;
            }

            for (int i = 0; i < 2; i++)
            {
                GUI.Box(new Rect(45, 45, 270f, 250), GUIContent.none);
            }

            Rect rect = new Rect(50, 50, 260f, 20f);

            GUI.Label(rect, "Selected card\t\t" + (selectedCard != null ? selectedCard.selectId.ToString() : "none"));
            rect.y += 20f;
            GUI.Label(rect, "Selected field\t\t" + (selectedField != null ? selectedField.fieldNumber.ToString() : "none"));
            rect.y += 20f;
            rect.y += 20f;
            GUI.Label(rect, "CanInput\t\t\t" + (CanInput ? okColor : ngColor));
            rect.y += 20f;
            GUI.Label(rect, "\tInputLock\t\t" + (!inputLock ? okColor : ngColor));
            rect.y += 20f;
            GUI.Label(rect, "\tConnecting\t" + (!api.Connecting ? okColor : ngColor));
            rect.y += 20f;
            GUI.Label(rect, "\tDialogUI\t\t" + (!dialogActiveChecker.IsActive ? okColor : ngColor));
            rect.y += 20f;
            GUI.Label(rect, "\tPageUI\t\t" + (!pageActiveChecker.IsActive ? okColor : ngColor));
            rect.y += 20f;
            rect.y += 20f;
            GUI.Label(rect, "CanOperate\t\t" + (CanOperate ? okColor : ngColor));
            rect.y += 20f;
            GUI.Label(rect, "\tSelfTurn\t\t" + (SingletonMonoBehaviour<BattleManager>.Instance.IsSelfTurn ? okColor : ngColor));
            rect.y += 20f;
            GUI.Label(rect, "\tLogPlaying\t" + (!battleLogController.IsPlaying ? okColor : ngColor));
            rect.y += 20f;

            GUI.color = tmp;
        }

        /// <summary>
        /// Clears the tap selection and resets the field selector. The visual unselect is skipped
        /// for an object that is also the drag source, so an active drag keeps its highlight;
        /// dragCard and dragField are left untouched.
        /// </summary>
        void Deselect()
        {
            if (selectedCard != null)
            {
                if (selectedCard != dragCard)
                {
                    selectedCard.UnSelect();
                }

                selectedCard = null;
            }

            if (selectedField != null)
            {
                if (selectedField != dragField)
                {
                    selectedField.OffSelect();
                }

                selectedField = null;
            }

            SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.Reset();
        }

        /// <summary>
        /// The XOR is true only when the requested value differs from the current one, so the hand
        /// is repositioned only on a real change: value true with IsHandsMode false flips it to
        /// true and repositions once, while true with true does nothing.
        /// </summary>
        void SetHandSelectionMode(bool value)
        {
            if (value ^ IsHandsMode)
            {
                IsHandsMode = !IsHandsMode;
                SingletonMonoBehaviour<CardManager>.Instance.SetHandCardPosition();
            }
        }

        /// <summary>
        /// Unlike Deselect, it drops selectedCard without calling UnSelect and always turns off
        /// selectedField. It then resets the field selector and applies the hand mode.
        /// </summary>
        public void DeselectAndSetHandSelectionMode(bool value)
        {
            if (selectedCard != null)
            {
                selectedCard = null;
            }

            if (selectedField != null)
            {
                selectedField.OffSelect();
                selectedField = null;
            }

            SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.Reset();

            SetHandSelectionMode(value);
        }

        /// <summary>
        /// Mutates the click result, before OnClick uses it, by removing whatever the current
        /// restrictions disallow. Rules are checked in this order: turn-end only, named button
        /// only, FirstSelectable guide, tutorial; the first rule that applies returns. If
        /// everything is removed, OnClick treats the click as a background tap.
        /// </summary>
        void SelectedFilter(Input.SelectedObject selected)
        {
            if (TurnEndOnlySelectable)
            {
                if (selected.Button != null && selected.Button.name != "btn_turnend")
                {
                    selected.DeselectButton();
                }
                selected.DeselectCard();
                selected.DeselectField();
                return;
            }

            if (!string.IsNullOrEmpty(ButtonOnlySelectable))
            {
                if (selected.Button != null && selected.Button.name != ButtonOnlySelectable)
                {
                    selected.DeselectButton();
                }
                selected.DeselectCard();
                selected.DeselectField();
                return;
            }

            // With a guide active, buttons are always blocked. Before anything is selected, only
            // the FirstSelectable card or the field holding it passes; once something is selected,
            // cards are blocked and only the SecondSelectable field passes.
            if (FirstSelectable != null)
            {
                selected.DeselectButton();
                if (selectedCard == null && selectedField == null)
                {
                    if (selected.Card != null && FirstSelectable != selected.Card)
                    {
                        selected.DeselectCard();
                    }
                    if (selected.Field != null && FirstSelectable != selected.Field.card)
                    {
                        selected.DeselectField();
                    }
                }
                else
                {
                    selected.DeselectCard();
                    if (selected.Field != null && SecondSelectable != selected.Field)
                    {
                        selected.DeselectField();
                    }
                }
                return;
            }

            // Tutorial with no other restriction: the turn-end button is the only button allowed.
            if (SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle && selected.Button != null && selected.Button.name != "btn_turnend")
            {
                selected.DeselectButton();
            }
        }

        /// <summary>
        /// True while a deferred click is waiting; OnClick filters later clicks and then drops
        /// them, so at most one deferred click is pending.
        /// </summary>
        bool bWaitSkip = false;
        /// <summary>
        /// Runs only on the player's own turn and polls once per frame until CanOperate holds, then
        /// replays the click through OnClick. If the turn passes while waiting, the click is
        /// discarded. The flag is cleared before the replay so the bWaitSkip check does not reject
        /// the replayed click.
        /// </summary>
        IEnumerator OnClick_WaitSkip(Input.InputInfo info)
        {
            if (!SingletonMonoBehaviour<BattleManager>.Instance.IsSelfTurn)
            {
                yield break;
            }

            bWaitSkip = true;
            while (!CanOperate)
            {
                if (!SingletonMonoBehaviour<BattleManager>.Instance.IsSelfTurn)
                {
                    bWaitSkip = false;
                    yield break;
                }
                yield return null;
            }
            bWaitSkip = false;

            OnClick(info);
            yield break;
        }

        /// <summary>
        /// Order matters. Background, button and energy taps are handled before the CanOperate
        /// check, so they work while the log plays. A tap on a card with the hand lowered only
        /// raises the hand. Only then are clicks deferred, or used as target picks or normal card
        /// and field actions.
        /// </summary>
        void OnClick(Input.InputInfo info)
        {
            SelectedFilter(info.selected);

            if (bWaitSkip)
            {
                return;
            }

            // On the player's own turn any click asks the battle log to skip its wait, even if the
            // click is handled by a later branch.
            if (SingletonMonoBehaviour<BattleManager>.Instance.IsSelfTurn)
            {
                battleLogController.SetSkipWait();
            }

            if (OnClick_BackGround(info))
            {
                return;
            }

            BattleCardItem card = info.selected.Card;
            FieldController field = info.selected.Field;

            // 手札上げ
            if (card != null && !IsHandsMode)
            {
                // The first tap on a hand card only raises the hand and clears the selection; a
                // later tap acts on the card.
                DeselectAndSetHandSelectionMode(true);
                return;
            }

            // Reached when input is allowed but operation is not; the coroutine replays the click
            // once CanOperate holds, or drops it if it is not the player's turn.
            if (!CanOperate)
            {
                StartCoroutine(OnClick_WaitSkip(info));
                return;
            }

            // Accepts a card marked by StartSelectMode, or a card on a marked field; any other
            // click is ignored and selection mode stays on.
            if (SelectionMode)
            {
                // 対象選択モード
                if (card != null && card.isSelect)
                {
                    int cardId = (int)card.selectId;
                    Select(cardId);
                    Deselect();
                }
                else if (field != null && field.card != null && field.card.isSelect)
                {
                    int cardId = (int)field.card.selectId;
                    Select(cardId);
                    Deselect();
                }
            }
            else
            {
                // 通常時
                if (card != null)
                {
                    OnClickCard(card);
                }
                else if (field != null)
                {
                    OnClickField(field);
                }
            }
        }

        /// <summary>
        /// Returns true when the click is fully handled here. A background tap clears the selection
        /// and lowers the hand (not in tutorials) and calls DrawSkip. A button runs its handler and
        /// plays a sound, and clears the highlight if a button restriction is active. A tap on the
        /// player's own energy field with no card selected opens the energy dialog.
        /// </summary>
        bool OnClick_BackGround(Input.InputInfo info)
        {
            // 背景タップ
            if (info.selected.Button == null && info.selected.Card == null && info.selected.Field == null)
            {
                if (CanDeselect)
                {
                    DeselectAndSetHandSelectionMode(false);
                }

                if (CanDrawSkip)
                {
                    battleLogController.DrawSkip();
                }
                return true;
            }
            // ボタンタップ
            if (info.selected.Button != null)
            {
                info.selected.Button.OnClick();
                Assets.CRISoundPlayer.Instance.PlaySe("SE_79");

                if (TurnEndOnlySelectable || !string.IsNullOrEmpty(ButtonOnlySelectable))
                {
                    StartCoroutine(battleLogController.Unhighlight());
                }

                return true;
            }
            // 自フィールドのエネルギータップ
            if (info.selected.Field != null && info.selected.Field.isSelf && info.selected.Field.GetLocate() == CardLocate.Energy
                && selectedCard == null)
            {
                battleDialog.OpenEnergyDialog();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any card tap clears the earlier selection. Only the player's own cards become selected:
        /// they put the fields into selection mode and open the detail dialog. An opponent card
        /// leaves nothing selected. Tapping the guided FirstSelectable moves the highlight to the
        /// SecondSelectable field, or clears it if there is none.
        /// </summary>
        void OnClickCard(BattleCardItem card)
        {
            Deselect();

            if (card.isSelf)
            {
                selectedCard = card;
                selectedCard.Select();
                Assets.CRISoundPlayer.Instance.PlaySe("SE_78");
                SingletonMonoBehaviour<FieldManager>.Instance.FieldSelectionMode(selectedCard);

                battleDialog.OpenCardDetailDialog(selectedCard.GetMasterCard());
            }

            if (card == FirstSelectable)
            {
                if (SecondSelectable != null)
                {
                    StartCoroutine(battleLogController.HighlightField(SecondSelectable.fieldNumber));
                }
                else
                {
                    StartCoroutine(battleLogController.Unhighlight());
                }
            }
        }

        /// <summary>
        /// Works in three states. With nothing selected, one of the player's own attack fields that
        /// can attack becomes the attacker, and a usable trigger field asks for confirmation. With
        /// a card selected, an occupied field drops the card and handles the tap again, while an
        /// empty field gets the card placed. With a field selected, another own field restarts the
        /// selection and an opponent field is attacked. The re-handled tap goes at most one level
        /// deep, because both selections are null before it.
        /// </summary>
        void OnClickField(FieldController field)
        {
            if (selectedCard == null && selectedField == null)
            {
                if (field.isSelf)
                {
                    if (field.GetLocate() == CardLocate.Attack && field.CanAttack)
                    {
                        selectedField = field;
                        SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.SelectAttack(selectedField);
                        selectedField.OnSelect();
                    }
                    else if (field.GetLocate() == CardLocate.Trigger && field.CanUseTrigger)
                    {
                        Trigger(field);
                    }
                }
            }
            else if (selectedCard != null)
            {
                if (field.card != null)
                {
                    DeselectAndSetHandSelectionMode(false);
                    OnClickField(field);
                }
                else
                {
                    Place(selectedCard, field);
                    Deselect();
                }
            }
            else if (selectedField != null)
            {
                if (field.isSelf)
                {
                    Deselect();
                    OnClickField(field);
                }
                else
                {
                    Attack(selectedField, field);
                    Deselect();
                }
            }

            // Guide progress: tapping the FirstSelectable's field moves the highlight to
            // SecondSelectable; reaching the last step clears it.
            if (field.card == FirstSelectable && SecondSelectable != null)
            {
                StartCoroutine(battleLogController.HighlightField(SecondSelectable.fieldNumber));
            }
            else if ((field.card == FirstSelectable && SecondSelectable == null) || field == SecondSelectable)
            {
                StartCoroutine(battleLogController.Unhighlight());
            }
        }

        /// <summary>
        /// Takes the card directly, or from the pressed field; empty targets are ignored. Details
        /// open for the player's own cards and for any card in the attack location.
        /// </summary>
        void OnLongPress(Input.InputInfo info)
        {
            BattleCardItem card = null;

            if (info.selected.Card != null)
            {
                card = info.selected.Card;
            }
            else if (info.selected.Field != null && info.selected.Field.card != null)
            {
                card = info.selected.Field.card;
            }
            else
            {
                return;
            }

            if (card.isSelf || card.locate == CardLocate.Attack)
            {
                battleDialog.OpenCurrentCardDetailDialog(card);
            }
        }

        /// <summary>
        /// Keeps only the player's own card or field as the drag source. A card drag clears the
        /// selection, raises the hand, records the offset and puts the fields into selection mode.
        /// A field drag clears the selection and arms the attack only for an attack field that can
        /// attack; otherwise OnDrag draws nothing for it.
        /// </summary>
        void OnDragStart(Input.InputInfo info)
        {
            SingletonMonoBehaviour<CardManager>.Instance.ChkUnMatch_DragCard();

            dragCard = info.selected.Card;
            dragField = info.selected.Field;

            if (dragCard != null && !dragCard.isSelf)
            {
                dragCard = null;
            }

            if (dragField != null && !dragField.isSelf)
            {
                dragField = null;
            }

            if (dragCard != null)
            {
                Deselect();
                SetHandSelectionMode(true);
                // カードを持つと視点が変わるのでオフセットを計算
                cardOffset = SingletonMonoBehaviour<BattleManager>.Instance.UICamera.WorldToScreenPoint(dragCard.transform.position) - info.point;
                SingletonMonoBehaviour<FieldManager>.Instance.FieldSelectionMode(dragCard);
            }
            else if (dragField != null)
            {
                Deselect();
                if (dragField.GetLocate() == CardLocate.Attack && dragField.CanAttack)
                {
                    SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.SelectAttack(dragField);
                    dragField.OnSelect();
                }
            }
        }

        /// <summary>
        /// A dragged card follows the pointer. A dragged attacker draws a target line only while
        /// the pointer is over a field marked selectable.
        /// </summary>
        void OnDrag(Input.InputInfo info)
        {
            if (dragCard != null)
            {
                dragCard.CatchMove(info.point + cardOffset);
            }
            else if (dragField != null
                && dragField.GetLocate() == CardLocate.Attack
                && dragField.CanAttack
                && info.selected.Field != null
                && info.selected.Field.isSelect)
            {
                effect.DrawTargetLineEffect(dragField, info.selected.Field);
            }
        }

        /// <summary>
        /// Dropping a card on a selectable field places it. The drag flag, hand positions and field
        /// selector are reset on every card drop, but the hand stays raised. Dropping an attacker
        /// on a selectable field attacks. A drop with no drag source lowers the hand.
        /// </summary>
        void OnDrop(Input.InputInfo info)
        {
            if (dragCard != null)
            {
                if (info.selected.Field != null && info.selected.Field.isSelect)
                {
                    Place(dragCard, info.selected.Field);
                }

                dragCard.isDrag = false;

                dragCard = null;

                SingletonMonoBehaviour<CardManager>.Instance.SetHandCardPosition();
                SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.Reset();
            }
            else if (dragField != null)
            {
                if (info.selected.Field != null && info.selected.Field.isSelect)
                {
                    Attack(dragField, info.selected.Field);
                }

                dragField.OffSelect();
                dragField = null;

                SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.Reset();
            }
            else
            {
                SetHandSelectionMode(false);
            }
        }

        /// <summary>
        /// Same cleanup as OnDrop but without sending any command; with no drag active, it only
        /// resets the field selector.
        /// </summary>
        void CancelDrag()
        {
            if (dragCard != null)
            {
                dragCard.isDrag = false;

                dragCard = null;

                SingletonMonoBehaviour<CardManager>.Instance.SetHandCardPosition();
            }

            if (dragField != null)
            {
                dragField.OffSelect();
                dragField = null;
            }

            SingletonMonoBehaviour<BattleManager>.Instance.FieldSelector.Reset();
        }

        /// <summary>
        /// Sends only when the static check passes; otherwise the request is silently dropped.
        /// </summary>
        void Place(BattleCardItem selectedCard, FieldController field)
        {
            if (Input.InputCommand.CanPlace(field, selectedCard))
            {
                inputCommand.SendPlaceCommand(field, selectedCard);
            }
        }

        void Attack(FieldController selectedField, FieldController field)
        {
            if (Input.InputCommand.CanAttack(selectedField, field))
            {
                inputCommand.SendAttackCommand(selectedField, field);
            }
        }

        /// <summary>
        /// The command is sent only from the dialog's confirm callback; the cancel callback is
        /// null, so cancelling sends nothing.
        /// </summary>
        void Trigger(FieldController selectedField)
        {
            if (Input.InputCommand.CanTrigger(selectedField))
            {
                battleDialog.OpenTriggerUseConfirmDialog(selectedField.card.GetMasterCard(), () =>
                {
                    inputCommand.SendTriggerCommand(selectedField);
                }, null);
            }
        }

        /// <summary>
        /// Sends the pending request's command, args and selectId with the chosen target, then
        /// leaves selection mode. selectionData is set here because OnClick calls this only while
        /// SelectionMode is true, which StartSelectMode sets together with it.
        /// </summary>
        void Select(int targetId)
        {
            Debug.Log("Select targetId: " + targetId);
            inputCommand.SendSelectCommand(selectionData.command, selectionData.args, selectionData.selectId, targetId);
            SelectionMode = false;
            selectionData = null;
        }

        /// <summary>
        /// Leaves selection mode and sends TURN_END. It clears the highlight only if a guide was
        /// active, then drops every click restriction.
        /// </summary>
        void TurnEnd()
        {
            SelectionMode = false;

            inputCommand.SendCommand(BattleApiCommand.TURN_END, null);

            if (FirstSelectable != null)
            {
                StartCoroutine(battleLogController.Unhighlight());
            }

            FirstSelectable = null;
            SecondSelectable = null;
            TurnEndOnlySelectable = false;
            ButtonOnlySelectable = null;
        }
    }
}
