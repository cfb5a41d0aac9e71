using HarmonyLib;

namespace WheelOfJalnovia
{
    // works out whether the run that is starting came out of the roll
    [HarmonyPatch(typeof(CL_GameManager), "Awake")]
    internal class Patch_GameManager_Awake
    {
        public static void Postfix()
        {
            Roll roll = Roll.Current;
            if (roll == null)
            {
                return;
            }

            // a continued session save leaves inPlay and the progress as they were saved, so the
            // restored run keeps what it had already ticked off
            if (CL_SaveManager.loadSessionSaveOnLoad)
            {
                return;
            }

            M_Gamemode mode = CL_GameManager.GetBaseGamemode();
            if (mode == null)
            {
                return;
            }

            // both the gamemode and the save's exact settings and trinkets have to match the roll
            roll.inPlay = roll.AppliesTo(mode) && roll.MatchesSave(mode);

            // this run is a fresh one, so what it does from here on is what counts
            roll.ResetProgress();

            Plugin.Logger.LogInfo(roll.inPlay ? "the run uses the roll" : "the run doesn't match the roll, the wheel stays quiet");
        }
    }

    [HarmonyPatch(typeof(M_Gamemode), "Finish")]
    internal class Patch_Gamemode_Finish
    {
        // fires when a run ends, successfully or not.
        // only counts runs that came out of the roll, and only for a gamemode the roll applies to
        private static void Postfix(M_Gamemode __instance, float time, bool hasFinished)
        {
            Roll roll = Roll.Current;
            if (roll == null || !roll.inPlay)
            {
                return;
            }
            if (!roll.AppliesTo(CL_GameManager.GetBaseGamemode()))
            {
                return;
            }

            // every roll run goes to the history, before it is known whether it counts towards a
            // leg
            History.Record(roll,
                hasFinished,
                time,
                CL_GameManager.gMan.GetPlayerBestTravelDistance(),
                __instance.GetPlayerScore(hasFinished)
            );

            // a leg counts on an ending, or on a death after the Ladder was looped
            bool counted = false;
            if (hasFinished)
            {
                counted = true;
            }
            else
            {
                // only when the Ladder is on the current leg's route
                if (roll.ladderLooped && roll.Route.Contains("ladder"))
                {
                    counted = true;
                    Plugin.Logger.LogInfo("the Ladder was looped once, so this death still counts as beating it");
                }
            }

            // NextLeg only runs once every route of the leg was visited; it moves on and resets
            // the progress. leg starts at 0, so after the first leg it is 1 and the log says run 1
            if (counted && roll.LegDone() && roll.NextLeg())
            {
                Plugin.Logger.LogInfo("run " + roll.leg + " of the roll is done, the next run goes " + string.Join(" > ", roll.Route.ConvertAll(Roll.Label)));
            }
        }
    }

    // while the wheel is open, the menu's back handling stays off
    [HarmonyPatch(typeof(UI_CloseButtonOnBack), "Update")]
    internal class Patch_CloseButtonOnBack_Update
    {
        private static bool Prefix()
        {
            // false skips the menu's Update entirely while the wheel is open
            return !WheelUI.IsOpen;
        }
    }
}
