using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Holds the board's slots of both sides and finds them by number, card or kind.
    /// </summary>
    public class FieldManager : SingletonMonoBehaviour<FieldManager>
    {
        private FieldController[] fields = new FieldController[0];

        public IEnumerable<FieldController> Fields { get { return fields; } }

        /// <summary>
        /// Field numbers are the first player's (1xx) and the second player's (2xx), so this side's
        /// slots take the hundreds of the turn order; the last two digits give the slot.
        /// </summary>
        public void FieldInit(bool isFirst)
        {
            fields = FindObjectsOfType<FieldController>();
            foreach (var field in fields)
            {
                field.fieldNumber = (field.isSelf == isFirst ? 100 : 200) + field.fieldNumber % 100;
                field.Reset();
            }
        }

        /// <summary>
        /// On this player's turn, own cards the server lets act may attack or be used.
        /// </summary>
        public void ActionUpdate(BattleModel battle, bool isSelfTurn)
        {
            foreach (var field in fields)
            {
                var cardStatus = field.card != null ? battle.GetFieldCardStatus(field.fieldNumber) : null;
                var canAct = isSelfTurn && field.isSelf && cardStatus != null && cardStatus.CanPlace;
                field.CanAttack = canAct && field.GetLocate() == CardLocate.Attack;
                field.CanUseTrigger = canAct && field.GetLocate() == CardLocate.Trigger;
            }
        }

        public void ActionReset()
        {
            foreach (var field in fields)
            {
                field.CanAttack = false;
                field.CanUseTrigger = false;
            }
        }

        public void FieldReset()
        {
            foreach (var field in fields)
            {
                field.isSelect = false;
                field.OffSelect();
                field.OffSelector();
            }
        }

        public FieldController GetField(int place)
        {
            return fields.FirstOrDefault(x => x.fieldNumber == place);
        }

        public FieldController GetField(BattleCardItem card)
        {
            return card == null ? null : fields.FirstOrDefault(x => x.card == card);
        }

        public FieldController GetPlayer(bool isSelf)
        {
            return fields.FirstOrDefault(x => x.isSelf == isSelf && x.GetLocate() == CardLocate.Player);
        }

        /// <summary>
        /// Marks the attack and trigger slots the held card may be put on.
        /// </summary>
        public void FieldSelectionMode(BattleCardItem card)
        {
            foreach (var field in fields)
            {
                var locate = field.GetLocate();
                if ((locate == CardLocate.Attack || locate == CardLocate.Trigger) && Input.InputCommand.CanPlace(field, card))
                {
                    field.isSelect = true;
                    field.OnSelector();
                }
            }
        }
    }
}
