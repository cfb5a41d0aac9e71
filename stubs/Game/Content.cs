// Stand-in for the game's own content classes (gamemodes, difficulty settings, trinkets,
// the world's data objects) and its assets. No asset files: the content is made in code when the game
// starts, and every sprite, font and sound is a blank, named placeholder.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class M_Gamemode : ScriptableObject
{
    public string gamemodeName;
    public string gamemodeScene;
    // empty: unlocked from the start
    public string unlockAchievement;
    public List<GamemodeSetting> gamemodeSettings = new List<GamemodeSetting>();
    public TrinketList availableTrinkets;
    public bool allowHardmode;
    public bool allowIronKnuckle;
    public bool allowCompetitive;

    public bool HasActiveSetting(string id)
    {
        return StatManager.saveData != null && StatManager.saveData.IsSettingActive(gamemodeName, id);
    }

    // the key of this gamemode's trinkets in the save
    public string GetGamemodeName(bool trimmed)
    {
        return trimmed ? gamemodeName.Trim() : gamemodeName;
    }

    public float GetPlayerScore(bool hasFinished)
    {
        float height = CL_GameManager.gMan != null ? CL_GameManager.gMan.GetPlayerBestTravelDistance() : 0f;
        return (float)Math.Round(height * 10f) + (hasFinished ? 1000f : 0f);
    }

    // the run is over, by a death (hasFinished false) or by reaching its end
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Finish(float time, bool hasFinished)
    {
        if (CL_GameManager.gMan != null)
        {
            CL_GameManager.gMan.EndRun(this, time, hasFinished);
        }
    }
}

[Serializable]
public class GamemodeSetting
{
    public string id;
    public string title;
    // turned off when this one goes on
    public List<string> exclusiveSettings = new List<string>();
    // null: always unlocked
    public UnlockCondition unlock;
}

[Serializable]
public class UnlockCondition
{
    public string achievement;

    public bool CheckUnlock()
    {
        return CL_AchievementManager.GetAchievementValue(achievement);
    }
}

// an asset whose name is its id
public class Trinket : ScriptableObject
{
    public string title;
    public int cost;
    public bool isBinding;
    public bool comingSoon;
    public List<string> settingBlacklist = new List<string>();
    // empty: unlocked from the start
    public string unlockAchievement;

    public bool IsUnlocked()
    {
        return string.IsNullOrEmpty(unlockAchievement) || CL_AchievementManager.GetAchievementValue(unlockAchievement);
    }
}

[Serializable]
public class TrinketList
{
    public List<Trinket> trinkets = new List<Trinket>();
    public List<Trinket> bindings = new List<Trinket>();
}

public class M_Region : ScriptableObject
{
    public string regionName;
}

public class M_Subregion : ScriptableObject
{
    public string subregionName;
}

public class M_Level : ScriptableObject
{
    public string levelName;
}

public class M_GenerationBranch : ScriptableObject
{
}

// makes the content once, when the game starts
public static class GameContent
{
    public static readonly List<M_Gamemode> gamemodes = new List<M_Gamemode>();

    static readonly string[] sprites =
    {
        "window_outline_circle_16px_outline", "GM-Background-Campaign", "window_squirqle_dashed_16px_filled",
        "window_outline_squircle_16px_outline", "window_outline_circle_16px_outline_hollow", "window_outline_02",
        "window_X_02", "Icon_Lock",
    };
    static readonly string[] fonts = { "Ticketing SDF Smooth", "Ticketing SDF", "Ticketing SDF GreyGlow" };
    static readonly string[] clips = { "click_01", "mbutton1", "mbutton4", "mbutton5" };

    public static void Create()
    {
        if (gamemodes.Count > 0)
        {
            return;
        }
        foreach (string name in sprites)
        {
            Texture2D texture = new Texture2D(16, 16) { name = name };
            Sprite.Create(texture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 100f).name = name;
        }
        foreach (string name in fonts)
        {
            new TMP_FontAsset { name = name };
        }
        foreach (string name in clips)
        {
            new AudioClip { name = name };
        }

        TrinketList offer = new TrinketList();
        offer.trinkets.Add(MakeTrinket("Trinket_Rope", "Climbing Rope", 1, false));
        offer.trinkets.Add(MakeTrinket("Trinket_Pitons", "Pitons", 2, false));
        Trinket hammer = MakeTrinket("Trinket_Hammer", "Rock Hammer", 1, false);
        hammer.settingBlacklist.Add("hardmode");
        offer.trinkets.Add(hammer);
        Trinket lantern = MakeTrinket("Trinket_Lantern", "Lantern", 1, false);
        lantern.comingSoon = true;
        offer.trinkets.Add(lantern);
        Trinket compass = MakeTrinket("Trinket_Compass", "Compass", 1, false);
        compass.unlockAchievement = "ACH_COMPASS";
        offer.trinkets.Add(compass);
        offer.bindings.Add(MakeTrinket("Binding_NoShops", "No Shops", 1, true));
        offer.bindings.Add(MakeTrinket("Binding_Heavy", "Heavy Pack", 2, true));
        offer.bindings.Add(MakeTrinket("Binding_Dark", "Darkness", 1, true));

        gamemodes.Add(MakeGamemode("Campaign", "Game-Campaign", null, true, offer));
        gamemodes.Add(MakeGamemode("Chimney", "Game-Chimney", "ACH_CHIMNEY", true, offer));
        gamemodes.Add(MakeGamemode("Ladder", "Game-Ladder", null, true, offer));
        gamemodes.Add(MakeGamemode("Endless", "Game-Endless", null, false, offer));
    }

    public static M_Gamemode Find(string name)
    {
        return gamemodes.Find(m => name != null && string.Equals(m.gamemodeName.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static bool Unlocked(M_Gamemode mode)
    {
        return string.IsNullOrEmpty(mode.unlockAchievement) || CL_AchievementManager.GetAchievementValue(mode.unlockAchievement);
    }

    static Trinket MakeTrinket(string id, string title, int cost, bool binding)
    {
        return new Trinket { name = id, title = title, cost = cost, isBinding = binding };
    }

    static M_Gamemode MakeGamemode(string name, string scene, string achievement, bool ironKnuckle, TrinketList offer)
    {
        M_Gamemode mode = new M_Gamemode
        {
            name = "GM_" + name,
            gamemodeName = name,
            gamemodeScene = scene,
            unlockAchievement = achievement,
            availableTrinkets = offer,
            allowHardmode = true,
            allowIronKnuckle = ironKnuckle,
            allowCompetitive = true,
        };
        mode.gamemodeSettings.Add(new GamemodeSetting { id = "hardmode", title = "Hardmode" });
        GamemodeSetting iron = new GamemodeSetting { id = "ironknuckle", title = "Iron Knuckle" };
        iron.exclusiveSettings.Add("competitive");
        mode.gamemodeSettings.Add(iron);
        mode.gamemodeSettings.Add(new GamemodeSetting { id = "competitive", title = "Competitive", unlock = new UnlockCondition { achievement = "ACH_COMPETITIVE" } });
        return mode;
    }
}
