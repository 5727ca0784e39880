// Stand-in for the game's server, profile: the player's statistics and titles, and who follows whom.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public UserDetailModel Details = new UserDetailModel { LoginDays = 1, LoginContinuousDays = 1 };
        public UserTitleModel[] Titles;
        public readonly HashSet<Player> Follows = new HashSet<Player>();
    }

    public sealed partial class Store
    {
        private const int Following = 1, Follower = 2;

        public DetailResponse Details(Player p) => new DetailResponse
        {
            Details = p.Details, Commons = p.Common, Titles = p.Titles ??= Seed<UserTitleModel[]>("titles.json"),
            QuestNumber = p.QuestStates.Values.Count(s => s == QuestCleared), CardNumber = p.Cards.Length,
            PartnerNumber = p.Costumes.Select(c => Master.MasterPartnerCostumes.First(m => m.Id == c.CostumeId).PartnerId).Distinct().Count(),
        };

        private UserFriendModel Friend(Player p, Player q) => new UserFriendModel
        {
            PlayerId = q.Common.PlayerId, Name = q.Common.Name, Exp = q.Common.Exp, Title = "Bronze", Rank = "1",
            Status = (p.Follows.Contains(q) ? Following : 0) | (q.Follows.Contains(p) ? Follower : 0),
            LastLogin = DateTime.Now.ToString("yyyy/MM/dd"), LeaderCardId = q.Common.LeaderCardId, PartnerId = q.Common.PartnerId,
            BeforeTitleId = q.Common.BeforeTitleId, AfterTitleId = q.Common.AfterTitleId,
        };

        private Player ByPlayerId(string pid) => _byUuid.Values.FirstOrDefault(q => q.Common.PlayerId == pid);

        /// <summary>The players this one follows or is followed by.</summary>
        public UserFriendModel[] Friends(Player p) =>
            _byUuid.Values.Distinct().Where(q => p.Follows.Contains(q) || q.Follows.Contains(p)).Select(q => Friend(p, q)).ToArray();

        public FriendResponse Search(Player p, string pid)
        {
            var q = ByPlayerId(pid);
            return q == null ? Api.Error<FriendResponse>(Api.NotFound, "プレイヤーが見つかりません。") : new FriendResponse { Friends = new[] { Friend(p, q) } };
        }

        /// <summary>Status 1 follows the player, 0 stops following.</summary>
        public FriendResponse Follow(Player p, string pid, string status)
        {
            var q = ByPlayerId(pid);
            if (q == null) return Api.Error<FriendResponse>(Api.NotFound, "プレイヤーが見つかりません。");
            if (q == p) return Api.Error<FriendResponse>(Api.InvalidParameter, "自分はフォローできません。");
            if (status == "1" ? !p.Follows.Add(q) : !p.Follows.Remove(q))
                return Api.Error<FriendResponse>(Api.InvalidParameter, status == "1" ? "すでにフォローしています。" : "フォローしていません。");
            return new FriendResponse { Friends = Friends(p) };
        }
    }
}
