/*
 * Checks the rule code through its static entry points. WheelLogic.wins is the shared record of
 * what has been won: Won appends to it as if a wheel had stopped on an entry, and Live, Spins,
 * BuildRoll and RunSetup.Apply read it back. Because that list is static and outlives a test,
 * every test calls Start first, which hands its strings to Game.Fresh and empties the wins. Roll,
 * RunHud.LadderRooms, WheelPicks and Utils are then called directly, without the menu, and their
 * results are compared as plain strings, lists and colours.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace WheelOfJalnovia.Tests
{
    // The rules the jobs rest on: what a wheel offers, what a roll adds up to, how a route is
    // followed and what the save can take.
    public class RuleTests
    {
        static M_Gamemode Campaign => GameContent.Find("Campaign");

        /// <summary>
        /// Returns the texts of the entries WheelLogic.Live keeps on the named wheel under the
        /// given gamemode, in the order Live returns them, so each assertion can compare plain
        /// strings.
        /// </summary>
        static List<string> Live(string wheel, string mode = "Campaign") =>
            WheelLogic.Live(Game.Wheel(wheel), GameContent.Find(mode)).ConvertAll(e => e.text);

        /// <summary>
        /// Looks the wheel up twice and takes its first entry whose text matches exactly, then
        /// records the pair in the same static list the rules read.
        /// </summary>
        static void Won(string wheel, string text) =>
            WheelLogic.wins.Add((Game.Wheel(wheel), Game.Wheel(wheel).entries.Find(e => e.text == text)));

        static void Start(params string[] unlocks)
        {
            Game.Fresh(unlocks);
            WheelLogic.wins.Clear();
        }

        [Fact]
        public void LiveLeavesOutWonUntickedWeightlessAndLockedEntries()
        {
            Start();
            // Competitive ticked on is still locked
            WheelPicks.Set(Game.Wheel("difficulty"), Game.Wheel("difficulty").entries[3], true);
            // Competitive is the fourth entry, so ticking it on shows that a locked entry stays
            // out even when ticked.
            Assert.Equal(new[] { "Normal", "Hardmode", "Iron Knuckle" }, Live("difficulty"));
            // After Hardmode is won and Normal (entry 0) is unticked, Iron Knuckle is the only
            // difficulty still live.
            Won("difficulty", "Hardmode");
            WheelPicks.Set(Game.Wheel("difficulty"), Game.Wheel("difficulty").entries[0], false);
            Assert.Equal(new[] { "Iron Knuckle" }, Live("difficulty"));
            // These difficulty picks leave the route wheel as it was: Campaign, Ladder and Hot
            // Zone.
            Assert.Equal(new[] { "Campaign", "Ladder", "Hot Zone" }, Live("route"));

            // Entry a is dropped only because of its weight of 0; b sets no weight, and it stays.
            WheelDef weights = new WheelDef { id = "w", entries = { new EntryDef { text = "a", weight = 0 }, new EntryDef { text = "b" } } };
            Assert.Equal(new[] { "b" }, WheelLogic.Live(weights, Campaign).ConvertAll(e => e.text));
        }

        [Fact]
        public void TheGamemodeDecidesWhatIsOffered()
        {
            Start();
            M_Gamemode endless = GameContent.Find("Endless");
            // Endless does not offer the route wheel at all, and it does not offer the third
            // difficulty entry, which leaves Normal and Hardmode once the locked Competitive is
            // also out.
            Assert.False(WheelLogic.Offered(Game.Wheel("route"), endless));
            Assert.False(WheelLogic.Offered(Game.Wheel("difficulty").entries[2], endless));
            Assert.Equal(new[] { "Normal", "Hardmode" }, Live("difficulty", "Endless"));
        }

        [Fact]
        public void IronKnuckleKeepsShortcutsAndTrinketsOff()
        {
            // With the sink unlocked and Iron Knuckle won, only Campaign and Hot Zone stay on the
            // route wheel, two bindings stay, and no trinket is live.
            Start("unlockedsink");
            Won("difficulty", "Iron Knuckle");
            Assert.Equal(new[] { "Campaign", "Hot Zone" }, Live("route"));
            Assert.Equal(new[] { "Heavy Pack", "Darkness" }, Live("bindings"));
            Assert.Empty(Live("trinket"));
        }

        [Fact]
        public void TrinketsFollowTheRolledSettingsAndTheBudget()
        {
            Start();
            Won("difficulty", "Hardmode");
            // Which trinkets are live depends on the wins so far: Hardmode alone allows Climbing
            // Rope, and adding the Heavy Pack binding also allows Pitons.
            Assert.Equal(new[] { "Climbing Rope" }, Live("trinket"));
            Won("bindings", "Heavy Pack");
            Assert.Equal(new[] { "Climbing Rope", "Pitons" }, Live("trinket"));
            // the last win that mentions a setting decides it
            Won("difficulty", "Normal");
            // The later Normal win brings in Rock Hammer, the trinket that Apply refuses further
            // down while hardmode is on.
            Assert.Equal(new[] { "Climbing Rope", "Pitons", "Rock Hammer" }, Live("trinket"));
        }

        [Fact]
        public void SpinsComeFromAnotherWheelsCountsAndTheBindingsWon()
        {
            Start();
            Won("bindingcount", "2 bindings");
            // The bindings wheel spins as many times as the bindingcount win says, here 2.
            Assert.Equal(2, WheelLogic.Spins(Game.Wheel("bindings")));
            Won("bindings", "No Shops");
            Won("bindings", "Heavy Pack");
            // With TrinketPerBinding on, the trinket wheel spins once for each binding won plus
            // one: 2 + 1 = 3. With it off, it spins once.
            Assert.Equal(3, WheelLogic.Spins(Game.Wheel("trinket")));
            Plugin.TrinketPerBinding.Value = false;
            Assert.Equal(1, WheelLogic.Spins(Game.Wheel("trinket")));
        }

        [Fact]
        public void BuildRollAddsTheWinsUpInClimbOrderAndRuns()
        {
            Start();
            Won("difficulty", "Hardmode");
            Won("difficulty", "Normal");
            Won("route", "Hot Zone");
            Won("route", "The Long Way");
            // BuildRoll gets an empty result list, so the roll it returns comes from the wins
            // recorded above.
            Roll roll = WheelLogic.BuildRoll(new List<WheelResult>());
            // For the same setting the later win counts, so Hardmode followed by Normal leaves
            // hardmode false.
            Assert.False(roll.settings["hardmode"]);
            // Hot Zone and The Long Way together give chimney, ladder and hotzone, listed in climb
            // order rather than in the order they were won.
            Assert.Equal(new[] { "chimney", "ladder", "hotzone" }, roll.route);
            Assert.Equal(new[] { "The long way takes three runs.", "3 runs: Chimney, then Ladder, then Hot Zone." }, roll.notes);
        }

        [Fact]
        public void LegsSplitOffTheChimneyAndTheHotZone()
        {
            Start();
            Roll roll = new Roll { route = { "sink", "ladder" } };
            // A route with no chimney or hot zone plans no legs: Route falls back to the whole
            // route, and NextLeg reports that there is nothing to move on to.
            roll.PlanLegs();
            Assert.Empty(roll.legs);
            Assert.Equal(roll.route, roll.Route);
            Assert.False(roll.NextLeg());

            roll.route = new List<string> { "chimney", "sink" };
            roll.PlanLegs();
            // Chimney then sink splits into two legs of one stop each. LegDone is already true on
            // the first leg, and NextLeg moves on once and then reports that there are no more.
            Assert.Equal(new List<List<string>> { new() { "chimney" }, new() { "sink" } }, roll.legs);
            Assert.True(roll.LegDone());
            Assert.True(roll.NextLeg());
            Assert.False(roll.NextLeg());

            roll.route = new List<string> { "ladder", "hotzone" };
            roll.PlanLegs();
            // Ladder then hotzone also splits into two legs, but here LegDone is false on the
            // first leg.
            Assert.Equal(new List<List<string>> { new() { "ladder" }, new() { "hotzone" } }, roll.legs);
            Assert.False(roll.LegDone());
        }

        [Fact]
        public void VisitsAndSkipPointsFollowTheRoute()
        {
            Start();
            Roll roll = new Roll { route = { "duct", "hotzone" } };
            // Visit returns true only the first time a place is seen. A place that is not on a set
            // route goes into offRoute.
            Assert.True(roll.Visit("infested"));
            Assert.False(roll.Visit("infested"));
            Assert.Equal(new[] { "infested" }, roll.offRoute);
            Roll campaign = new Roll();
            // A roll with no route never marks a place as off route.
            Assert.True(campaign.Visit("infested"));
            Assert.Empty(campaign.offRoute);
            // Arrive turns a place name into the route keys it reaches: the shaft level gives
            // duct, the Service Shaft title gives none, and Infested gives hotzone.
            Assert.Equal(new[] { "duct" }, roll.Arrive("m3_habitation_shaft_04"));
            Assert.Empty(roll.Arrive("title:Service Shaft"));
            Assert.Equal(new[] { "hotzone" }, roll.Arrive("Infested"));

            // RouteKey gives the Ladder gamemode precedence over the place, and in Campaign sink
            // over the rotten-duct subregion. Silos with rotten-duct gives duct.
            Assert.Equal("ladder", Roll.RouteKey("sink", "rotten-duct", "Ladder"));
            Assert.Equal("sink", Roll.RouteKey("sink", "rotten-duct", "Campaign"));
            Assert.Equal("duct", Roll.RouteKey("Silos", "rotten-duct", "Campaign"));
        }

        [Fact]
        public void TheSaveMatchesTheRollAndTheChimneyItsOwnSettings()
        {
            Start();
            StatManager.saveData.SetupGamemode("Chimney");
            StatManager.saveData.SetSetting("Chimney", "hardmode", true);
            Roll roll = new Roll { gamemode = "Campaign", route = { "chimney" }, chimneySettings = { "hardmode" } };
            // The Chimney save holds hardmode, the same as chimneySettings, and the fresh Campaign
            // save agrees with the roll's empty settings and trinkets.
            Assert.True(roll.MatchesSave(GameContent.Find("Chimney")));
            Assert.True(roll.MatchesSave(Campaign));
            roll.activeTrinkets.Add("Trinket_Rope");
            // A single active trinket that the save does not have is enough to break the match.
            Assert.False(roll.MatchesSave(Campaign));
        }

        [Fact]
        public void LadderRoomsCountsTheLabsWithTheLadder()
        {
            // Builds a branch whose level tracker holds the given level names in order, and asks
            // LadderRooms about it.
            static int Rooms(params string[] levels)
            {
                WorldLoader.BranchInfo branch = new WorldLoader.BranchInfo();
                branch.levelTracker.AddRange(levels.Select(l => new WorldLoader.LevelInfo(l)));
                return RunHud.LadderRooms(branch);
            }
            // Branches that reach the ending lab give a count (0 and 2 here). A branch without it,
            // or with a null level, gives -1.
            Assert.Equal(0, Rooms("M3_Habitation_Lab_02", "M3_Habitation_Lab_Ending"));
            Assert.Equal(2, Rooms("M3_Habitation_Lab_03", "M3_Habitation_Lab_11", "M3_Habitation_Lab_Ending"));
            Assert.Equal(-1, Rooms("M3_Habitation_Lab_03"));
            Assert.Equal(-1, Rooms("M3_Habitation_Lab_03", null, "M3_Habitation_Lab_Ending"));
        }

        [Fact]
        public void ApplyWarnsAboutWhatTheSaveCantTake()
        {
            Start();
            StatManager.saveData.SetupGamemode("Campaign");
            StatManager.saveData.SetSetting("Campaign", "ironknuckle", true);
            Roll roll = new Roll
            {
                settings = { { "hardmode", true }, { "competitive", true }, { "madeup", true } },
                trinkets = { "Trinket_Hammer", "Lantern", "Nope", "Trinket_Pitons" },
                route = { "chimney" },
            };
            // Apply writes what it can into the Campaign save and returns one warning for each
            // thing it leaves out. The warnings come in this order: locked settings, unknown
            // settings, trinkets barred by the settings, locked trinkets, trinkets the gamemode
            // does not offer, the budget, and a locked Chimney.
            List<string> warnings = RunSetup.Apply(roll, Campaign);
            Assert.Equal(new[]
            {
                "Competitive is still locked",
                "Campaign has no setting called madeup.",
                "Rock Hammer can't be used with the chosen settings.",
                "Lantern is still locked.",
                "Nope is not offered in Campaign.",
                "Too expensive! Take off some trinkets before playing the run.",
                "The Chimney is not unlocked yet, so the run stays in the campaign.",
            }, warnings);
            // Only hardmode reaches the save, and Pitons is the only trinket kept. The ironknuckle
            // that was on before is dropped from the save and kept in beforeSettings.
            Assert.Equal(new[] { "hardmode" }, StatManager.saveData.GetGameMode("Campaign").activeSettings);
            Assert.Equal(new[] { "Trinket_Pitons" }, StatManager.saveData.GetGamemodeTrinkets("Campaign"));
            Assert.Equal(new[] { "ironknuckle" }, roll.beforeSettings);

            StatManager.saveData.achievements["ACH_COMPETITIVE"] = true;
            RunSetup.Apply(new Roll { settings = { { "competitive", true }, { "ironknuckle", true } } }, Campaign);
            Assert.Equal(new[] { "hardmode", "ironknuckle" }, StatManager.saveData.GetGameMode("Campaign").activeSettings);
        }

        [Fact]
        public void SavedRollAndPicksReadBack()
        {
            Start();
            new Roll { route = { "ladder", "chimney", "sink" }, legs = { new List<string> { "sink", "chimney" } } }.Save();
            Roll.Load();
            // Load reads the saved roll back into Roll.Current with its route in climb order
            // (chimney, sink, ladder) and its planned legs as they were written.
            Assert.Equal(new[] { "chimney", "sink", "ladder" }, Roll.Current.route);
            Assert.Equal(new[] { "chimney", "sink" }, Roll.Current.legs[0]);

            File.WriteAllText(WheelPicks.FilePath, "{ not json");
            WheelPicks.Current.enabled["difficulty"] = new Dictionary<string, bool>();
            // A picks file that is not valid JSON loads as empty picks, so the entry added just
            // before is gone too.
            WheelPicks.Load();
            Assert.Empty(WheelPicks.Current.enabled);
        }

        [Fact]
        public void NamesAndColoursCompareAsTheFilesWriteThem()
        {
            // Same ignores a leading space and letter case. It treats two nulls as equal, but null
            // and an empty string as different.
            Assert.True(Utils.Same(" Chimney", "chimney"));
            Assert.True(Utils.Same(null, null));
            Assert.False(Utils.Same(null, ""));
            // Hex gives magenta for a name rather than a hex code, and expands the three-digit
            // #F00 to full red.
            Assert.Equal(Color.magenta, Utils.Hex("orange"));
            Assert.Equal(new Color(1f, 0f, 0f, 1f), Utils.Hex("#F00"));
        }
    }
}
