/*
 * Opens the battle scene's dialogs through the UIManager singleton and turns the player's
 * decisions into caller callbacks. Public void methods start a private coroutine on this
 * component, while the public IEnumerator methods must be started or yielded by the caller. Most
 * coroutines follow one pattern: build a data object, call ShowDialog, yield WaitForDecide, then
 * HideDialog, and run any callback only after hiding. Confirmations share
 * OpenConfirmDialogCoroutine and plain notices share OpenMessageDialogCoroutine. Card details for
 * a MasterCardModel go straight to the serialized battleCardDetailDialog without a coroutine.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    public class BattleDialog : MonoBehaviour
    {
        [SerializeField]
        private InputController inputController;

        [SerializeField]
        private BattleEnergyDialog battleEnergyDialog;
        [SerializeField]
        private BattleCardDetailDialog battleCardDetailDialog;

        /// <summary>
        /// The method returns as soon as the coroutine starts on this component, so the caller
        /// cannot wait for the menu to close.
        /// </summary>
        public void OpenMenuDialog()
        {
            StartCoroutine(OpenMenuDialogCoroutine());
        }

        public void OpenEnergyDialog()
        {
            StartCoroutine(OpenEnergyDialogCoroutine());
        }

        public void OpenCurrentCardDetailDialog(BattleCardItem card)
        {
            StartCoroutine(OpenCurrentCardDetailDialogCoroutine(card));
        }

        public void OpenLogDialog()
        {
            StartCoroutine(OpenLogDialogCoroutine());
        }

        /// <summary>
        /// The callback runs only after the player decides and the dialog is hidden; with a null
        /// callback the dialog just closes.
        /// </summary>
        public void OpenMessageDialog(string message, Action callback = null)
        {
            var dialogData = new BattleSingleDialogData()
            {
                message = message
            };
            StartCoroutine(OpenMessageDialogCoroutine(dialogData, callback));
        }

        public void OpenTriggerUseConfirmDialog(MasterCardModel cardModel, Action yes = null, Action no = null)
        {
            StartCoroutine(OpenTriggerUseConfirmDialogCoroutine(cardModel, yes, no));
        }

        public void OpenGiveUpConfirmDialog(Action yes = null, Action no = null)
        {
            StartCoroutine(OpenGiveUpConfirmDialogCoroutine(yes, no));
        }

        /// <summary>
        /// These three open synchronously on the serialized detail dialog rather than through
        /// UIManager; this one passes false for both flags.
        /// </summary>
        public void OpenCardDetailDialog(MasterCardModel cardModel)
        {
            battleCardDetailDialog.Open(cardModel, false, false);
        }

        public void OpenAttackCardDetailDialog(MasterCardModel cardModel)
        {
            battleCardDetailDialog.OpenAttack(cardModel);
        }

        public void OpenTriggerCardDetailDialog(MasterCardModel cardModel)
        {
            battleCardDetailDialog.OpenTrigger(cardModel);
        }

        IEnumerator OpenMenuDialogCoroutine()
        {
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleMenu, null, false);
            yield return dialog.WaitForDecide();
        }

        IEnumerator OpenEnergyDialogCoroutine()
        {
            // With no energies nothing is shown and the coroutine ends at once; otherwise the
            // player's energies collection is assigned directly to the dialog data.
            if (SingletonMonoBehaviour<BattleManager>.Instance.PlayerData.energies.Count > 0)
            {
                var dialogData = new BattleEnergyDialogData()
                {
                    cards = SingletonMonoBehaviour<BattleManager>.Instance.PlayerData.energies,
                };
                var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleEnergy, dialogData, false);
                yield return dialog.WaitForDecide();
                SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            }
        }

        /// <summary>
        /// Public so OpenCardDetailDialog(long) and other callers can yield it and resume only
        /// after the dialog is hidden.
        /// </summary>
        public IEnumerator OpenCurrentCardDetailDialogCoroutine(BattleCardItem card, bool bAutoClose = false)
        {
            var dialogData = new BattleCurrentCardDetailDialogData()
            {
                card = card
            };
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleCardDetail, dialogData, false);

            // bAutoClose reaches the dialog only when the shown object carries a
            // BattleCurrentCardDetailDialog component; otherwise the flag is ignored.
            if (dialog.gameObject.GetComponent<BattleCurrentCardDetailDialog>() != null)
            {
                dialog.gameObject.GetComponent<BattleCurrentCardDetailDialog>().SetAutoCloseFLG(bAutoClose);
            }

            yield return dialog.WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        }

        /// <summary>
        /// The id is resolved through CardManager; an unknown id logs an error and shows nothing,
        /// so a caller yielding this resumes at once.
        /// </summary>
        public IEnumerator OpenCardDetailDialog(long selectId)
        {
            var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
            if (card == null)
            {
                Debug.LogError("card is null. selectId: " + selectId);
                yield break;
            }

            yield return OpenCurrentCardDetailDialogCoroutine(card);
        }

        public IEnumerator OpenCardSkillDialog(int cardId, int skillId)
        {
            // Array.Find scans the master cards in order and returns the first match, or null when
            // no card has this id; the skill gets the same lookup and check before any dialog
            // opens.
            var card = Array.Find(SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterCards, x => x.CardId == cardId);
            if (card == null)
            {
                Debug.LogError("card is null. cardId: " + cardId);
                yield break;
            }

            var skill = Array.Find(SingletonMonoBehaviour<MasterDataRepository>.Instance.master.MasterSkills, x => x.SkillId == skillId);
            if (skill == null)
            {
                Debug.LogError("skill is null. skillId: " + skillId);
                yield break;
            }

            yield return OpenCardSkillDialogCoroutine(card, skill);
        }

        public IEnumerator OpenCardSkillDialogCoroutine(MasterCardModel card, MasterSkillModel skill)
        {
            var dialogData = new BattleCardSkillDialogData()
            {
                card = card,
                skill = skill
            };
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleCardSkill, dialogData, false);
            yield return dialog.WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        }

        IEnumerator OpenLogDialogCoroutine()
        {
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleLog, new BattleLogDialogData(), false);
            yield return dialog.WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
        }

        IEnumerator OpenMessageDialogCoroutine(BattleSingleDialogData data, Action callback = null)
        {
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleSingle, data, false);
            yield return dialog.WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Shared by the trigger and give-up confirmations. Callbacks run only after the dialog is
        /// hidden, and a decision that is neither Yes nor No invokes neither of them.
        /// </summary>
        IEnumerator OpenConfirmDialogCoroutine(BattleDoubleDialogData data, Action yes = null, Action no = null)
        {
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleDouble, data, false);
            yield return dialog.WaitForDecide();
            SingletonMonoBehaviour<UIManager>.Instance.HideDialog();

            if (dialog.decisionType == DecisionType.Yes)
            {
                if (yes != null)
                {
                    yes();
                }
            }
            else if (dialog.decisionType == DecisionType.No)
            {
                if (no != null)
                {
                    no();
                }
            }
        }

        IEnumerator OpenTriggerUseConfirmDialogCoroutine(MasterCardModel cardModel, Action yes = null, Action no = null)
        {
            var triggerSkill = cardModel.GetMasterTriggerSkill();
            // Only a trigger skill whose Timing is exactly "on_trigger_use" gets a confirmation;
            // in every other case the coroutine ends without calling yes or no, so the caller must
            // not depend on a callback to continue.
            if (triggerSkill == null || triggerSkill.Timing != "on_trigger_use")
            {
                yield break;
            }
            var message = triggerSkill.Description;

            var data = new BattleDoubleDialogData()
            {
                title = "アシスト効果",
                message = message,
                posiviteSpriteType = 0,
            };
            // In a tutorial battle the negative choice is made non-interactable, leaving the
            // positive choice to decide.
            if (SingletonMonoBehaviour<BattleManager>.Instance.IsTutorialBattle)
            {
                data.negativeInteractable = false;
            }
            yield return OpenConfirmDialogCoroutine(data, yes, no);
        }

        IEnumerator OpenGiveUpConfirmDialogCoroutine(Action yes = null, Action no = null)
        {
            // Uses an empty title and posiviteSpriteType 1, where the trigger confirmation sets a
            // title and 0.
            var data = new BattleDoubleDialogData()
            {
                title = string.Empty,
                message = "ギブアップをしますか？",
                posiviteSpriteType = 1,
            };
            yield return OpenConfirmDialogCoroutine(data, yes, no);
        }

        /// <summary>
        /// The three end-of-battle notices differ only in their message; each reuses
        /// OpenMessageDialogCoroutine, so the callback runs after the player dismisses the notice.
        /// </summary>
        public IEnumerator OpenEnemyGiveUpDialogCoroutine(Action callback = null)
        {
            var data = new BattleSingleDialogData()
            {
                message = "対戦相手がギブアップしました。"
            };
            yield return OpenMessageDialogCoroutine(data, callback);
        }

        public IEnumerator OpenTimeoutDialogCoroutine(Action callback = null)
        {
            var data = new BattleSingleDialogData()
            {
                message = "この端末の通信が切断したため\nバトルに敗北しました。"
            };
            yield return OpenMessageDialogCoroutine(data, callback);
        }

        public IEnumerator OpenEnemyTimeoutDialogCoroutine(Action callback = null)
        {
            var data = new BattleSingleDialogData()
            {
                message = "対戦相手の通信が切断されたことにより勝利しました。"
            };
            yield return OpenMessageDialogCoroutine(data, callback);
        }

        public void OpenEmoteDialog()
        {
            // No dialog opens while IsSelfEmotePlay() returns true.
            if (SingletonMonoBehaviour<BattleManager>.Instance.IsSelfEmotePlay() == false)
            {                    
                StartCoroutine(OpenEmoteDialogCoroutine());
            }
        }

        IEnumerator OpenEmoteDialogCoroutine()
        {
            var dialog = SingletonMonoBehaviour<UIManager>.Instance.ShowDialog(Dialog.BattleEmote, null, false);
            yield return dialog.WaitForDecide();
        }
    }
}
