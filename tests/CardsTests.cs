using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Cards and decks, from the card top menu of the Home scene.</summary>
    public class CardsTests
    {
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/";
        private static UserDataRepository Repository => UserDataRepository.Instance;
        private static bool Active(string path) => Commands.Resolve(path) != null;
        private static string Shown(string path) => Commands.Resolve(path).GetComponent<Text>().text;

        private static void CardTop()
        {
            Game.Home(10);
            Game.Run(MasterDataRepository.Instance.MasterDataLoadAll());
            UIManager.Instance.ShowPage(Page.CardTop);
            Game.Until(() => Active(Pages + "CardTopPage") && !UIManager.Instance.isUIChangingOrGuarding);
        }

        private static void Open(string button, string page)
        {
            Game.Tap(Pages + "CardTopPage/" + button + "/_button");
            Game.Until(() => Active(Pages + page) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        private static void Back(string page)
        {
            UIManager.Instance.HidePage();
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
            Assert.Equal(Enumerable.Range(1, 12), Listed("CardListPage").OrderBy(x => x));
            Back("CardTopPage");
            Open("_powerUp", "CardListPage");
            Assert.Equal(CardListPage.DisplayType.CardPowerupList, Repository.cardListPageDisplayType);
            Assert.Equal(new[] { 1, 2, 3 }, Listed("CardListPage").OrderBy(x => x));
            Back("CardTopPage");
            Open("_deck", "DeckTopPage");
            Assert.Equal("Deck 1", Shown(Pages + "DeckTopPage/_scroll/_itemPrototype0/_deckText"));
            Assert.Equal(5, Commands.Resolve(Pages + "DeckTopPage/_scroll").GetComponentsInChildren<DeckItem>().Length);
        }

        private const string Sort = Dialogs + "SortFilterDialog/";

        /// <summary>Opens the sort or filter dialog of the card list, taps the controls, then the button that applies them.</summary>
        private static void SortFilter(string open, string apply, params string[] taps)
        {
            Game.Tap(Pages + "CardListPage/" + open);
            Game.Until(() => Active(Sort) && !UIManager.Instance.isUIChangingOrGuarding);
            foreach (var tap in taps) Game.Tap(Sort + tap);
            Game.Tap(Sort + apply);
            Game.Until(() => !Active(Sort) && !UIManager.Instance.isUIChangingOrGuarding);
        }

        [Fact]
        public void TheCardListIsSortedAndFilteredAndACardTapShowsItsDetail()
        {
            CardTop();
            Open("_cardList", "CardListPage");
            Assert.Equal(new[] { 4, 8, 12, 3, 7, 11, 2, 6, 10, 1, 5, 9 }, Listed("CardListPage"));

            SortFilter("_sort", "_changeSort", "_category/_tabs1", "_order/_tabs0");
            Assert.Equal(new[] { 1, 7, 2, 8, 3, 9, 4, 10, 5, 11, 6, 12 }, Listed("CardListPage"));
            SortFilter("_filter", "_changeFilter", "_element0");
            Assert.Equal(new[] { 1, 9, 5 }, Listed("CardListPage"));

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
            var keys = new System.Func<MasterCardModel, int>[] { x => x.Element, x => x.Cost, x => x.Power, x => x.Rarity, x => x.Race };
            var cards = MasterDataRepository.Instance.master.MasterCards.Where(x => x.CardId <= 12).ToArray();
            for (int category = 0; category < keys.Length; category++)
            {
                SortFilter("_sort", "_changeSort", "_category/_tabs" + category, "_order/_tabs0");
                Assert.Equal(cards.OrderBy(keys[category]).ThenBy(x => x.CardId).Select(x => x.CardId), Listed("CardListPage"));
                SortFilter("_sort", "_changeSort", "_order/_tabs1");
                Assert.Equal(cards.OrderByDescending(keys[category]).ThenBy(x => x.CardId).Select(x => x.CardId), Listed("CardListPage"));
            }
            Assert.False(SortFilterDialog.IsSortDefault());
            SortFilter("_sort", "_resetSort");
            Assert.True(SortFilterDialog.IsSortDefault());

            // Elements 1 and 2 and rarity 2 (keys one less): only rarity 2 of the two elements.
            SortFilter("_filter", "_changeFilter", "_element0", "_element1", "_rare1");
            Assert.Equal(new[] { 2, 6, 10 }, Listed("CardListPage"));
            SortFilter("_filter", "_changeFilter", "_rare1");
            Assert.Equal(new[] { 1, 5, 9, 2, 6, 10 }, Listed("CardListPage"));
            SortFilter("_filter", "_resetFilter");
            Assert.Equal(12, Listed("CardListPage").Length);
        }
    }
}
