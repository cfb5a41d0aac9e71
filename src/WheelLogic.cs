/*
 * Works out from the shared wins list what each wheel may still offer and turns all the wins into
 * a Roll. Live filters a wheel's entries by gamemode, player picks, weight, uniqueness, Iron
 * Knuckle, trinket blacklists, the binding budget from Slack and unlock state, and Pick chooses
 * among them at random by weight. Spins gives how many times a wheel turns, either a fixed number
 * or a count summed from another wheel's wins. BuildRoll merges every win's settings, route,
 * trinkets and notes, with later wins overriding settings, and plans the route into runs.
 */
namespace WheelOfJalnovia;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The numbers behind a spin: what a rolled win is worth, which entries are still up for grabs
/// and the roll a spin sets up. Nothing in here builds the screen.
/// </summary>
public static class WheelLogic
{
    // Everything rolled so far, this is what feeds the bindings and iron knuckle checks of the rest of the wheel.
    public static List<(WheelDef wheel, EntryDef entry)> wins = new List<(WheelDef, EntryDef)>();

    /// <summary>
    /// One generator created once, used only by Pick.
    /// </summary>
    static System.Random rng = new System.Random();

    /// <summary>
    /// A numeric spins value is a fixed count; otherwise it names another wheel and the count is
    /// the sum of the count fields of that wheel's wins. Example: two wins on the named wheel with
    /// counts 2 and 1 give 3 spins; no such wins give 0.
    /// </summary>
    public static int SpinsFor(WheelDef wheel)
    {
        if (int.TryParse(wheel.spins, out int fixedSpins))
        {
            return fixedSpins;
        }
        int spins = 0;
        for (int i = 0; i < wins.Count; i++)
        {
            if (wins[i].wheel.id != wheel.spins)
            {
                continue;
            }
            spins += wins[i].entry.count;
        }
        return spins;
    }

    // Route stops that count as shortcuts, kept off the wheel under Iron Knuckle.
    static readonly List<string> shortcuts = new List<string> { "sink", "chute", "duct", "ladder", "diver" };

    /// <summary>
    /// With the TrinketPerBinding option on, the trinket wheel instead spins once per win on the
    /// bindings wheel plus one, so two bindings won give 3 spins, replacing whatever SpinsFor
    /// returned.
    /// </summary>
    public static int Spins(WheelDef wheel)
    {
        int spins = SpinsFor(wheel);
        if (wheel.id == "trinket" && Plugin.TrinketPerBinding.Value)
        {
            int bindings = 0;
            for (int i = 0; i < wins.Count; i++)
            {
                if (wins[i].wheel.id == "bindings")
                {
                    bindings++;
                }
            }
            spins = bindings + 1;
        }
        return spins;
    }

    // Binding costs given out minus trinket costs taken so far, starting from 1.
    public static int Slack(M_Gamemode mode)
    {
        // Example: a binding costing 2 then a trinket costing 1 leaves 1 + 2 - 1 = 2. Wins whose
        // trinket this gamemode doesn't offer add nothing.
        int slack = 1;
        for (int i = 0; i < wins.Count; i++)
        {
            if (string.IsNullOrEmpty(wins[i].entry.trinket))
            {
                continue;
            }
            Trinket trinket = RunSetup.FindTrinket(mode, wins[i].entry.trinket);
            if (trinket == null)
            {
                continue;
            }
            int count = trinket.cost;
            if (trinket.isBinding)
            {
                slack += count;
            }
            else
            {
                slack -= count;
            }
        }
        return slack;
    }

    /// <summary>
    /// The last win that mentions the setting decides it, the same overwrite order BuildRoll uses;
    /// a setting no win mentions counts as off.
    /// </summary>
    public static bool Rolled(string setting)
    {
        bool active = false;
        for (int i = 0; i < wins.Count; i++)
        {
            if (wins[i].entry.settings != null && wins[i].entry.settings.TryGetValue(setting, out bool on))
            {
                active = on;
            }
        }
        return active;
    }

    public static bool Campaign(M_Gamemode mode)
    {
        return Utils.Same(mode.gamemodeName, "Campaign");
    }

