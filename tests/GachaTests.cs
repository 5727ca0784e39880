/*
 * Drives the Home scene's gacha, prebuilt-deck and gem-shop flows through the UI and checks the
 * results on both the client and the in-process game server. Helpers open pages by tapping, wait
 * with Game.Until for the next node to appear, and read state back through Commands.Resolve paths
 * built from the page constants. Server reads the fake server's record for the logged-in session,
 * so after a draw or a purchase the test can compare the server's currencies and cards with
 * UserDataRepository's copy. Tests that change shared state, like the shop list or the purchase
 * switch, put it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using Sound;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Gacha, prebuilt decks and the gem shop, from the Home scene after login.</summary>
    public class GachaTests
    {
        /// <summary>
        /// Paths are prefixes joined by plain concatenation, so each one keeps its trailing slash
        /// and a child name is appended straight after it.
        /// </summary>
        private const string Pages = "PageUICanvas/PageUI/", Dialogs = "DialogUICanvas/PageUI/";
        private const string Top = Pages + "GachaTopPage/", Content = Pages + "GachaContentPage/", Shop = Pages + "ShopContentPage/";
        private const string Double = Dialogs + "DoubleDialog/", Single = Dialogs + "SingleDialog/";

        private static bool Active(string path) => Commands.Resolve(path) != null;
        /// <summary>
        /// Finds the first component with a string-valued "text" property through reflection, so
        /// Unity Text, TextMeshPro or any other label type reads the same way; gives null when the
        /// node is inactive or has no such component.
        /// </summary>
        private static string Shown(string path) => Commands.Resolve(path)?.GetComponents<Component>()
            .Select(c => c.GetType().GetProperty("text")?.GetValue(c) as string).FirstOrDefault(s => s != null);
        /// <summary>
        /// The player record that the game server holds for the session header the client is
        /// sending, so every access here reads the server's current state.
        /// </summary>
        private static GameServer.Player Server => Game.Server.Store.BySession(ObservableClient.headers["X-Session-Id"]);
        /// <summary>
        /// Throws if the player holds no currency of that type, because First has no default.
        /// </summary>
        private static int Currency(int type) => Server.Currencies.First(c => c.Type == type).Num;
        /// <summary>
        /// Adds up Num over every card entry, so a draw that stacks onto an owned card still raises
        /// the total.
        /// </summary>
        private static int CardCount => Server.Cards.Sum(c => c.Num);

        /// <summary>Opens the gacha top from the footer's pack button, on a tab.</summary>
        private static void GachaTop(GachaTopPage.DisplayType tab)
        {
            Game.Tap("PageUICanvas/FooterParts/_pack");
            // Waiting for the first row means the list is built before the Deck tab is tapped;
            // tapping earlier could hit a page that has not loaded yet.
            Game.Until(() => Active(Top + "_scroll/_itemPrototype0"));
            if (tab == GachaTopPage.DisplayType.Deck) Game.Tap(Top + "_tabGroup/_tabs1");
        }

        /// <summary>Opens the gacha top on a tab and a row of it.</summary>
        private static void OpenGacha(GachaTopPage.DisplayType tab, int row)
        {
            GachaTop(tab);
            // Rows are named by index, so row 0 is the first entry of whichever tab is showing.
            Game.Tap(Top + "_scroll/_itemPrototype" + row + "/_submit");
            Game.Until(() => Active(Content));
            // Lets one second of frames pass after the content page appears, so callers read its
            // children after they are filled in.
            Engine.RunFor(1f);
        }

        /// <summary>
        /// Waits for the dialog, taps the button and then waits for the dialog to close. Waiting
        /// for it to close matters when the same dialog comes back at once: a later Game.Until(()
        /// =&gt; Active(Double)) would otherwise match the old one.
        /// </summary>
        private static void Answer(string dialog, string button)
        {
            Game.Until(() => Active(dialog));
            Game.Tap(dialog + button);
            Game.Until(() => !Active(dialog));
        }

        [Fact]
        public void TheGachaTopListsPacksAndDecksOnTheirTabsAndARowOpensItsContents()
        {
            // The before step runs the asset bundle download, which lets the banner images checked
            // below load.
            Game.Home(before: () => Game.Run(AssetBundleManager.Instance.Download()));
            GachaTop(GachaTopPage.DisplayType.Gacha);
            Assert.Equal("BuiltIn/BGM_21", SoundDevice.Playing["BGM"]);
            // The gacha tab has exactly two rows (0 and 1 exist, 2 does not), and only the first
            // carries the new mark.
            Assert.True(Active(Top + "_scroll/_itemPrototype1"));
            Assert.False(Active(Top + "_scroll/_itemPrototype2"));
            Assert.True(Active(Top + "_scroll/_itemPrototype0/_new"));
            Assert.False(Active(Top + "_scroll/_itemPrototype1/_new"));
            // One banner page per gacha with a rotating banner image.
            Assert.True(Active(Top + "_pageParent/PageElement1"));
            Assert.False(Active(Top + "_pageParent/PageElement2"));
            // Each banner page's row loads its gacha's banner image.
            string[] Banners() => new[] { 0, 1 }.Select(i => Commands.Resolve(Top + "_pagingView/_elementPrototype" + i + "/img")?.GetComponent<Image>().sprite?.name).OrderBy(n => n).ToArray();
            // Polled with Until because the sprites arrive after the page opens.
            Game.Until(() => Banners().SequenceEqual(new[] { "main_10001", "main_20001" }));

            Game.Tap(Top + "_tabGroup/_tabs1");
            // Switching tabs is stored in the repository, so the top page reopens on the tab last
            // chosen.
            Assert.Equal(GachaTopPage.DisplayType.Deck, UserDataRepository.Instance.gachaTopPageDisplayType);
            Game.Tap("PageUICanvas/HelpParts/_help");
            // The help button opens a page anchored for the tab in view, checked here on the Deck
            // tab.
            Assert.Equal("http://help.example/webview/help/shop.html#sub02", Application.openedURLs.Last());
            // The Deck tab has a single row, so its first row is the only one and it opens product
            // 20001.
            Assert.False(Active(Top + "_scroll/_itemPrototype1"));
            Game.Tap(Top + "_scroll/_itemPrototype0/_submit");
            Game.Until(() => Active(Content));
            Assert.Equal(20001, UserDataRepository.Instance.displayingGacha.ProductId);
        }

        [Fact]
        public void TheContentPageShowsTheDrawOptionsPickupCardsExampleAndContentsList()
        {
            Game.Home();
            OpenGacha(GachaTopPage.DisplayType.Gacha, 0);
            // Gacha row 0 shows one draw block and no deck block.
            Assert.True(Active(Content + "_gacha/_gachas0") && !Active(Content + "_gacha/_gachas1") && !Active(Content + "_deck"));
            // Group 0 offers a single draw at 30 and a multiple draw at 300; group 1's multiple
            // costs 1500, and group 0 has no third option.
            Assert.Equal("30", Shown(Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup0/_details0/Simple/Num"));
            Assert.Equal("300", Shown(Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup0/_details1/Multiple/Num"));
            Assert.Equal("1500", Shown(Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup1/_details1/Multiple/Num"));
            Assert.False(Active(Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup0/_details2"));
            // Counts only direct children of the pickup root that are active themselves, so
            // exactly two pickup cards are shown.
            Assert.Equal(2, Commands.Resolve(Content + "_pickupRoot").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));

            Game.Tap(Content + "_list");
            Game.Until(() => Active(Dialogs + "GachaContentDialog"));
            // Expects the contents dialog's fixed title and rates for its first normal and fourth
            // rare rows.
            Assert.Equal("ガチャ内容一覧", Shown(Dialogs + "GachaContentDialog/_title"));
            Assert.Equal("60%", Shown(Dialogs + "GachaContentDialog/_normal0"));
            Assert.Equal("20%", Shown(Dialogs + "GachaContentDialog/_rare3"));
            Answer(Dialogs + "GachaContentDialog/", "_cancel");

            Game.Tap(Content + "_example");
            // The example button loads the gacha's combo page in the in-app web view and does not
            // open a browser.
            Assert.Equal("http://game.example/webview/gacha/combo_10001.html", UniWebView.LoadedUrls.Last());
        }

        [Fact]
        public void AHeldHelpIconShowsItsHelpUntilReleased()
        {
            Game.Home();
            OpenGacha(GachaTopPage.DisplayType.Gacha, 0);
            const string Help = Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup0/_help/";
            // Hold reports the path it is pressing; the help popup is cloned from its prototype
            // under the help node while the press lasts.
            Assert.Equal("holding " + Help + "_icon", Commands.Hold(Help + "_icon"));
            Engine.RunFor(1f);
            // After one second held, the clone shows the help text for this group.
            Assert.Equal("最大10回まで引けます。", Shown(Help + "_helpObjectProto(Clone)/_text"));
            Assert.Equal("released", Commands.Release());
            // Releasing removes the clone and does not just hide it.
            Assert.False(Active(Help + "_helpObjectProto(Clone)"));
        }

        [Fact]
        public void ADrawTakesItsCostPlaysTheEffectAndShowsTheDrawnCards()
        {
            Game.Home();
            OpenGacha(GachaTopPage.DisplayType.Gacha, 0);
            // The card total is taken before the draw so the check stays true whatever the seed
            // holds.
            var cards = CardCount;
            Game.Tap(Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup0/_details1");
            Game.Until(() => Active(Double));
            // The confirm text shows the change in gems held: the 300 cost of group 0's multiple
            // draw turns 1000 into 700.
            Assert.Equal("所持数 1000 → 700\nガチャを引きますか？", Shown(Double + "_content"));
            Answer(Double, "_submit");
            Game.Until(() => Active(Pages + "CardListPage"));
            // The effect plays its own BGM, then the gacha BGM comes back once the results show.
            Assert.Equal("BuiltIn/BGM_23", SoundDevice.Playing["BGM"]);
            Game.Until(() => SoundDevice.Playing["BGM"] == "BuiltIn/BGM_21");
            Assert.Equal(700, Currency(21));
            // The client repository must show the same 700 as the server, so the draw response
            // updates the cached currencies.
            Assert.Equal(700, UserDataRepository.Instance.currencies.First(c => c.Type == 21).Num);
            // The multiple draw gives ten cards, and the result page is given all ten of them.
            Assert.Equal(cards + 10, CardCount);
            Assert.Equal(CardListPage.DisplayType.GachaResult, UserDataRepository.Instance.cardListPageDisplayType);
            Assert.Equal(10, UserDataRepository.Instance.displayingGachaResults.Length);
        }

        [Fact]
        public void TooFewGemsForADrawOffersTheShopAndDrawsNothing()
        {
            Game.Home();
            OpenGacha(GachaTopPage.DisplayType.Gacha, 0);
            // Group 1's multiple draw costs 1500, more than the 1000 held, so the dialog warns
            // about too little currency.
            Game.Tap(Content + "_gacha/_gachas0/GachaContentPageDetailItemGroup1/_details1");
            Game.Until(() => Active(Double));
            Assert.Equal(LangaugeManager.Instance.LocalizeText("DialogText_NotEnoughCurrency"), Shown(Double + "_content"));
            // Confirming leads to the shop top page, and the gem count stays at 1000.
            Answer(Double, "_submit");
            Game.Until(() => Active(Pages + "ShopTopPage"));
            Assert.Equal(1000, Currency(21));
        }

        [Fact]
        public void AThreeDigitGachaDrawsItsMaximumCountAndShowsItsTimeLimit()
        {
            Game.Home();
            OpenGacha(GachaTopPage.DisplayType.Gacha, 1);
            Assert.True(Active(Content + "_gacha/_gachas1") && !Active(Content + "_gacha/_gachas0"));
            // The expected day count is the whole days left until the gacha's end, using
            // TimeSpan.Days, which cuts off any part of a day.
            Assert.Equal($"終了まであと{(DateTime.Parse("2030-12-31 23:59:59") - DateTime.Now).Days}日", Shown(Content + "limit"));
            // Row 1's first option draws five cards and is paid in currency type 10 and not 21:
            // 100 goes to 50.
            Assert.Equal("5", Shown(Content + "_gacha/_gachas1/GachaContentPageDetailItemGroup0/_details0/Count"));
            var cards = CardCount;
            Game.Tap(Content + "_gacha/_gachas1/GachaContentPageDetailItemGroup0/_details0");
            Game.Until(() => Active(Double));
            Assert.Equal("所持数 100 → 50\nガチャを引きますか？", Shown(Double + "_content"));
            Answer(Double, "_submit");
            Game.Until(() => Active(Pages + "CardListPage"));
            Assert.Equal(50, Currency(10));
            Assert.Equal(cards + 5, CardCount);
        }

        [Fact]
        public void BuyingAPrebuiltDeckTakesTheGemsAddsTheDeckAndSetsItsSleeve()
        {
            Game.Home();
            OpenGacha(GachaTopPage.DisplayType.Deck, 0);
            // A deck row has one purchase option and no draw blocks anywhere in the content tree.
            Assert.True(Active(Content + "_deck/GachaContentPageDetailItemGroup0/_details0/Num") && !Active(Content + "_deck/GachaContentPageDetailItemGroup0/_details1"));
            Assert.DoesNotContain("_gachas", Commands.Dump(Content));
            // The paging element's button opens the sleeve detail, and closing it keeps the
            // content page.
            Game.Tap(Content + "_pagingView/_elementPrototype0/button");
            Game.Until(() => Active(Dialogs + "SleeveDetailDialog"));
            Answer(Dialogs + "SleeveDetailDialog/", "_cancel");

            Game.Tap(Content + "_deck/GachaContentPageDetailItemGroup0/_details0");
            Game.Until(() => Active(Double));
            // The deck confirm shows only the gems held; no change is shown, unlike a draw.
            Assert.Equal("所持数：1000\n構築済みデッキを購入しますか？", Shown(Double + "_content"));
            Answer(Double, "_submit");
            // A second confirm follows the first; Answer has already waited for the first one to
            // close, so this wait finds the new one.
            Game.Until(() => Active(Double));
            Assert.Equal(LangaugeManager.Instance.LocalizeText("DialogText_DeckCheck"), Shown(Double + "_content"));
            Answer(Double, "_submit");
            Game.Until(() => Active(Pages + "DeckTopPage"));
            // The deck costs 500 of 1000 gems. The player's deck limit rises to 6, and deck 6
            // holds the deck's cards as a comma list of twenty ids, two of each.
            Assert.Equal(500, Currency(21));
            Assert.Equal(6, UserDataRepository.Instance.common.MaxDeckNum);
            Assert.Equal("13,13,14,14,15,15,16,16,17,17,18,18,19,19,20,20,21,21,22,22", Server.Decks.Single(d => d.DeckId == 6).Decks);
        }

        /// <summary>Opens the shop top from a button of the Home scene and taps its gem button.</summary>
        private static void TapGem(string route = "PageUICanvas/FooterParts/_shop")
        {
            // The route picks the Home-scene button used, since the footer, header and home page
            // each lead to the shop.
            Game.Tap(route);
            Game.Until(() => Active(Pages + "ShopTopPage"));
            Game.Tap(Pages + "ShopTopPage/_gem/_button");
        }

        [Fact]
        public void TheShopAsksTheBirthdayOnceAndThenOpensTheGemShop()
        {
            Game.Home();
            TapGem();
            // Opening the shop keeps the Home BGM.
            Assert.Equal("BuiltIn/BGM_02", SoundDevice.Playing["BGM"]);
            Game.Until(() => Active(Dialogs + "AgeVerificationDialog"));
            // Each dropdown is set by its shown text, and Commands.Text reports the value and path
            // it chose.
            foreach (var (dropdown, value) in new[] { ("_year", "2000"), ("_month", "2"), ("_day", "29") })
                Assert.Equal("chose " + value + " at " + Dialogs + "AgeVerificationDialog/" + dropdown, Commands.Text(Dialogs + "AgeVerificationDialog/" + dropdown, value));
            Answer(Dialogs + "AgeVerificationDialog/", "_submit");
            Game.Until(() => Active(Dialogs + "AgeVerificationConfirmDialog"));
            // The confirm dialog repeats the chosen birthday as a formatted date before it is
            // saved.
            Assert.Equal("2000年2月29日", Shown(Dialogs + "AgeVerificationConfirmDialog/_age"));
            Answer(Dialogs + "AgeVerificationConfirmDialog/", "_submit");
            Game.Until(() => Active(Shop));
            // The birthday is saved as yyyyMMdd, the same key and format GemShop writes, so later
            // visits skip the age dialog.
            Assert.Equal("20000229", PlayerPrefs.GetString("prefix_playerprefs_birthday"));
        }

        [Fact]
        public void AnEmptyShopListShowsTheServiceEndNoticeAndGoesNoFurther()
        {
            Game.Home();
            // The shop list is swapped for an empty array and put back in finally, so later tests
            // see the seeded list even if the tap throws.
            var shops = Game.Server.Store.Shops;
            Game.Server.Store.Shops = new GameServer.ShopSeed[0];
            try { TapGem(); }
            finally { Game.Server.Store.Shops = shops; }
            Game.Until(() => Active(Single));
            // With no shops, a service-end notice is shown.
            Assert.StartsWith("2019年4月23日(火)23:59をもちまして\nサービスを終了", Shown(Single + "_content"));
            Answer(Single, "_cancel");
            Engine.RunFor(1f);
            // After the notice is closed and a second has run, neither the age dialog nor the gem
            // shop opens.
            Assert.False(Active(Dialogs + "AgeVerificationDialog"));
            Assert.False(Active(Shop));
        }

        /// <summary>Opens the gem shop for a buyer with this birthday.</summary>
        private static void GemShop(string birthday, string route = "PageUICanvas/HeaderParts/_openGem")
        {
            Game.Home();
            // Writing the birthday before the tap stands in for the age dialog, so the shop opens
            // straight to its list, and the birthday decides any age limits.
            PlayerPrefs.SetString("prefix_playerprefs_birthday", birthday);
            TapGem(route);
            // Waits for the fourth row so the whole four-item list is built, then half a second
            // more.
            Game.Until(() => Active(Shop + "_scroll/_itemPrototype3"));
            Engine.RunFor(0.5f);
        }

        [Fact]
        public void TheGemShopListsThePassFirstWithPricesAndLegalPages()
        {
            GemShop("19900101");
            // The monthly pass is the first row, and the prices are shown formatted in yen.
            Assert.Equal("Monthly Pass", Shown(Shop + "_scroll/_itemPrototype0/_title"));
            Assert.Equal("¥600", Shown(Shop + "_scroll/_itemPrototype0/_price"));
            Assert.Equal("¥9,800", Shown(Shop + "_scroll/_itemPrototype3/_price"));
            // For an adult buyer even the dearest item is not marked as over a limit.
            Assert.False(Active(Shop + "_scroll/_itemPrototype3/_disable"));
            Game.Tap(Shop + "_notation");
            Assert.Equal("http://game.example/webview/legal/tokutei.html", UniWebView.LoadedUrls.Last());
        }

        [Fact]
        public void AMinorsListMarksWhatIsOverTheMonthlyLimitAndTheServerRefusesIt()
        {
            // A buyer exactly twelve years old, whose shop is opened from the home page's gem
            // button.
            GemShop(DateTime.Today.AddYears(-12).ToString("yyyyMMdd"), Pages + "HomePage/_stone");
            Assert.False(Active(Shop + "_scroll/_itemPrototype2/_disable"));
            Assert.True(Active(Shop + "_scroll/_itemPrototype3/_disable"));
            // The marked row can still be tapped; the refusal comes back as a message ending with
            // the monthly-limit text.
            Game.Tap(Shop + "_scroll/_itemPrototype3/_submit");
            Game.Until(() => Shown(Single + "_content")?.EndsWith("今月の購入上限を超えるため購入できません。") == true);
            // No product was recorded for the player, and a direct request for that shop item also
            // fails, so the limit is kept on the server too.
            Assert.Empty(Server.NamedProducts);
            var error = ObservableClient.Get<ShopResponse>("shops/20001340");
            Game.Run(error);
            Assert.True(error.HasError);
        }

        [Fact]
        public void AnUnpaidPurchaseFailsAndGrantsNothing()
        {
            // Purchases fail unless TestPurchasesSucceed is set, so this buy shows the failure
            // message and the gems stay at 1000.
            GemShop("19900101");
            Game.Tap(Shop + "_scroll/_itemPrototype1/_submit");
            Game.Until(() => Active(Single));
            Assert.Equal("購入に失敗しました。", Shown(Single + "_content"));
            Assert.Equal(1000, Currency(21));

            // A receipt for the product the buy step named, that no store paid for, is refused too.
            var forged = ObservableClient.Post<ShopCallbackResponse>("shops/callback", new Dictionary<string, string>
                { { "product_id", "jp.example.gem6000" }, { "json", "{\"productId\":\"jp.example.gem6000\"}" }, { "sign", "" } }, false);
            Game.Run(forged);
            Assert.True(forged.HasError);
            Assert.Equal(1000, Currency(21));
        }

        [Fact]
        public void APaidPassPurchaseGrantsItsGemsAndShowsTheMonthlyReward()
        {
            GemShop("19900101");
            // Set only for this buy and cleared in finally, so other tests still see purchases
            // fail.
            StandardPurchasingModule.TestPurchasesSucceed = true;
            try
            {
                Game.Tap(Shop + "_scroll/_itemPrototype0/_submit");
                Game.Until(() => Active(Single));
                Assert.Equal("購入が完了しました。", Shown(Single + "_content"));
            }
            finally { StandardPurchasingModule.TestPurchasesSucceed = false; }
            Answer(Single, "_cancel");
            Game.Until(() => Active(Dialogs + "MonthlyRewardDialog"));
            // The pass starts its monthly reward at once: a reward for today and 29 days left.
            Assert.Equal("本日の受け取り：10個", Shown(Dialogs + "MonthlyRewardDialog/_reward"));
            Assert.Equal("残り29日", Shown(Dialogs + "MonthlyRewardDialog/_limit"));
            // The pass adds 300 gems, 1000 to 1300, on the server and in the client cache alike.
            Assert.Equal(1300, Currency(21));
            Assert.Equal(1300, UserDataRepository.Instance.currencies.First(c => c.Type == 21).Num);
            // The list comes again: a pass with 7 or more days left can't be bought again.
            Answer(Dialogs + "MonthlyRewardDialog/", "_cancel");
            // Polled because the list is rebuilt after the dialog closes; the pass row then cannot
            // be bought and shows its days left and daily amount.
            Game.Until(() => !Commands.Resolve(Shop + "_scroll/_itemPrototype0/_submit").GetComponent<Button>().interactable);
            Assert.Equal("残り29日（毎日300個）", Shown(Shop + "_scroll/_itemPrototype0/_message"));
        }
    }
}
