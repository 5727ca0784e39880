using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Sits on a UI root (dialogs or pages) and tells whether any of its children is shown.
    /// </summary>
    public class ObjectsActiveChecker : MonoBehaviour
    {
        public bool IsActive
        {
            get
            {
                foreach (Transform child in transform)
                {
                    if (child.gameObject.activeSelf)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