    // Campaign-only wheels aren't offered in other gamemodes.
    public static bool Offered(WheelDef wheel, M_Gamemode mode)
    {
        if (wheel.campaign && !Campaign(mode))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Route entries are campaign-only; a trinket entry needs the gamemode to offer that trinket;
    /// each setting the entry turns on must exist and be allowed, while settings it turns off are
    /// not checked.
    /// </summary>
    public static bool Offered(EntryDef entry, M_Gamemode mode)
    {
        bool campaign = Campaign(mode);
        if (entry.route != null && !campaign)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(entry.trinket) && RunSetup.FindTrinket(mode, entry.trinket) == null)
        {
            return false;
        }
        if (entry.settings == null)
        {
            return true;
        }
        foreach (var pair in entry.settings)
        {
            if (!pair.Value)
            {
                continue;
            }
            if (RunSetup.FindSetting(mode, pair.Key) == null)
            {
                return false;
            }
            if (!Allowed(mode, pair.Key))
            {
                return false;
            }
        }
        return true;
    }

    // Whether the gamemode allows hardmode, iron knuckle or competitive.
    static bool Allowed(M_Gamemode mode, string setting)
    {
        // Any other setting id is allowed.
        bool allowed = true;
        if (setting == "hardmode")
        {
            allowed = mode.allowHardmode;
        }
        else if (setting == "ironknuckle")
        {
            allowed = mode.allowIronKnuckle;
        }
        else if (setting == "competitive")
        {
            allowed = mode.allowCompetitive;
        }
        return allowed;
    }

    /// <summary>
    /// The entries that can still be rolled on this wheel. Entries already won on a unique wheel,
    /// shortcuts under Iron Knuckle, trinkets that clash with the rolled settings or can't be
    /// afforded, and locked entries drop out.
    /// </summary>
    public static List<EntryDef> Live(WheelDef wheel, M_Gamemode mode)
    {
        List<EntryDef> live = new List<EntryDef>();
        if (!Offered(wheel, mode))
        {
            return live;
        }
        // Computed once before the loop, so the budget reflects past wins only, not entries kept
        // during this call.
        int slack = Slack(mode);
        foreach (EntryDef entry in wheel.entries)
        {
            // Disabled, zero weight or not offered in this gamemode.
            if (!WheelPicks.IsEnabled(wheel, entry) || entry.weight <= 0f || !Offered(entry, mode))
            {
                continue;
            }
            // Compared by reference, so on a unique wheel each entry can be won only once.
            if (wheel.unique && wins.Any(w => w.wheel == wheel && w.entry == entry))
            {
                continue;
            }
            // One shortcut stop anywhere in the route keeps the whole entry off.
            if (entry.route != null && Rolled("ironknuckle") && entry.route.Exists(shortcuts.Contains))
            {
                Plugin.Logger.LogInfo($"{entry.text} stays off the {wheel.title} wheel: no shortcuts in Iron Knuckle");
                continue;
            }
            if (!string.IsNullOrEmpty(entry.trinket))
            {
                Trinket trinket = RunSetup.FindTrinket(mode, entry.trinket);
                // Rolled is the predicate, so the trinket drops out as soon as the wins so far
                // turn on any setting on its blacklist.
                if (trinket != null && trinket.settingBlacklist.Exists(Rolled))
                {
                    Plugin.Logger.LogInfo($"{entry.text} stays off the {wheel.title} wheel: the game doesn't allow it with the rolled difficulty");
                    continue;
                }
                // Under Iron Knuckle every non-binding trinket drops out, and so does the
                // Binding_NoShops binding.
                if (trinket != null && Rolled("ironknuckle") && (!trinket.isBinding || Utils.Same(trinket.name, "Binding_NoShops")))
                {
                    Plugin.Logger.LogInfo($"{entry.text} stays off the {wheel.title} wheel due to iron knuckle enabled");
                    continue;
                }
                // Example: slack 1 and a trinket costing 2 gives -1, so it is dropped; bindings
                // are never held back by the budget.
                if (trinket != null && !trinket.isBinding && slack - trinket.cost < 0)
                {
                    Plugin.Logger.LogInfo($"{entry.text} stays off the {wheel.title} wheel: not enough bindings to afford it");
                    continue;
                }
            }
            // Anything the entry uses that isn't unlocked or allowed.
            string locked = Locked(entry, mode);
            if (locked != null)
            {
                Plugin.Logger.LogInfo($"{entry.text} stays off the {wheel.title} wheel: {locked}");
                continue;
            }
            live.Add(entry);
        }
        return live;
    }

