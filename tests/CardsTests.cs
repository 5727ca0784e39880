/*
 * Drives the Home scene's card menu with UI taps and checks what the card list, powerup, deck,
 * deck edit, trade and sleeve pages show, and what the server-side store holds afterwards. Every
 * test starts at CardTop, then moves between pages with Open, Back, SortFilter or DeckEdit. Each
 * step waits until its target object resolves and UIManager is no longer changing or guarding, so
 * the next tap lands on a settled page. Listed reads card ids from the scroll's rows in hierarchy
 * order, so asserts compare display order unless they sort first. ServerDeck finds the stored deck
 * through the session header, so a test can compare the client's view with the saved data.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using GameServer;
using Xunit;

namespace Tests
{
    /// <summary>Cards and decks, from the card top menu of the Home scene.</summary>
    public class CardsTests
    {
        /// <summary>
        /// Every path in these tests is built by appending to one of these two prefixes, one for
        /// the page canvas and one for the dialog canvas.
        /// </summary>
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/";
        private static UserDataRepository Repository => UserDataRepository.Instance;
        /// <summary>
        /// An object counts as active when Resolve finds it. Shown yields null instead of throwing
        /// when the path is missing, so it can sit inside a wait predicate before the object
        /// exists.
        /// </summary>
        private static bool Active(string path) => Commands.Resolve(path) != null;
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponent<Text>().text;

        private static void CardTop()
        {
            Game.Home();
            Game.Tap("PageUICanvas/FooterParts/_card");
            // Both conditions are needed because the page can resolve while its transition is
            // still running, and a tap made during that guard may be lost.
            Game.Until(() => Active(Pages + "CardTopPage") && !UIManager.Instance.isUIChangingOrGuarding);
        }

        private static void Open(string button, string page)
        {
            // Menu buttons sit at CardTopPage/<name>/_button, so callers pass only the name, for
            // example "_deck", and the page they expect to land on.
            Game.Tap(Pages + "CardTopPage/" + button + "/_button");
            Game.Until(() => Active(Pages + page) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        private static void Back(string page)
        {
            // Back waits for the same settled state as Open, so a Back followed by an Open never
            // taps into a page that is still fading out.
            Game.Back();
            Game.Until(() => Active(Pages + page) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        /// <summary>The card ids that the list's rows show, in order.</summary>
        private static int[] Listed(string page) =>
            Commands.Resolve(Pages + page + "/_scroll").GetComponentsInChildren<CardItemBase>().Select(x => x.masterModel.CardId).ToArray();

        [Fact]
        public void TheCardTopMenuOpensTheCardListThePowerupListAndTheDecks()
        {
            CardTop();
            Open("_cardList", "CardListPage");
            // The content is compared after sorting because only the set matters here: cards 1
            // through 12. The default order is checked in the next test.
            Assert.Equal(Enumerable.Range(1, 12), Listed("CardListPage").OrderBy(x => x));
            Back("CardTopPage");
            Open("_powerUp", "CardListPage");
            // The powerup button reuses CardListPage and is told apart only by the repository's
            // display type. In that mode only cards 1, 2 and 3 are listed.
            Assert.Equal(CardListPage.DisplayType.CardPowerupList, Repository.cardListPageDisplayType);
            Assert.Equal(new[] { 1, 2, 3 }, Listed("CardListPage").OrderBy(x => x));
            Back("CardTopPage");
            Open("_deck", "DeckTopPage");
            // The first deck row shows "Deck 1", and five DeckItem rows are expected under the
            // scroll.
            Assert.Equal("Deck 1", Shown(Pages + "DeckTopPage/_scroll/_itemPrototype0/_deckText"));
            Assert.Equal(5, Commands.Resolve(Pages + "DeckTopPage/_scroll").GetComponentsInChildren<DeckItem>().Length);
        }

        private const string Sort = Dialogs + "SortFilterDialog/";

        /// <summary>Opens the sort or filter dialog of the card list, taps the controls, then the button that applies them.</summary>
        private static void SortFilter(string open, string apply, params string[] taps)
        {
            // The open argument picks the dialog's mode: "_sort" or "_filter" under CardListPage.
            Game.Tap(Pages + "CardListPage/" + open);
            Game.Until(() => Active(Sort) && !UIManager.Instance.isUIChangingOrGuarding);
            // Taps run in the given order before apply, so a category tab and an order tab can be
            // set in one call.
            foreach (var tap in taps) Game.Tap(Sort + tap);
            Game.Tap(Sort + apply);
            // Waiting for the dialog to disappear means the list has been rebuilt before Listed
            // reads it.
            Game.Until(() => !Active(Sort) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        [Fact]
        public void TheCardListIsSortedAndFilteredAndACardTapShowsItsDetail()
        {
            CardTop();
            Open("_cardList", "CardListPage");
            // The default order keeps ids four apart together, with 4, 8 and 12 first and each
            // group ascending.
            Assert.Equal(new[] { 4, 8, 12, 3, 7, 11, 2, 6, 10, 1, 5, 9 }, Listed("CardListPage"));

            // Category tab 1 matches the second key in the next test (cost), and order tab 0 is
            // ascending. Ties keep ascending id, so cards 1 and 7 share the lowest cost.
            SortFilter("_sort", "_changeSort", "_category/_tabs1", "_order/_tabs0");
            Assert.Equal(new[] { 1, 7, 2, 8, 3, 9, 4, 10, 5, 11, 6, 12 }, Listed("CardListPage"));
            // The filter keeps the sort just chosen: element0 leaves cards 1, 9 and 5, still in
            // cost order.
            SortFilter("_filter", "_changeFilter", "_element0");
            Assert.Equal(new[] { 1, 9, 5 }, Listed("CardListPage"));

            // The second item of the first row is card 9 in the filtered list. A detail opened
            // from the plain list has no leader button.
            Game.Tap(Pages + "CardListPage/_scroll/_itemPrototype0/CardItemScrollable1/_button");
            Game.Until(() => Active(Dialogs + "CardDetailDialog"));
            Assert.Equal("Card 9", Shown(Dialogs + "CardDetailDialog/_name"));
            Assert.False(Active(Dialogs + "CardDetailDialog/_leader"));
        }

        [Fact]
        public void EachSortCategoryOrdersBothWaysAndFiltersCombineByCategory()
        {
            CardTop();
            Open("_cardList", "CardListPage");
            // The keys are listed in tab order, so keys[category] is the ordering that
            // _tabs<category> should produce.
            var keys = new System.Func<MasterCardModel, int>[] { x => x.Element, x => x.Cost, x => x.Power, x => x.Rarity, x => x.Race };
            // The expected orders come from master data for cards 1 to 12, not from hard-coded
            // lists.
            var cards = MasterDataRepository.Instance.master.MasterCards.Where(x => x.CardId <= 12).ToArray();
            for (int category = 0; category < keys.Length; category++)
            {
                SortFilter("_sort", "_changeSort", "_category/_tabs" + category, "_order/_tabs0");
                // Ties are broken by ascending id in both directions, which the list must match
                // exactly.
                Assert.Equal(cards.OrderBy(keys[category]).ThenBy(x => x.CardId).Select(x => x.CardId), Listed("CardListPage"));
                // Only the order tab is tapped here. The dialog keeps the category from the
                // previous call, so this call flips only the direction.
                SortFilter("_sort", "_changeSort", "_order/_tabs1");
                Assert.Equal(cards.OrderByDescending(keys[category]).ThenBy(x => x.CardId).Select(x => x.CardId), Listed("CardListPage"));
            }
            // After the loop the sort is race descending, so it is not the default until
            // _resetSort.
            Assert.False(SortFilterDialog.IsSortDefault());
            SortFilter("_sort", "_resetSort");
            Assert.True(SortFilterDialog.IsSortDefault());

            // Elements 1 and 2 and rarity 2 (keys one less): only rarity 2 of the two elements.
            SortFilter("_filter", "_changeFilter", "_element0", "_element1", "_rare1");
            // Filters combine with AND across categories and with OR within one category: both
            // elements, but only rarity 2.
            Assert.Equal(new[] { 2, 6, 10 }, Listed("CardListPage"));
            // Tapping _rare1 again turns it off, leaving every card of the two elements.
            SortFilter("_filter", "_changeFilter", "_rare1");
            Assert.Equal(new[] { 1, 5, 9, 2, 6, 10 }, Listed("CardListPage"));
            // Resetting the filter brings back all 12 cards.
            SortFilter("_filter", "_resetFilter");
            Assert.Equal(12, Listed("CardListPage").Length);
        }

        private const string Detail = Pages + "DeckDetailPage/";

        /// <summary>
        /// The user is found by the X-Session-Id header value, and then the deck by id. First
        /// throws if either is missing, which fails the test.
        /// </summary>
        private static UserDeckModel ServerDeck(int id) => Game.Server.Store.Decks(Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"])).First(x => x.DeckId == id);

        /// <summary>
        /// Settle is used where the wait condition is on data, so the UI transition that follows
        /// still gets to finish.
        /// </summary>
        private static void Settle() => Game.Until(() => !UIManager.Instance.isUIChangingOrGuarding);

        [Fact]
        public void ADeckIsDressedRenamedUsedBuiltAutomaticallyAndGivenANewLeader()
        {
            CardTop();
            Open("_deck", "DeckTopPage");
            // The first row's _setup button opens DeckDialog for deck 1.
            Game.Tap(Pages + "DeckTopPage/_scroll/_itemPrototype0/_setup");
            Game.Until(() => Active(Dialogs + "DeckDialog") && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.Equal("Sleeve 1", Shown(Dialogs + "DeckDialog/_cardSleeveName"));
            // The deck's card counts by cost (0 to 6), race and element (from 1).
            Assert.Equal("0 4 4 4 4 2 2|8 6 6 0 0|6 6 4 4 0", string.Join("|", new[] { ("_costParent", 7), ("_raceParent", 5), ("_elementParent", 5) }
                .Select(p => string.Join(" ", Enumerable.Range(0, p.Item2).Select(i => Shown(Dialogs + "DeckDialog/" + p.Item1 + "/Text" + i))))));
            // Tapping submit on the second sleeve row changes the shown name, and the store check
            // proves the change was saved, not only displayed.
            Game.Tap(Dialogs + "DeckDialog/_scroll/_itemPrototype1/_submit");
            Game.Until(() => Shown(Dialogs + "DeckDialog/_cardSleeveName") == "Sleeve 2");
            Assert.Equal(2, ServerDeck(1).SleeveId);
            Game.Tap(Dialogs + "DeckDialog/_detail");
            Game.Until(() => Active(Detail) && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.Equal("Deck 1", Shown(Detail + "_deckName"));

            Game.Tap(Detail + "_changeName");
            Game.Until(() => Active(Dialogs + "InputDialog/_input"));
            // With an empty input the submit is refused and InputDialog stays open.
            Commands.Text(Dialogs + "InputDialog/_input", "");
            Game.Tap(Dialogs + "InputDialog/_submit");
            Assert.True(Active(Dialogs + "InputDialog"));
            Commands.Text(Dialogs + "InputDialog/_input", "My first deck");
            Game.Tap(Dialogs + "InputDialog/_submit");
            // The shown and stored name is "My first", the first eight characters of what was
            // typed.
            Game.Until(() => Shown(Detail + "_deckName") == "My first");
            Assert.Equal("My first", ServerDeck(1).Name);

            // _right steps the detail page to the next deck, deck 2.
            Game.Tap(Detail + "_right");
            Game.Until(() => Shown(Detail + "_deckName") == "Deck 2");
            Game.Tap(Detail + "_use");
            // The use button's label changes, and the repository's common DeckId follows to 2.
            Game.Until(() => Shown(Detail + "_use") == "このデッキを使用中");
            Assert.Equal(2, Repository.common.DeckId);

            Game.Tap(Detail + "_autoEdit");
            Game.Until(() => Active(Dialogs + "DeckAutoDialog") && !UIManager.Instance.isUIChangingOrGuarding);
            // _types1 starts an automatic build. The wait is on the stored deck string becoming
            // non-empty, then Settle lets the list rebuild before it is read.
            Game.Tap(Dialogs + "DeckAutoDialog/_types1");
            Game.Until(() => ServerDeck(2).Decks != "");
            Settle();
            var cards = Commands.Resolve(Detail + "_parent").GetComponentsInChildren<CardItemScrollable>();
            // An automatic build fills the whole deck, Store.DeckSize cards.
            Assert.Equal(Store.DeckSize, cards.Length);
            // Element 2 first, three copies each, strongest first: cards 6, 10, 2 lead.
            Assert.Equal(new[] { 6, 6, 6, 10, 10, 10, 2 }, cards.Take(7).Select(x => x.masterModel.CardId));
            // The first card of the built deck, 6, becomes its leader.
            Assert.Equal(6, ServerDeck(2).LeaderCardId);

            // A card's detail makes it the leader; the first copy of the leader card is marked.
            cards[3].name = "fourth";
            Game.Tap(Detail + "_parent/fourth/_button");
            Game.Until(() => Active(Dialogs + "CardDetailDialog") && !UIManager.Instance.isUIChangingOrGuarding);
            Game.Tap(Dialogs + "CardDetailDialog/_leader");
            Game.Until(() => !Active(Dialogs + "CardDetailDialog") && ServerDeck(2).LeaderCardId == 10);
            Settle();
            cards = Commands.Resolve(Detail + "_parent").GetComponentsInChildren<CardItemScrollable>();
            // Only index 3 carries the leader mark: the first copy of card 10, not the later ones.
            Assert.Equal(new[] { 3 }, cards.Select((x, i) => (x, i)).Where(x => x.x.transform.Find("_leader").gameObject.activeSelf).Select(x => x.i));
        }

        private const string Edit = Pages + "DeckEditPage/";

        /// <summary>
        /// Reaches DeckEditPage for deck 1 through its detail page and the free edit button.
        /// </summary>
        private static void DeckEdit()
        {
            CardTop();
            Open("_deck", "DeckTopPage");
            Game.Tap(Pages + "DeckTopPage/_scroll/_itemPrototype0/_detail");
            Game.Until(() => Active(Detail) && !UIManager.Instance.isUIChangingOrGuarding);
            Game.Tap(Detail + "_freeEdit");
            Game.Until(() => Active(Edit) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        /// <summary>Drags the card at SLOT (upward, or downward out of the deck) onto the area, through the player's drag.</summary>
        private static void Drag(string slot, string area, bool down = false)
        {
            // Commands.Drag returns a text that names both ends, so an equal string proves the
            // drag reached its target. Three frames let the drop handlers run.
            Assert.Equal("dragged " + slot + " to " + area, Commands.Drag(slot, area, down));
            Engine.RunFrames(3);
        }

        /// <summary>
        /// Decks holds comma-separated card ids. Counting whole tokens means id 1 never matches 11
        /// or 12.
        /// </summary>
        private static int Count(string deck, int cardId) => deck.Split(',').Count(x => x == cardId.ToString());

        [Fact]
        public void ACardIsDraggedIntoTheDeckAndAnotherOutAndTheSavedDeckIsReadBack()
        {
            DeckEdit();
            // The pool holds the copies that are not in the deck: one of cards 1-10, three of 11 and 12.
            Assert.Equal(11, Commands.Resolve(Edit + "_cardScroll/_itemPrototype2/CardItemDraggable0").GetComponent<CardItemBase>().userModel.CardId);
            // Dragging the pool's first copy of card 11 up into the deck adds exactly one copy.
            Drag(Edit + "_cardScroll/_itemPrototype2/CardItemDraggable0", Edit + "_deckArea");
            Assert.Equal(1, Count(Repository.editingDeck.Decks, 11));
            // Dragging the first deck slot down removes one card 1 from the deck. The pool's count
            // for card 1 then rises to 2.
            Drag(Edit + "_deckScroll/_itemPrototype0/CardItemDraggable0", Edit + "_listArea", down: true);
            Assert.Equal(1, Count(Repository.editingDeck.Decks, 1));
            Assert.Equal(2, Repository.editingCards.First(x => x.CardId == 1).Num);

            // Saving returns to the detail page. The wait also requires the edit page to be gone.
            Game.Tap(Edit + "_save");
            Game.Until(() => Active(Detail) && !Active(Edit) && !UIManager.Instance.isUIChangingOrGuarding);
            // One card went in and one came out, so the saved deck still has DeckSize cards, now
            // with one copy of 1 and one of 11.
            Assert.Equal(1, Count(ServerDeck(1).Decks, 11));
            var cards = Commands.Resolve(Detail + "_parent").GetComponentsInChildren<CardItemScrollable>().Select(x => x.masterModel.CardId).ToArray();
            Assert.Equal(Store.DeckSize, cards.Length);
            Assert.Equal(1, cards.Count(x => x == 1));
            Assert.Contains(11, cards);
        }

        [Fact]
        public void DropsOnTheirOwnSideAndCardsLeftInNoPoolAreIgnoredAndTheServerRefusesAWrongCount()
        {
            DeckEdit();
            var before = Repository.editingDeck.Decks;
            // A deck card dropped back on the deck area changes nothing.
            Drag(Edit + "_deckScroll/_itemPrototype0/CardItemDraggable0", Edit + "_deckArea", down: true);
            Assert.Equal(before, Repository.editingDeck.Decks);

            // The detail dialog's In button adds the pool's last copy of card 1; another one is not added.
            Game.Tap(Edit + "_cardScroll/_itemPrototype0/CardItemDraggable0/_button");
            Game.Until(() => Active(Dialogs + "CardDetailDialog/_deckIn") && !UIManager.Instance.isUIChangingOrGuarding);
            // A card from the pool has no out button in its detail dialog.
            Assert.False(Active(Dialogs + "CardDetailDialog/_deckOut"));
            Game.Tap(Dialogs + "CardDetailDialog/_deckIn");
            Game.Until(() => !Active(Dialogs + "CardDetailDialog"));
            // The deck now holds three copies of card 1, which empties the pool of that card.
            Assert.Equal(3, Count(Repository.editingDeck.Decks, 1));
            // Calling the drop handler directly with card 1, when the pool has no copy left,
            // leaves the count at three.
            Commands.Resolve(Edit).GetComponent<DeckEditPage>().OnDropDeck(1);
            Assert.Equal(3, Count(Repository.editingDeck.Decks, 1));

            // 21 cards: refused and said, and the page stays.
            Game.Tap(Edit + "_save");
            Game.Until(() => Active(Dialogs + "SingleDialog"));
            // The refusal message must contain the required count text.
            Assert.Contains("20枚", Shown(Dialogs + "SingleDialog/_content"));
            // The stored deck is unchanged and the edit page stays open, so the edits are not
            // lost.
            Assert.Equal(before, ServerDeck(1).Decks);
            Assert.True(Active(Edit));
        }

        [Fact]
        public void APowerupTakesTheDraggedMaterialsAndGivesTheCardsNextLevel()
        {
            const string Powerup = Pages + "CardPowerupPage/";
            CardTop();
            Open("_powerUp", "CardListPage");
            // The powerup list shows cards 3, 2 and 1 in that order, and tapping the first item
            // makes card 3 the base.
            Assert.Equal(new[] { 3, 2, 1 }, Listed("CardListPage"));
            Game.Tap(Pages + "CardListPage/_scroll/_itemPrototype0/CardItemScrollable0/_button");
            Game.Until(() => Active(Powerup) && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.Equal(3, Commands.Resolve(Powerup + "_baseCard").GetComponent<CardItemBase>().masterModel.CardId);

            // Materials, one a copy: cards 1, 1, 1, 2, 2, 2, 3, 3 (the base card's own copy is not one), ...
            Drag(Powerup + "_scroll/_itemPrototype0/CardItemDraggable1", Powerup + "_baseCard");
            Drag(Powerup + "_scroll/_itemPrototype1/CardItemDraggable2", Powerup + "_baseCard");
            // Repository indices 1 and 7 are selected, a card 1 and a card 3 in the material list.
            Assert.Equal(new[] { 1, 7 }, Repository.displayingMaterialCards.Select((x, i) => (x, i)).Where(x => x.x.isSelected).Select(x => x.i));
            Game.Tap(Powerup + "_powerup");
            Game.Until(() => Active(Powerup + "_resultCard"));
            var card = Commands.Resolve(Powerup + "_resultCard").GetComponent<CardItemBase>().masterModel;
            // The result card's name and level are checked together as one tuple.
            Assert.Equal(("Card 3+", 2), (card.Name, card.Level));
            var owned = Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]).Cards;
            // Counts for cards 1, 2, 3 and 27 read 2, 3, 1 and 1. Card 2 is untouched, one card 1
            // is gone, and card 27 is now held.
            Assert.Equal(new[] { 2, 3, 1, 1 }, new[] { 1, 2, 3, 27 }.Select(id => owned.First(x => x.CardId == id).Num));

            Back("CardListPage");
            Back("CardTopPage");
            Open("_cardList", "CardListPage");
            // The new card also shows in the plain card list.
            Assert.Contains(27, Listed("CardListPage"));
        }

        [Fact]
        public void APowerupWithoutMaterialsIsRefusedAndSaid()
        {
            CardTop();
            Open("_powerUp", "CardListPage");
            Game.Tap(Pages + "CardListPage/_scroll/_itemPrototype0/CardItemScrollable0/_button");
            Game.Until(() => Active(Pages + "CardPowerupPage") && !UIManager.Instance.isUIChangingOrGuarding);
            // Tapping powerup with no material selected opens a refusal dialog and shows no result
            // card.
            Game.Tap(Pages + "CardPowerupPage/_powerup");
            Game.Until(() => Active(Dialogs + "SingleDialog"));
            Assert.Contains("強化できません", Shown(Dialogs + "SingleDialog/_content"));
            Assert.False(Active(Pages + "CardPowerupPage/_resultCard"));
        }

        [Fact]
        public void TheTradePageShowsTheShopkeeperWhileShownAndThePartnerAgainAfter()
        {
            Game.Home();
            // The trade page is opened directly through ShowPage, not through a menu tap.
            UIManager.Instance.ShowPage(Page.CardTrade);
            Game.Until(() => Active(Pages + "CardTradePage") && !UIManager.Instance.isUIChangingOrGuarding);
            var model = L2DDraw.Instance.GetComponentInChildren<Animator>();
            // While the page is shown, the model plays the shop state, shop mode is on and
            // ShopSayNumber is 0.
            Assert.True(model.GetCurrentAnimatorStateInfo(0).IsName("Doctor_1"));
            Assert.True(HutongGames.PlayMaker.Actions.L2DSelectAndPlay.isShopMode);
            Assert.Equal(0, HutongGames.PlayMaker.Actions.L2DSelectAndPlay.ShopSayNumber);

            Game.Back();
            Game.Until(() => !Active(Pages + "CardTradePage") && !UIManager.Instance.isUIChangingOrGuarding);
            // Leaving turns shop mode off, sets ShopSayNumber to 2 and returns the model to its
            // other state.
            Assert.False(HutongGames.PlayMaker.Actions.L2DSelectAndPlay.isShopMode);
            Assert.Equal(2, HutongGames.PlayMaker.Actions.L2DSelectAndPlay.ShopSayNumber);
            Assert.True(model.GetCurrentAnimatorStateInfo(0).IsName("live2d_1"));
        }

        [Fact]
        public void AnItemDetailOfASleeveShowsTheSleeve()
        {
            CardTop();
            // The handler is called directly with (4, 2) and must open SleeveDetailDialog titled
            // "Sleeve 2".
            Commands.Resolve(Pages + "CardTopPage").GetComponent<CardTopPage>().OnClickItemDetail(4, 2);
            Game.Until(() => Active(Dialogs + "SleeveDetailDialog") && !UIManager.Instance.isUIChangingOrGuarding);
            Assert.Equal("Sleeve 2", Shown(Dialogs + "SleeveDetailDialog/_title"));
            // Cancel has to close the dialog.
            Game.Tap(Dialogs + "SleeveDetailDialog/_cancel");
            Game.Until(() => !Active(Dialogs + "SleeveDetailDialog"));
        }
    }
}
