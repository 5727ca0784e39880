// Stand-in for the game server's battles: a plain board per battle (deck, hand, energy, slots, HP), the
// CPU's plain turn, and the logs the client replays.
//
// The numbers the client leaves open, settled here and read by the client's own enums:
// - BattleType: UNKNOWN 0, CPU 1, CPU_QUEST 2, CPU_PARTNER_QUEST 3, CPU_TUTORIAL 4, CPU_JUN_LESSON 5,
//   MATCH_RANK 6, MATCH_ROOM 7, MATCH_FRIEND 8 (battle/create/{type}/{target}).
// - BattleCommand (a log's "action") and CardLocate ("from"/"to"): their order in the enums, from 0.
// - BattleVictoryReason: 0 an ordinary end, 1 give up, 2 timeout.
// - Slots ("fields" keys, "place"): first player 1xx, second 2xx; x00 the player, x01-x03 attack,
//   x04-x06 trigger, x07 assist item (x08 is the client's energy pile, not a slot).
// - JSON names: as the [DataMember] names of Battle.BattleModel, PlayerData, CardStatus, BattleAction.
// - Rules: each turn starts with the deck's top card put to energy (up to 10) and one card drawn; a card costs its cost
//   out of that turn's energy (90002 when short, 90001 on a wrong slot or card); a placed card acts
//   from its owner's next turn, once a turn (90020 otherwise); an attack deals its power to the player
//   or fights a card (the weaker is destroyed, both on a tie); a trigger deals its power to an enemy
//   card the player chooses (90000 with the candidates first); HP 0 ends the battle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Battle;

namespace GameServer
{
    public sealed partial class Player
    {
        public long UserId => long.Parse(Common.PlayerId);
        // The rank match results still rewarded by the multi campaign (a new player's from the seed), and those that were.
        public int CampaignRest;
        public readonly HashSet<string> CampaignBattles = new HashSet<string>();
    }

    public sealed partial class Store
    {
        public const int SelectError = 90000, PlaceError = 90001, EnergyError = 90002, ActionError = 90020;
        private const long CpuUserId = 1;
        private readonly Dictionary<string, Board> _battles = new Dictionary<string, Board>();
        // Every request in order ("GET /api/...?..."),, also the ones no endpoint here answers.
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
        private BattleSeed _battleSeed;
        private BattleSeed BattleSeed => _battleSeed ??= Seed<BattleSeed>("battle.json");

        /// <summary>
        /// Makes a battle of the player against the CPU: the player's deck (or the lesson's fixed one)
        /// against the seed's CPU deck (or the enemy player's deck in a PvP battle), the player moving first. Also for the story's battle.
        /// </summary>
        public Board CreateBattle(Player p, BattleType type, int target, Player enemy = null)
        {
            var lessons = type == BattleType.CPU_JUN_LESSON || type == BattleType.CPU_TUTORIAL;
            var seeds = lessons ? BattleSeed.Lessons : type == BattleType.CPU_QUEST ? BattleSeed.Quests : type == BattleType.CPU_PARTNER_QUEST ? BattleSeed.PartnerQuests : BattleSeed.Cpus;
            seeds.TryGetValue(target.ToString(), out var seed);
            seed ??= new OpponentSeed();
            var b = new Board { Id = Guid.NewGuid().ToString("N"), Type = type, Owner = p, Lesson = target, Master = Master, Seed = seed };
            string Deck(Player q) => q.Decks.First(d => d.DeckId == q.Common.DeckId).Decks;
            b.First = b.NewSide(p.UserId, 100, seed.Deck ?? Deck(p), BattleSeed.Hp);
            b.After = enemy != null ? b.NewSide(enemy.UserId, 200, Deck(enemy), BattleSeed.Hp) : b.NewSide(CpuUserId, 200, seed.CpuDeck ?? BattleSeed.CpuDeck, seed.Hp > 0 ? seed.Hp : BattleSeed.Hp);
            foreach (var n in new[] { 1, 2, 3, 4, 5, 6, 7 }) { b.Fields[(100 + n).ToString()] = null; b.Fields[(200 + n).ToString()] = null; }
            b.Snapshot = b.Model(b.First.UserId, new List<BattleLogs>());
            b.AfterSnapshot = b.Model(b.After.UserId, new List<BattleLogs>());
            for (int i = 0; i < BattleSeed.Hand; i++) { b.Draw(b.First); b.Draw(b.After); }
            b.StartTurn(b.First);
            if (seed.Logs != null) b.Logs.AddRange(seed.Logs);
            _battles[b.Id] = b;
            return b;
        }