    /// <summary>
    /// Why an entry can't be rolled, null when nothing it uses is locked.
    /// </summary>
    public static string Locked(EntryDef entry, M_Gamemode mode)
    {
        if (!string.IsNullOrEmpty(entry.trinket))
        {
            Trinket trinket = RunSetup.FindTrinket(mode, entry.trinket);
            if (trinket == null)
            {
                return $"{mode.gamemodeName} offers no trinket or binding called {entry.trinket}";
            }
            if (trinket.comingSoon || !trinket.IsUnlocked())
            {
                return $"{trinket.title} is not unlocked yet";
            }
        }
        if (entry.settings != null)
        {
            foreach (var pair in entry.settings)
            {
                GamemodeSetting setting = RunSetup.FindSetting(mode, pair.Key);
                // A missing setting matters only when the entry turns it on; the two checks after
                // it also require pair.Value, so a null setting is never read.
                if (setting == null && pair.Value)
                {
                    return $"{mode.gamemodeName} has no setting called {pair.Key}";
                }
                if (pair.Value && !RunSetup.SettingUnlocked(setting))
                {
                    return $"{setting.title} is not unlocked yet";
                }
                if (pair.Value && !Allowed(mode, pair.Key))
                {
                    return $"{setting.title} can't be used in {mode.gamemodeName.Trim()}";
                }
            }
        }
        if (entry.route != null)
        {
            // The first locked stop is the one reported.
            foreach (string stop in entry.route)
            {
                if (!Roll.RouteUnlocked(stop))
                {
                    return $"the {Roll.Label(stop)} is not unlocked yet";
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Weighted choice: with weights 1 and 3 and a draw of 0.5 × 4 = 2.0, subtracting 1 leaves 1.0
    /// and subtracting 3 gives -2.0, so the second entry is returned. The final return covers a
    /// draw still at zero or above after the last entry; on an empty list it throws.
    /// </summary>
    public static EntryDef Pick(List<EntryDef> live)
    {
        double total = 0;
        for (int i = 0; i < live.Count; i++)
        {
            total += live[i].weight;
        }
        double roll = rng.NextDouble() * total;
        foreach (EntryDef entry in live)
        {
            roll -= entry.weight;
            if (roll < 0)
            {
                return entry;
            }
        }
        return live[live.Count - 1];
    }

    /// <summary>
    /// Everything the wins add up to: the settings, route, trinkets and notes of the run.
    /// </summary>
    public static Roll BuildRoll(List<WheelResult> results)
    {
        Roll roll = new Roll();
        roll.rolledAt = DateTime.Now;
        roll.results = results;
        foreach (var win in wins)
        {
            EntryDef entry = win.entry;
            if (entry.settings != null)
            {
                foreach (var pair in entry.settings)
                {
                    // A later win overwrites an earlier one for the same setting, matching Rolled.
                    roll.settings[pair.Key] = pair.Value;
                }
            }
            if (entry.route != null)
            {
                foreach (string stop in entry.route)
                {
                    // Stops and trinkets are kept once each, in the order first won; the route is
                    // reordered afterwards.
                    if (!roll.route.Contains(stop))
                    {
                        roll.route.Add(stop);
                    }
                }
            }
            if (!string.IsNullOrEmpty(entry.trinket) && !roll.trinkets.Contains(entry.trinket))
            {
                roll.trinkets.Add(entry.trinket);
            }
            if (!string.IsNullOrEmpty(entry.note))
            {
                roll.notes.Add(entry.note);
            }
        }
        // Sorted into climb order before PlanLegs splits the route into legs, one per run.
        roll.route = Roll.InClimbOrder(roll.route);
        roll.PlanLegs();
        // A route that takes more than one run gets a note listing the runs.
        if (roll.legs.Count > 1)
        {
            List<string> parts = new List<string>();
            foreach (List<string> leg in roll.legs)
            {
                // An empty leg reads as the campaign, so two legs might give "2 runs: the
                // campaign, then A > B."
                parts.Add(leg.Count == 0 ? "the campaign" : string.Join(" > ", leg.ConvertAll(Roll.Label)));
            }
            roll.notes.Add($"{parts.Count} runs: {string.Join(", then ", parts)}.");
        }
        return roll;
    }
}
