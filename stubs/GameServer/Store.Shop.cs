// Stand-in for the game's server: gachas, prebuilt decks, currencies and the gem shop, seeded from data/gachas.json and data/shops.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Utf8Json;

namespace GameServer
{
    public sealed partial class Player
    {
        public UserItemModel[] Items = new UserItemModel[0];
        public readonly HashSet<int> BoughtDecks = new HashSet<int>();
        /// <summary>Store product ids that the buy step named and no receipt has paid yet.</summary>
        public readonly HashSet<string> NamedProducts = new HashSet<string>();
        /// <summary>Yen spent in the shop by month (yyyyMM), for the age limits.</summary>
        public readonly Dictionary<string, int> Spent = new Dictionary<string, int>();
        /// <summary>Yen a month that the buyer's age allows, as the last shop list was asked for.</summary>
        public int ShopLimit = int.MaxValue;
        /// <summary>Days left on the monthly pass; -1 when the player has none.</summary>
        public int StoneRestDay = -1;
    }

    public sealed class GachaSeed
    {
        [DataMember(Name = "gachas")] public UserGachaModel[] Gachas;
        [DataMember(Name = "contents")] public GachaContentSeed[] Contents;
    }

    public sealed class GachaContentSeed : UserGachaContentModel
    {
        [DataMember(Name = "product_id")] public int ProductId;
    }

    public sealed class ShopSeed : UserShopModel
    {
        [DataMember(Name = "gems")] public int Gems;
        [DataMember(Name = "product_id")] public string ProductId;
    }

    public sealed partial class Store
    {
        private const int Gem = 21, Pass = 1001;
        private GachaSeed _gachaSeed;
        private ShopSeed[] _shops;
        private GachaSeed GachaSeed => _gachaSeed ??= Seed<GachaSeed>("gachas.json");

        /// <summary>The gem products on sale.</summary>
        public ShopSeed[] Shops { get => _shops ??= Seed<ShopSeed[]>("shops.json"); set => _shops = value; }

        private static string Month => DateTime.Now.ToString("yyyyMM");

        /// <summary>The gachas and decks; a deck the player bought shows as no longer on sale.</summary>
        public GachaResponse Gachas(Player p) => new GachaResponse
        {
            Gachas = GachaSeed.Gachas.Select(g =>
            {
                var copy = JsonSerializer.Deserialize<UserGachaModel>(JsonSerializer.Serialize(g));
                if (p.BoughtDecks.Contains(g.ProductId)) foreach (var d in copy.Details) d.Enable = 0;
                return copy;
            }).ToArray(),
            Currencies = p.Currencies, Items = p.Items,
        };

        public GachaDetailResponse GachaDetails(int productId)
        {
            var content = GachaSeed.Contents.FirstOrDefault(c => c.ProductId == productId);
            return content == null ? Api.Error<GachaDetailResponse>(Api.NotFound, "ガチャが見つかりません。") : new GachaDetailResponse { Gachas = content };
        }

        /// <summary>Takes the cost of count draws, draws each card by the rates of the detail's table and adds it to the player's.</summary>
        public GachaExecResponse ExecGacha(Player p, int detailId, int count)
        {
            var gacha = GachaSeed.Gachas.FirstOrDefault(g => g.Type == 1 && g.Details.Any(d => d.Id == detailId));
            var detail = gacha?.Details.First(d => d.Id == detailId);
            if (detail == null || count < 1 || count > detail.MaxDrawNumber)
                return Api.Error<GachaExecResponse>(Api.InvalidParameter, "不正なパラメータです。");
            if (!Pay(p, detail.ItemType, detail.Num * count))
                return Api.Error<GachaExecResponse>(Api.InvalidParameter, "所持数が足りません。");
            var content = GachaSeed.Contents.First(c => c.ProductId == gacha.ProductId);
            var rate = content.Rate.First(r => r.IsRare == detail.IsRare);
            return new GachaExecResponse
            {
                Gachas = Enumerable.Range(0, count).Select(_ => Draw(content.Cards, rate))
                    .Select(id => new UserGachaResultModel { CardId = id, New = AddCard(p, id) ? 1 : 0 }).ToArray(),
            };
        }

        /// <summary>Picks a rarity by the rates (among those the contents hold), then one of its cards.</summary>
        private int Draw(int[] cards, UserGachaRateModel rate)
        {
            var byRarity = cards.GroupBy(id => Master.MasterCards.First(m => m.CardId == id).Rarity).ToDictionary(g => g.Key, g => g.ToArray());
            var weights = new[] { rate.Rare1, rate.Rare2, rate.Rare3, rate.Rare4 }
                .Select((w, i) => byRarity.ContainsKey(i + 1) ? double.Parse(w, CultureInfo.InvariantCulture) : 0).ToArray();
            var roll = _random.NextDouble() * weights.Sum();
            var rarity = Array.FindLastIndex(weights, w => w > 0);
            for (var i = 0; i < weights.Length; i++)
                if (weights[i] > 0 && (roll -= weights[i]) < 0) { rarity = i; break; }
            var pool = byRarity[rarity + 1];
            return pool[_random.Next(pool.Length)];
        }

