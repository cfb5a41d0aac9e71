/*
 * Harmony patches that steer the runs of a roll. Play can be diverted to the Chimney, and a
 * restart from the Chimney after its leg goes to the roll's own gamemode. Every generated branch
 * and zone title is passed on to RunHud.
 */
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace WheelOfJalnovia
{
    // pressing Play asks the gamemode what to load, so when the roll's first
    // route is the Chimney, the Chimney gets loaded instead of the gamemode.
    [HarmonyPatch(typeof(UI_GamemodeScreen), "LoadGamemode")]
    internal class Patch_GamemodeScreen_LoadGamemode
    {
        private static bool Prefix(UI_GamemodeScreen __instance)
        {
            // Loading a session save keeps the game's own load.
            if (CL_SaveManager.loadSessionSaveOnLoad)
            {
                return true;
            }

            M_Gamemode mode = Traverse.Create(__instance).Field("baseGamemode").GetValue<M_Gamemode>();
            // A null result means no Chimney substitute, so the original LoadGamemode runs.
            M_Gamemode chimney = RunSetup.ChimneyInstead(Roll.Current, mode);
            if (chimney == null)
            {
                return true;
            }

            Plugin.Logger.LogInfo("the roll says Chimney first, loading the Chimney instead of " + mode.gamemodeName.Trim());

            // Set before the scene load is started, so the loaded scene has the Chimney as its
            // gamemode.
            CL_GameManager.gamemode = chimney;
            SceneManager.LoadScene(chimney.gamemodeScene);
            if (__instance.loadingText != null)
            {
                __instance.loadingText.SetActive(true);
            }
            // Skips the original, so the gamemode's own scene isn't loaded on top.
            return false;
        }
    }

    // once the Chimney leg is done, a restart from the Chimney goes to the
    // roll's own gamemode for the rest of the roll
    [HarmonyPatch(typeof(CL_GameManager), "RestartScene")]
    internal class Patch_GameManager_RestartScene
    {
        private static void Prefix(CL_GameManager __instance)
        {
            Roll roll = Roll.Current;
            // leg only moves past 0 through NextLeg, and PlanLegs puts the Chimney leg first. For
            // a route of chimney, sink, ladder the legs are [chimney] and [sink, ladder], and leg
            // becomes 1 once the Chimney leg is done.
            if (roll == null || !roll.inPlay || roll.leg == 0 || !roll.route.Contains("chimney"))
            {
                return;
            }

            // Only a restart made while still in the Chimney gamemode is redirected.
            if (!Utils.Same(CL_GameManager.GetBaseGamemode()?.gamemodeName, "Chimney"))
            {
                return;
            }

            // If the roll's gamemode can't be found, the normal restart goes ahead.
            M_Gamemode run = RunSetup.FindGamemode(roll.gamemode);
            if (run == null)
            {
                return;
            }

            Plugin.Logger.LogInfo("the Chimney is done, this restart goes to the campaign run");
            // Both the private field and the static are switched before the original RestartScene
            // runs, so that run uses the roll's gamemode.
            Traverse.Create(__instance).Field("baseGamemode").SetValue(run);
            CL_GameManager.gamemode = run;
        }
    }

    [HarmonyPatch(typeof(UT_BranchGenerator), "Generate")]
    internal class Patch_BranchGenerator_Generate
    {
        private static void Postfix(UT_BranchGenerator __instance)
        {
            if (RunHud.Instance == null || __instance.branch == null)
            {
                return;
            }

            foreach (M_GenerationBranch branch in __instance.branch)
            {
                // Null entries in the branch array are skipped; each other branch's name is
                // reported.
                if (branch != null)
                {
                    RunHud.Instance.BranchTaken(branch.name);
                }
            }
        }
    }

    [HarmonyPatch(typeof(UT_ZoneTitler), "Play")]
    internal class Patch_ZoneTitler_Play
    {
        private static void Postfix(UT_ZoneTitler __instance)
        {
            if (RunHud.Instance == null)
            {
                return;
            }

            // Both region and subRegion are passed, since Roll.RouteKey tries the region first and
            // then the subregion.
            RunHud.Instance.Titled(__instance.region, __instance.subRegion);
        }
    }
}
