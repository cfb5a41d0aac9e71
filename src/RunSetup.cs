/*
 * Writes a rolled run into the game's save data and can later put the earlier menu choices back.
 * Apply snapshots the gamemode's settings and trinkets from before the roll, clears the wheel
 * set's listed settings, writes the rolled settings and the unlocked trinkets, copies them onto
 * the Chimney gamemode when the route goes through the chimney, then makes the roll current and
 * refreshes the open menus. RevertOnce uses those snapshots to restore the menu one time, outside
 * a run. The didRevert flag, shared by both, makes RevertOnce return at once after an Apply or an
 * earlier attempt.
 */
namespace WheelOfJalnovia;

using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;

public static class RunSetup
{
    /// <summary>
    /// Set by Apply and by RevertOnce's attempt; while it is true RevertOnce returns immediately.
    /// </summary>
    public static bool didRevert;

    /// <summary>
    /// Returns the warnings to show the player instead of throwing: each skipped setting or trinket
    /// adds one line and the rest still gets applied. The roll passed in is filled with snapshots
    /// and results and becomes Roll.Current.
    /// </summary>
    public static List<string> Apply(Roll roll, M_Gamemode mode)
    {
        List<string> warnings = new List<string>();
        string gamemode = mode.gamemodeName;
        StatManager.SaveData save = StatManager.saveData;
        // Done first, ahead of every read and write for this gamemode below.
        save.SetupGamemode(gamemode);

        Roll before = Roll.Current;
        // When the previous roll was for this gamemode and MatchesSave accepts it, its snapshot is
        // carried over, so rolling several times in a row still points back to the settings from
        // before the first of those rolls.
        if (before != null && before.beforeSettings != null && Utils.Same(before.gamemode, gamemode) && before.MatchesSave(mode))
        {
            roll.beforeSettings = before.beforeSettings;
            roll.beforeTrinkets = before.beforeTrinkets;
        }
        else
        {
            // Copied into new lists so the snapshot is a separate list from the one the save
            // holds.
            roll.beforeSettings = new List<string>(save.GetGameMode(gamemode).activeSettings);
            roll.beforeTrinkets = new List<string>(save.GetGamemodeTrinkets(mode.GetGamemodeName(true)));
        }

        // Every setting named in clearSettings is switched off first, so a setting left on by an
        // earlier roll or by hand is off unless this roll turns it on.
        foreach (string id in WheelSet.Current.clearSettings)
        {
            save.SetSetting(gamemode, id, false);
        }
        foreach (var pair in roll.settings)
        {
            // Matched by trimmed, case-insensitive id; null when the gamemode has no such setting.
            GamemodeSetting setting = FindSetting(mode, pair.Key);
            if (setting == null)
            {
                warnings.Add($"{gamemode.Trim()} has no setting called {pair.Key}.");
                continue;
            }
            // Only turning a setting on needs it unlocked; a locked setting rolled on is forced
            // off and reported, while turning one off always goes through.
            if (pair.Value && !SettingUnlocked(setting))
            {
                warnings.Add($"{setting.title} is still locked");
                save.SetSetting(gamemode, setting.id, false);
                continue;
            }
            save.SetSetting(gamemode, setting.id, pair.Value);
            if (pair.Value)
            {
                // Turning a setting on switches off each setting it lists as exclusive with it.
                foreach (string other in setting.exclusiveSettings)
                {
                    save.SetSetting(gamemode, other, false);
                }
            }
        }

        List<string> trinkets = new List<string>();
        // Starts at 1; each binding adds its cost and each trinket takes its cost away, the same
        // sum as WheelLogic.Slack. Example: a binding costing 2 and trinkets costing 1 and 3 give
        // 1 + 2 - 1 - 3 = -1, which raises the warning below.
        int budget = 1;
        foreach (string name in roll.trinkets)
        {
            Trinket trinket = FindTrinket(mode, name);
            if (trinket == null)
            {
                warnings.Add($"{name} is not offered in {gamemode.Trim()}.");
            }
            else if (trinket.comingSoon || !trinket.IsUnlocked())
            {
                warnings.Add($"{trinket.title} is still locked.");
            }
            else if (trinket.settingBlacklist.Exists(mode.HasActiveSetting))
            {
                warnings.Add($"{trinket.title} can't be used with the chosen settings.");
            }
            else if (!trinkets.Contains(trinket.name))
            {
                trinkets.Add(trinket.name);
                budget += trinket.isBinding ? trinket.cost : -trinket.cost;
            }
        }
        // Going over budget only warns; the trinkets are still saved.
        if (budget < 0)
        {
            warnings.Add("Too expensive! Take off some trinkets before playing the run.");
        }
        save.SetGamemodeTrinkets(mode.GetGamemodeName(true), trinkets);

        roll.gamemode = gamemode;
        // Read back from the save, so it also holds settings the roll left untouched.
        roll.activeSettings = new List<string>(save.GetGameMode(gamemode).activeSettings);
        roll.activeTrinkets = trinkets;

        roll.chimneySettings = new List<string>();
        // Only when the route includes the chimney; a missing or locked Chimney gamemode just adds
        // a warning and chimneySettings stays empty.
        if (roll.route.Contains("chimney"))
        {
            M_Gamemode chimney = FindGamemode("Chimney");
            if (chimney == null)
            {
                warnings.Add("The Chimney gamemode was not found, so the run stays in the campaign.");
            }
            else if (!GamemodeUnlocked(chimney))
            {
                warnings.Add("The Chimney is not unlocked yet, so the run stays in the campaign.");
            }
            else
            {
                string chimneyMode = chimney.gamemodeName;
                save.SetupGamemode(chimneyMode);
                // Same reuse rule as the main gamemode: the previous chimney snapshot is kept only
                // if it exists, that roll's route also went through the chimney and MatchesSave
                // accepts it.
                if (before == null || before.beforeChimneyTrinkets == null || !before.route.Contains("chimney") || !before.MatchesSave(chimney))
                {
                    roll.beforeChimneySettings = new List<string>(save.GetGameMode(chimneyMode).activeSettings);
                    roll.beforeChimneyTrinkets = new List<string>(save.GetGamemodeTrinkets(chimney.GetGamemodeName(true)));
                }
                else
                {
                    roll.beforeChimneySettings = before.beforeChimneySettings;
                    roll.beforeChimneyTrinkets = before.beforeChimneyTrinkets;
                }
                foreach (string id in WheelSet.Current.clearSettings)
                {
                    save.SetSetting(chimneyMode, id, false);
                }
                foreach (var pair in roll.settings)
                {
                    GamemodeSetting setting = FindSetting(chimney, pair.Key);
                    // A setting that doesn't exist here or is still locked is skipped.
                    if (setting == null || pair.Value && !SettingUnlocked(setting))
                    {
                        continue;
                    }
                    save.SetSetting(chimneyMode, setting.id, pair.Value);
                }
                // The chimney gets the same trinkets as the rolled gamemode.
                save.SetGamemodeTrinkets(chimney.GetGamemodeName(true), new List<string>(trinkets));
                roll.chimneySettings = new List<string>(save.GetGameMode(chimneyMode).activeSettings);
            }
        }
        // Set after applying so a RevertOnce call that follows returns at once instead of undoing
        // the new roll.
        didRevert = true;

        // The roll is made current and saved before the menus are refreshed and the stats saved.
        roll.ResetProgress();
        Roll.Current = roll;
        roll.Save();
        RefreshMenus(mode);
        StatManager.instance.SaveStats(true);
        Plugin.Logger.LogInfo($"rolled {gamemode.Trim()}: route [{string.Join(" > ", roll.route)}], trinkets [{string.Join(", ", trinkets)}], settings [{string.Join(", ", roll.activeSettings)}]");
        return warnings;
    }

