using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Holds every card of both sides in the battle, found by selectId wherever it is, and lays out
    /// the hands. A side's hand is its cards located in the hand, in the order they were added.
    /// </summary>
    public class CardManager : SingletonMonoBehaviour<CardManager>
    {
        const float HandMoveDuration = 0.2f;
        const float HandWidth = 4.0f;
        const float MaxCardSpacing = 1.0f;
        static readonly Vector3 PlayerHandPosition = new Vector3(0f, -3.6f, 0f);
        static readonly Vector3 PlayerHandRaisedPosition = new Vector3(0f, -2.6f, 0f);
        static readonly Vector3 EnemyHandPosition = new Vector3(0f, 3.6f, 0f);
        static readonly Vector3 BackRotation = new Vector3(0f, 180f, 0f);

        [SerializeField]
        private BattleCardItem _cardPrefab;
        [SerializeField]
        private InputController _inputController;

        private readonly List<BattleCardItem> playerCards = new List<BattleCardItem>();
        private readonly List<BattleCardItem> enemyCards = new List<BattleCardItem>();

        private List<BattleCardItem> Cards(bool isSelf)
        {
            return isSelf ? playerCards : enemyCards;
        }

        private List<BattleCardItem> HandCards(bool isSelf)
        {
            return Cards(isSelf).Where(x => x.locate == CardLocate.Hand).ToList();
        }

        public IEnumerable<BattleCardItem> GetCards()
        {
            return playerCards.Concat(enemyCards);
        }

        public BattleCardItem GetCard(long selectId, bool isSelf)
        {
            return Cards(isSelf).FirstOrDefault(x => x.selectId == selectId);
        }

        public BattleCardItem GetCard(long selectId)
        {
            return GetCards().FirstOrDefault(x => x.selectId == selectId);
        }

        public BattleCardItem GetPlayerCard(long selectId)
        {
            return GetCard(selectId, true);
        }

        public BattleCardItem GetEnemyCard(long selectId)
        {
            return GetCard(selectId, false);
        }

        /// <summary>
        /// The new card is not held until AddCard.
        /// </summary>
        public BattleCardItem CreateCard(long selectId, bool isSelf)
        {
            var card = Instantiate(_cardPrefab, transform);
            card.selectId = selectId;
            card.isSelf = isSelf;
            return card;
        }

        public void AddCard(BattleCardItem card, bool isSelf)
        {
            Cards(isSelf).Add(card);
        }

        public void RemoveCard(BattleCardItem card)
        {
            playerCards.Remove(card);
            enemyCards.Remove(card);
        }

        public int GetHandCardsCount(bool isSelf)
        {
            return HandCards(isSelf).Count;
        }

        /// <summary>
        /// On the player's turn, a hand card can be acted on when the server says it can be placed.
        /// </summary>
        public void ActionUpdate(PlayerData playerData, bool isSelfTurn)
        {
            foreach (var card in HandCards(true))
            {
                var status = playerData.hands.FirstOrDefault(x => x.selectId == card.selectId);
                card.isActionFlag = isSelfTurn && status != null && status.CanPlace;
            }
        }

        public void ActionReset(PlayerData playerData)
        {
            foreach (var status in playerData.hands)
            {
                var card = GetPlayerCard(status.selectId);
                if (card != null)
                {
                    card.isActionFlag = false;
                }
            }
        }

        public void ResetCardSelect()
        {
            foreach (var card in GetCards())
            {
                card.UnSelect();
                card.isSelect = false;
                card.OffSelector();
            }
        }

        /// <summary>
        /// Clears the target marks on the cards of the side that playerData belongs to.
        /// </summary>
        public void OffCardSelector(PlayerData playerData)
        {
            bool isSelf = playerData == SingletonMonoBehaviour<BattleManager>.Instance.PlayerData;
            foreach (var card in Cards(isSelf))
            {
                card.isSelect = false;
                card.OffSelector();
            }
        }

        /// <summary>
        /// Moves a card to place number (from 1) of a hand laid out for handMax cards. The player's
        /// hand shows face up and rises while the hand is picked up; the opponent's shows face down.
        /// </summary>
        public void CardPosition(bool isSelf, int number, int handMax, ref BattleCardItem card, float delay)
        {
            bool raised = isSelf && _inputController.IsHandsMode;
            var center = !isSelf ? EnemyHandPosition : raised ? PlayerHandRaisedPosition : PlayerHandPosition;
            float spacing = Mathf.Min(MaxCardSpacing, HandWidth / Mathf.Max(1, handMax));
            var position = center + new Vector3((number - (handMax + 1) * 0.5f) * spacing, 0f, 0f);
            float scale = !isSelf ? 0.6f : raised ? 1.0f : 0.8f;

            card.SetOrderInLayer(number + 1);
            card.transform.DOKill(false);
            card.transform.DOMove(position, HandMoveDuration).SetDelay(delay).SetEase(Ease.OutQuad);
            card.transform.DORotate(isSelf ? Vector3.zero : BackRotation, HandMoveDuration).SetDelay(delay);
            card.transform.DOScale(scale, HandMoveDuration).SetDelay(delay);
        }

        /// <summary>
        /// Lays out both hands again; a card being dragged stays where it is.
        /// </summary>
        public void SetHandCardPosition()
        {
            foreach (var isSelf in new[] { true, false })
            {
                var hand = HandCards(isSelf);
                for (int i = 0; i < hand.Count; i++)
                {
                    var card = hand[i];
                    if (!card.isDrag)
                    {
                        CardPosition(isSelf, i + 1, hand.Count, ref card, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// A card still marked as dragged when a new drag starts lost its drop; it goes back to the hand.
        /// </summary>
        public void ChkUnMatch_DragCard()
        {
            var stale = GetCards().Where(x => x.isDrag).ToList();
            if (stale.Count == 0)
            {
                return;
            }
            foreach (var card in stale)
            {
                card.isDrag = false;
            }
            SetHandCardPosition();
        }
    }
}