        public BattleResponse Battle(Player p, string id, Func<Board, ResponseBase> command = null)
        {
            if (!_battles.TryGetValue(id ?? "", out var b) || !b.Plays(p))
                return Api.Error<BattleResponse>(Api.NotFound, "バトルが見つかりません。");
            int from = b.Logs.Count;
            var error = command?.Invoke(b);
            if (error != null) return new BattleResponse { Errors = error.Errors };
            // A lesson's scripted logs that follow the player's n-th command.
            if (command != null && b.Seed.Steps != null && b.Seed.Steps.TryGetValue((++b.Commands).ToString(), out var step)) b.Logs.AddRange(step);
            return b.Answer(p.UserId, command == null ? 0 : from);
        }

        /// <summary>
        /// The multi battle campaign: while the player has campaign rewards left, each new rank match result gives the
        /// seed's reward (a result asked again shows it again); rest is how many remain.
        /// </summary>
        public UserRewardItem[] Campaign(Player p, string battleId, out int rest)
        {
            if (p.CampaignRest > 0 && p.CampaignBattles.Add(battleId))
            {
                p.CampaignRest--;
                Grant(p, BattleSeed.CampaignReward);
            }
            rest = p.CampaignRest;
            return p.CampaignBattles.Contains(battleId) ? new[] { BattleSeed.CampaignReward } : new UserRewardItem[0];
        }

        private UserRewardItem[] LessonRewards(int lessonId) => BattleSeed.Lessons.TryGetValue(lessonId.ToString(), out var l) && l.Rewards != null ? l.Rewards : new UserRewardItem[0];

        public sealed class Side
        {
            public long UserId;
            public int Base, Hp, MaxHp, Used;
            public List<CardStatus> Deck = new List<CardStatus>(), Hand = new List<CardStatus>(), Energies = new List<CardStatus>(), Trash = new List<CardStatus>();
        }

        public sealed class Board
        {
            public string Id;
            public BattleType Type;
            public Player Owner;
            public MasterDataModel Master;
            public OpponentSeed Seed;
            public int Commands;
            public int Lesson, Turn;
            public Side First, After;
            public long TurnUser, Winner;
            public bool Over;
            public BattleVictoryReason Reason;
            public DateTime TurnStarted;
            public BattleModel Snapshot, AfterSnapshot;
            public readonly Dictionary<string, CardStatus> Fields = new Dictionary<string, CardStatus>();
            public readonly List<BattleLogs> Logs = new List<BattleLogs>();
            private long _nextSelectId = 1;

            public Side NewSide(long userId, int @base, string deck, int hp)
            {
                var side = new Side { UserId = userId, Base = @base, Hp = hp, MaxHp = hp };
                side.Deck = deck.Split(',').Select(int.Parse).Select(id => Card(userId, id)).ToList();
                return side;
            }

            private CardStatus Card(long userId, int cardId)
            {
                var master = Master.MasterCards.FirstOrDefault(c => c.CardId == cardId);
                return new CardStatus { userId = userId, selectId = _nextSelectId++, cardId = cardId, cost = master?.Cost ?? 0, power = master?.Power ?? 0 };
            }

            public bool Plays(Player p) => Owner == p || After.UserId == p.UserId;
            public Side Of(long userId) => First.UserId == userId ? First : After;
            public Side Other(Side s) => s == First ? After : First;
            private Side SideAt(int place) => place / 100 == 1 ? First : After;

            private void Log(BattleCommand command, BattleAction action) => Logs.Add(new BattleLogs { action = (int)command, text = action });

            private static BattleAction Act(CardStatus c, int place = 0) => new BattleAction
            {
                userId = c.userId, selectId = c.selectId, cardId = c.cardId, cost = c.cost, power = c.power, place = place, IsToken = c.IsToken,
            };

            public void Draw(Side s)
            {
                if (s.Deck.Count == 0) return;
                var c = s.Deck[0];
                s.Deck.RemoveAt(0);
                s.Hand.Add(c);
                Log(BattleCommand.DRAW, Act(c));
            }

