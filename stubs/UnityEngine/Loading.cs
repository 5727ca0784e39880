// Stand-in for Unity's Resources, AssetBundle and Caching: the assets are not here, so a load gives a blank one of the asked type.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        internal static Object Blank(Type type, string path)
        {
            // An untyped load gets a blank texture: the only untyped callers load images.
            if (type == typeof(Object)) type = typeof(Texture2D);
            var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Blank(systemTypeInstance, path);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
    }

    /// <summary>A bundle file that the storage stand-in served; its assets load as blank ones.</summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        private string _path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path) || _loaded.Exists(b => b._path == path)) return null;
            var bundle = new AssetBundle { _path = path, name = Path.GetFileName(path) };
            _loaded.Add(bundle);
            return bundle;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) => _loaded.Clear();
        public void Unload(bool unloadAllLoadedObjects) => _loaded.Remove(this);
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type) => Resources.Blank(type, name);
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
    }

    public static class Caching
    {
        public static bool ready => true;
    }
}
