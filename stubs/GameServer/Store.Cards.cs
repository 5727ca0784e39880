// Stand-in for the game's server storage: the player's cards, sleeves and decks, power-up and deck rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    public sealed partial class Player
    {
        public UserCardSleeveModel[] Sleeves;
    }

    public sealed partial class Store
    {
        public const int DeckSize = 20;

        public UserCardSleeveModel[] Sleeves(Player p) => p.Sleeves ??= Seed<UserCardSleeveModel[]>("card_sleeves.json");

        /// <summary>The player's decks, one for each deck number up to MaxDeckNum (an unused one is empty).</summary>
        public UserDeckModel[] Decks(Player p)
        {
            if (p.Decks.Length < p.Common.MaxDeckNum)
                p.Decks = Enumerable.Range(1, p.Common.MaxDeckNum).Select(id => p.Decks.FirstOrDefault(d => d.DeckId == id)
                    ?? new UserDeckModel { DeckId = id, Name = "Deck " + id, SleeveId = 1, Decks = "" }).ToArray();
            return p.Decks;
        }

        public CardResponse Cards(Player p, int powerupCardId = 0) =>
            new CardResponse { Cards = p.Cards, Evolutions = p.Cards.Where(c => Next(c.CardId) != null).Select(c => new EvolutionsCardModel { CardId = c.CardId, Num = c.Num }).ToArray(), PowerupCardId = powerupCardId };

        /// <summary>The next level of a card: the master card with its picture and one level more.</summary>
        private MasterCardModel Next(int cardId)
        {
            var card = Master.MasterCards.FirstOrDefault(x => x.CardId == cardId);
            return card == null ? null : Master.MasterCards.FirstOrDefault(x => x.ImgPath == card.ImgPath && x.Level == card.Level + 1);
        }

        private static int[] Ids(string list) =>
            (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var v) ? v : -1).ToArray();

        /// <summary>True when the player holds every card of the list as often as it is named.</summary>
        private static bool Owns(Player p, IEnumerable<int> ids) =>
            ids.GroupBy(x => x).All(g => p.Cards.Any(c => c.CardId == g.Key && c.Num >= g.Count()));

        private void AddCard(Player p, int cardId, int num)
        {
            var card = p.Cards.FirstOrDefault(c => c.CardId == cardId);
            if (card == null) p.Cards = p.Cards.Append(card = new UserCardModel { CardId = cardId }).ToArray();
            card.Num += num;
            p.Cards = p.Cards.Where(c => c.Num > 0).OrderBy(c => c.CardId).ToArray();
        }

        /// <summary>Consumes one copy of the base card and the materials, and gives the base card's next level.</summary>
        public CardResponse Powerup(Player p, string cardId, string materials)
        {
            var ids = Ids(materials);
            var next = Next(int.TryParse(cardId, out var id) ? id : -1);
            if (next == null || ids.Length == 0 || !Owns(p, ids.Append(id)))
                return Api.Error<CardResponse>(Api.InvalidParameter, "強化できません。");
            foreach (var x in ids.Append(id)) AddCard(p, x, -1);
            AddCard(p, next.CardId, 1);
            return Cards(p, next.CardId);
        }

        /// <summary>Changes a deck's name, cards, sleeve or leader; a deck number up to MaxDeckNum that is missing is made.</summary>
        public DefaultResponse UpdateDeck(Player p, int deckId, IFormCollection form)
        {
            var deck = Decks(p).FirstOrDefault(d => d.DeckId == deckId);
            if (deck == null && deckId >= 1 && deckId <= p.Common.MaxDeckNum)
                p.Decks = p.Decks.Append(deck = new UserDeckModel { DeckId = deckId, Name = "Deck " + deckId, SleeveId = 1, Decks = "" }).ToArray();
            if (deck == null) return Api.Error<DefaultResponse>(Api.NotFound, "デッキが見つかりません。");
            string name = form.TryGetValue("name", out var n) ? n.ToString().Trim() : null;
            string cards = form.TryGetValue("decks", out var d) ? d.ToString() : null;
            int? sleeve = form.TryGetValue("sleeve_id", out var s) ? int.TryParse(s, out var sv) ? sv : -1 : null;
            int? leader = form.TryGetValue("leader_card_id", out var l) ? int.TryParse(l, out var lv) ? lv : -1 : null;
            if (name != null && (name.Length == 0 || name.Length > 8))
                return Api.Error<DefaultResponse>(Api.InvalidParameter, "デッキ名は1～8文字で入力してください。");
            if (cards != null && (Ids(cards).Length != DeckSize || !Owns(p, Ids(cards))))
                return Api.Error<DefaultResponse>(Api.InvalidParameter, $"デッキは持っているカード{DeckSize}枚で組んでください。");
            if (sleeve != null && Sleeves(p).All(x => x.SleeveId != sleeve))
                return Api.Error<DefaultResponse>(Api.InvalidParameter, "そのスリーブは持っていません。");
            if (leader != null && !Ids(cards ?? deck.Decks).Contains(leader.Value))
                return Api.Error<DefaultResponse>(Api.InvalidParameter, "リーダーはデッキのカードから選んでください。");
            if (name != null) deck.Name = name;
            if (sleeve != null) deck.SleeveId = sleeve.Value;
            if (cards != null) deck.Decks = cards;
            if (leader != null) deck.LeaderCardId = leader.Value;
            else if (cards != null && !Ids(cards).Contains(deck.LeaderCardId)) deck.LeaderCardId = Ids(cards)[0];
            return new DefaultResponse();
        }

        /// <summary>
        /// Builds a deck from the player's cards: those of the element of the type first, then the strongest, up to
        /// three copies each; the first card leads.
        /// </summary>
        public DeckEditResponse AutoDeck(Player p, int deckId, int type)
        {
            var deck = Decks(p).FirstOrDefault(d => d.DeckId == deckId);
            var ids = p.Cards.Select(c => (c, m: Master.MasterCards.First(x => x.CardId == c.CardId)))
                .OrderByDescending(x => x.m.Element == type).ThenByDescending(x => x.m.Power)
                .SelectMany(x => Enumerable.Repeat(x.c.CardId, Math.Min(3, x.c.Num))).Take(DeckSize).ToArray();
            if (deck == null || ids.Length < DeckSize)
                return Api.Error<DeckEditResponse>(Api.InvalidParameter, "デッキを組めません。");
            deck.Decks = string.Join(",", ids);
            deck.LeaderCardId = ids[0];
            return new DeckEditResponse { Decks = deck };
        }
    }
}