        /// <summary>Adds one of the card; true when the player had none.</summary>
        private static bool AddCard(Player p, int id)
        {
            var card = p.Cards.FirstOrDefault(c => c.CardId == id);
            if (card != null) { card.Num++; return false; }
            p.Cards = p.Cards.Append(new UserCardModel { CardId = id, Num = 1 }).ToArray();
            return true;
        }

        private static bool Pay(Player p, int type, int cost)
        {
            var currency = p.Currencies.FirstOrDefault(c => c.Type == type);
            if (currency == null || currency.Num < cost) return false;
            currency.Num -= cost;
            return true;
        }

        /// <summary>Takes the deck's price and adds its cards and the deck in the next slot, once per player.</summary>
        public GachaBuyResponse BuyDeck(Player p, int productId)
        {
            var gacha = GachaSeed.Gachas.FirstOrDefault(g => g.Type == 2 && g.ProductId == productId);
            if (gacha == null || p.BoughtDecks.Contains(productId))
                return Api.Error<GachaBuyResponse>(Api.InvalidParameter, "この商品は購入できません。");
            if (!Pay(p, gacha.Details[0].ItemType, gacha.Details[0].Num))
                return Api.Error<GachaBuyResponse>(Api.InvalidParameter, "所持数が足りません。");
            p.BoughtDecks.Add(productId);
            var cards = GachaSeed.Contents.First(c => c.ProductId == productId).Cards;
            foreach (var id in cards) AddCard(p, id);
            p.Common.MaxDeckNum++;
            p.Decks = p.Decks.Append(new UserDeckModel { DeckId = p.Common.MaxDeckNum, Name = gacha.Name, LeaderCardId = cards[0], SleeveId = 1, Decks = string.Join(",", cards) }).ToArray();
            return new GachaBuyResponse();
        }

        /// <summary>
        /// The products for a buyer born on that day (yyyyMMdd): under 16 may spend 5,000 yen a month,
        /// under 20 10,000 yen; a product over what is left this month is not possible.
        /// </summary>
        public ShopResponse ShopList(Player p, string birthday)
        {
            if (!DateTime.TryParseExact(birthday, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var born) || born > DateTime.Today)
                return Api.Error<ShopResponse>(Api.InvalidParameter, "生年月日が正しくありません。");
            var age = (int.Parse(DateTime.Today.ToString("yyyyMMdd")) - int.Parse(birthday)) / 10000;
            p.ShopLimit = age < 16 ? 5000 : age < 20 ? 10000 : int.MaxValue;
            return new ShopResponse
            {
                Shops = Shops.Select(s => new UserShopModel
                {
                    Id = s.Id, Name = s.Name, Description = s.Description, Price = s.Price, StoneItems = s.StoneItems,
                    IsPossible = Possible(p, s) ? 1 : 0, StoneRestDay = s.Id == Pass ? p.StoneRestDay : -1,
                }).ToArray(),
            };
        }

        /// <summary>A product is possible while its price fits in what is left of the month's limit.</summary>
        private static bool Possible(Player p, ShopSeed s) => s.Price <= p.ShopLimit - p.Spent.GetValueOrDefault(Month);

        /// <summary>Names the store product to pay for, one that is possible; only a receipt for a named product is granted.</summary>
        public ShopBuyResponse BuyShop(Player p, int id, int platform)
        {
            var shop = Shops.FirstOrDefault(s => s.Id == id);
            if (shop == null || platform != 1 && platform != 2)
                return Api.Error<ShopBuyResponse>(Api.InvalidParameter, "この商品は購入できません。");
            if (!Possible(p, shop))
                return Api.Error<ShopBuyResponse>(Api.InvalidParameter, "今月の購入上限を超えるため購入できません。");
            p.NamedProducts.Add(shop.ProductId);
            return new ShopBuyResponse { Shops = shop.ProductId };
        }

        /// <summary>Grants the product's gems (and the monthly pass) for a store receipt of a product that the buy step named.</summary>
        public ShopCallbackResponse ShopCallback(Player p, string productId, string json)
        {
            var shop = Shops.FirstOrDefault(s => s.ProductId == productId);
            if (shop == null || !p.NamedProducts.Contains(productId) || ReceiptProduct(json) != productId)
                return Api.Error<ShopCallbackResponse>(Api.InvalidParameter, "購入情報が正しくありません。");
            p.NamedProducts.Remove(productId);
            Grant(p, Gem, 0, shop.Gems);
            p.Spent[Month] = p.Spent.GetValueOrDefault(Month) + shop.Price;
            if (shop.Id == Pass) p.StoneRestDay = Math.Max(p.StoneRestDay, -1) + 30;
            return new ShopCallbackResponse();
        }

        /// <summary>The product id that the store's purchase data names.</summary>
        private static string ReceiptProduct(string json)
        {
            try { return System.Text.Json.JsonDocument.Parse(json).RootElement.GetProperty("productId").GetString(); }
            catch (Exception) { return null; }
        }
    }
}
