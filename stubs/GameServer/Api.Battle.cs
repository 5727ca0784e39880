// Stand-in for the game server's battle API: creating a battle against the CPU (or, by player id, another player), its commands, closing it, and the lesson result.
using System;
using Battle;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    internal static partial class Api
    {
        static partial void MapBattle(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/battle/create/{type:int}/{target}/{eventId?}", (HttpContext c, int type, string target) =>
                Session(c, store, p => c.Request.Query["mode"] == "pid" ? store.CreatePvp(p, (BattleType)type, target)
                    : store.StartBattle(p, (BattleType)type, int.TryParse(target, out var t) ? t : 0)));
            api.MapGet("/battle/close/{id}", (HttpContext c, string id) => Session(c, store, p => store.Battle(p, id)));
            api.MapGet("/battles/{id}", (HttpContext c, string id) => Session(c, store, p => store.Battle(p, id)));
            // A refresh answers every log so far, the other commands the logs they made.
            api.MapGet("/battle/{id}", (HttpContext c, string id) => Session(c, store, p => c.Request.Query["command"] == "refresh"
                ? store.Battle(p, id) : store.Battle(p, id, b => Command(b, p, c.Request.Query))));
            api.MapGet("/lesson/result/{id:int}", (HttpContext c, int id) => Session(c, store, p => store.LessonResult(p, id)));
        }

        /// <summary>Runs a battle command of the player; its error, or null when it was done.</summary>
        private static ResponseBase Command(Store.Board b, Player p, IQueryCollection q)
        {
            int Arg(string key) => int.TryParse(q[key], out var v) ? v : 0;
            if (!Enum.TryParse<BattleApiCommand>(q["command"], true, out var command))
                return Error<DefaultResponse>(InvalidParameter, "不正なコマンドです。");
            var self = b.Of(p.UserId);
            if (command == BattleApiCommand.TRY_TIMEOUT)
            {
                if (!b.Over && (DateTime.UtcNow - b.TurnStarted).TotalSeconds >= Store.ThinkingTime) b.End(b.Of(b.TurnUser) == self ? b.Other(self) : self, BattleVictoryReason.Timeout);
                return null;
            }
            var cpuTurn = command == BattleApiCommand.SKIP_CPU;
            if (b.Over || (b.TurnUser == p.UserId) == cpuTurn)
                return Error<DefaultResponse>(Store.ActionError, "今は行動できません。");
            switch (command)
            {
                case BattleApiCommand.SKIP_CPU: return b.CpuTurn();
                case BattleApiCommand.TURN_END: return b.TurnEnd(self);
                case BattleApiCommand.GIVE_UP: b.End(b.Other(self), BattleVictoryReason.GiveUp); return null;
                case BattleApiCommand.PLACE: return b.Place(self, Arg("select_id"), Arg("place"));
                case BattleApiCommand.ATTACK: return b.Attack(self, Arg("attacker_place"), Arg("defender_place"));
                case BattleApiCommand.TRIGGER: return b.Trigger(self, Arg("place"), q.ContainsKey("target_id") ? Arg("target_id") : (long?)null);
                default: return Error<DefaultResponse>(InvalidParameter, "不正なコマンドです。");
            }
        }
    }
}
