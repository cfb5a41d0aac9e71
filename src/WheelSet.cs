/*
 * Holds the wheel definitions read from the embedded wheels.json resource, plus the title, colours
 * and the settings Apply switches off before each roll. Load reads the resource only while Current
 * is null and keeps the result there. ObjectCreationHandling.Replace makes lists in the JSON
 * replace the initializer defaults instead of being appended to them.
 */
namespace WheelOfJalnovia;

using System.Collections.Generic;
using Newtonsoft.Json;

public class WheelSet
{
    public static WheelSet Current;

    public string title = "Wheel of Jalnovia";
    public List<string> colors = new List<string>
    {
        "#3369E8",
        "#D50F25",
        "#EEB211",
        "#009925",
    };
    /// <summary>
    /// Switched off in the rolled gamemode, and in the Chimney when the route uses it, before the
    /// roll's own settings are written.
    /// </summary>
    public List<string> clearSettings = new List<string>
    {
        "ironknuckle",
        "competitive",
    };
    public List<WheelDef> wheels = new List<WheelDef>();

    public static void Load()
    {
        if (Current != null)
        {
            return;
        }
        using (var reader = new System.IO.StreamReader(typeof(WheelSet).Assembly.GetManifestResourceStream("wheels.json")))
        {
            var settings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
            };
            Current = JsonConvert.DeserializeObject<WheelSet>(reader.ReadToEnd(), settings);
        }
    }
}

public class WheelDef
{
    public string id;
    public string title;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool campaign;
    /// <summary>
    /// A number is a fixed spin count; any other text is the id of the wheel whose wins' counts
    /// give the spin count, as WheelLogic.SpinsFor reads it.
    /// </summary>
    public string spins = "1";
    /// <summary>
    /// A unique wheel drops an entry from Live once it has been won.
    /// </summary>
    public bool unique = true;
    public List<EntryDef> entries = new List<EntryDef>();
}

[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class EntryDef
{
    public string text;
    public Dictionary<string, bool> settings;
    public List<string> route;
    public string trinket;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int count;
    public string note;
    /// <summary>
    /// Relative chance in Pick; zero or less keeps the entry off the wheel.
    /// </summary>
    public float weight = 1f;
    // The default; the player's picks override it.
    public bool enabled = true;
}
