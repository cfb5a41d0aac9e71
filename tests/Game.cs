using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WheelOfJalnovia.Tests
{
    // The plug-in and the game, started once as the example host starts them, and put back to a new
    // save with no roll and no picks before each test; the player's commands go through the host.
    public static class Game
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "wheel-tests-" + Environment.ProcessId);
        static bool started;

        public static void Fresh(params string[] unlocks)
        {
            if (!started)
            {
                started = true;
                Program.Start(Dir);
            }
            foreach (string file in new[] { Roll.FilePath, WheelPicks.FilePath, History.FilePath })
            {
                File.Delete(file);
            }
            Roll.Current = null;
            WheelPicks.Current = new WheelPicks();
            RunSetup.didRevert = true;
            Plugin.TrinketPerBinding.Value = true;
            Plugin.ShowHud.Value = true;
            Plugin.RestartOnSkip.Value = true;
            Plugin.HudPosition.Value = HudCorner.TopRight;
            Plugin.HudScale.Value = 0.75f;
            StatManager.saveData = StatManager.SaveData.New();
            foreach (string unlock in unlocks)
            {
                (unlock.StartsWith("ACH_") ? StatManager.saveData.achievements : StatManager.saveData.flags)[unlock] = true;
            }
            // lets a kill or a notice of the test before run out
            Engine.RunSeconds(6f);
            GameStart.LoadMenu(GameContent.Find("Campaign"));
            Engine.RunFrame();
        }

        public static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Run(line);
            }
        }

        // what the screen command prints
        public static string Screen()
        {
            TextWriter console = Console.Out;
            StringWriter shown = new StringWriter();
            Console.SetOut(shown);
            View.Print();
            Console.SetOut(console);
            return shown.ToString();
        }

        public static WheelDef Wheel(string id) => WheelSet.Current.wheels.Find(w => w.id == id);

        // leaves only these entries on the wheel
        public static void Only(string id, params string[] texts)
        {
            foreach (EntryDef entry in Wheel(id).entries)
            {
                WheelPicks.Set(Wheel(id), entry, texts.Contains(entry.text));
            }
        }

        // a roll in which every wheel decides itself, applied with DONE
        public static Roll Rolled(string difficulty, string route, string trinket = "Climbing Rope")
        {
            Only("difficulty", difficulty);
            Only("route", route);
            Only("bindingcount", "No bindings");
            Only("trinket", trinket);
            Do("click The Wheel", "click DONE", "wait 0.5");
            return Roll.Current;
        }
    }
}
