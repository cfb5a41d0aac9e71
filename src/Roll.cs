using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace WheelOfJalnovia
{
    public class WheelResult
    {
        public string id;
        public string title;
        public List<string> winners = new List<string>();
    }

    /// <summary>
    /// the wheel's outcome for one roll, written to its own file after each change so a run in
    /// progress can be restored on the next start
    /// </summary>
    public class Roll
    {
        public static Roll Current;
        public static readonly string FilePath = Path.Combine(Paths.ConfigPath, "obrotor.whiteknuckle.wheelofwuck.roll.json");
        /// <summary>
        /// routes are always kept in this order; anything not listed sorts after it
        /// </summary>
        private static readonly List<string> climbOrder = new List<string> { "chimney", "sink", "chute", "duct", "ladder", "diver", "hotzone", "infested" };

        public DateTime rolledAt;
        public string gamemode;
        public List<WheelResult> results = new List<WheelResult>();

        public Dictionary<string, bool> settings = new Dictionary<string, bool>();
        public List<string> trinkets = new List<string>();
        public List<string> route = new List<string>();
        public List<string> notes = new List<string>();

        // progress along the route, so the panel can mark it and the history has something to say
        public List<string> visited = new List<string>();
        public List<string> offRoute = new List<string>();

        // routes whose points were passed by, so each is only counted once
        public List<string> skipped = new List<string>();

        // a roll that takes more than one run is split into legs (the Chimney
        // first, the Hot Zone on its own). Route is always the current leg's
        public List<List<string>> legs = new List<List<string>>();
        /// <summary>
        /// index into legs, starting at 0
        /// </summary>
        public int leg;

        // the loadout the save should end up with for the rolled runs
        public List<string> activeSettings = new List<string>();
        public List<string> activeTrinkets = new List<string>();
        public List<string> chimneySettings = new List<string>();

        // the loadout from before the roll was applied, so it can be put back
        public List<string> beforeSettings;
        public List<string> beforeTrinkets;
        public List<string> beforeChimneySettings;
        public List<string> beforeChimneyTrinkets;

        // whether the Chimney was looped in this leg
        public bool chimneyLooped;

        // whether the Ladder was looped in this leg; a death after that still
        // counts as beating it
        public bool ladderLooped;

        // whether the current run came out of this roll
        public bool inPlay;

        // the route of the current leg; without legs it's the whole route
        [JsonIgnore]
        public List<string> Route
        {
            get
            {
                if (legs.Count == 0)
                {
                    return route;
                }

                // a leg index past the last one reads as the last leg
                return legs[Math.Min(leg, legs.Count - 1)];
            }
        }

        // loads the saved roll, with every route and leg in climbing order
        public static void Load()
        {
            // with no file, Current stays as it was
            if (!File.Exists(FilePath))
            {
                return;
            }

            Current = JsonConvert.DeserializeObject<Roll>(File.ReadAllText(FilePath));
            if (Current == null)
            {
                return;
            }

            // sorted on load, whatever order the file holds. e.g. ladder, chimney, sink comes back
            // as chimney, sink, ladder
            Current.route = InClimbOrder(Current.route);
            for (int i = 0; i < Current.legs.Count; i++)
            {
                Current.legs[i] = InClimbOrder(Current.legs[i]);
            }
        }

        private static int Rank(string key)
        {
            int i = climbOrder.IndexOf(key);
            // unknown keys rank 99, behind every listed route
            if (i == -1)
            {
                i = 99;
            }
            return i;
        }

        public static List<string> InClimbOrder(List<string> keys)
        {
            List<string> sorted = new List<string>();
            sorted.AddRange(keys);
            // List.Sort is not stable, so keys of equal rank may change places
            sorted.Sort(delegate (string a, string b)
            {
                return Rank(a) - Rank(b);
            });
            return sorted;
        }

        /// <summary>
        /// the whole roll is rewritten each time
        /// </summary>
        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// names that show a route was passed by, checked in Arrive. a name ending in * matches any
        /// place that starts with the rest, ignoring case; every other name is compared whole with
        /// Utils.Same
        /// </summary>
        private static Dictionary<string, string[]> skipPoints = new Dictionary<string, string[]>
        {
            { "sink", new string[] { "Deep Storage" } },
            { "chute", new string[] { "Drainage System", "Waste Heap", "Pipe Organ" } },
            { "duct", new string[] { "title:Service Shaft", "M3_Habitation_Shaft_0*", "M3_Habitation_Shaft_To_Pier" } },
            { "ladder", new string[] { "M3_Habitation_Lab_Ending", "abyss" } },
            { "diver", new string[] { "transit-scaffolds" } },
            { "hotzone", new string[] { "infested" } }
        };

        /// <summary>
        /// zone title names to route keys; a title not listed gives no key
        /// </summary>
        private static Dictionary<string, string> routeKeys = new Dictionary<string, string>
        {
            { "sink", "sink" },
            { "chute", "chute" },
            { "ladder", "ladder" },
            { "rotten-duct", "duct" },
            { "hadal-diver", "diver" },
            { "hotzone", "hotzone" },
            { "infestedlabs", "infested" },
            { "chimney", "chimney" }
        };

        // names to show for each route
        private static Dictionary<string, string> routeLabels = new Dictionary<string, string>
        {
            { "sink", "Sink" },
            { "chute", "Chute" },
            { "ladder", "Ladder" },
            { "duct", "Duct" },
            { "diver", "Diver" },
            { "hotzone", "Hot Zone" },
            { "infested", "Infested Labs" },
            { "chimney", "Chimney" }
        };

        // the save flag that unlocks each route. the Chimney is checked by its
        // gamemode instead
        private static Dictionary<string, string> routeUnlocks = new Dictionary<string, string>
        {
            { "sink", "unlockedsink" },
            { "chute", "chutedoorunlocked" },
            { "duct", "hasvisited-deadmans-handle" },
            { "diver", "hadaldiverunlocked" }
        };

        public static string Label(string key)
        {
            string label;
            if (routeLabels.TryGetValue(key, out label))
            {
                return label;
            }
            return key;
        }

        public static bool RouteUnlocked(string key)
        {
            if (key == "chimney")
            {
                // the Chimney counts as unlocked when its gamemode is
                return RunSetup.GamemodeUnlocked(RunSetup.FindGamemode("Chimney"));
            }

            string flag;
            // routes with no flag here (Ladder, Hot Zone, Infested Labs) always count as unlocked
            if (!routeUnlocks.TryGetValue(key, out flag))
            {
                return true;
            }
            // a flag missing from the save counts as locked
            return StatManager.saveData.GetFlag(flag)?.value ?? false;
        }

        // the route key for a zone title, or for the Ladder gamemode
        public static string RouteKey(string regionName, string subregionName, string gamemodeName)
        {
            // the Ladder gamemode wins over any title; after that the region is tried before the
            // subregion
            if (gamemodeName == "Ladder")
            {
                return "ladder";
            }

            string key;
            if (regionName != null && routeKeys.TryGetValue(regionName, out key))
            {
                return key;
            }

            if (subregionName != null && routeKeys.TryGetValue(subregionName, out key))
            {
                return key;
            }

            return null;
        }

        /// <summary>
        /// rebuilds the legs from route and starts again at leg 0. e.g. chimney, sink, ladder,
        /// hotzone gives [chimney], [sink, ladder], [hotzone]; sink, ladder alone gives no legs,
        /// and Route stays the whole route
        /// </summary>
        public void PlanLegs()
        {
            legs.Clear();
            leg = 0;

            // the Chimney gets a run of its own, ahead of the rest
            List<string> rest = new List<string>(route);
            rest.Remove("chimney");

            if (route.Contains("chimney"))
            {
                legs.Add(new List<string> { "chimney" });
            }

            // with the Ladder on the route, the Hot Zone gets a run of its own
            // after the rest
            if (rest.Contains("hotzone") && rest.Contains("ladder"))
            {
                List<string> withoutHotZone = new List<string>(rest);
                withoutHotZone.Remove("hotzone");
                legs.Add(withoutHotZone);
                legs.Add(new List<string> { "hotzone" });
            }
            else if (legs.Count > 0)
            {
                // the rest only becomes a leg when the Chimney already made one; otherwise legs
                // stays empty
                legs.Add(rest);
            }
        }

        // true once every route of this leg but the Chimney was visited
        public bool LegDone()
        {
            // a leg with nothing but the Chimney, or an empty one, is done at once
            bool done = true;
            foreach (string key in Route)
            {
                if (key == "chimney")
                {
                    continue;
                }
                if (!visited.Contains(key))
                {
                    done = false;
                }
            }
            return done;
        }

        // false once the whole roll is covered
        public bool NextLeg()
        {
            // with no legs the bound is -1, so this is always false
            if (leg >= legs.Count - 1)
            {
                return false;
            }
            leg++;
            ResetProgress();
            return true;
        }

        // whether the whole roll has the route, whatever leg is in hand
        public bool HasRoute(string key)
        {
            return route.Contains(key);
        }

        // whether a run in this gamemode is one of the roll's runs
        public bool AppliesTo(M_Gamemode mode)
        {
            if (Utils.Same(mode.gamemodeName, gamemode))
            {
                return true;
            }

            // a roll with the Chimney on its route also plays the Chimney gamemode
            if (route.Contains("chimney") && Utils.Same(mode.gamemodeName, "Chimney"))
            {
                return true;
            }

            return false;
        }

        // whether the save's settings and trinkets for the gamemode are the ones
        // the roll set up
        public bool MatchesSave(M_Gamemode mode)
        {
            StatManager.SaveData save = StatManager.saveData;

            // a gamemode missing from the save has no settings, which only matches an empty
            // loadout
            List<string> settings = save.GetGameMode(mode.gamemodeName)?.activeSettings ?? new List<string>();
            List<string> wanted = activeSettings;
            // the Chimney played for another gamemode's roll is checked against the Chimney
            // settings; the trinkets are always checked against activeTrinkets
            if (Utils.Same(mode.gamemodeName, "Chimney") && !Utils.Same(gamemode, "Chimney"))
            {
                wanted = chimneySettings;
            }

            // compared as sets, so order and duplicates don't matter
            if (!new HashSet<string>(settings).SetEquals(wanted))
            {
                return false;
            }

            return new HashSet<string>(save.GetGamemodeTrinkets(mode.GetGamemodeName(true))).SetEquals(activeTrinkets);
        }

        // each run of a roll is checked off on its own, so doing one run can't
        // start marking off what the next one is supposed to cover
        public void ResetProgress()
        {
            // legs, leg and the loadouts stay; only this run's progress is cleared
            visited.Clear();
            offRoute.Clear();
            skipped.Clear();
            chimneyLooped = false;
            ladderLooped = false;
            Save();
        }

        // returns false when the key is null or was already visited
        public bool Visit(string key)
        {
            if (key == null)
            {
                return false;
            }
            if (visited.Contains(key))
            {
                return false;
            }

            visited.Add(key);

            // the Infested Labs count as off the route when the route has the Hot Zone
            bool onRoute;
            // e.g. with the Hot Zone on the leg, visiting the Infested Labs is marked off route
            if (key == "infested")
            {
                onRoute = !Route.Contains("hotzone");
            }
            else
            {
                // the Chimney stays on the route for every leg of a roll that has it
                onRoute = Route.Contains(key) || key == "chimney" && HasRoute(key);
            }
            if (!onRoute)
            {
                offRoute.Add(key);
            }

            Save();
            return true;
        }

        // checks a place against the points that show a route was passed by.
        // returns the routes this arrival newly marks as skipped
        public List<string> Arrive(string place)
        {
            List<string> cleared = new List<string>();
            if (place == null)
            {
                return cleared;
            }

            // only the current leg's routes are checked
            foreach (string key in Route)
            {
                string[] names;
                if (!skipPoints.TryGetValue(key, out names))
                {
                    continue;
                }

                bool match = false;
                foreach (string name in names)
                {
                    if (name.EndsWith("*"))
                    {
                        match = place.StartsWith(name.TrimEnd('*'), StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        match = Utils.Same(name, place);
                    }
                    if (match)
                    {
                        break;
                    }
                }

                // a route already visited or skipped is never reported again
                if (match && !visited.Contains(key) && !skipped.Contains(key))
                {
                    skipped.Add(key);
                    cleared.Add(key);
                }
            }

            // the file is only rewritten when something was newly skipped
            if (cleared.Count > 0)
            {
                Save();
            }
            return cleared;
        }
    }
}
