// Stand-in for the game's server storage: players, sessions and quest progress in memory, seeded from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Utf8Json;

namespace GameServer
{
    public sealed partial class Player
    {
        public UserCommonModel Common;
        public UserCostumeModel[] Costumes;
        public UserCurrencyModel[] Currencies;
        public UserCardModel[] Cards;
        public UserDeckModel[] Decks;
        public string TakeoverCode;
        public readonly Dictionary<int, int> QuestStates = new Dictionary<int, int>();
        public readonly HashSet<string> UsedSerials = new HashSet<string>();
    }

    public sealed partial class Store
    {
        private const int QuestNew = 0, QuestLocked = 3;
        private readonly string _data;
        private readonly Random _random = new Random();
        private readonly Dictionary<string, Player> _byUuid = new Dictionary<string, Player>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly Dictionary<int, int> _tokens = new Dictionary<int, int>();
        private readonly string[] _serialCodes;
        public readonly MasterDataModel Master;

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public Store(string data)
        {
            _data = data;
            Master = JsonSerializer.Deserialize<MasterDataModel>(File.ReadAllText(Path.Combine(data, "storage/Master/master.json")));
            _serialCodes = JsonSerializer.Deserialize<string[]>(File.ReadAllText(Path.Combine(data, "serial_codes.json")));
        }

        /// <summary>Reads a seed file of the data folder.</summary>
        public T Seed<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(_data, file)));

        public Player BySession(string session)
        {
            lock (this) return session != null && _sessions.TryGetValue(session, out var uuid) ? _byUuid[uuid] : null;
        }

        private string Code(int length, string chars) => new string(Enumerable.Range(0, length).Select(_ => chars[_random.Next(chars.Length)]).ToArray());

        /// <summary>Makes a player from the seed of a new one and returns the device's uuid.</summary>
        public string NewPlayer(string deviceInfo)
        {
            var seed = Seed<NewPlayerSeed>("new_player.json");
            lock (this)
            {
                var player = new Player { Common = seed.Commons, Costumes = seed.PartnerCostumes, Currencies = seed.Currencies, Cards = seed.Cards, Decks = seed.Decks, CampaignRest = seed.CampaignRest, TakeoverCode = Code(12, "ABCDEFGHJKLMNPQRSTUVWXYZ23456789") };
                player.Common.PlayerId = Code(9, "0123456789");
                var uuid = Guid.NewGuid().ToString();
                _byUuid[uuid] = player;
                return uuid;
            }
        }

        /// <summary>Opens a new session for the device's uuid.</summary>
        public AuthResponse Login(string uuid)
        {
            lock (this)
            {
                if (!_byUuid.TryGetValue(uuid, out var p))
                    return Api.Error<AuthResponse>(Api.NotFound, "ユーザーが見つかりません。");
                Logged(p);
                var session = Guid.NewGuid().ToString("N");
                _sessions[session] = uuid;
                return new AuthResponse
                {
                    Auth = new UserAuthModel { Uuid = uuid, SessionId = session },
                    PartnerCostumes = p.Costumes, Currencies = p.Currencies, Commons = p.Common, Timestamp = Now,
                };
            }
        }

        /// <summary>Points the session's device at the player who owns the takeover code.</summary>
        public DefaultResponse Takeover(string session, string code)
        {
            var target = _byUuid.Values.FirstOrDefault(x => x.TakeoverCode == code);
            if (string.IsNullOrEmpty(code) || target == null)
                return Api.Error<DefaultResponse>(Api.NotFound, "引き継ぎコードが正しくありません。");
            _byUuid[_sessions[session]] = target;
            return new DefaultResponse();
        }

        public SerialcodeResponse Redeem(Player p, string code)
        {
            if (!_serialCodes.Contains(code) || !p.UsedSerials.Add(code))
                return Api.Error<SerialcodeResponse>(Api.NotFound, "シリアルコードが正しくないか、使用済みです。");
            return new SerialcodeResponse();
        }

        public CommonResponse UpdateCommon(Player p, IFormCollection form)
        {
            var c = p.Common;
            if (form.TryGetValue("name", out var name))
            {
                var n = name.ToString().Trim();
                if (n.Length == 0 || n.Length > 8) return Api.Error<CommonResponse>(Api.InvalidParameter, "名前は1～8文字で入力してください。");
                c.Name = n;
            }
            foreach (var (key, set) in new (string, Action<int>)[]
            {
                ("tutorial", v => c.Tutorial = v), ("deck_id", v => c.DeckId = v),
                ("before_title_id", v => c.BeforeTitleId = v), ("after_title_id", v => c.AfterTitleId = v),
                ("partner_id", v => c.PartnerId = v), ("costume_id", v => c.CostumeId = v),
            })
            {
                if (!form.TryGetValue(key, out var value)) continue;
                if (!int.TryParse(value, out var v) || v < 0) return Api.Error<CommonResponse>(Api.InvalidParameter, "不正なパラメータです。");
                set(v);
            }
            return new CommonResponse { Commons = c, Timestamp = Now };
        }

        /// <summary>The main story's quests with the player's state: the first open, the rest locked until played.</summary>
        public UserQuestModel[] MainQuests(Player p) => Master.MasterQuests.OrderBy(q => q.Id).Select((q, i) => new UserQuestModel
        {
            QuestId = q.Id, ImgPath = q.ImgPath, AdvOnly = StoryQuest(q.Id)?.AdvOnly ?? 0,
            State = p.QuestStates.TryGetValue(q.Id, out var s) ? s : i == 0 ? QuestNew : QuestLocked,
        }).ToArray();

        public QuestStartResponse StartQuest(Player p, int questId)
        {
            var quest = MainQuests(p).FirstOrDefault(q => q.QuestId == questId);
            if (quest == null || quest.State == QuestLocked)
                return Api.Error<QuestStartResponse>(Api.InvalidParameter, "このクエストは開始できません。");
            var token = _random.Next(100000, 1000000);
            _tokens[token] = questId;
            return new QuestStartResponse { Quests = new UserBattleStartModel { Token = token } };
        }
    }

    /// <summary>What a new player starts with.</summary>
    public sealed class NewPlayerSeed : AuthResponse
    {
        [System.Runtime.Serialization.DataMember(Name = "cards")] public UserCardModel[] Cards;
        [System.Runtime.Serialization.DataMember(Name = "decks")] public UserDeckModel[] Decks;
        /// <summary>The multi campaign's rank match rewards a new player has (Store.Battle).</summary>
        [System.Runtime.Serialization.DataMember(Name = "campaign_rest")] public int CampaignRest;
    }
}
