/*
 * Plays whole runs through the Game harness. Game.Fresh starts over from the strings it is given,
 * Game.Rolled makes a roll from a difficulty and a route, writes it into the save and returns it,
 * and Game.Do feeds in scripted steps such as clicks, keys, regions, levels and waits. The checks
 * then read the shared state the plug-in leaves behind: Roll.Current, StatManager.saveData, the
 * text from Game.Screen, the active scene and the history file. Some tests change static config
 * such as Plugin.RestartOnSkip part way through, so the order of steps within a test matters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace WheelOfJalnovia.Tests
{
    // The start, and what the plug-in does with a roll from the next start and through its runs.
    public class RunTests
    {
        static StatManager.SaveData Save => StatManager.saveData;

        /// <summary>
        /// Reads the history file again on every call, so each check sees what the plug-in last
        /// wrote to disk.
        /// </summary>
        static List<RunRecord> History() => JsonConvert.DeserializeObject<List<RunRecord>>(File.ReadAllText(WheelOfJalnovia.History.FilePath));

        [Fact]
        public void LoadBindsTheConfigReadsTheWheelsAndPatchesTheGame()
        {
            Game.Fresh();
            string cfg = File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "obrotor.whiteknuckle.wheelofwuck.cfg"));
            // A fresh start writes the default keys and HUD scale into the config file.
            Assert.Contains("HudKey = F8", cfg);
            Assert.Contains("HudScale = 0.75", cfg);
            Assert.Contains("ChimneyGoKey = F6", cfg);
            Assert.Equal(new[] { "difficulty", "route", "bindingcount", "bindings", "trinket" }, WheelSet.Current.wheels.Select(w => w.id));
            // Counts only the methods whose patch info lists this plug-in's id as an owner, so
            // patches made under other Harmony ids do not change the count of 11.
            Assert.Equal(11, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("obrotor.whiteknuckle.wheelofwuck")));
            Assert.NotNull(RunHud.Instance);
        }

        [Fact]
        public void NextStartPutsTheMenuBackOnceUnlessItChanged()
        {
            Game.Fresh();
            Save.SetSetting("Campaign", "ironknuckle", true);
            // a second roll keeps the setup from before the first
            Game.Rolled("Hardmode", "Ladder");
            Game.Rolled("Hardmode", "Ladder");
            // The save holds the rolled hardmode, and ironknuckle is no longer among the settings.
            Assert.Equal(new[] { "hardmode" }, Save.GetGameMode("Campaign").activeSettings);

            // Clearing didRevert lets the next LoadStats act as a new start. The setup from before
            // the rolls (ironknuckle, no trinkets) comes back, and the roll itself is kept.
            RunSetup.didRevert = false;
            Roll.Load();
            StatManager.instance.LoadStats();
            Assert.Equal(new[] { "ironknuckle" }, Save.GetGameMode("Campaign").activeSettings);
            Assert.Empty(Save.GetGamemodeTrinkets("Campaign"));
            Assert.NotNull(Roll.Current);

            Game.Rolled("Hardmode", "Ladder");
            // This time the save is changed by hand after the roll, so the next start leaves it as
            // the player left it: no settings, with the rolled Rope still on.
            Save.SetSetting("Campaign", "hardmode", false);
            StatManager.instance.SaveStats(true);
            RunSetup.didRevert = false;
            StatManager.instance.LoadStats();
            Assert.Empty(Save.GetGameMode("Campaign").activeSettings);
            Assert.Equal(new[] { "Trinket_Rope" }, Save.GetGamemodeTrinkets("Campaign"));
        }

        [Fact]
        public void OnlyARunWithTheRolledSetupIsTheRolls()
        {
            Game.Fresh();
            Game.Rolled("Hardmode", "Ladder");
            Game.Do("click PLAY", "gamemode Ladder");
            // A Ladder run started with the rolled setup counts as the roll's, and quitting then
            // continuing keeps it in play with ladder visited.
            Assert.True(Roll.Current.inPlay);
            Game.Do("quit", "continue");
            Assert.True(Roll.Current.inPlay);
            Assert.Equal(new[] { "ladder" }, Roll.Current.visited);
            // Clicking Hardmode in the menu before PLAY starts a run that does not match the roll,
            // so the roll is out of play and the HUD is gone.
            Game.Do("quit", "click Hardmode", "click PLAY");
            Assert.False(Roll.Current.inPlay);
            Assert.DoesNotContain("WheelOfJalnovia_Hud", Game.Screen());
        }

        [Fact]
        public void PlayLoadsTheChimneyFirst()
        {
            Game.Fresh("ACH_CHIMNEY", "unlockedsink");
            Game.Rolled("Hardmode", "Chimney and Sink");
            // With the Chimney unlocked, a route through the Chimney and the Sink copies the
            // rolled hardmode into the Chimney gamemode's save as well.
            Assert.Equal(new[] { "hardmode" }, Save.GetGameMode("Chimney").activeSettings);
            Game.Do("click PLAY");
            Assert.Equal("Game-Chimney", SceneManager.GetActiveScene().name);
            Assert.True(Roll.Current.inPlay);
        }

        [Fact]
        public void HudShowsTheRollInItsCornerAndHides()
        {
            Game.Fresh();
            Game.Rolled("Hardmode", "Ladder");
            Game.Do("click PLAY");
            string screen = Game.Screen();
            // The HUD starts in its default corner and at its default scale of 0.75, and sorts
            // above other canvases with order 100.
            Assert.Contains("WheelOfJalnovia_Hud (order 100) corner TopRight, scale 0.75", screen);
            Assert.Contains("Difficulty: Hardmode", screen);
            Assert.Contains("Path: Ladder", screen);
            Game.Do("key F8");
            Assert.DoesNotContain("WheelOfJalnovia_Hud", Game.Screen());
            // Pressing F8 again and then pausing still shows no HUD.
            Game.Do("key F8", "pause");
            Assert.DoesNotContain("WheelOfJalnovia_Hud", Game.Screen());
            // The new corner and scale are set before the next pause and can be read on the panel
            // after it.
            Plugin.HudPosition.Value = HudCorner.BottomLeft;
            Plugin.HudScale.Value = 0.5f;
            Game.Do("pause");
            // The panel is the HUD canvas's first child. BottomLeft pins its anchorMin to (0, 0).
            RectTransform panel = (RectTransform)Object.FindObjectsOfType<Canvas>().First(c => c.name == "WheelOfJalnovia_Hud").transform.GetChild(0);
            Assert.Equal(Vector2.zero, panel.anchorMin);
            Assert.Equal(0.5f, panel.localScale.x);
        }

        [Fact]
        public void RegionsBranchesAndTheLadderGamemodeMarkTheRoute()
        {
            Game.Fresh("hasvisited-deadmans-handle");
            // With restarts on skip turned off, the run goes through sink, a Hot Zone branch, the
            // Silos rotten-duct subregion and the Ladder gamemode. Duct is recorded as skipped,
            // all four places count as visited, and every one except duct is off route.
            Plugin.RestartOnSkip.Value = false;
            Game.Rolled("Normal", "Duct");
            Game.Do("click PLAY", "title Habitation | Service Shaft", "region sink", "branch Nest_HotZone_A", "region Silos", "subregion rotten-duct", "gamemode Ladder");
            Assert.Equal(new[] { "duct" }, Roll.Current.skipped);
            Assert.Equal(new[] { "sink", "hotzone", "duct", "ladder" }, Roll.Current.visited);
            Assert.Equal(new[] { "sink", "hotzone", "ladder" }, Roll.Current.offRoute);
            Assert.Contains("Off route: Sink, Hot Zone, Ladder", Game.Screen());
        }

        [Fact]
        public void PassingARouteByKillsThePlayerUnlessRevivedOrTurnedOff()
        {
            Game.Fresh("unlockedsink");
            Game.Rolled("Normal", "Sink");
            Game.Do("click PLAY", "revive", "region Deep Storage", "wait 1");
            // Entering Deep Storage without having reached the Sink raises the warning. Reaching
            // Silos before the wait runs out keeps the player in the game and records no skip.
            Assert.Contains("YOU SKIPPED THE SINK.", Game.Screen());
            Game.Do("region Silos", "wait 6");
            Assert.True(CL_GameManager.IsInGame());
            Assert.Empty(Roll.Current.skipped);

            Game.Do("subregion Deep Storage", "wait 6");
            // Deep Storage reached as a subregion ends the run once the wait is over, and the
            // history records it as a loss.
            Assert.False(CL_GameManager.IsInGame());
            Assert.False(History().Single().won);

            Plugin.RestartOnSkip.Value = false;
            // With RestartOnSkip off, the same pass only adds sink to skipped, and the run goes
            // on.
            Game.Do("restart", "subregion Deep Storage", "wait 6");
            Assert.True(CL_GameManager.IsInGame());
            Assert.Equal(new[] { "sink" }, Roll.Current.skipped);
        }

        [Fact]
        public void DeltaLabsWithoutTheLadderRestartTheRun()
        {
            Game.Fresh();
            Game.Rolled("Normal", "Ladder");
            Game.Do("click PLAY");
            CL_GameManager first = CL_GameManager.gMan;
            Game.Do("levels M3_Habitation_Lab_02 M3_Habitation_Lab_11 M3_Habitation_Lab_Ending", "wait 0.1");
            // The same game manager instance after Lab_02, Lab_11 and the ending means the run
            // went on.
            Assert.Same(first, CL_GameManager.gMan);
            Game.Do("levels M3_Habitation_Lab_02 M3_Habitation_Lab_04 M3_Habitation_Lab_Ending", "wait 0.1");
            // After Lab_02, Lab_04 and the ending a new manager is in place while still in game,
            // which is how the restart shows up.
            Assert.NotSame(first, CL_GameManager.gMan);
            Assert.True(CL_GameManager.IsInGame());
        }

        [Fact]
        public void ChimneyLoopEndsItsLegAndAsksToStay()
        {
            Game.Fresh("ACH_CHIMNEY");
            Roll roll = Game.Rolled("Normal", "The Long Way");
            Game.Do("click PLAY", "region chimney", "level MX_Chimney_LoopRoom_A", "wait 1");
            // Reaching the Chimney loop room ends the first leg and shows the prompt, without
            // marking the Chimney as off route.
            Assert.Equal(1, roll.leg);
            Assert.Contains("ONE LOOP OF THE CHIMNEY DONE.", Game.Screen());
            Assert.Empty(roll.offRoute);
            // After F3 the run goes on: a second loop neither moves the leg nor takes the player
            // out of the game.
            Game.Do("key F3", "wait 1", "level MX_Chimney_Climb", "level MX_Chimney_LoopRoom_A", "wait 1");
            Assert.Equal(1, roll.leg);
            Assert.True(CL_GameManager.IsInGame());

            // another Chimney run of the roll asks again without moving past the Ladder's run
            Game.Do("key F6", "wait 2", "click MAIN MENU", "click PLAY", "region chimney", "level MX_Chimney_LoopRoom_A", "wait 1");
            Assert.Equal(1, roll.leg);
            Assert.Contains("ONE LOOP OF THE CHIMNEY DONE.", Game.Screen());
            Assert.DoesNotContain("Off route", Game.Screen());
        }

        [Fact]
        public void RestartAfterTheChimneyGoesToTheRollsGamemode()
        {
            Game.Fresh("ACH_CHIMNEY");
            Game.Rolled("Normal", "The Long Way");
            Game.Do("click PLAY", "level MX_Chimney_LoopRoom_A", "wait 1", "key F6", "wait 1");
            // F6 after the Chimney loop leaves the game. A restart then opens the roll's own
            // gamemode, Campaign, with the roll in play and one run in the history.
            Assert.False(CL_GameManager.IsInGame());
            Game.Do("restart");
            Assert.Equal("Game-Campaign", SceneManager.GetActiveScene().name);
            Assert.True(Roll.Current.inPlay);
            Assert.Single(History());
        }

        [Fact]
        public void EveryRunGoesToTheHistoryAndALadderLoopDeathCountsTheLeg()
        {
            Game.Fresh("ACH_CHIMNEY");
            Roll roll = Game.Rolled("Normal", "The Long Way");
            roll.leg = 1;
            Game.Do("click PLAY", "gamemode Ladder", "climb 40", "die");
            // The roll starts at leg 1. A plain death in the Ladder does not move the leg, and the
            // climbed height of 40 is recorded.
            Assert.Equal(1, roll.leg);
            Assert.Equal(40f, History().Single().height);
            // a history cut short by an interrupted write
            File.WriteAllText(WheelOfJalnovia.History.FilePath, "[{\"won\": fal");
            Game.Do("restart", "gamemode Ladder", "level M3_Habitation_LadderWarp_Loop", "die");
            // A death in the Ladder loop level moves the roll to leg 2.
            Assert.Equal(2, roll.leg);
            Game.Do("restart", "branch Nest_HotZone_B", "win");
            List<RunRecord> runs = History();
            // The cut-off file is not kept. The loop death and the later win are the two records,
            // and the win visited only hotzone.
            Assert.Equal(new[] { false, true }, runs.Select(r => r.won));
            Assert.Equal(new[] { "hotzone" }, runs[1].visited);
        }
    }
}
