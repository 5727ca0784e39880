/*
 * Decides whether a move is allowed and packs it into the argument dictionary that
 * BattleManager.SendBattleCommand sends. Commands given to SendCommand go through a first-in
 * first-out queue. They go out at once when no log is playing; otherwise they wait until
 * CommandHandler is called, which sends one per call. Place, attack, trigger and select commands
 * skip the queue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Input
{
    /// <summary>
    /// Turns the player's moves into battle API commands. Plain commands wait while battle logs
    /// are playing and go out when the replay has finished (CommandHandler).
    /// </summary>
    public class InputCommand : MonoBehaviour
    {
        readonly Queue<KeyValuePair<BattleApiCommand, Dictionary<string, string>>> queue = new Queue<KeyValuePair<BattleApiCommand, Dictionary<string, string>>>();

        public static bool CanPlace(FieldController field, BattleCardItem card)
        {
            // Both the card and the slot must be the player's own, and the slot must be empty.
            return field != null && card != null && card.isSelf && field.isSelf && field.card == null;
        }

        public static bool CanAttack(FieldController from, FieldController to)
        {
            // The attacker must be an occupied own slot that can attack. The target only has to be
            // the enemy's, empty or not.
            return from != null && to != null && from.isSelf && from.CanAttack && from.card != null && !to.isSelf;
        }

        public static bool CanTrigger(FieldController field)
        {
            return field != null && field.isSelf && field.CanUseTrigger && field.card != null;
        }

        public void SendCommand(BattleApiCommand cmd, Dictionary<string, string> args = null)
        {
            queue.Enqueue(new KeyValuePair<BattleApiCommand, Dictionary<string, string>>(cmd, args));
            // With no log controller in the scene, the command is sent straight away.
            if (BattleLogController.Instance == null || !BattleLogController.Instance.IsPlaying)
            {
                CommandHandler();
            }
        }

        public void CommandHandler()
        {
            // Each call sends a single command, so a queue holding several needs one call per
            // command.
            if (queue.Count == 0)
            {
                return;
            }
            var command = queue.Dequeue();
            Send(command.Key, command.Value);
        }

        public void SendPlaceCommand(FieldController field, BattleCardItem card)
        {
            Send(BattleApiCommand.PLACE, new Dictionary<string, string>
            {
                { "select_id", card.selectId.ToString() },
                { "place", field.fieldNumber.ToString() },
            });
        }

        public void SendAttackCommand(FieldController from, FieldController to)
        {
            Send(BattleApiCommand.ATTACK, new Dictionary<string, string>
            {
                { "attacker_place", from.fieldNumber.ToString() },
                { "defender_place", to.fieldNumber.ToString() },
            });
        }

        public void SendTriggerCommand(FieldController field)
        {
            Send(BattleApiCommand.TRIGGER, new Dictionary<string, string>
            {
                { "place", field.fieldNumber.ToString() },
            });
        }

        /// <summary>
        /// Sends the command that asked for a choice again, with the choosing card and the choice.
        /// </summary>
        public void SendSelectCommand(BattleApiCommand cmd, Dictionary<string, string> args, long selectId, int targetId)
        {
            // Copies args, so the caller's dictionary is untouched. Given place 2, selectId 15 and
            // targetId 3, it sends place 2, selector_id 15 and target_id 3. Any existing
            // selector_id or target_id keys are overwritten.
            var selectArgs = args == null ? new Dictionary<string, string>() : new Dictionary<string, string>(args);
            selectArgs["selector_id"] = selectId.ToString();
            selectArgs["target_id"] = targetId.ToString();
            Send(cmd, selectArgs);
        }

        void Send(BattleApiCommand cmd, Dictionary<string, string> args)
        {
            SingletonMonoBehaviour<BattleManager>.Instance.SendBattleCommand(cmd, args);
        }
    }
}
