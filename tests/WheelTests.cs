/*
 * Opens the Wheel from the gamemode menu and drives it with Game.Do clicks, keys and waits, the
 * waits giving spins and closing time to finish before anything is read. Game.Only narrows a wheel
 * to the named entries so that a spin has a known outcome, and Game.Rolled leaves a last roll to
 * fall back on. The checks read the screen text, Roll.Current, the Campaign save, the roll, pick
 * and config files, and the IsOpen flags of WheelUI and WheelSettings.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace WheelOfJalnovia.Tests
{
    // The Wheel in the menu: the button, spinning, LAST ROLL, RESET, CANCEL and the settings.
    public class WheelTests
    {
        static StatManager.SaveData Save => StatManager.saveData;

        [Fact]
        public void OneButtonNextToPlayHoweverOftenThePickerLoads()
        {
            Game.Fresh();
            UI_TrinketPicker picker = Object.FindObjectOfType<UI_TrinketPicker>();
            // Reloading, re-enabling and initializing the picker again must still leave a single
            // Wheel button in the row.
            picker.ReloadTrinkets();
            picker.OnEnable();
            picker.Initialize(GameContent.Find("Campaign"));
            Engine.RunFrame();

            Transform row = picker.playButton.transform.parent;
            Transform[] buttons = row.Cast<Transform>().Where(t => t.name == MenuHook.ButtonName).ToArray();
            Assert.Single(buttons);
            // The button sits directly after PLAY among the row's children.
            Assert.Equal(picker.playButton.transform.GetSiblingIndex() + 1, buttons[0].GetSiblingIndex());
            Assert.Contains("[The Wheel]", Game.Screen());
        }

        [Fact]
        public void SpinningRollsAndDoneWritesTheRollIntoTheSave()
        {
            Game.Fresh();
            // Narrowing every wheel fixes the outcome, apart from the choice between the two
            // bindings.
            Game.Only("difficulty", "Hardmode");
            Game.Only("route", "Ladder");
            Game.Only("bindingcount", "1 binding");
            Game.Only("bindings", "No Shops", "Heavy Pack");
            Game.Only("trinket", "Climbing Rope");
            Game.Do("click The Wheel");
            // the bindings wheel has two entries, so it waits for SPIN
            Assert.Contains("[SPIN]", Game.Screen());
            Game.Do("click SPIN", "wait 8");
            Assert.Contains("THE WHEEL SAYS", Game.Screen());
            // NEXT writes the roll: the ladder route, hardmode in the Campaign save, the rolled
            // trinkets in the save and the roll file on disk.
            Game.Do("click NEXT", "wait 1");

            Roll roll = Roll.Current;
            Assert.NotNull(roll);
            Assert.Equal(new[] { "ladder" }, roll.route);
            Assert.Equal(new[] { "hardmode" }, Save.GetGameMode("Campaign").activeSettings);
            // one binding + 1 free makes two trinket spins, and the second has nothing left
            Assert.Equal(2, roll.trinkets.Count);
            Assert.Equal(roll.trinkets, Save.GetGamemodeTrinkets("Campaign"));
            Assert.True(File.Exists(Roll.FilePath));
            Assert.Contains("[DONE]", Game.Screen());
            // DONE then closes the wheel after a short wait.
            Game.Do("click DONE", "wait 0.5");
            Assert.False(WheelUI.IsOpen);
        }

        [Fact]
        public void LastRollIsPreviewedAndAppliedAgain()
        {
            Game.Fresh();
            Game.Rolled("Hardmode", "Ladder");
            Game.Only("difficulty", "Hardmode", "Normal");
            // Turning hardmode off in the save makes a change that LAST ROLL has to undo.
            Save.SetSetting("Campaign", "hardmode", false);
            Game.Do("click The Wheel");
            // the wheels after the one being spun show the last roll until the first spin
            Assert.Contains("Route: Ladder", Game.Screen());
            Game.Do("click LAST ROLL");
            // LAST ROLL puts the rolled hardmode back and keeps the ladder route.
            Assert.Contains("hardmode", Save.GetGameMode("Campaign").activeSettings);
            Assert.Equal(new[] { "ladder" }, Roll.Current.route);
        }

        [Fact]
        public void ResetThrowsThePassAwayAndSpinsFromTheTop()
        {
            Game.Fresh();
            Game.Only("difficulty", "Hardmode", "Normal");
            // RESET after a spin clears both the wins and the current roll, and goes back to SPIN
            // with neither difficulty shown.
            Game.Do("click The Wheel", "click SPIN", "wait 8", "click RESET", "wait 1");
            string screen = Game.Screen();
            Assert.Contains("[SPIN]", screen);
            Assert.DoesNotContain("Difficulty: Hardmode", screen);
            Assert.DoesNotContain("Difficulty: Normal", screen);
            Assert.Empty(WheelLogic.wins);
            Assert.Null(Roll.Current);

            // a RESET once everything is picked doesn't preview the pass it threw away
            Game.Only("route", "Ladder");
            Game.Only("bindingcount", "No bindings");
            Game.Only("trinket", "Climbing Rope");
            // CANCEL closes the wheel opened above, so the second pass starts from a fresh open
            // and gets through every wheel before RESET.
            Game.Do("click CANCEL", "click The Wheel", "click SPIN", "wait 8", "click NEXT", "wait 1", "click RESET", "wait 1");
            Assert.Contains("[SPIN]", Game.Screen());
            Assert.DoesNotContain("Route: Ladder", Game.Screen());
        }

        [Fact]
        public void CancelAndEscapeLeaveEverythingAsItWas()
        {
            Game.Fresh();
            // CANCEL and Escape both close the wheel without leaving a roll, a roll file or any
            // Campaign setting behind.
            Game.Do("click The Wheel", "click CANCEL", "wait 0.5");
            Assert.False(WheelUI.IsOpen);
            Game.Do("click The Wheel", "key Escape", "wait 0.5");
            Assert.False(WheelUI.IsOpen);
            // the menu's own back key stayed off while the wheel was open
            Assert.True(UI_GamemodeScreen.instance.gameObject.activeInHierarchy);
            // Only once the wheel is shut does Escape reach the gamemode screen and close it.
            Game.Do("key Escape");
            Assert.False(UI_GamemodeScreen.instance.gameObject.activeInHierarchy);
            Assert.Null(Roll.Current);
            Assert.False(File.Exists(Roll.FilePath));
            Assert.Empty(Save.GetGameMode("Campaign").activeSettings);
        }

        [Fact]
        public void SettingsTickEntriesKeepOneOnAndGoBackToDefaults()
        {
            Game.Fresh();
            Game.Do("click The Wheel", "click SETTINGS");
            // The settings list marks entries that are still locked.
            Assert.Contains("[x] Sink locked (locked)", Game.Screen());
            // Clicking Normal unticks it and writes the pick to the picks file.
            Game.Do("click Normal");
            Assert.False(WheelPicks.IsEnabled(Game.Wheel("difficulty"), Game.Wheel("difficulty").entries[0]));
            Assert.Contains("Normal", File.ReadAllText(WheelPicks.FilePath));
            // back at its default, the pick is dropped
            Game.Do("click Normal");
            Assert.DoesNotContain("difficulty", File.ReadAllText(WheelPicks.FilePath));

            // Turning off all three count entries is refused at the last one, which stays ticked,
            // and the message says why.
            Game.Do("click 1 binding", "click 2 bindings", "click No bindings");
            Assert.Contains("At least one entry has to stay on for Bindings.", Game.Screen());
            Assert.Contains("[x] No bindings", Game.Screen());

            // The trinket line is the TrinketPerBinding config value, and clicking it saves the
            // value to the config file.
            Game.Do("click 1 trinket per binding + 1 free");
            Assert.False(Plugin.TrinketPerBinding.Value);
            Assert.Contains("TrinketPerBinding = false", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "obrotor.whiteknuckle.wheelofwuck.cfg")));

            // DEFAULTS clears every pick and turns TrinketPerBinding back on, and DONE then closes
            // the settings.
            Game.Do("click DEFAULTS");
            Assert.Empty(WheelPicks.Current.enabled);
            Assert.True(Plugin.TrinketPerBinding.Value);
            Assert.Contains("[x] Normal", Game.Screen());
            Game.Do("click DONE", "wait 0.6");
            Assert.False(WheelSettings.IsOpen);
        }
    }
}
