/*
 * Builds PlayMaker state machines in code from the game's own actions and runs them in the engine,
 * then checks what each action left behind: variables, PlayerPrefs, sounds played and animator
 * state. State adds a state with its actions and, when given a next name, a FINISHED transition to
 * it, so a chain of states runs in order as each finishes. Static flags on L2DSelectAndPlay are
 * set before the run and shop mode is reset in finally, because statics outlive a test.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Sound;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>PlayMaker loads these actions from prefabs that are not here; the tests play the host's part.</summary>
    public class PlayMakerTests
    {
        private static FsmState State(PlayMakerFSM fsm, string name, string next, params FsmStateAction[] actions)
        {
            var state = new FsmState(name, actions);
            // A null next leaves no FINISHED transition, so the machine stays in that state unless
            // events are added, as the Shop branch does.
            if (next != null) state.Transitions.Add(new FsmTransition("FINISHED", next));
            fsm.Fsm.States.Add(state);
            return state;
        }

        [Fact]
        public void AnFsmRunsTheGamesActionsInTurn()
        {
            Game.Boot("Title");
            var go = new GameObject("L2DTarget");
            var animator = go.AddComponent<Animator>();
            var click = new GameObject("Click").AddComponent<uGUIClickSender>();
            click.isActive = true;
            var fsm = go.AddComponent<PlayMakerFSM>();
            // Actions with no cue name of their own read CUENAME, which SetString fills, so v02
            // and v03 are heard under Sheet.
            var cue = new FsmString("CUENAME");
            fsm.Fsm.Variables.StringVariables = new[] { cue };
            FsmBool newDay = new FsmBool("newDay");
            FsmInt shop = new FsmInt("shop"), roll = new FsmInt("roll"), slot = new FsmInt("slot");
            // With shop mode on, the Shop state takes SHOP to ShopSet, which stores 7 in shop.
            L2DSelectAndPlay.isShopMode = true;
            L2DSelectAndPlay.ShopSayNumber = 7;
            try
            {
                State(fsm, "Start", "Voice", new LastLoginCheck { isNewDay = newDay }, new SetString { stringVariable = cue, stringValue = "Sheet" },
                    new PlayBGM { BGMType = "BGM_03", isLoop = true }, new PlaySE { SEName = "SE_01" });
                State(fsm, "Voice", "Lip", new PlayCRISound { CueName = "ADV_01", VoiceType = "v01", soundWait = true });
                State(fsm, "Lip", "L2D", new PlayLipSyncSound { VoiceType = "v02" });
                // Value 1 picks the second entries: the motion ends on Wave, and the lip queue
                // plays v03 under the sheet, then v04 under the cue named before its slash.
                State(fsm, "L2D", "Shop", new L2DSelectAndPlay
                {
                    gameObject = new FsmOwnerDefault(), Value = 1, transitionDuration = 0.2f,
                    Motion = new FsmString[] { "", "Idle,0.5,Wave" }, LipQue = new FsmString[] { "", "v03,0.5,Other/v04" },
                });
                var branch = State(fsm, "Shop", null, new ShopModeCheck { isTrue = new FsmEvent("SHOP"), isFalse = new FsmEvent("NORMAL") });
                branch.Transitions.Add(new FsmTransition("SHOP", "ShopSet"));
                branch.Transitions.Add(new FsmTransition("NORMAL", "Roll"));
                State(fsm, "ShopSet", "Roll", new ShopSelectSet { intVariable = shop });
                State(fsm, "Roll", "Wait", new RandomIntNotSameValue { min = 3, max = 4, inclusiveMax = true, storeResult = roll },
                    new TimeSwitch { TimeField = new FsmInt[] { 0, 2400 }, Result = slot });
                State(fsm, "Wait", "Battle", new uGUIClickReciver());
                State(fsm, "Battle", null, new PlayVoice { CueName = "battle", VoiceType = "bv01" });

                Game.Until(() => fsm.ActiveStateName == "Wait");
                Assert.True(newDay.Value);
                Assert.True(PlayerPrefs.GetInt("home_last_login") > 19010101);
                Assert.Equal("BuiltIn/BGM_03", SoundDevice.Playing["BGM"]);
                Assert.Equal("BuiltIn/SE_01", SoundDevice.Playing["SE"]);
                Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
                Assert.True(L2DSelectAndPlay.sayEnd);
                Assert.Equal(7, shop.Value);
                Assert.InRange(roll.Value, 3, 4);
                Assert.Equal(1, slot.Value);
                // A second of engine time does not leave Wait; only the click moves it on.
                Engine.RunFor(1f);
                Assert.Equal("Wait", fsm.ActiveStateName);
                click.OnPointerClick(null);
                Game.Until(() => fsm.ActiveStateName == "Battle");
                // The click is consumed, so isClick is reset to false.
                Assert.False(click.isClick);
                var voices = SoundDevice.History.FindAll(h => h.StartsWith("Voice:"));
                Assert.Equal(new[] { "Voice:ADV_01/v01", "Voice:Sheet/v02", "Voice:Sheet/v03", "Voice:Other/v04", "Voice:battle/bv01" }, voices.GetRange(voices.Count - 5, 5));
            }
            finally { L2DSelectAndPlay.isShopMode = false; }
        }

        /// <summary>At 02:xx local time the game's day is still yesterday; TimeSwitch reads the clock as it is.</summary>
        [Fact]
        public void TheLoginDayStartsAtFourAndTimeSwitchTakesTheFirstLaterTime()
        {
            Game.Boot("Title");
            // Finds the offset that makes the local hour 2: at 20 UTC, (2 - 20) % 24 is -18,
            // adding 24 and taking % 24 gives 6, so the zone is Etc/GMT-6. Offsets above 14 are
            // moved down by 24, and Etc names invert the sign.
            var offset = ((2 - DateTime.UtcNow.Hour) % 24 + 24) % 24;
            if (offset > 14) offset -= 24;
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", offset >= 0 ? "Etc/GMT-" + offset : "Etc/GMT+" + -offset);
            // Clearing the cache makes DateTime.Now pick up the new TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var yesterday = DateTime.Now.AddDays(-1);
                // Built as year times 10000, plus month times 100, plus day, the same integer form
                // that home_last_login holds.
                var day = yesterday.Year * 10000 + yesterday.Month * 100 + yesterday.Day;
                PlayerPrefs.SetInt("home_last_login", day);
                var fsm = new GameObject("FSM").AddComponent<PlayMakerFSM>();
                FsmBool newDay = new FsmBool("newDay") { Value = true };
                var slot = new FsmInt("slot");
                State(fsm, "Check", null, new LastLoginCheck { isNewDay = newDay }, new TimeSwitch { TimeField = new FsmInt[] { 100, 400, 2300 }, Result = slot });
                // Two frames let the state's actions run.
                Engine.RunFrames(2);
                Assert.Equal(2, DateTime.Now.Hour);
                // At 02:xx the game's day is still yesterday, so the stored value counts as today:
                // newDay becomes false and the preference is left as it was.
                Assert.False(newDay.Value);
                Assert.Equal(day, PlayerPrefs.GetInt("home_last_login"));
                // 02xx is later than 100 but earlier than 400, so the first later time is index 1.
                Assert.Equal(1, slot.Value);
            }
            finally
            {
                // The original TZ is restored and the cache cleared again, so later tests see the
                // machine's own zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
