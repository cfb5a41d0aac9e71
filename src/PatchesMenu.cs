/*
 * Harmony postfixes on the trinket picker and on stat loading. The wheel button is added whenever
 * the picker initializes, reloads its trinkets or is enabled; the roll's loadout is reverted once
 * on picker initialization and after stats load.
 */
using HarmonyLib;

namespace WheelOfJalnovia
{
    [HarmonyPatch(typeof(UI_TrinketPicker), "Initialize")]
    internal class Patch_TrinketPicker_Initialize
    {
        private static void Postfix(UI_TrinketPicker __instance)
        {
            // Runs before AddButton, so the revert happens before the wheel button can be clicked.
            RunSetup.RevertOnce();
            MenuHook.AddButton(__instance);
        }
    }

    [HarmonyPatch(typeof(UI_TrinketPicker), "ReloadTrinkets")]
    internal class Patch_TrinketPicker_ReloadTrinkets
    {
        private static void Postfix(UI_TrinketPicker __instance)
        {
            MenuHook.AddButton(__instance);
        }
    }

    [HarmonyPatch(typeof(UI_TrinketPicker), "OnEnable")]
    internal class Patch_TrinketPicker_OnEnable
    {
        private static void Postfix(UI_TrinketPicker __instance)
        {
            MenuHook.AddButton(__instance);
        }
    }

    [HarmonyPatch(typeof(StatManager), "LoadStats")]
    internal class Patch_StatManager_LoadStats
    {
        private static void Postfix()
        {
            RunSetup.RevertOnce();
        }
    }
}