    /// <summary>
    /// Puts the chosen difficulty and trinkets back the way they were before the roll was applied.
    /// If the menu was changed since the roll the menu is left alone.
    /// </summary>
    public static void RevertOnce()
    {
        // Returns at once after an Apply or an earlier revert attempt.
        if (didRevert)
        {
            return;
        }
        Roll roll = Roll.Current;
        if (roll == null || roll.beforeSettings == null || StatManager.saveData == null)
        {
            return;
        }
        // Nothing is put back while a run is being played.
        if (CL_GameManager.IsInGame())
        {
            return;
        }
        // Searches every loaded M_Gamemode, including ones not placed in a scene, by trimmed,
        // case-insensitive name.
        M_Gamemode mode = Array.Find(Resources.FindObjectsOfTypeAll<M_Gamemode>(), m => Utils.Same(m.gamemodeName, roll.gamemode));
        if (mode == null)
        {
            return;
        }
        // Only tried once.
        didRevert = true;
        // If MatchesSave rejects the save, nothing is written; as the flag was set just above, no
        // later call tries again.
        if (!roll.MatchesSave(mode))
        {
            Plugin.Logger.LogInfo("the menu was changed since the roll, leaving it alone");
            return;
        }
        StatManager.SaveData save = StatManager.saveData;
        foreach (GamemodeSetting setting in mode.gamemodeSettings)
        {
            // Every setting of the gamemode is written, on exactly when the snapshot held it, so
            // settings the roll turned on go off again.
            save.SetSetting(mode.gamemodeName, setting.id, roll.beforeSettings.Contains(setting.id));
        }
        save.SetGamemodeTrinkets(mode.GetGamemodeName(true), new List<string>(roll.beforeTrinkets));
        // The chimney is restored only when the route went through it, a chimney snapshot exists
        // and MatchesSave accepts the chimney's save.
        M_Gamemode chimney = roll.route.Contains("chimney") && roll.beforeChimneyTrinkets != null ? FindGamemode("Chimney") : null;
        if (chimney != null && roll.MatchesSave(chimney))
        {
            foreach (GamemodeSetting setting in chimney.gamemodeSettings)
            {
                save.SetSetting(chimney.gamemodeName, setting.id, roll.beforeChimneySettings.Contains(setting.id));
            }
            save.SetGamemodeTrinkets(chimney.GetGamemodeName(true), new List<string>(roll.beforeChimneyTrinkets));
        }
        RefreshMenus(mode);
        StatManager.instance.SaveStats(true);
        Plugin.Logger.LogInfo("put the menu back the way it was before the wheel, the last roll is still on the wheel");
    }

