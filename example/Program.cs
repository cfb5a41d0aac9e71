// The example host: plays BepInEx's part (loads the plug-in), the game's part (starts the game stand-in
// and runs its frames) and the player's part (commands read from standard input, one a line).
//   dotnet run --project example -- GAMEDIR < commands.txt
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Keys are matched against the lower-cased first word of a line, and each action gets the rest
    /// of the line, trimmed, which is "" when there is none. Actions that pass arg on to InRun
    /// refuse an empty one, so "region" alone stops before WorldLoader is reached, while "pause
    /// extra" just ignores the extra word.
    /// </summary>
    static readonly Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>
    {
        { "menu", Menu },
        { "click", arg => View.Click(arg) },
        { "key", Key },
        { "wait", Wait },
        { "screen", arg => View.Print() },
        { "continue", Continue },
        { "region", arg => InRun(() => WorldLoader.instance.EnterRegion(arg), arg) },
        { "subregion", arg => InRun(() => WorldLoader.instance.EnterSubregion(arg), arg) },
        { "level", arg => InRun(() => WorldLoader.instance.EnterLevel(arg), arg) },
        { "gamemode", HandOver },
        { "levels", arg => InRun(() => WorldLoader.instance.SetBranch(Words(arg)), arg) },
        { "branch", Branch },
        { "title", Title },
        { "climb", Climb },
        { "pause", arg => InRun(() => CL_GameManager.gMan.TogglePause()) },
        { "revive", Revive },
        { "die", arg => InRun(() => ENT_Player.playerObject.Kill("host", null)) },
        { "win", arg => InRun(() => CL_GameManager.GetCurrentGamemode().Finish(CL_GameManager.gMan.RunTime(), true)) },
        { "restart", Restart },
        { "quit", arg => InRun(() => CL_GameManager.gMan.SaveAndQuit()) },
    };

    /// <summary>
    /// The game folder is the first argument, or the current folder when there is none. Commands
    /// are read until standard input ends. The exit code is 0 even when commands failed, since
    /// failures are only printed.
    /// </summary>
    public static int Main(string[] args)
    {
        Start(Path.GetFullPath(args.Length > 0 ? args[0] : "."));
        // the player's part
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
        return 0;
    }

    public static void Start(string gameDir)
    {
        string configDir = Path.Combine(gameDir, "BepInEx", "config");
        Directory.CreateDirectory(configDir);

        // BepInEx's part: the config folder first, since the plug-in reads it from its first line
        BepInEx.Paths.ConfigPath = configDir;
        GameObject manager = new GameObject("BepInEx_Manager");
        // A scene load destroys every root object outside the DontDestroyOnLoad scene, so this
        // line keeps the plug-in alive through scene changes.
        UnityEngine.Object.DontDestroyOnLoad(manager);
        // The new object is active, so the plug-in's Awake and OnEnable run inside this call,
        // before the game boots.
        manager.AddComponent<WheelOfJalnovia.Plugin>();

        // the game's part
        GameStart.Boot(gameDir);
        // This first frame applies a scene load if one is pending and gives the new behaviours
        // their Start.
        Engine.RunFrame();
    }

    // one command line of the player's
    public static void Run(string line)
    {
        // For "  Region North Cave " the name is "region" and the arg is "North Cave", so names
        // ignore case and args keep it. A command that throws is printed, and the next line still
        // runs.
        line = line.Trim();
        if (line == "" || line.StartsWith("#"))
        {
            return;
        }
        Console.WriteLine("> " + line);
        int space = line.IndexOf(' ');
        string name = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        if (!commands.TryGetValue(name, out Action<string> command))
        {
            Say("unknown command '" + name + "' (commands: " + string.Join(", ", commands.Keys) + ")");
            return;
        }
        try
        {
            command(arg);
        }
        catch (Exception e)
        {
            Say("the command failed: " + e);
        }
    }

    public static void Say(string message)
    {
        Console.WriteLine("! " + message);
    }

    static string[] Words(string arg)
    {
        // A run of spaces counts as one, so "a  b" gives two words and "" gives none.
        return arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    static bool InMenu()
    {
        return SceneManager.GetActiveScene().name == GameStart.MenuScene;
    }

    // runs an action of the live run, then one frame; needArg: the command needs a name
    static void InRun(Action action, string needArg = null)
    {
        // A null needArg means no name is needed, and "" means the name was left out. The frame
        // after the action lets the game react before the next command is read.
        if (needArg == "")
        {
            Say("this command needs a name");
            return;
        }
        if (Live())
        {
            action();
            Engine.RunFrame();
        }
    }

    static bool Live()
    {
        // A manager with no game in progress means the run has ended; no manager at all means no
        // run was started.
        if (!CL_GameManager.IsInGame())
        {
            Say(CL_GameManager.gMan != null ? "the run is over: restart it, or go to the menu" : "not in a run");
            return false;
        }
        return true;
    }

    static void Menu(string arg)
    {
        if (CL_GameManager.IsInGame())
        {
            Say("the run is still on: quit keeps it saved, die or win end it");
            return;
        }
        M_Gamemode mode = arg == "" ? GameStart.menuGamemode : GameContent.Find(arg);
        if (mode == null)
        {
            Say("no gamemode called '" + arg + "' (" + string.Join(", ", GameContent.gamemodes.Select(m => m.gamemodeName)) + ")");
            return;
        }
        if (!GameContent.Unlocked(mode))
        {
            Say(mode.gamemodeName + " is locked: it needs the achievement " + mode.unlockAchievement + " in the save");
            return;
        }
        GameStart.LoadMenu(mode);
        Engine.RunFrame();
    }

    static void Key(string arg)
    {
        // Enum.TryParse also accepts numbers and ignores case. "27" gives Escape and passes, while
        // "5" parses to a value that IsDefined rejects.
        if (!Enum.TryParse(arg, true, out KeyCode key) || !Enum.IsDefined(typeof(KeyCode), key) || key == KeyCode.None)
        {
            Say("no key called '" + arg + "' (a KeyCode name: Escape, F3, F6, F8, ...)");
            return;
        }
        // Input.Press makes the key down during the next frame only, which is the frame run here.
        Input.Press(key);
        Engine.RunFrame();
    }

    static void Wait(string arg)
    {
        // For "0.5", RunSeconds runs 30 frames of 1/60 s each; "0" runs none.
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
        {
            Say("wait needs a number of seconds");
            return;
        }
        Engine.RunSeconds(seconds);
    }

    static void Continue(string arg)
    {
        if (!InMenu() || UI_GamemodeScreen.instance == null)
        {
            Say("continue works in the menu");
            return;
        }
        if (!UI_GamemodeScreen.instance.ContinueRun())
        {
            Say("there is no saved run (quit saves one)");
            return;
        }
        Engine.RunFrame();
    }

    static void HandOver(string arg)
    {
        // The name is checked before the run, so a wrong name is reported even when no run is
        // live.
        M_Gamemode mode = GameContent.Find(arg);
        if (mode == null)
        {
            Say("no gamemode called '" + arg + "'");
            return;
        }
        InRun(() => CL_GameManager.gMan.HandOver(mode));
    }

    static void Branch(string arg)
    {
        InRun(() =>
        {
            UT_BranchGenerator generator = UnityEngine.Object.FindObjectOfType<UT_BranchGenerator>();
            // Each word becomes a branch with only its name set, and the list replaces the
            // generator's branch list before Generate. FindObjectOfType sees only active objects.
            generator.branch = Words(arg).Select(n => new M_GenerationBranch { name = n }).ToList();
            generator.Generate();
        }, arg);
    }

    static void Title(string arg)
    {
        // "Upper|Deep" sets region to "Upper" and subRegion to "Deep"; without a '|' the subregion
        // is empty.
        string[] parts = arg.Split('|');
        InRun(() =>
        {
            UT_ZoneTitler titler = UnityEngine.Object.FindObjectOfType<UT_ZoneTitler>();
            titler.region = parts[0].Trim();
            titler.subRegion = parts.Length > 1 ? parts[1].Trim() : "";
            titler.Play();
        }, arg);
    }

    static void Climb(string arg)
    {
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float metres))
        {
            Say("climb needs a height in metres");
            return;
        }
        InRun(() => CL_GameManager.gMan.Climb(metres));
    }

    static void Revive(string arg)
    {
        if (!Live())
        {
            return;
        }
        // No frame is run here: the flag is only set, for the next death to use.
        ENT_Player.playerObject.reviveReady = true;
        Console.WriteLine("  the next death revives the player");
    }

    static void Restart(string arg)
    {
        // Only a manager is needed, not a live run, so this still works after the run is over,
        // when InRun would refuse.
        if (CL_GameManager.gMan == null)
        {
            Say("not in a run");
            return;
        }
        CL_GameManager.gMan.RestartScene();
        Engine.RunFrame();
    }
}
