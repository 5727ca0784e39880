using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    /// <summary>
    /// The count of a player's energy cards on the board.
    /// </summary>
    public class StatusEnergy : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private Transform _effect;

        public int Count { get; private set; }

        public void Set(int count)
        {
            Count = count;
            _text.text = Count.ToString();
        }

        public void Remove()
        {
            Set(Count - 1);
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// The effect flies from the card's position to the counter, then the count goes up.
        /// </summary>
        public IEnumerator PlayEffectsAndAddCount(Vector3 from)
        {
            _effect.gameObject.SetActive(true);
            _effect.position = from;
            yield return _effect.DOMove(GetPosition(), 0.3f).WaitForCompletion();
            _effect.gameObject.SetActive(false);
            Set(Count + 1);
        }
    }
}
