// Stand-in for LINQ to GameObject (Unity.Linq): walks, adds and destroys objects through the engine's transforms.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Linq
{
    public enum TransformCloneType { KeepOriginal }

    public static class GameObjectExtensions
    {
        public static IEnumerable<GameObject> Children(this GameObject origin)
        {
            foreach (Transform child in origin.transform) yield return child.gameObject;
        }

        /// <summary>Every object below this one, depth first, active or not.</summary>
        public static IEnumerable<GameObject> Descendants(this GameObject origin)
        {
            foreach (Transform child in origin.transform)
            {
                yield return child.gameObject;
                foreach (var d in Descendants(child.gameObject)) yield return d;
            }
        }

        /// <summary>Clones the original as the last child, keeping its local position, rotation and scale.</summary>
        public static T Add<T>(this GameObject parent, T childOriginal, TransformCloneType cloneType = TransformCloneType.KeepOriginal, bool? setActive = null) where T : Object
        {
            // The clone-type argument is never read here, and this stub offers only KeepOriginal.
            // Unity.Linq also has other clone types that place the clone differently. Every call
            // therefore keeps the original's local position, rotation and scale.
            var child = Object.Instantiate(childOriginal, parent.transform, false);
            var go = child as GameObject ?? ((Component)(object)child).gameObject;
            if (setActive != null) go.SetActive(setActive.Value);
            return child;
        }

        public static T AddFirst<T>(this GameObject parent, T childOriginal, TransformCloneType cloneType = TransformCloneType.KeepOriginal, bool? setActive = null) where T : Object
        {
            var child = parent.Add(childOriginal, cloneType, setActive);
            (child as GameObject ?? ((Component)(object)child).gameObject).transform.SetAsFirstSibling();
            return child;
        }

        public static void Destroy(this GameObject self, bool useDestroyImmediate = false, bool detachParent = false)
        {
            if (self == null) return;
            if (detachParent) self.transform.SetParent(null);
            if (useDestroyImmediate) Object.DestroyImmediate(self); else Object.Destroy(self);
        }

        public static void Destroy(this IEnumerable<GameObject> source, bool useDestroyImmediate = false, bool detachParent = false)
        {
            foreach (var item in source.ToList()) item.Destroy(useDestroyImmediate, detachParent);
        }
    }
}
