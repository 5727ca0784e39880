// Stand-in for Unity's Object.Instantiate: deep-copies a GameObject tree and remaps references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                var copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var wasLoading = Engine.loading;
            Engine.loading = true;
            GameObject dstRoot;
            try { dstRoot = CopyTree(srcRoot, map); }
            finally { Engine.loading = wasLoading; }
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc) CopyFields(sc, (Component)pair.Value, map);
            dstRoot.name = srcRoot.name + "(Clone)";
            dstRoot.transform.localPosition = srcRoot.transform.localPosition;
            if (parent != null)
            {
                dstRoot.transform.parentLink(parent);
                if (worldPositionStays) dstRoot.transform.position = srcRoot.transform.position;
            }
            if (dstRoot.activeInHierarchy) Engine.Activate(dstRoot);
            return map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name)
            {
                lenient = src.lenient, placeholderDepth = src.placeholderDepth, tag = src.tag, layer = src.layer,
                activeSelfValue = src.activeSelfValue, scenePlaced = false,
            };
            if (src.transform is RectTransform) dst.AddComponent<RectTransform>();
            map[src] = dst;
            foreach (var c in src.components.Skip(1))
                if (!c.destroyed) map[c] = dst.AddComponentInternal(c.GetType());
            map[src.transform] = dst.transform;
            foreach (var child in src.transform.children)
            {
                var dc = CopyTree(child.gameObject, map);
                dc.transform.parentLink(dst.transform);
            }
            return dst;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engine = Engine.IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map, 0));
                }
            }
        }

        private static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                // Unity's Instantiate copies an event's persistent listeners; here the clone gets
                // a new empty event of the same type.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(Remap(x, map, depth + 1));
                    return list;
            }
            var type = v.GetType();
            // Nested serializable objects are copied only while depth is below 4, which is fewer
            // levels than Unity's serializer keeps; deeper ones are shared by reference.
            if (depth < 4 && type.IsClass && type.IsSerializable && !Engine.IsEngineType(type) && type.Namespace?.StartsWith("System") != true && !(v is Delegate))
            {
                var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                foreach (var f in Engine.SerializedFields(type, typeof(object)))
                    f.SetValue(copy, Remap(f.GetValue(v), map, depth + 1));
                return copy;
            }
            // A value of a type Unity does not serialize, such as a dictionary in a public field,
            // is given to the clone by reference here; Unity's Instantiate copies only what its
            // serializer stores.
            return v;
        }
    }
}
