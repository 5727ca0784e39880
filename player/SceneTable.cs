using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// Builds each scene from the project's own classes, standing in for the scene files that are not
    /// here: the singletons the scene uses, one page per Page value and one dialog per Dialog value
    /// whose class exists, and the few serialized values the code cannot run without.
    /// </summary>
    public static class SceneTable
    {
        public static readonly Assembly Game = Assembly.Load("Assembly-CSharp");

        /// <summary>Singletons every scene holds; one that already lives (DontDestroyOnLoad) is not made again.</summary>
        private static readonly string[] Common =
        {
            "UserDataRepository", "PurchaseManager", "UIManager", "Assets.CRISoundPlayer", "LoadingManager",
            "LangaugeManager", "MasterDataRepository", "AssetLoader", "AssetBundleManager", "ApplicationSettings",
            "DebugData", "BackButtonManager",
        };

        private static readonly Dictionary<string, string[]> SceneObjects = new Dictionary<string, string[]>
        {
            ["Title"] = new[] { "TitleScene" },
            ["Home"] = new[] { "HomeScene", "L2DDraw", "L2DCrossFade", "L2DCameraCtrl", "BgEffectParts" },
            ["Battle"] = new string[0],
            ["Adventure"] = new string[0],
        };

        private static readonly Dictionary<string, string> DefaultPage = new Dictionary<string, string>
        {
            ["Title"] = "Title",
            ["Home"] = "HomeInit",
        };

        public static void Register()
        {
            SceneManager.BuildOrder.Clear();
            SceneManager.BuildOrder.AddRange(Enum.GetNames(Game.GetType("Scene")));
            foreach (var name in SceneManager.BuildOrder) Engine.SceneBuilders[name] = Build;
            Engine.SceneBuilders["*"] = Build;
            SceneManager.sceneLoaded += (scene, mode) => { WireInputFields(); WireItemViews(); };
        }

        /// <summary>
        /// The scene's persistent listeners: an InputField of a page or dialog calls the component's
        /// public OnValueChanged(string) and OnEndEdit(string).
        /// </summary>
        private static void WireInputFields()
        {
            foreach (var c in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
                         .SelectMany(t => t.GetComponentsInChildren<MonoBehaviour>(true)))
            {
                var changed = c.GetType().GetMethod("OnValueChanged", new[] { typeof(string) });
                var ended = c.GetType().GetMethod("OnEndEdit", new[] { typeof(string) });
                if (changed == null && ended == null) continue;
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                             .Where(f => f.FieldType == typeof(UnityEngine.UI.InputField)))
                {
                    var input = (UnityEngine.UI.InputField)f.GetValue(c);
                    if (input == null) continue;
                    if (changed != null) input.onValueChanged.AddListener(v => changed.Invoke(c, new object[] { v }));
                    if (ended != null) input.onEndEdit.AddListener(v => ended.Invoke(c, new object[] { v }));
                }
            }
        }

        /// <summary>
        /// The item views of pages and dialogs as the scene sets them up: the element of an ItemScrollView and the
        /// row of an InfiniteScrollEx carry the item class that refers to their page or dialog (HomeBannerItem for
        /// HomePage, LoginBonusItem for LoginBonusDialog), and a ScrollRectPaging reports each page change to the
        /// page's public method that takes it (HomePage.OnValueChange).
        /// </summary>
        private static void WireItemViews()
        {
            var parents = new[] { "PageUI", "DialogUI", "PageUICanvas/PageUI", "DialogUICanvas/PageUI" }.Select(Commands.Resolve).Where(g => g != null).Select(g => g.transform);
            var protos = new[] { (Find("ItemScrollView"), "_elementPrototype"), (Find("InfiniteScrollEx"), "_itemPrototype") };
            foreach (Transform child in parents.SelectMany(p => p.Cast<Transform>()))
            {
                var owner = child.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == child.name);
                if (owner == null) continue;
                var item = Game.GetTypes().Where(t => (t.GetMethod("OnRefreshElement") != null || Find("IScrollItem").IsAssignableFrom(t)) && !t.IsInterface
                    && t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Any(f => f.FieldType == owner.GetType())).ToList();
                foreach (var view in child.GetComponentsInChildren<Component>(true))
                    foreach (var (type, field) in protos.Where(x => item.Count == 1 && x.Item1.IsInstanceOfType(view)))
                    {
                        var proto = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                        ((proto as Component)?.gameObject ?? proto as GameObject)?.AddComponent(item[0]);
                    }
                var hook = owner.GetType().GetMethods().FirstOrDefault(m => m.GetParameters().Select(x => x.ParameterType).SequenceEqual(new[] { Find("ScrollRectPaging") }));
                foreach (var paging in child.GetComponentsInChildren<Component>(true).Where(p => hook != null && p.GetType() == Find("ScrollRectPaging")))
                {
                    var onChanged = paging.GetType().GetField("onPageChanged").GetValue(paging);
                    var add = onChanged.GetType().GetMethod("AddListener");
                    add.Invoke(onChanged, new object[] { Delegate.CreateDelegate(add.GetParameters()[0].ParameterType, owner, hook) });
                }
            }
        }

        /// <summary>A class of the game by its full name, or by its name in any namespace (as a scene names a script).</summary>
        public static Type Find(string name) => Game.GetType(name) ?? Game.GetTypes().FirstOrDefault(t => t.Name == name);

        private static void Build(string scene)
        {
            new GameObject("Main Camera").AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var names = Common.Concat(SceneObjects.TryGetValue(scene, out var own) ? own : new string[0]);
            foreach (var type in names.Select(Find).Where(t => t != null))
            {
                if (Object.FindObjectsOfType(type).Length > 0) continue;
                new GameObject(type.Name).AddComponent(type);
            }

            bool home = scene == "Home";
            var pages = home ? Path("PageUICanvas/PageUI") : Path("PageUI");
            var dialogs = home ? Path("DialogUICanvas/PageUI") : Path("DialogUI");
            AddEach("Page", pages);
            AddEach("Dialog", dialogs);
            new GameObject("BG") { }.transform.SetParent(dialogs, false);
            dialogs.Find("BG").gameObject.SetActive(false);
            // The parts on every page (header, footer, help, ...) beside the pages.
            if (home)
                foreach (var type in Game.GetTypes().Where(t => t.BaseType == Find("PartsPresenter")))
                    new GameObject(type.Name).AddComponent(type).transform.SetParent(pages.parent, false);

            var ui = Object.FindObjectOfType(Find("UIManager"));
            if (ui != null && DefaultPage.TryGetValue(scene, out var page))
                ui.GetType().GetField("_defaultPage", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(ui, Enum.Parse(Find("Page"), page));
        }

        private static Transform Path(string path)
        {
            Transform t = null;
            foreach (var part in path.Split('/'))
            {
                var go = new GameObject(part);
                go.AddComponent<RectTransform>();
                if (t == null) go.AddComponent<Canvas>(); else go.transform.SetParent(t, false);
                t = go.transform;
            }
            return t;
        }

        /// <summary>One inactive object "{value}{suffix}" per enum value whose class exists.</summary>
        private static void AddEach(string suffix, Transform parent)
        {
            var values = Find(suffix);
            if (values == null) return;
            foreach (var value in Enum.GetNames(values))
            {
                var type = Find(value + suffix);
                if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) continue;
                var go = new GameObject(value + suffix);
                go.AddComponent<RectTransform>();
                go.transform.SetParent(parent, false);
                go.SetActive(false);
                go.AddComponent(type);
            }
        }
    }
}
