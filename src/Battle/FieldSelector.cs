using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Marks the slots (and cards) that may be chosen: attack targets, or the candidates of a
    /// selection. Reset clears the marks but leaves the chosen attacker's highlight.
    /// </summary>
    public class FieldSelector : MonoBehaviour
    {
        public void Reset()
        {
            foreach (var field in SingletonMonoBehaviour<FieldManager>.Instance.Fields)
            {
                field.isSelect = false;
                field.OffSelector();
            }
        }

        /// <summary>
        /// The enemy player and the enemy's summoned cards can be attacked.
        /// </summary>
        public void SelectAttack(FieldController attacker)
        {
            foreach (var field in SingletonMonoBehaviour<FieldManager>.Instance.Fields)
            {
                var locate = field.GetLocate();
                if ((locate == CardLocate.Player || (locate == CardLocate.Attack && field.card != null))
                    && Input.InputCommand.CanAttack(attacker, field))
                {
                    field.isSelect = true;
                    field.OnSelector();
                }
            }
        }

        /// <summary>
        /// Marks the listed cards, and the slots they are on, as choosable.
        /// </summary>
        public void SelectFromList(long[] selects)
        {
            Reset();
            foreach (var selectId in selects)
            {
                var card = SingletonMonoBehaviour<CardManager>.Instance.GetCard(selectId);
                if (card == null)
                {
                    continue;
                }
                card.isSelect = true;
                card.OnSelector();
                var field = SingletonMonoBehaviour<FieldManager>.Instance.GetField(card);
                if (field != null)
                {
                    field.isSelect = true;
                    field.OnSelector();
                }
            }
        }
    }
}
