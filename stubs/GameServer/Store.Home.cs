// Stand-in for the game's server, Home: login bonus, monthly stones, splash, banners, events, emotes, panel missions and the notice feed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GameServer
{
    public sealed partial class Player
    {
        public int LoginBonusCount;
        public DateTime LoginBonusDay, SplashDay, StoneDay;
        public int SockReward;
        public EmoteModel[] Emotes;
    }

    public sealed partial class Store
    {
        private HomeSeed _home;
        public HomeSeed Home => _home ??= Seed<HomeSeed>("home.json");

        private static bool Within(string start, string end, string format = null) =>
            Parse(start, format) <= DateTime.Now && DateTime.Now < Parse(end, format);

        private static DateTime Parse(string s, string format) => format == null ? DateTime.Parse(s) : DateTime.ParseExact(s, format, null);

        /// <summary>The day's login bonus: the next one is got once a day and goes to the present box.</summary>
        public UserLoginBonusModel[] LoginBonus(Player p)
        {
            var b = Home.LoginBonus;
            if (!Within(b.StartDate, b.EndDate)) return new UserLoginBonusModel[0];
            var now = p.LoginBonusDay != DateTime.Today && p.LoginBonusCount < b.Contents.Length;
            if (now)
            {
                var c = b.Contents[p.LoginBonusCount++];
                p.LoginBonusDay = DateTime.Today;
                Present(p, c.ItemType, c.ItemId, c.Num, c.ItemName, b.Text);
            }
            return new[] { new UserLoginBonusModel
            {
                LoginBonusId = b.LoginBonusId, Text = b.Text, ImagePath = b.ImagePath, StartDate = b.StartDate, EndDate = b.EndDate,
                Contents = b.Contents.Select((c, i) => new LoginBonusModel
                {
                    LoginCount = c.LoginCount, ItemType = c.ItemType, ItemId = c.ItemId, Num = c.Num, ItemName = c.ItemName,
                    IsGet = i < p.LoginBonusCount ? 1 : 0, NowGet = now && i == p.LoginBonusCount - 1 ? 1 : 0,
                }).ToArray(),
            } };
        }

        /// <summary>The monthly stone passes: Rest -1 while not bought, else the days left (Player.StoneRestDay, set by the shop).</summary>
        public StonePopModel[] StonePop(Player p) => Home.Stones.Select(s => new StonePopModel
        {
            StoneId = s.StoneId, Duration = s.Duration, Items = s.Items, IsActive = p.StoneRestDay > 0 ? 1 : 0,
            Rest = p.StoneRestDay > 0 ? p.StoneRestDay : -1, Limit = p.StoneRestDay > 0 ? DateTime.Today.AddDays(p.StoneRestDay).ToString("yyyy/MM/dd") : "",
        }).ToArray();

        /// <summary>A bought pass hands out its stones once a day, one day less each time.</summary>
        public UserGetStoneModel[] GetStone(Player p)
        {
            if (p.StoneRestDay <= 0 || p.StoneDay == DateTime.Today) return new UserGetStoneModel[0];
            p.StoneDay = DateTime.Today;
            p.StoneRestDay--;
            return StonePop(p).Select(s => new UserGetStoneModel { StoneId = s.StoneId, Items = s.Items, Limit = s.Limit, Rest = p.StoneRestDay }).ToArray();
        }

        /// <summary>The splash banners in their date window, once a day.</summary>
        public UserBannerSplashModel[] Splash(Player p)
        {
            if (p.SplashDay == DateTime.Today) return new UserBannerSplashModel[0];
            p.SplashDay = DateTime.Today;
            return Home.Splash.Where(s => Within(s.StartDatetime, s.EndDatetime)).ToArray();
        }

        /// <summary>Home's counts from the player's present box, missions, panel missions, stories and lessons; the friend call and gacha flag from the seed.</summary>
        public UserHomeModel HomeOf(Player p)
        {
            var h = Home.Home;
            int[] Ids(IEnumerable<UserMissionModel> missions, int state) => missions.Where(m => m.State == state).Select(m => m.MissionId).ToArray();
            return new UserHomeModel
            {
                UnopenPresents = Stocked(p).Presents.Count(x => x.State == Unclaimed), FriendCall = h.FriendCall,
                SoloNewStories = MainQuests(p).Where(q => q.State == QuestNew).Select(q => q.QuestId).ToArray(),
                PartnerNewStories = PartnerQuests(p).Where(q => q.State == QuestNew).Select(q => q.QuestId).ToArray(),
                NewMission = Ids(p.Missions, MissionNew), RewardMission = Ids(p.Missions, Clear),
                NewPanelMission = Ids(p.PanelMissions, MissionNew), RewardPanelMission = Ids(p.PanelMissions, Clear),
                Banner = Home.Banners, Events = Home.Events, LessonNum = Lessons(p).Length, ClearLessonNum = Lessons(p).Count(l => l.Status == LessonCleared), SetGacha = h.SetGacha,
            };
        }

        public EmoteModel[] Emotes(Player p) => p.Emotes ??= Home.Emotes;

        /// <summary>The notices of a category in their date window, newest first; only the ids when asked.</summary>
        public object News(string category, bool idOnly)
        {
            var list = Home.Notices.Where(n => n.category == category && n.delete_flg == 0 && Within(n.start_datetime, n.end_datetime, "yyyyMMddHHmmss")).OrderByDescending(n => n.id);
            return idOnly ? list.Select(n => (object)new { n.id }).ToArray() : list.ToArray();
        }
    }

    /// <summary>The Home seed: banners, the login bonus, splash, stone passes, events, a player's first emotes, the notices.</summary>
    public sealed class HomeSeed
    {
        [DataMember(Name = "banners")] public UserBannerModel[] Banners;
        [DataMember(Name = "login_bonus")] public UserLoginBonusModel LoginBonus;
        [DataMember(Name = "splash")] public UserBannerSplashModel[] Splash;
        [DataMember(Name = "stones")] public StonePopModel[] Stones;
        [DataMember(Name = "events")] public UserHomeEventModel[] Events;
        [DataMember(Name = "home")] public UserHomeModel Home;
        [DataMember(Name = "emotes")] public EmoteModel[] Emotes;
        [DataMember(Name = "notices")] public TronModel[] Notices;
    }
}