    /// <summary>
    /// Pushes the save's current state into UI that is already built, so toggles, the gamemode
    /// screen, trinket pickers and settings show what Apply or RevertOnce just wrote.
    /// </summary>
    static void RefreshMenus(M_Gamemode mode)
    {
        foreach (UI_GamemodeSetting option in Resources.FindObjectsOfTypeAll<UI_GamemodeSetting>())
        {
            // FindObjectsOfTypeAll also returns prefabs and assets outside any loaded scene; those
            // have no scene name and are skipped.
            if (option.gameObject.scene.name == null)
            {
                continue;
            }
            // SetIsOnWithoutNotify changes the toggle without firing its listeners, so the refresh
            // doesn't write the setting back.
            option.toggle.SetIsOnWithoutNotify(StatManager.saveData.IsSettingActive(mode.gamemodeName, option.gamemodeSetting.id));
            // UpdateColor is called by name through Harmony's Traverse reflection.
            Traverse.Create(option).Method("UpdateColor").GetValue();
        }
        UI_GamemodeScreen screen = UI_GamemodeScreen.instance;
        // Only refreshed when it is active and showing this same gamemode.
        if (screen != null && screen.gameObject.activeInHierarchy && screen.GetGamemode() == mode)
        {
            screen.RefreshCurrentGamemode();
        }
        foreach (UI_TrinketPicker picker in UnityEngine.Object.FindObjectsOfType<UI_TrinketPicker>())
        {
            picker.ReloadTrinkets();
        }
        SettingsManager.RefreshSettings("");
    }

    /// <summary>
    /// First loaded gamemode whose name matches by Utils.Same, null when none does.
    /// </summary>
    public static M_Gamemode FindGamemode(string name)
    {
        foreach (M_Gamemode mode in Resources.FindObjectsOfTypeAll<M_Gamemode>())
        {
            if (Utils.Same(mode.gamemodeName, name))
            {
                return mode;
            }
        }
        return null;
    }

    // A gamemode without an unlock achievement is always unlocked.
    public static bool GamemodeUnlocked(M_Gamemode mode)
    {
        if (mode == null)
        {
            return false;
        }
        if (mode.unlockAchievement == null || mode.unlockAchievement == "")
        {
            return true;
        }
        return CL_AchievementManager.GetAchievementValue(mode.unlockAchievement);
    }

    // The Chimney gamemode when the roll's route goes through the chimney, null otherwise.
    public static M_Gamemode ChimneyInstead(Roll roll, M_Gamemode mode)
    {
        if (roll == null || mode == null)
        {
            return null;
        }
        // Only for the gamemode the roll was made for; the chimney must also be found, unlocked
        // and accepted by MatchesSave.
        if (!Utils.Same(mode.gamemodeName, roll.gamemode))
        {
            return null;
        }
        if (!roll.Route.Contains("chimney"))
        {
            return null;
        }
        M_Gamemode chimney = FindGamemode("Chimney");
        if (chimney == null || !GamemodeUnlocked(chimney) || !roll.MatchesSave(chimney))
        {
            return null;
        }
        return chimney;
    }

