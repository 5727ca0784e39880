using System.Collections;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// A side's deck on the field: the owner's sleeve and the number of cards left. The number is a
    /// display counter moved by the battle logs.
    /// </summary>
    public class DeckController : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _sleeve;
        [SerializeField]
        private Text _count;
        [SerializeField]
        private GameObject _drawEffect;
        /// <summary>
        /// Kept hidden; a copy flies into the deck when a card returns to it.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _returnCard;

        public int Count { get; private set; }

        public IEnumerator LoadDeck(PlayerData playerData)
        {
            yield return SingletonMonoBehaviour<AssetLoader>.Instance.SetTextureAsObservable(playerData.sleevePath, ImageSize.M, _sleeve).StartAsCoroutine();
        }

        public void Set(int count)
        {
            Count = count;
            _count.text = count.ToString();
        }

        public void Remove()
        {
            Set(Mathf.Max(0, Count - 1));
        }

        /// <summary>
        /// Restarts the draw effect on the deck.
        /// </summary>
        public void DrawCardEffect()
        {
            _drawEffect.SetActive(false);
            _drawEffect.SetActive(true);
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// A card back flies from the given field position into the deck, then the count goes up.
        /// </summary>
        public IEnumerator PlayEffectsAndAddCount(Vector3 from)
        {
            var card = Instantiate(_returnCard, from, Quaternion.identity, transform.parent);
            card.sprite = _sleeve.sprite;
            card.gameObject.SetActive(true);
            yield return card.transform.DOMove(GetPosition(), 0.3f).SetEase(Ease.OutQuad).WaitForCompletion();
            Destroy(card.gameObject);
            Set(Count + 1);
        }
    }
}
