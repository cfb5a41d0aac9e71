namespace WheelOfJalnovia;

using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

/// <summary>
/// What you've told the wheel to leave out, or to put back in when it normally doesn't.
/// Kept in its own file so the wheel definitions never get touched.
/// </summary>
public class WheelPicks
{
    /// <summary>
    /// Sits in BepInEx's config folder, apart from the wheel definitions.
    /// </summary>
    public static readonly string FilePath = Path.Combine(Paths.ConfigPath, "obrotor.whiteknuckle.wheelofwuck.picks.json");
    public static WheelPicks Current = new WheelPicks();

    public Dictionary<string, Dictionary<string, bool>> enabled = new Dictionary<string, Dictionary<string, bool>>();

    /// <summary>
    /// With no file, the current picks are kept. A file that reads as null, or can't be read at
    /// all, falls back to empty picks.
    /// </summary>
    public static void Load()
    {
        if (!File.Exists(FilePath))
        {
            return;
        }
        try
        {
            Current = JsonConvert.DeserializeObject<WheelPicks>(File.ReadAllText(FilePath)) ?? new WheelPicks();
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"could not read {FilePath}, using the wheel defaults: {e.Message}");
            Current = new WheelPicks();
        }
    }

    public void Save()
    {
        // Rewrites the whole file.
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    public static bool IsEnabled(WheelDef wheel, EntryDef entry)
    {
        // Keyed by wheel id and then by entry text, so renaming either drops the saved pick. With
        // no pick, the entry's own default applies.
        if (Current.enabled.TryGetValue(wheel.id, out Dictionary<string, bool> flags) && flags.TryGetValue(entry.text, out bool on))
        {
            return on;
        }
        return entry.enabled;
    }

    public static void Set(WheelDef wheel, EntryDef entry, bool on)
    {
        if (!Current.enabled.TryGetValue(wheel.id, out Dictionary<string, bool> flags))
        {
            flags = new Dictionary<string, bool>();
            Current.enabled[wheel.id] = flags;
        }
        // Back at its own default, nothing changed, keeps the file empty until you do.
        if (on == entry.enabled)
        {
            flags.Remove(entry.text);
        }
        else
        {
            flags[entry.text] = on;
        }
        // Wheels with no picks left are removed, so the file only lists real changes.
        if (flags.Count == 0)
        {
            Current.enabled.Remove(wheel.id);
        }
        // Every change is written to the file straight away.
        Current.Save();
    }

    public static void Clear()
    {
        Current.enabled.Clear();
        Current.Save();
    }
}