    /// <summary>
    /// Searches regular trinkets then bindings, matching either the internal name or the shown
    /// title, so a roll may name a trinket either way; a gamemode without availableTrinkets offers
    /// none.
    /// </summary>
    public static Trinket FindTrinket(M_Gamemode mode, string name)
    {
        if (mode.availableTrinkets == null)
        {
            return null;
        }
        // A new list, so adding the bindings leaves the gamemode's own list unchanged.
        List<Trinket> all = new List<Trinket>(mode.availableTrinkets.trinkets);
        all.AddRange(mode.availableTrinkets.bindings);
        return all.Find(t => Utils.Same(t.name, name) || Utils.Same(t.title, name));
    }

    public static GamemodeSetting FindSetting(M_Gamemode mode, string id)
    {
        return mode.gamemodeSettings.Find(s => Utils.Same(s.id, id));
    }

    /// <summary>
    /// A setting with no unlock condition counts as unlocked.
    /// </summary>
    public static bool SettingUnlocked(GamemodeSetting setting)
    {
        if (setting.unlock == null)
        {
            return true;
        }
        return setting.unlock.CheckUnlock();
    }
}

public static class Utils
{
    /// <summary>
    /// Result of the parameterless GetFont, searched for once and then reused.
    /// </summary>
    static TMP_FontAsset _font;

    /// <summary>
    /// Caches by name; an entry whose Unity object is null is searched for again.
    /// </summary>
    static Dictionary<string, TMP_FontAsset> fonts = new Dictionary<string, TMP_FontAsset>();
    static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Null equals only null; otherwise both are trimmed and compared ignoring case, so " Campaign"
    /// and "campaign" match.
    /// </summary>
    public static bool Same(string a, string b)
    {
        if (a == null || b == null)
        {
            return a == null && b == null;
        }
        string x = a.Trim();
        string y = b.Trim();
        return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Falls back to TextMeshPro's default font asset when no loaded font has the wanted name; the
    /// result is kept in _font so later calls skip the search.
    /// </summary>
    public static TMP_FontAsset GetFont()
    {
        if (_font != null)
        {
            return _font;
        }
        foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
        {
            if (font.name == "Ticketing SDF Smooth")
            {
                _font = font;
                break;
            }
        }
        if (_font == null)
        {
            _font = TMP_Settings.defaultFontAsset;
        }
        return _font;
    }

    /// <summary>
    /// Exact, case-sensitive name match; when none is loaded the general font from GetFont() is
    /// used and cached under the requested name.
    /// </summary>
    public static TMP_FontAsset GetFont(string name)
    {
        if (fonts.TryGetValue(name, out TMP_FontAsset font) && font != null)
        {
            return font;
        }
        foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
        {
            if (f.name == name)
            {
                font = f;
                break;
            }
        }
        if (font == null)
        {
            font = GetFont();
        }
        fonts[name] = font;
        return font;
    }

    /// <summary>
    /// Exact, case-sensitive name match; a missing sprite is logged and cached as null, and since a
    /// null entry fails the cache check it is searched for and logged again on the next call.
    /// </summary>
    public static Sprite GetSprite(string name)
    {
        if (sprites.TryGetValue(name, out Sprite s) && s != null)
        {
            return s;
        }
        foreach (Sprite sprite in Resources.FindObjectsOfTypeAll<Sprite>())
        {
            if (sprite.name == name)
            {
                s = sprite;
                break;
            }
        }
        if (s == null)
        {
            Plugin.Logger.LogWarning($"no sprite called {name}");
        }
        sprites[name] = s;
        return s;
    }

    /// <summary>
    /// Newlines become spaces, then the ends are trimmed: "a\nb " gives "a b".
    /// </summary>
    public static string OneLine(string s)
    {
        return s.Replace("\n", " ").Trim();
    }

    /// <summary>
    /// Any string ColorUtility can't parse as an HTML colour gives magenta.
    /// </summary>
    public static Color Hex(string hex)
    {
        Color color = Color.magenta;
        if (!ColorUtility.TryParseHtmlString(hex, out color))
        {
            // Reset because a failed parse writes its own value through the out parameter.
            color = Color.magenta;
        }
        return color;
    }
}
