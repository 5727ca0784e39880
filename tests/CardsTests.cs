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
    }
}
