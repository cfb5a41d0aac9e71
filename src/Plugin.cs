/*
 * BepInEx entry point. Awake exposes the logger and the instance statically, binds the config
 * entries and loads the wheel data and any saved roll. It then applies the Harmony patches and
 * creates a persistent object that hosts RunHud.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace WheelOfJalnovia
{
    [BepInPlugin("obrotor.whiteknuckle.wheelofwuck", "WheelOfJalnovia", "1.3.0")]
	public class Plugin : BaseUnityPlugin
	{
		/// <summary>
		/// Hides BaseUnityPlugin.Logger so static code can log through Plugin.Logger; it is null
		/// until Awake assigns it.
		/// </summary>
		internal static new ManualLogSource Logger;
        public static Plugin Instance;

        // config
        public static ConfigEntry<KeyCode> HudKey;
        public static ConfigEntry<bool> ShowHud;
        public static ConfigEntry<HudCorner> HudPosition;
        public static ConfigEntry<float> HudScale;
        public static ConfigEntry<float> TickVolume;
        public static ConfigEntry<bool> RestartOnSkip;
        public static ConfigEntry<bool> TrinketPerBinding;

        public static ConfigEntry<KeyCode> ChimneyStayKey;
        public static ConfigEntry<KeyCode> ChimneyGoKey;

        /// <summary>
        /// Uses the same id as the plugin's GUID.
        /// </summary>
        private readonly Harmony harmony = new Harmony("obrotor.whiteknuckle.wheelofwuck");

        private void Awake()
        {
            Logger = base.Logger;
            Instance = this;

            // Config.Bind returns the value already stored in the config file when there is one,
            // so each default only applies to an entry that is new.
            HudKey = Config.Bind("General", "HudKey", KeyCode.F8, "A binding key to show or hide the panel during a wheel run.");
            ShowHud = Config.Bind("General", "ShowHud", true, "Whether to show the wheel results during the run.");
            HudPosition = Config.Bind("General", "HudPosition", HudCorner.TopRight, "Which corner of the screen to use for the results.");
            // With AcceptableValueRange, BepInEx clamps stored values into 0.5 to 1.
            HudScale = Config.Bind("General", "HudScale", 0.75f, new ConfigDescription("Size of the results panel.", new AcceptableValueRange<float>(0.5f, 1f)));
            TickVolume = Config.Bind("General", "TickVolume", 0.6f, new ConfigDescription("Volume of the ticking when the wheel spins.", new AcceptableValueRange<float>(0f, 1f)));

            ChimneyStayKey = Config.Bind("General", "ChimneyStayKey", KeyCode.F3, "A binding key to continue the Chimney run after a loop.");
            ChimneyGoKey = Config.Bind("General", "ChimneyGoKey", KeyCode.F6, "A binding key to end the run after a loop of the Chimney, so the run is properly submitted to the leaderboard.");

            RestartOnSkip = Config.Bind("General.Toggles", "RestartOnSkip", true, "Whether to kill the player as soon as a route the wheel picked can't be reached any more.");
            TrinketPerBinding = Config.Bind("General.Toggles", "TrinketPerBinding", true, "Whether to spin the trinket wheel once per rolled binding + 1 free (so 3 bindings gives 4 trinkets).");

            // These loads come before PatchAll, so the wheel data and the saved roll are in memory
            // before any patched method can call into them.
            WheelSet.Load();
            WheelPicks.Load();

            // restore the roll of a run that was already in progress
            Roll.Load();

            // Applies every [HarmonyPatch] class in this assembly.
            harmony.PatchAll();

            GameObject root = new GameObject("WheelOfJalnovia");
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
            // DontDestroyOnLoad keeps it, and the RunHud on it, alive across scene loads.
            root.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(root);
            root.AddComponent<RunHud>();

            Logger.LogInfo("Plugin obrotor.whiteknuckle.wheelofwuck is loaded!");
		}
	}
}