            public void StartTurn(Side s)
            {
                Turn++;
                TurnUser = s.UserId;
                TurnStarted = DateTime.UtcNow;
                s.Used = 0;
                Log(BattleCommand.TURN_START, new BattleAction { userId = s.UserId });
                if (s.Energies.Count < 10 && s.Deck.Count > 0)
                {
                    var c = s.Deck[0];
                    s.Deck.RemoveAt(0);
                    s.Energies.Add(c);
                    var log = Act(c);
                    log.cardOwnerUserId = s.UserId;
                    log.From = CardLocate.Deck;
                    log.To = CardLocate.Energy;
                    Log(BattleCommand.RETURN, log);
                }
                Draw(s);
                foreach (var c in Slots(s).Select(x => Fields[x.ToString()]).Where(c => c != null)) c.CanPlace = true;
            }

            private IEnumerable<int> Slots(Side s) => Enumerable.Range(1, 7).Select(n => s.Base + n);

            public ResponseBase Place(Side s, long selectId, int place)
            {
                var card = s.Hand.FirstOrDefault(c => c.selectId == selectId);
                var slot = place % 100;
                if (card == null || SideAt(place) != s || slot < 1 || slot > 6 || Fields[place.ToString()] != null)
                    return Api.Error<DefaultResponse>(PlaceError, "そこにはカードを置けません。");
                if (card.cost > s.Energies.Count - s.Used) return Api.Error<DefaultResponse>(EnergyError, "エナジーが不足しています。");
                s.Used += card.cost;
                s.Hand.Remove(card);
                card.CanPlace = false;
                Fields[place.ToString()] = card;
                var log = Act(card, place);
                log.From = CardLocate.Hand;
                log.To = slot <= 3 ? CardLocate.Attack : CardLocate.Trigger;
                Log(slot <= 3 ? BattleCommand.SUMMON : BattleCommand.TRIGGER, log);
                return null;
            }

            public ResponseBase Attack(Side s, int attackerPlace, int defenderPlace)
            {
                var attacker = Fields.GetValueOrDefault(attackerPlace.ToString());
                var defenderSide = SideAt(defenderPlace);
                var defender = Fields.GetValueOrDefault(defenderPlace.ToString());
                if (attacker == null || !attacker.CanPlace || SideAt(attackerPlace) != s || attackerPlace % 100 > 3 || defenderSide == s
                    || (defenderPlace % 100 != 0 && (defender == null || defenderPlace % 100 > 3)))
                    return Api.Error<DefaultResponse>(ActionError, "このアニマは今攻撃することができません。");
                attacker.CanPlace = false;
                var log = new BattleAction { userId = defenderSide.UserId, attackerPlace = attackerPlace, defenderPlace = defenderPlace, damage = attacker.power };
                Log(BattleCommand.DAMAGE, log);
                if (defender == null) Hit(defenderSide, attacker.power);
                else
                {
                    if (attacker.power >= defender.power) Destroy(defenderPlace);
                    if (defender.power >= attacker.power) Destroy(attackerPlace);
                }
                return null;
            }

            /// <summary>The trigger on the slot deals its power to the chosen enemy card, then goes to the trash.</summary>
            public ResponseBase Trigger(Side s, int place, long? targetId)
            {
                var trigger = Fields.GetValueOrDefault(place.ToString());
                if (trigger == null || !trigger.CanPlace || SideAt(place) != s || place % 100 < 4 || place % 100 > 6)
                    return Api.Error<DefaultResponse>(ActionError, "このカードは今使うことができません。");
                var candidates = Slots(Other(s)).Where(x => x % 100 <= 3 && Fields[x.ToString()] != null).ToList();
                var target = candidates.FirstOrDefault(x => Fields[x.ToString()].selectId == targetId);
                if (candidates.Count > 0 && target == 0)
                    return new DefaultResponse { Errors = new ResponseBase.ErrorModel { Code = SelectError, Message = "対象を選んでください。", selectId = trigger.selectId, candidates = candidates.Select(x => Fields[x.ToString()].selectId).ToArray() } };
                Log(BattleCommand.TRIGGER_USED, Act(trigger, place));
                if (target == 0) Hit(Other(s), trigger.power);
                else if (trigger.power >= Fields[target.ToString()].power) Destroy(target);
                Destroy(place);
                return null;
            }

            private void Destroy(int place)
            {
                var card = Fields[place.ToString()];
                Fields[place.ToString()] = null;
                SideAt(place).Trash.Add(card);
                Log(BattleCommand.DESTROY, Act(card, place));
            }

            private void Hit(Side s, int damage)
            {
                s.Hp = Math.Max(0, s.Hp - damage);
                if (s.Hp == 0) End(Other(s), 0);
            }

