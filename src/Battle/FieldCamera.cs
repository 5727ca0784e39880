using DG.Tweening;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Moves the field camera for summon close-ups and back to where the scene placed it.
    /// </summary>
    public class FieldCamera : MonoBehaviour
    {
        private Vector3 defaultPosition;
        private Vector3 defaultAngles;

        private void Awake()
        {
            defaultPosition = transform.position;
            defaultAngles = transform.eulerAngles;
        }

        public void SetDefault(float duration, float delay)
        {
            transform.DOKill(false);
            transform.DOMove(defaultPosition, duration).SetDelay(delay).SetEase(Ease.InOutQuart);
            transform.DORotate(defaultAngles, duration).SetDelay(delay).SetEase(Ease.InOutQuart);
        }

        /// <summary>
        /// Starts the camera at position and pulls it to target.
        /// </summary>
        public void Summon(Vector3 position, Vector3 target, float duration)
        {
            transform.DOKill(false);
            transform.position = position;
            transform.DOMove(target, duration).SetEase(Ease.OutCubic);
        }
    }
}
