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

        /// <summary>The story player: the Utage engine and its starter, the frame and character parts the custom commands drive.</summary>
        private static readonly string[] Adventure =
        {
            "Utage.AdvEngine", "Utage.AdvEngineStarter", "Utage.AdvStoryFrame", "Utage.AdvCharaAppearance",
            "Utage.ExternalAdvCustomCommand", "Utage.AdventureScene",
        };

        private static readonly Dictionary<string, string[]> SceneObjects = new Dictionary<string, string[]>
        {
            ["Title"] = new[] { "TitleScene" },
            ["Home"] = new[] { "HomeScene", "L2DDraw", "L2DCrossFade", "L2DCameraCtrl", "BgEffectParts", "BattleStarter", "GachaEffectController", "Battle.Network.PhotonManager" },
            ["Battle"] = new[]
            {
                "Battle.BattleManager", "Battle.BattleApiProvider", "Battle.BattleLogController", "Battle.InputController",
                "Battle.Input.InputCommand", "Battle.Input.ObservableInput", "Battle.BattleDialog", "Battle.BattleTimer",
                "Battle.CardManager", "Battle.FieldManager", "Battle.FieldSelector", "Battle.Effect", "Battle.BattleResources",
                "Battle.BattleNavi", "Battle.FocusTarget", "Battle.BattleInEffect", "Battle.Network.PhotonManager", "BattleCardDetailDialog",
            },
            ["Adventure"] = Adventure,
            ["EndAdventure"] = Adventure,
        };

        private static readonly Dictionary<string, string> DefaultPage = new Dictionary<string, string>
        {
            ["Title"] = "Title",
            ["Home"] = "HomeInit",
            ["Adventure"] = "UnSpecified",
            ["EndAdventure"] = "UnSpecified",
            ["Battle"] = "UnSpecified",
        };

        public static void Register()
        {
            SceneManager.BuildOrder.Clear();
            SceneManager.BuildOrder.AddRange(Enum.GetNames(Game.GetType("Scene")));
            foreach (var name in SceneManager.BuildOrder) Engine.SceneBuilders[name] = Build;
            Engine.SceneBuilders["*"] = Build;
            SceneManager.sceneLoaded += (scene, mode) => WireInputFields();
            SceneManager.sceneLoaded += (scene, mode) => LayOutCharaAppearance();
            SceneManager.sceneLoaded += (scene, mode) => BuildRows();
            SceneManager.sceneLoaded += (scene, mode) => AddRows();
            SceneManager.sceneLoaded += (scene, mode) => Frame();
            SceneManager.sceneLoaded += (scene, mode) => WirePaging();
        }

        /// <summary>
        /// The rows of the lists (prefab content that is not here): the page or dialog, its InfiniteScrollEx
        /// field, the row class on the row prototype, and the card slots of a row with their drag direction.
        /// </summary>
        private static readonly (string Owner, string Scroll, string Row, string Slot, string Open)[] Rows =
        {
            ("CardListPage", "_scroll", "CardItemGroupCardListPage", "CardItemScrollable", null),
            ("CardPowerupPage", "_scroll", "CardItemGroupCardPowerupPage", "CardItemDraggable", "Powerup"),
            ("DeckEditPage", "_deckScroll", "CardItemGroupEditingDeck", "CardItemDraggable", "DeckEditOut"),
            ("DeckEditPage", "_cardScroll", "CardItemGroupEditingCard", "CardItemDraggable", "DeckEditIn"),
            ("DeckTopPage", "_scroll", "DeckItem", null, null),
            ("DeckDialog", "_scroll", "CardSleeveItem", null, null),
        };

        private const int RowSlots = 5;

        private static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        private static void BuildRows()
        {
            var all = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
                .SelectMany(t => t.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
            foreach (var row in Rows)
            foreach (var owner in all.Where(c => c.GetType().Name == row.Owner))
            {
                var proto = (GameObject)Field(Field(owner, row.Scroll), "_itemPrototype");
                proto.AddComponent(Find(row.Row));
                for (int i = 0; row.Slot != null && i < RowSlots; i++)
                {
                    var go = new GameObject(row.Slot + i);
                    go.AddComponent<RectTransform>();
                    go.transform.SetParent(proto.transform, false);
                    var slot = go.AddComponent(Find(row.Slot));
                    if (row.Open == null) continue;
                    slot.GetType().GetField("_parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(slot, owner.gameObject);
                    var open = slot.GetType().GetField("_openDisplayType", BindingFlags.Instance | BindingFlags.NonPublic);
                    open.SetValue(slot, Enum.Parse(open.FieldType, row.Open));
                }
            }
        }

        /// <summary>
        /// The character intro's layout that its prefab holds: three rects (0 start, 1 target, 2 the moving
        /// parts), each a character and a shadow.
        /// </summary>
        private static void LayOutCharaAppearance()
        {
            var appearance = (Component)Object.FindObjectOfType(Find("Utage.AdvCharaAppearance"));
            if (appearance == null) return;
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            var chara = appearance.GetType().GetField("chara", field).GetValue(appearance);
            var rectType = Find("AdvCharaAppearanceCharaRect");
            var rects = Array.CreateInstance(rectType, 3);
            for (int i = 0; i < rects.Length; i++)
            {
                var rect = Activator.CreateInstance(rectType);
                foreach (var part in rectType.GetFields())
                {
                    var go = new GameObject(part.Name + i);
                    go.transform.SetParent(appearance.transform, false);
                    part.SetValue(rect, go.AddComponent<RectTransform>());
                }
                rects.SetValue(rect, i);
            }
            chara.GetType().GetField("rects", field).SetValue(chara, rects);
        }

        /// <summary>Fields whose parent the code shows or hides (a badge's frame, a date's box): each sits in a frame of its own.</summary>
        private static readonly Dictionary<string, string[]> Framed = new Dictionary<string, string[]>
        {
            ["PresentBoxPage"] = new[] { "_badge" },
            ["MissionPage"] = new[] { "_tabNormalBadge", "_tabDailyBadge", "_tabEventBadge" },
            ["MissionItem"] = new[] { "_dateTime" },
            ["SpecialStoreContentItem"] = new[] { "_num" },
        };

        private static void Frame()
        {
            foreach (var c in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
                         .SelectMany(t => t.GetComponentsInChildren<MonoBehaviour>(true)).Where(c => Framed.ContainsKey(c.GetType().Name)))
                foreach (var name in Framed[c.GetType().Name])
                {
                    var field = ((Component)c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)).transform;
                    if (field.parent != c.transform) continue;
                    var frame = new GameObject(name + "Frame");
                    frame.AddComponent<RectTransform>();
                    frame.transform.SetParent(c.transform, false);
                    field.SetParent(frame.transform, false);
                }
        }

        /// <summary>
        /// The row prefab of each list on a page or dialog: the row class that names that page or dialog in a
        /// serialized field (an IScrollItem for an InfiniteScrollEx, OnRefreshElement for an ItemScrollView)
        /// goes on the list's prototype.
        /// </summary>
        private static void AddRows()
        {
            foreach (var list in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
                         .SelectMany(t => t.GetComponentsInChildren<MonoBehaviour>(true)))
            {
                bool infinite = Find("InfiniteScrollEx").IsInstanceOfType(list);
                var prototype = infinite ? Field(list, "_itemPrototype") as GameObject
                    : Find("ItemScrollView").IsInstanceOfType(list)
                        ? (Find("ItemScrollView").GetField("_elementPrototype", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list) as Component)?.gameObject : null;
                if (prototype == null || prototype.GetComponents<MonoBehaviour>().Any(c => c.GetType().Assembly == Game && c.GetType().Name != "LayoutElementEx")) continue;
                for (var owner = list.transform.parent; owner != null; owner = owner.parent)
                {
                    var types = owner.GetComponents<MonoBehaviour>().Select(c => c.GetType()).ToList();
                    var rows = Game.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract
                        && (infinite ? Find("IScrollItem").IsAssignableFrom(t) : t.GetMethod("OnRefreshElement") != null)
                        && t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Any(f => types.Any(x => f.FieldType == x
                            || !f.FieldType.IsAbstract && f.FieldType.IsSubclassOf(Find("PresenterBase")) && f.FieldType.IsAssignableFrom(x)))).ToList();
                    if (rows.Count == 0) continue;
                    foreach (var row in rows) prototype.AddComponent(row);
                    break;
                }
            }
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

        /// <summary>A ScrollRectPaging of a page or dialog reports each page change to the page's public method that takes it (HomePage.OnValueChange).</summary>
        private static void WirePaging()
        {
            var parents = new[] { "PageUI", "DialogUI", "PageUICanvas/PageUI", "DialogUICanvas/PageUI" }.Select(Commands.Resolve).Where(g => g != null).Select(g => g.transform);
            foreach (Transform child in parents.SelectMany(p => p.Cast<Transform>()))
            {
                var owner = child.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == child.name);
                if (owner == null) continue;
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
        public static Type Find(string name) => Game.GetType(name) ?? typeof(Object).Assembly.GetType(name) ?? Game.GetTypes().FirstOrDefault(t => t.Name == name);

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
            if (scene == "Battle") BuildBoard(pages, dialogs);
        }

        /// <summary>
        /// The battle's board as the code numbers it (FieldManager.FieldInit, BattleManager.ValidateField):
        /// each side's player (x00), attack (x01-x03), trigger (x04-x06), assist item (x07) and energy (x08)
        /// slots; the turn end and menu buttons; the checkers of open dialogs and pages.
        /// </summary>
        private static void BuildBoard(Transform pages, Transform dialogs)
        {
            var locate = Find("Battle.CardLocate");
            foreach (var self in new[] { true, false })
                foreach (var (kind, number) in new[] { ("Player", 0), ("Attack", 1), ("Attack", 2), ("Attack", 3), ("Trigger", 4), ("Trigger", 5), ("Trigger", 6), ("AssistItem", 7), ("Energy", 8) })
                {
                    var field = new GameObject($"field_{(self ? 1 : 2)}0{number}");
                    field.transform.position = new Vector3(number * 100, self ? -200 : 200, 0);
                    var c = field.AddComponent(Find("Battle.FieldController"));
                    Set(c, "fieldNumber", (self ? 100 : 200) + number);
                    Set(c, "isSelf", self);
                    Set(c, "_locate", Enum.Parse(locate, kind));
                }
            Button("btn_turnend", "Battle.TurnEndButton", new Vector3(900, 0, 0), "Battle.InputController", "OnTurnEnd");
            Button("btn_menu", "Battle.BattleButton", new Vector3(900, 400, 0), "Battle.BattleDialog", "OpenMenuDialog");
            Button("emoteButton", "Battle.BattleButton", new Vector3(900, -200, 0), "Battle.BattleDialog", "OpenEmoteDialog");
            var input = Object.FindObjectOfType(Find("Battle.InputController"));
            Set(input, "dialogActiveChecker", dialogs.gameObject.AddComponent(Find("Battle.ObjectsActiveChecker")));
            Set(input, "pageActiveChecker", pages.gameObject.AddComponent(Find("Battle.ObjectsActiveChecker")));
            var manager = Object.FindObjectOfType(Find("Battle.BattleManager"));
            Set(manager, "menuButton", BattleButtonNamed("btn_menu"));
            Set(manager, "emoteButton", BattleButtonNamed("emoteButton").gameObject);
            // The UI and the field are told apart by their cameras' layers.
            foreach (var (name, layer) in new[] { ("uiCamera", 5), ("fieldCamera", 8) })
            {
                var camera = new GameObject(name) { layer = layer }.AddComponent<Camera>();
                camera.transform.SetParent(((Component)manager).transform, false);
                Set(manager, name, camera);
            }
            new GameObject("EmoStore").transform.SetParent(((Component)manager).transform, false);
            // Dialogs the code opens under another class's name.
            foreach (var (name, type) in new[] { ("BattleCardDetailDialog", "Battle.BattleCurrentCardDetailDialog"), ("BattleEmoteDialog", "Battle.EmoteSelectDialog") })
            {
                var go = new GameObject(name);
                go.AddComponent<RectTransform>();
                go.transform.SetParent(dialogs, false);
                go.SetActive(false);
                go.AddComponent(Find(type));
            }
        }

        /// <summary>A battle button whose click calls the method of the scene's component, as its persistent listener.</summary>
        private static void Button(string name, string type, Vector3 position, string target, string method)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var button = go.AddComponent(Find(type));
            var handler = Object.FindObjectOfType(Find(target));
            var onClick = (UnityEngine.Events.UnityEvent)Find("Battle.BattleButton").GetField("_onClick", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button);
            onClick.AddListener(() => handler.GetType().GetMethod(method).Invoke(handler, null));
        }

        private static Component BattleButtonNamed(string name) => (Component)Object.FindObjectsOfType(Find("Battle.BattleButton")).First(b => b.name == name);

        private static void Set(Object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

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
                if (type == null || !Find(suffix + "Presenter").IsAssignableFrom(type) || type.IsAbstract) continue;
                var go = new GameObject(value + suffix);
                go.AddComponent<RectTransform>();
                go.transform.SetParent(parent, false);
                go.SetActive(false);
                go.AddComponent(type);
            }
        }
    }
}
