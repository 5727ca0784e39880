// Stand-in for the game's server storage: each player's presents, missions (the panel's too) and special store boxes, seeded from data/presents.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GameServer
{
    public sealed partial class Player
    {
        public List<UserPresentBoxModel> Presents;
        public List<MissionSeed> Missions;
        /// <summary>The panel's three tasks and its entry (IsPanel): GET missions/panel answers these.</summary>
        public List<MissionSeed> PanelMissions;
        /// <summary>What is left in each special store box: set item id → count of each content entry.</summary>
        public Dictionary<int, int[]> Boxes;
    }

    public sealed partial class Store
    {
        private const int Unclaimed = 1, Claimed = 0, MissionNew = 1, Clear = 3, Received = 4;
        private PresentsSeed _presents;

        /// <summary>Gives the player the seeded presents, missions and boxes the first time they are asked for.</summary>
        private Player Stocked(Player p)
        {
            _presents ??= Seed<PresentsSeed>("presents.json");
            if (p.Presents != null) return p;
            uint now = (uint)Now;
            p.Presents = _presents.Presentboxes.Select(x => new UserPresentBoxModel
            {
                Id = x.Id, State = x.State, ItemType = x.ItemType, ItemId = x.ItemId, Num = x.Num, ItemName = x.ItemName, Text = x.Text,
                ReceiptDt = now + 14 * 86400, UpdatedAt = now,
            }).ToList();
            p.Missions = _presents.Missions.Select(m => m.Copy()).ToList();
            p.PanelMissions = _presents.PanelMissions.Select(m => m.Copy()).ToList();
            p.Boxes = _presents.Boxgacha.ToDictionary(b => b.SetItemId, b => b.Contents.Select(c => c.Rest).ToArray());
            return p;
        }

        /// <summary>Puts a present in the player's box, unclaimed, to be received within 14 days.</summary>
        private void Present(Player p, int type, int id, int num, string name, string text)
        {
            var presents = Stocked(p).Presents;
            presents.Add(new UserPresentBoxModel
            {
                Id = presents.Select(x => x.Id).DefaultIfEmpty().Max() + 1, State = Unclaimed, ItemType = type, ItemId = id, Num = num, ItemName = name, Text = text,
                ReceiptDt = (uint)Now + 14 * 86400, UpdatedAt = (uint)Now,
            });
        }

        /// <summary>Moves a reward to the player: cards to the card list, anything else to the currency of its type.</summary>
        private static void Grant(Player p, int type, int id, int num)
        {
            if (type == 2)
            {
                var card = p.Cards.FirstOrDefault(c => c.CardId == id);
                if (card == null) p.Cards = p.Cards.Append(card = new UserCardModel { CardId = id }).ToArray();
                card.Num += num;
                return;
            }
            var currency = p.Currencies.FirstOrDefault(c => c.Type == type);
            if (currency == null) p.Currencies = p.Currencies.Append(currency = new UserCurrencyModel { Type = type }).ToArray();
            currency.Num += num;
        }

        public PresentBoxResponse Presents(Player p) => new PresentBoxResponse { Presentboxes = Stocked(p).Presents.ToArray() };

        /// <summary>Claims one present (id) or every unclaimed one (null); a present is claimed once.</summary>
        public PresentBoxResponse ClaimPresents(Player p, int? id)
        {
            var claim = Stocked(p).Presents.Where(x => x.State == Unclaimed && (id == null || x.Id == id)).ToList();
            if (id != null && claim.Count == 0)
                return Api.Error<PresentBoxResponse>(Api.InvalidParameter, "このプレゼントは受け取れません。");
            foreach (var present in claim)
            {
                Grant(p, present.ItemType, present.ItemId, present.Num);
                present.State = Claimed;
                present.UpdatedAt = (uint)Now;
            }
            return new PresentBoxResponse { Presentboxes = claim.ToArray() };
        }

        public MissionResponse Missions(Player p) => new MissionResponse { Missions = Stocked(p).Missions.ToArray() };

        /// <summary>The panel's tasks and entry, as GET missions/panel answers them.</summary>
        public UserMissionModel[] PanelMissions(Player p) => Stocked(p).PanelMissions.ToArray();

        /// <summary>Grants a cleared mission's reward once; the panel entry's only once its tasks are received.</summary>
        public MissionResponse ReceiveMission(Player p, int id)
        {
            var mission = Stocked(p).Missions.Concat(p.PanelMissions).FirstOrDefault(x => x.MissionId == id);
            if (mission == null || mission.State != Clear || mission.IsPanel && p.PanelMissions.Any(x => !x.IsPanel && x.State != Received))
                return Api.Error<MissionResponse>(Api.InvalidParameter, "この依頼の報酬は受け取れません。");
            Grant(p, mission.ItemType, mission.ItemId, mission.Num);
            mission.State = Received;
            return new MissionResponse { Missions = new UserMissionModel[] { mission } };
        }

        /// <summary>Counts an action towards the missions it moves on; one that reaches its number is cleared.</summary>
        private void Progress(Player p, string action)
        {
            foreach (var m in p.Missions.Concat(p.PanelMissions).Where(x => x.Action == action && x.State < Clear))
            {
                m.ExecNumber++;
                m.State = m.ExecNumber >= m.ClearNumber ? Clear : 2;
            }
        }

        private BoxSeed Box(int id) => _presents.Boxgacha.FirstOrDefault(b => b.SetItemId == id);

        public BoxGachaResponse Boxes(Player p)
        {
            Stocked(p);
            var end = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd 23:59");
            return new BoxGachaResponse { Boxgachas = _presents.Boxgacha.Select(b => new BoxGachaModel
            {
                SetItemId = b.SetItemId, Name = b.Name, IconImaPath = b.IconImaPath, CutinImaPath = b.CutinImaPath,
                ItemType = b.ItemType, ItemId = b.ItemId, Num = b.Num, EndDate = end,
            }).ToArray() };
        }

        /// <summary>What is left in the box and the chance of each entry on the next draw.</summary>
        public BoxGachaDetailResponse BoxDetails(Player p, int id)
        {
            var box = Box(id);
            if (box == null) return Api.Error<BoxGachaDetailResponse>(Api.NotFound, "この商品はありません。");
            var rest = Stocked(p).Boxes[id];
            float total = rest.Sum();
            return new BoxGachaDetailResponse { Boxgachas = box.Contents.Select((c, i) => new BoxGachaDetailModel
            {
                ItemType = c.ItemType, ItemId = c.ItemId, Num = c.Num, ItemName = c.ItemName, Rest = rest[i],
                Rate = total == 0 ? 0 : (float)Math.Round(rest[i] * 100 / total, 2),
            }).ToArray() };
        }

        /// <summary>Takes the price and one entry out of the box at random, weighted by what is left.</summary>
        public BoxGachaBuyResponse DrawBox(Player p, int id)
        {
            var box = Box(id);
            if (box == null) return Api.Error<BoxGachaBuyResponse>(Api.NotFound, "この商品はありません。");
            var rest = Stocked(p).Boxes[id];
            var wallet = p.Currencies.FirstOrDefault(c => c.Type == box.ItemType);
            if (rest.Sum() == 0) return Api.Error<BoxGachaBuyResponse>(Api.InvalidParameter, "この商品は売り切れました。");
            if (wallet == null || wallet.Num < box.Num) return Api.Error<BoxGachaBuyResponse>(Api.InvalidParameter, "所持数が足りません。");
            var pick = _random.Next(rest.Sum());
            var i = 0;
            while (pick >= rest[i]) pick -= rest[i++];
            rest[i]--;
            wallet.Num -= box.Num;
            var c = box.Contents[i];
            var item = new BoxGachaBuyModel { ItemType = c.ItemType, ItemId = c.ItemId, Num = c.Num, ItemName = c.ItemName };
            Grant(p, c.ItemType, c.ItemId, c.Num);
            Progress(p, "boxgacha");
            return new BoxGachaBuyResponse { Boxgachas = new[] { item } };
        }

        public BoxGachaResetResponse ResetBox(Player p, int id)
        {
            var box = Box(id);
            if (box != null) Stocked(p).Boxes[id] = box.Contents.Select(c => c.Rest).ToArray();
            return new BoxGachaResetResponse { Reset = box != null };
        }
    }

    /// <summary>A mission as seeded: the action that moves it on rides along.</summary>
    public sealed class MissionSeed : UserMissionModel
    {
        [DataMember(Name = "action")] public string Action;
        public MissionSeed Copy() => (MissionSeed)MemberwiseClone();
    }

    public sealed class BoxSeed : BoxGachaModel
    {
        /// <summary>Each entry with the count the full box holds (Rest).</summary>
        [DataMember(Name = "contents")] public BoxGachaDetailModel[] Contents;
    }

    public sealed class PresentsSeed
    {
        [DataMember(Name = "presentboxes")] public UserPresentBoxModel[] Presentboxes;
        [DataMember(Name = "missions")] public MissionSeed[] Missions;
        [DataMember(Name = "panel_missions")] public MissionSeed[] PanelMissions;
        [DataMember(Name = "boxgacha")] public BoxSeed[] Boxgacha;
    }
}
