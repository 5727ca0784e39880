using DG.Tweening;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The tutorial spotlight on the UI layer. Targets seen by either camera are brought into UI
    /// space, and the spotlight slides over them.
    /// </summary>
    public class FocusTarget : MonoBehaviour
    {
        [SerializeField]
        private GameObject _spotlight;

        public Vector3 GetTargetPosition(Camera targetCamera, GameObject targetObject)
        {
            var uiCamera = SingletonMonoBehaviour<BattleManager>.Instance.UICamera;
            var screenPoint = RectTransformUtility.WorldToScreenPoint(targetCamera, targetObject.transform.position);
            return uiCamera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, -uiCamera.transform.position.z));
        }

        public void SetTarget(Camera targetCamera, GameObject targetObject)
        {
            SetTarget(GetTargetPosition(targetCamera, targetObject));
        }

        public void SetTarget(Vector3 position)
        {
            _spotlight.SetActive(true);
            _spotlight.transform.DOKill(false);
            _spotlight.transform.DOMove(position, 0.3f).SetEase(Ease.OutQuad);
        }

        public void ResetTarget()
        {
            _spotlight.transform.DOKill(false);
            _spotlight.SetActive(false);
        }
    }
}
