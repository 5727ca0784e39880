using UnityEngine;

namespace Battle.Input
{
    /// <summary>
    /// One pointer event: what is under the pointer and where it is on the screen.
    /// </summary>
    public class InputInfo
    {
        public SelectedObject selected;
        public Vector3 point;
    }
}
