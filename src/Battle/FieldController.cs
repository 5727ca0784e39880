using UnityEngine;

namespace Battle
{
    /// <summary>
    /// One slot of the board (attack, trigger, assist item, energy or the player). The scene sets
    /// its side, kind and number; the card on it, the marks and what it may do are set in battle.
    /// </summary>
    public class FieldController : MonoBehaviour
    {
        public int fieldNumber;
        public bool isSelf;
        public bool isSelect;

        [SerializeField]
        private CardLocate _locate;

        // Shown while the slot is the chosen attacker.
        [SerializeField]
        private GameObject _select;

        // Shown while the slot may be chosen as a target.
        [SerializeField]
        private GameObject _selector;

        // Shown while the trigger on the slot cannot be used.
        [SerializeField]
        private GameObject _lock;

        public Transform trans { get { return transform; } }
        public BattleCardItem card { get; private set; }
        public bool CanAttack { get; set; }
        public bool CanUseTrigger { get; set; }

        public CardLocate GetLocate()
        {
            return _locate;
        }

        public void SetCard(BattleCardItem card)
        {
            this.card = card;
        }

        /// <summary>
        /// Takes the card's status on this slot from the battle's current state.
        /// </summary>
        public void UpdateCardStatus()
        {
            UpdateCardStatus(SingletonMonoBehaviour<BattleManager>.Instance.GetFieldCardStatus(fieldNumber));
        }

        public void UpdateCardStatus(CardStatus cardStatus)
        {
            if (card == null || cardStatus == null)
            {
                return;
            }
            card.SetStatus(cardStatus.cost, cardStatus.power);
            card.isToken = cardStatus.IsToken;
        }

        /// <summary>
        /// Empties the slot.
        /// </summary>
        public void Reset()
        {
            card = null;
            isSelect = false;
            CanAttack = false;
            CanUseTrigger = false;
            OffSelect();
            OffSelector();
            _lock.SetActive(false);
        }

        public void OnSelect()
        {
            _select.SetActive(true);
        }

        public void OffSelect()
        {
            _select.SetActive(false);
        }

        public void OnSelector()
        {
            _selector.SetActive(true);
        }

        public void OffSelector()
        {
            _selector.SetActive(false);
        }

        /// <summary>
        /// Shows the lock while the server holds the card on this slot unusable.
        /// </summary>
        public void UpdateUserTriggerLock()
        {
            var cardStatus = card != null ? SingletonMonoBehaviour<BattleManager>.Instance.GetFieldCardStatus(fieldNumber) : null;
            _lock.SetActive(cardStatus != null && !cardStatus.CanPlace);
        }
    }
}
