/*
 * Keeps a growing JSON log of the runs that came out of a roll. RunRecord is the shape of one
 * entry, and History.Record builds one from the roll plus the run's outcome and appends it to the
 * list stored at FilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace WheelOfJalnovia
{
    /// <summary>
    /// Public fields are what Newtonsoft.Json writes as keys, so a renamed field comes back at its
    /// default value when older entries are read.
    /// </summary>
    public class RunRecord
    {
        public DateTime ended;
        public string gamemode;
        public bool won;
        public float seconds;
        public float height;
        public float score;

        public List<WheelResult> results;
        public List<string> route;
        public List<string> visited;
        public List<string> offRoute;
    }

    public static class History
    {
        /// <summary>
        /// Lives in the BepInEx config folder, next to the roll file.
        /// </summary>
        public static readonly string FilePath = Path.Combine(Paths.ConfigPath, "obrotor.whiteknuckle.wheelofwuck.history.json");

        public static void Record(Roll roll, bool won, float seconds, float height, float score)
        {
            // the whole history is read, added to and written back on every record, so the file
            // grows by one entry per run; an empty or unreadable file starts a new history
            List<RunRecord> all = null;
            try
            {
                // A missing file leaves all null, and so does a file holding just JSON null; both
                // fall through to the new list below.
                if (File.Exists(FilePath)) all = JsonConvert.DeserializeObject<List<RunRecord>>(File.ReadAllText(FilePath));
            }
            catch (Exception e)
            {
                // After this warning the unreadable file is overwritten further down by a history
                // holding only this run.
                Plugin.Logger.LogWarning($"could not read {FilePath}, starting a new history: {e.Message}");
            }
            all ??= new List<RunRecord>();

            RunRecord rec = new RunRecord();
            rec.ended = DateTime.Now;
            // The live gamemode wins over the roll's own, so a Chimney leg of a campaign roll is
            // recorded as the Chimney.
            rec.gamemode = CL_GameManager.GetBaseGamemode()?.gamemodeName.Trim() ?? roll.gamemode;
            rec.won = won;
            rec.seconds = seconds;
            rec.height = height;
            rec.score = score;
            // These share the roll's list objects, but they are serialized straight away, so later
            // changes to the roll don't reach the file.
            rec.results = roll.results;
            rec.route = roll.route;
            rec.visited = roll.visited;
            rec.offRoute = roll.offRoute;
            all.Add(rec);

            File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));

            // all.Count doubles as the run number, e.g. a third entry of 124.6 s at 40.2 m logs as
            // "run 3 ... died after 125s at 40m".
            Plugin.Logger.LogInfo(string.Format("run {0} written to the history: {1} after {2:0}s at {3:0}m", all.Count, won ? "won" : "died", seconds, height));
        }
    }
}
