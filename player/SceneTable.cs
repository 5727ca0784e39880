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
            SceneManager.sceneLoaded += (scene, mode) => AddParts();
            SceneManager.sceneLoaded += (scene, mode) => Grow();
            SceneManager.sceneLoaded += (scene, mode) => MakeOwn();
            SceneManager.sceneLoaded += (scene, mode) => Frame();
            SceneManager.sceneLoaded += (scene, mode) => PutInside();
            SceneManager.sceneLoaded += (scene, mode) => WireClicks();
            SceneManager.sceneLoaded += (scene, mode) => FullScreen();
            SceneManager.sceneLoaded += (scene, mode) => WirePaging();
        }

        /// <summary>
        /// The rows of the lists (prefab content that is not here): the page or dialog, its list field (or the row
        /// prototype itself), the row class on the row prototype, and the card slots of a row with their drag
        /// direction (a row without slots takes the direction itself).
        /// </summary>
        private static readonly (string Owner, string Scroll, string Row, string Slot, string Open)[] Rows =
        {
            ("CardListPage", "_scroll", "CardItemGroupCardListPage", "CardItemScrollable", null),
            ("CardPowerupPage", "_scroll", "CardItemGroupCardPowerupPage", "CardItemDraggable", "Powerup"),
            ("DeckEditPage", "_deckScroll", "CardItemGroupEditingDeck", "CardItemDraggable", "DeckEditOut"),
            ("DeckEditPage", "_cardScroll", "CardItemGroupEditingCard", "CardItemDraggable", "DeckEditIn"),
            ("DeckTopPage", "_scroll", "DeckItem", null, null),
            ("DeckDialog", "_scroll", "CardSleeveItem", null, null),
            ("GachaContentDialog", "_scroll", "CardItemGroupGachaContentDialog", "CardItemScrollable", null),
            ("SoloMainStoryPage", "_scroll", "ChapterItem", null, null),
            ("SoloPartnerPage", "_scroll", "PartnerOrCostumeItem", null, null),
            ("SoloEmotePage", "_itemScroll", "EmoteItem", null, "EmotoEditOut"),
            ("MultiRewardPage", "_rewardProto", "RankMatchRankRewardItem", null, null),
            ("MultiEventStatusPage", "halloweenUI.halloweenUIRanking.scroll", "EventHalloweenRankingItem", null, null),
            ("MultiEventStatusPage", "christmasUI.christmasUIRanking.scroll", "EventChristmasRankingItem", null, null),
            ("MultiEventStatusPage", "valentineUI.valentineUIRanking.scroll", "EventChristmasRankingItem", null, null),
            ("GachaTopPage", "_pagingView", "GachaBannerElement", null, null),
        };

        private const int RowSlots = 5;

        /// <summary>A field's value, by its name or its path of names (an array's entry by its index).</summary>
        private static object Field(object o, string path) => path.Split('.').Aggregate(o, (x, name) => int.TryParse(name, out var i) ? ((Array)x).GetValue(i)
            : x.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(x));

        /// <summary>Every game component of the scene, also on inactive objects.</summary>
        private static List<MonoBehaviour> Scene() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
            .SelectMany(t => t.GetComponentsInChildren<MonoBehaviour>(true)).ToList();

        private static Transform Of(object part) => part is GameObject go ? go.transform : ((Component)part).transform;

        /// <summary>A list's row prototype: an InfiniteScrollEx's _itemPrototype, an ItemScrollView's _elementPrototype, or the prototype itself.</summary>
        private static GameObject Prototype(object list) => list as GameObject ?? (Find("InfiniteScrollEx").IsInstanceOfType(list) ? Field(list, "_itemPrototype") as GameObject
            : Find("ItemScrollView").IsInstanceOfType(list)
                ? (Find("ItemScrollView").GetField("_elementPrototype", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list) as Component)?.gameObject : null);

        private static void BuildRows()
        {
            var all = Scene();
            foreach (var row in Rows)
            foreach (var owner in all.Where(c => c.GetType().Name == row.Owner))
            {
                var proto = Prototype(Field(owner, row.Scroll));
                var item = proto.AddComponent(Find(row.Row));
                if (row.Slot == null) Open(item, row.Open);
                for (int i = 0; row.Slot != null && i < RowSlots; i++)
                {
                    var go = new GameObject(row.Slot + i);
                    go.AddComponent<RectTransform>();
                    go.transform.SetParent(proto.transform, false);
                    var slot = go.AddComponent(Find(row.Slot));
                    if (row.Open == null) continue;
                    slot.GetType().GetField("_parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(slot, owner.gameObject);
                    Open(slot, row.Open);
                }
            }
        }

        private static void Open(Component item, string type)
        {
            if (type == null) return;
            var open = item.GetType().GetField("_openDisplayType", BindingFlags.Instance | BindingFlags.NonPublic);
            open.SetValue(item, Enum.Parse(open.FieldType, type));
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
            ["HomePage"] = new[] { "_newsNum", "_presentNum", "_missionNum" },
            ["MissionPage"] = new[] { "_tabNormalBadge", "_tabDailyBadge", "_tabEventBadge" },
            ["MissionItem"] = new[] { "_dateTime" },
            ["SpecialStoreContentItem"] = new[] { "_num" },
            ["GachaContentPageDetailItemGroup"] = new[] { "_ticket" },
            ["MultiEventStatusPage"] = new[] { "christmasUI.christmasUIStatus.get", "valentineUI.valentineUIStatus.get" },
        };

        private static void Frame()
        {
            foreach (var c in Scene().Where(c => Framed.ContainsKey(c.GetType().Name)))
                foreach (var name in Framed[c.GetType().Name])
                {
                    var field = ((Component)Field(c, name)).transform;
                    if (field.parent != c.transform) continue;
                    field.SetParent(Box(c.transform, name.Split('.').Last() + "Frame"), false);
                }
        }

        /// <summary>A new empty part named so under the parent.</summary>
        private static Transform Box(Transform parent, string name)
        {
            var box = new GameObject(name);
            box.AddComponent<RectTransform>();
            box.transform.SetParent(parent, false);
            return box.transform;
        }

        /// <summary>
        /// Parts that sit in another part of their page or dialog, the box the code shows or hides (or a new one of
        /// the named class, which the code looks for above them): a group of parts (a [Serializable] class) goes
        /// in whole, each group within it in a box named after its field.
        /// </summary>
        private static readonly (string Owner, string Field, string Holder)[] Inside =
        {
            ("SoloStoryListPage", "_multi", "_multiObj"),
            ("GachaContentPage", "_gachas", "_gacha"),
            ("SoloEmotePage", "item", "EmoteDeckArea"),
            ("SoloEmotePage", "_itemScroll", "EmoteListArea"),
            ("EmoteSelectDialog", "m_SelectObjTBL", "m_Frame"),
            ("RankMatchRankRewardItem", "_rankBottom", "_rankObject"),
            ("RankMatchRankRewardItem", "_rankImgBottom", "_rankObject"),
            ("MultiEventStatusPage", "homunculusUI", "eventUI.0"),
            ("MultiEventStatusPage", "halloweenUI", "eventUI.1"),
            ("MultiEventStatusPage", "christmasUI", "eventUI.2"),
            ("MultiEventStatusPage", "valentineUI", "eventUI.3"),
        };

        private static void PutInside()
        {
            foreach (var c in Scene())
            foreach (var (_, field, holder) in Inside.Where(x => x.Owner == c.GetType().Name))
            {
                var area = Find(holder);
                Put(c.transform, Field(c, field), area != null ? Box(c.transform, holder).gameObject.AddComponent(area).transform : Of(Field(c, holder)));
            }
        }

        /// <summary>Moves a part of the owner (with the frame it sits in), an array of them or a group of them into the box.</summary>
        private static void Put(Transform owner, object part, Transform box)
        {
            if (part is Array parts)
                foreach (var p in parts) Put(owner, p, box);
            else if (part is Object)
            {
                var t = Of(part);
                while (t.parent != null && t.parent != owner) t = t.parent;
                if (t.parent == owner && t != box) t.SetParent(box, false);
            }
            else if (part != null && part.GetType().Assembly == Game)
                foreach (var f in part.GetType().GetFields())
                {
                    var value = f.GetValue(part);
                    Put(owner, value, value != null && !(value is Object) && value.GetType().Assembly == Game ? Box(box, f.Name) : box);
                }
        }

        /// <summary>
        /// Parts that a part holds as children of a class, as many as its layout has: the draw option groups of each
        /// gacha layout, the deck dialog's stat texts (costs 0 to 6), a rank reward row's digit images, a Home notice's text and button.
        /// </summary>
        private static readonly (string Owner, string Field, string Part, int Count)[] Parts =
        {
            ("GachaContentPage", "_gachas", "GachaContentPageDetailItemGroup", 2),
            ("GachaContentPage", "_deck", "GachaContentPageDetailItemGroup", 2),
            ("DeckDialog", "_costParent", "UnityEngine.UI.Text", 7),
            ("DeckDialog", "_raceParent", "UnityEngine.UI.Text", Engine.PlaceholderCount),
            ("DeckDialog", "_elementParent", "UnityEngine.UI.Text", Engine.PlaceholderCount),
            ("RankMatchRankRewardItem", "_rankTop", "UnityEngine.UI.Image", Engine.PlaceholderCount),
            ("RankMatchRankRewardItem", "_rankBottom", "UnityEngine.UI.Image", Engine.PlaceholderCount),
            ("HomePage", "_notifyProto", "UnityEngine.UI.Text", 1),
            ("HomePage", "_notifyProto", "UnityEngine.UI.Button", 1),
        };

        private static void AddParts()
        {
            foreach (var c in Scene())
            foreach (var (_, field, part, count) in Parts.Where(x => x.Owner == c.GetType().Name))
            {
                var value = Field(c, field);
                foreach (var holder in value as Array ?? new[] { value })
                    for (int i = 0; i < count; i++)
                        Box(Of(holder), Find(part).Name + i).gameObject.AddComponent(Find(part));
            }
        }

        /// <summary>
        /// Arrays whose length the layout sets, past or short of the blank few entries: the emote set's seven slots (also in
        /// the battle's dialog), a draw option's eight looks, and a draw option group's options by its layout (the owner's
        /// parent before a slash): a single and a ten draw in the normal layout, one purchase in the others.
        /// </summary>
        private static readonly (string Owner, string Field, int Count)[] Counts =
        {
            ("SoloEmotePage", "item", 7),
            ("EmoteSelectDialog", "m_SelectObjTBL", 7),
            ("GachaContentPageDetailItem", "_main._sprites", 8),
            ("_gachas0/GachaContentPageDetailItemGroup", "_details", 2),
            ("_gachas1/GachaContentPageDetailItemGroup", "_details", 1),
            ("_gachas2/GachaContentPageDetailItemGroup", "_details", 1),
            ("_deck/GachaContentPageDetailItemGroup", "_details", 1),
        };

        private static void Grow()
        {
            foreach (var c in Scene())
            foreach (var (_, path, count) in Counts.Where(x => x.Owner == c.GetType().Name || x.Owner == c.transform.parent?.name + "/" + c.GetType().Name))
            {
                var dot = path.LastIndexOf('.');
                var target = dot < 0 ? c : Field(c, path.Substring(0, dot));
                var field = target.GetType().GetField(path.Substring(dot + 1), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var old = (Array)field.GetValue(target);
                var grown = Array.CreateInstance(old.GetType().GetElementType(), count);
                Array.Copy(old, grown, Math.Min(old.Length, count));
                for (int i = count; i < old.Length; i++)
                    if (old.GetValue(i) is Component extra) Object.Destroy(extra.gameObject);
                for (int i = old.Length; i < count; i++)
                {
                    var copy = old.GetValue(0) is Component first ? Object.Instantiate(first, first.transform.parent) : Object.Instantiate((Object)old.GetValue(0));
                    copy.name = field.Name + i;
                    grown.SetValue(copy, i);
                }
                field.SetValue(target, grown);
            }
        }

        /// <summary>Parts that are their component's own object: a draw option is tapped as a whole.</summary>
        private static readonly (string Owner, string Field)[] Own = { ("GachaContentPageDetailItem", "_submit") };

        private static void MakeOwn()
        {
            foreach (var c in Scene())
            foreach (var (_, name) in Own.Where(x => x.Owner == c.GetType().Name))
            {
                var field = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                Object.DestroyImmediate(((Component)field.GetValue(c)).gameObject);
                field.SetValue(c, c.gameObject.AddComponent(field.FieldType));
            }
        }

        /// <summary>Buttons whose click calls a method of the part they sit on, as their persistent listener: an emote button selects its emote.</summary>
        private static readonly (string Owner, string Button, string Class, string Method)[] Clicks = { ("EmoteSelectObj", "EmoteBtn", "UI_Button", "SelectEmote") };

        private static void WireClicks()
        {
            foreach (var c in Scene())
            foreach (var (_, child, type, method) in Clicks.Where(x => x.Owner == c.GetType().Name))
            {
                var button = (UnityEngine.UI.Button)Box(c.transform, child).gameObject.AddComponent(Find(type));
                button.onClick.AddListener(() => c.GetType().GetMethod(method).Invoke(c, null));
            }
        }

        /// <summary>Full screen leaves the partner and its own toggle: the header, the footer and the Home page's other parts hide and come back.</summary>
        private static void FullScreen()
        {
            foreach (var home in Scene().Where(c => c.GetType().Name == "HomePage"))
            {
                var toggle = ((Component)Field(home, "_fullScreen")).transform;
                var parts = home.transform.Cast<Transform>().Where(t => t != toggle)
                    .Concat(home.transform.root.Cast<Transform>().Where(t => t.name == "HeaderParts" || t.name == "FooterParts")).ToList();
                var helpers = Array.CreateInstance(Find("UI_FullScreenHelperBase"), parts.Count);
                for (int i = 0; i < parts.Count; i++) helpers.SetValue(parts[i].gameObject.AddComponent(Find("UI_FullScreenHelper")), i);
                Set(home, "_fullScreenComponents", helpers);
            }
        }

        /// <summary>
        /// The row prefab of each list on a page or dialog: the row class that names that page or dialog in a
        /// serialized field (an IScrollItem for an InfiniteScrollEx, OnRefreshElement for an ItemScrollView), or whose
        /// name holds the page's or dialog's name less its Page or Dialog (GachaTopPageBannerItem, TitleItems), goes on
        /// the list's prototype.
        /// </summary>
        private static void AddRows()
        {
            foreach (var list in Scene())
            {
                bool infinite = Find("InfiniteScrollEx").IsInstanceOfType(list);
                var prototype = Prototype(list);
                if (prototype == null || prototype.GetComponents<MonoBehaviour>().Any(c => c.GetType().Assembly == Game && c.GetType().Name != "LayoutElementEx")) continue;
                for (var owner = list.transform.parent; owner != null; owner = owner.parent)
                {
                    var types = owner.GetComponents<MonoBehaviour>().Select(c => c.GetType()).ToList();
                    var stems = types.Where(x => Find("PagePresenter").IsAssignableFrom(x) || Find("DialogPresenter").IsAssignableFrom(x))
                        .Select(x => System.Text.RegularExpressions.Regex.Replace(x.Name, "(Page|Dialog)$", "")).ToList();
                    var rows = Game.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract
                        && (infinite ? Find("IScrollItem").IsAssignableFrom(t) : t.GetMethod("OnRefreshElement") != null)
                        && (stems.Any(t.Name.Contains) || t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Any(f => types.Any(x => f.FieldType == x
                            || !f.FieldType.IsAbstract && f.FieldType.IsSubclassOf(Find("PresenterBase")) && f.FieldType.IsAssignableFrom(x))))).ToList();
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
            foreach (var c in Scene())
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