            /// <summary>Ends the battle; the turn goes back to the player so that the client waits for nobody.</summary>
            public void End(Side winner, BattleVictoryReason reason)
            {
                Over = true;
                Winner = winner.UserId;
                Reason = reason;
                TurnUser = First.UserId;
                Log(BattleCommand.GAME_OVER, new BattleAction { userId = winner.UserId });
            }

            public ResponseBase TurnEnd(Side s)
            {
                Log(BattleCommand.TURN_END, new BattleAction { userId = s.UserId });
                foreach (var c in Slots(s).Select(x => Fields[x.ToString()]).Where(c => c != null)) c.CanPlace = false;
                if (s.Deck.Count == 0 && Other(s).Deck.Count == 0) End(s.Hp >= Other(s).Hp ? s : Other(s), 0);
                else StartTurn(Other(s));
                return null;
            }

            /// <summary>The CPU's plain turn: places what its energy pays for, attacks the player with each card that may act, ends the turn.</summary>
            public ResponseBase CpuTurn()
            {
                var cpu = Of(CpuUserId);
                foreach (var card in cpu.Hand.OrderByDescending(c => c.cost).ToList())
                {
                    var free = Slots(cpu).FirstOrDefault(x => x % 100 <= 3 && Fields[x.ToString()] == null);
                    if (free != 0 && card.cost <= cpu.Energies.Count - cpu.Used) Place(cpu, card.selectId, free);
                }
                foreach (var place in Slots(cpu).Where(x => x % 100 <= 3 && Fields[x.ToString()]?.CanPlace == true).ToList())
                    if (!Over) Attack(cpu, place, First.Base);
                return Over ? null : TurnEnd(cpu);
            }

            public BattleModel Model(long self, List<BattleLogs> logs) => new BattleModel
            {
                battleId = Id,
                common = new BattleModel.CommonModel
                {
                    BattleType = Type, turnNumber = Turn, turnUserId = TurnUser, firstUserId = First.UserId, selfUserId = self,
                    thinkingTime = Store.ThinkingTime, VictoryReason = Reason,
                },
                firstUser = Data(First), afterUser = Data(After),
                fields = Fields.ToDictionary(x => x.Key, x => x.Value),
                logs = logs, logHistory = Logs.ToList(),
            };

            private PlayerData Data(Side s) => new PlayerData
            {
                hp = s.Hp, maxHP = s.MaxHp, hands = s.Hand.ToList(), energies = s.Energies.ToList(), stock = s.Deck.ToList(),
                partnerPath = "partner_1", sleevePath = "sleeve_1", voicePath = "",
            };

            /// <summary>The state now, with the logs from the index on (all of them for a refresh), and the state the board is built from.</summary>
            public BattleResponse Answer(long self, int from) => new BattleResponse
            {
                battle = new BattleResponse.BattleData { current = Model(self, Logs.Skip(from).ToList()), snapshot = self == After.UserId ? AfterSnapshot : Snapshot },
            };
        }

        // Seconds a player may think in a turn; the client sets 0 for CPU, lesson and tutorial battles.
        public const int ThinkingTime = 60;
    }

    /// <summary>The battles' seed: HP, the opening hand, the CPU's deck; each AI target's, story quest's and partner quest's CPU, each lesson's fixed decks, opening logs and rewards; the multi campaign's reward.</summary>
    public sealed class BattleSeed
    {
        [DataMember(Name = "hp")] public int Hp;
        [DataMember(Name = "hand")] public int Hand;
        [DataMember(Name = "cpu_deck")] public string CpuDeck;
        [DataMember(Name = "cpus")] public Dictionary<string, OpponentSeed> Cpus;
        [DataMember(Name = "lessons")] public Dictionary<string, OpponentSeed> Lessons;
        [DataMember(Name = "quests")] public Dictionary<string, OpponentSeed> Quests;
        [DataMember(Name = "partner_quests")] public Dictionary<string, OpponentSeed> PartnerQuests;
        [DataMember(Name = "campaign_reward")] public UserRewardItem CampaignReward;
    }

    /// <summary>A CPU's HP and deck (by AI battle target), or a lesson's fixed decks; null ones are the common ones.</summary>
    public sealed class OpponentSeed
    {
        [DataMember(Name = "hp")] public int Hp;
        [DataMember(Name = "deck")] public string Deck;
        [DataMember(Name = "cpu_deck")] public string CpuDeck;
        [DataMember(Name = "logs")] public List<BattleLogs> Logs;
        [DataMember(Name = "steps")] public Dictionary<string, List<BattleLogs>> Steps;
        [DataMember(Name = "rewards")] public UserRewardItem[] Rewards;
    }
}
