// Stand-in for the game's save and service classes (StatManager and its SaveData, achievements, the
// session save of a run in progress, settings, sound, the in-game computer). The save is one plain JSON
// file in the game folder, save.json, that a player can edit; there is no sound device, so nothing plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

public class StatManager : MonoBehaviour
{
    public static StatManager instance;
    public static SaveData saveData;
    // GAMEDIR/save.json, set when the game starts
    public static string SavePath = "save.json";

    private void Awake()
    {
        instance = this;
    }

    // run once when the game starts: reads the save, or starts a new one when there is none
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadStats()
    {
        saveData = null;
        if (File.Exists(SavePath))
        {
            try
            {
                saveData = JsonConvert.DeserializeObject<SaveData>(File.ReadAllText(SavePath),
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                Debug.Log("save loaded from " + SavePath);
            }
            catch (Exception e)
            {
                File.Copy(SavePath, SavePath + ".broken", true);
                Debug.LogError("the save " + SavePath + " can't be read (" + e.Message + "), it was copied to save.json.broken and a new save starts");
            }
        }
        if (saveData == null)
        {
            saveData = SaveData.New();
            SaveStats(true);
            Debug.Log("a new save was written to " + SavePath);
        }
    }

    public void SaveStats(bool writeToDisk)
    {
        if (writeToDisk && saveData != null)
        {
            File.WriteAllText(SavePath, JsonConvert.SerializeObject(saveData, Formatting.Indented));
        }
    }

    public class SaveData
    {
        // per gamemode name: its active settings and its trinkets
        public Dictionary<string, GamemodeSave> gamemodes = new Dictionary<string, GamemodeSave>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, bool> flags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, bool> achievements = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        // the run left with quit, for continue; null when there is none
        public SavedRun savedRun;

        public class GamemodeSave
        {
            public List<string> activeSettings = new List<string>();
            public List<string> trinkets = new List<string>();
        }

        public class Flag
        {
            public string name;
            public bool value;
        }

        public class SavedRun
        {
            public string gamemode;
            public bool hardmode;
            public float seconds;
            public float height;
        }

        // a new save: every gamemode with nothing on, every route flag and achievement false
        public static SaveData New()
        {
            SaveData data = new SaveData();
            foreach (M_Gamemode mode in GameContent.gamemodes)
            {
                data.SetupGamemode(mode.gamemodeName);
            }
            foreach (string flag in new[] { "unlockedsink", "chutedoorunlocked", "hasvisited-deadmans-handle", "hadaldiverunlocked" })
            {
                data.flags[flag] = false;
            }
            foreach (string achievement in new[] { "ACH_CHIMNEY", "ACH_COMPETITIVE", "ACH_COMPASS" })
            {
                data.achievements[achievement] = false;
            }
            return data;
        }

        public void SetupGamemode(string name)
        {
            if (!gamemodes.ContainsKey(name))
            {
                gamemodes[name] = new GamemodeSave();
            }
        }

        public GamemodeSave GetGameMode(string name)
        {
            GamemodeSave mode;
            return gamemodes.TryGetValue(name, out mode) ? mode : null;
        }

        public List<string> GetGamemodeTrinkets(string key)
        {
            GamemodeSave mode = GetGameMode(key);
            return mode == null ? new List<string>() : new List<string>(mode.trinkets);
        }

        public void SetGamemodeTrinkets(string key, List<string> trinkets)
        {
            SetupGamemode(key);
            gamemodes[key].trinkets = new List<string>(trinkets);
        }

        public void SetSetting(string gamemode, string id, bool on)
        {
            SetupGamemode(gamemode);
            List<string> active = gamemodes[gamemode].activeSettings;
            active.RemoveAll(s => s == id);
            if (on)
            {
                active.Add(id);
            }
        }

        public bool IsSettingActive(string gamemode, string id)
        {
            GamemodeSave mode = GetGameMode(gamemode);
            return mode != null && mode.activeSettings.Contains(id);
        }

        public Flag GetFlag(string name)
        {
            bool value;
            return flags.TryGetValue(name, out value) ? new Flag { name = name, value = value } : null;
        }
    }
}

public static class CL_AchievementManager
{
    public static bool GetAchievementValue(string name)
    {
        bool value;
        return name != null && StatManager.saveData != null && StatManager.saveData.achievements.TryGetValue(name, out value) && value;
    }
}

// the session save: a run left with quit, kept in the save until it is continued to its end
public static class CL_SaveManager
{
    // on while a saved run is being continued (until its game manager starts)
    public static bool loadSessionSaveOnLoad;
    // the run in play was continued from the session save
    public static bool isSavedRun;

    public static StatManager.SaveData.SavedRun GetSessionSave()
    {
        return StatManager.saveData == null ? null : StatManager.saveData.savedRun;
    }

    public static bool HasSessionSave(string gamemodeName, bool hardmode)
    {
        StatManager.SaveData.SavedRun run = GetSessionSave();
        return run != null && string.Equals(run.gamemode, gamemodeName, StringComparison.OrdinalIgnoreCase) && run.hardmode == hardmode;
    }

    public static void SaveSession(StatManager.SaveData.SavedRun run)
    {
        StatManager.saveData.savedRun = run;
        StatManager.instance.SaveStats(true);
    }

    // a run that ends leaves no session save behind
    public static void RunEnded(string gamemodeName, bool hardmode)
    {
        DeleteSessionSave(gamemodeName, hardmode);
    }

    private static void DeleteSessionSave(string gamemodeName, bool hardmode)
    {
        if (!HasSessionSave(gamemodeName, hardmode))
        {
            return;
        }
        StatManager.saveData.savedRun = null;
        StatManager.instance.SaveStats(true);
        Debug.Log("the saved " + gamemodeName + " run was deleted");
    }
}

public static class SettingsManager
{
    // the game re-reads its settings here; the stand-in has none to refresh
    public static void RefreshSettings(string setting)
    {
    }
}

public static class AudioManager
{
    // no sound device: nothing plays
    public static void PlayUISound(AudioClip clip, float volume, float pitch = 1f)
    {
    }
}

public static class OS_Manager
{
    // true while the in-game computer screen is in use; the stand-in never opens it
    public static bool inUse;
}
