// Stand-in for the game's run classes (the game manager, the player, the world loader, the branch
// generator, the zone titler) and for its run scenes ("Game-Campaign", ...), which are built in code when
// they load: no level geometry, no art. Where the player is, how high and whether they die is set from
// outside (the example host plays the player).
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CL_GameManager : MonoBehaviour
{
    public static CL_GameManager gMan;
    // what PLAY or a restart loads
    public static M_Gamemode gamemode;

    private M_Gamemode baseGamemode;
    // set when the run hands over to another gamemode (as the Ladder does)
    private M_Gamemode currentGamemode;
    public bool isPaused;

    public TextMeshProUGUI statusText;
    public GameObject pauseMenu;
    public GameObject endScreen;
    public TextMeshProUGUI endTitle;
    public TextMeshProUGUI endText;

    float runTime;
    float height;
    float bestHeight;
    float reviveUntil = -1f;
    bool ended;
    // the run's Hardmode, taken when it starts
    bool hardmode;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        gMan = this;
        baseGamemode = gamemode;
        StatManager.SaveData.SavedRun saved = CL_SaveManager.GetSessionSave();
        if (CL_SaveManager.loadSessionSaveOnLoad && saved != null)
        {
            CL_SaveManager.isSavedRun = true;
            hardmode = saved.hardmode;
            runTime = saved.seconds;
            height = bestHeight = saved.height;
            Debug.Log("the saved " + baseGamemode.gamemodeName + " run continues at " + bestHeight.ToString("0") + " m");
        }
        else
        {
            // a new run takes the place of a saved one
            CL_SaveManager.isSavedRun = false;
            hardmode = baseGamemode.HasActiveSetting("hardmode");
            CL_SaveManager.RunEnded(baseGamemode.gamemodeName, IsHardmode());
            Debug.Log("a " + baseGamemode.gamemodeName + " run starts");
        }
    }

    private void Start()
    {
        CL_SaveManager.loadSessionSaveOnLoad = false;
    }

    private void Update()
    {
        if (!ended && !isPaused)
        {
            runTime += Time.deltaTime;
        }
        statusText.text = GetCurrentGamemode().gamemodeName + " - " + height.ToString("0") + " m (best " + bestHeight.ToString("0") + " m) - " + runTime.ToString("0") + " s";
    }

    public static M_Gamemode GetBaseGamemode()
    {
        return gMan != null ? gMan.baseGamemode : gamemode;
    }

    public static M_Gamemode GetCurrentGamemode()
    {
        if (gMan == null)
        {
            return gamemode;
        }
        return gMan.currentGamemode != null ? gMan.currentGamemode : gMan.baseGamemode;
    }

    // the run hands over to another gamemode; the base gamemode stays
    public void HandOver(M_Gamemode mode)
    {
        currentGamemode = mode;
    }

    public static bool IsInGame()
    {
        return gMan != null && !gMan.ended;
    }

    // the run's own Hardmode; out of a run there is none
    public static bool IsHardmode()
    {
        return gMan != null && gMan.hardmode;
    }

    public static string GetGamemodeName(bool includeHardmode, bool useBase)
    {
        M_Gamemode mode = useBase ? GetBaseGamemode() : GetCurrentGamemode();
        if (mode == null)
        {
            return "";
        }
        return includeHardmode && IsHardmode() ? mode.gamemodeName + "-Hardmode" : mode.gamemodeName;
    }

    public float GetPlayerBestTravelDistance()
    {
        return bestHeight;
    }

    public bool IsReviving()
    {
        return Time.unscaledTime < reviveUntil;
    }

    public float RunTime()
    {
        return runTime;
    }

    public void Climb(float metres)
    {
        height = metres;
        bestHeight = Mathf.Max(bestHeight, metres);
    }

    // the player comes back where the run was saved, before any named place
    public void Revive()
    {
        reviveUntil = Time.unscaledTime + 1f;
        WorldLoader.instance.ClearPlace();
        Debug.Log("the player is revived");
    }

    public void TogglePause()
    {
        isPaused = !isPaused && !ended;
        pauseMenu.SetActive(isPaused);
    }

    // loads the run again, in CL_GameManager.gamemode; a continued run resumes its session save
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RestartScene()
    {
        if (CL_SaveManager.isSavedRun && CL_SaveManager.HasSessionSave(gamemode.gamemodeName, hardmode))
        {
            CL_SaveManager.loadSessionSaveOnLoad = true;
        }
        ended = true;
        SceneManager.LoadScene(gamemode.gamemodeScene);
    }

    public static void ChangeState(string state)
    {
        if (state == "restart" && gMan != null)
        {
            gMan.RestartScene();
        }
    }

    // called by M_Gamemode.Finish
    public void EndRun(M_Gamemode mode, float time, bool hasFinished)
    {
        if (ended)
        {
            return;
        }
        ended = true;
        isPaused = false;
        pauseMenu.SetActive(false);
        CL_SaveManager.RunEnded(baseGamemode.gamemodeName, IsHardmode());
        string result = (hasFinished ? "reached the end" : "died") + " after " + time.ToString("0") + " s at " + bestHeight.ToString("0") + " m, score " + mode.GetPlayerScore(hasFinished).ToString("0");
        endTitle.text = hasFinished ? "YOU MADE IT" : "YOU DIED";
        endText.text = mode.gamemodeName + ": " + result;
        endScreen.SetActive(true);
        Debug.Log("the " + mode.gamemodeName + " run is over: " + result);
    }

    // leaves the run for the menu, saved for continue
    public void SaveAndQuit()
    {
        if (ended)
        {
            return;
        }
        ended = true;
        CL_SaveManager.SaveSession(new StatManager.SaveData.SavedRun { gamemode = baseGamemode.gamemodeName, hardmode = IsHardmode(), seconds = runTime, height = bestHeight });
        Debug.Log("the " + baseGamemode.gamemodeName + " run is saved, continue it from the menu");
        GameStart.LoadMenu(baseGamemode);
    }
}

public class ENT_Player : MonoBehaviour
{
    public static ENT_Player playerObject;
    // the next death revives instead (the host's revive)
    public bool reviveReady;

    private void Awake()
    {
        playerObject = this;
    }

    // ends the run through the gamemode's Finish, unless a revive is ready
    public void Kill(string deathType, GameObject source)
    {
        CL_GameManager man = CL_GameManager.gMan;
        if (!CL_GameManager.IsInGame())
        {
            return;
        }
        if (reviveReady)
        {
            reviveReady = false;
            man.Revive();
            return;
        }
        CL_GameManager.GetCurrentGamemode().Finish(man.RunTime(), false);
    }
}

public class WorldLoader : MonoBehaviour
{
    public static WorldLoader instance;

    private M_Region currentRegion;
    private M_Subregion currentSubregion;
    private LevelInfo currentLevel;
    public BranchInfo currentBranch;

    private void Awake()
    {
        instance = this;
    }

    public LevelInfo GetCurrentLevel()
    {
        return currentLevel;
    }

    public void ClearPlace()
    {
        currentRegion = null;
        currentSubregion = null;
        currentLevel = null;
    }

    public void EnterRegion(string name)
    {
        currentRegion = new M_Region { name = name, regionName = name };
    }

    public void EnterSubregion(string name)
    {
        currentSubregion = new M_Subregion { name = name, subregionName = name };
    }

    public void EnterLevel(string name)
    {
        currentLevel = new LevelInfo(name);
    }

    // the levels of the branch being played; "-" stands for a level that is missing
    public void SetBranch(IEnumerable<string> levels)
    {
        currentBranch = new BranchInfo();
        foreach (string level in levels)
        {
            currentBranch.levelTracker.Add(new LevelInfo(level == "-" ? null : level));
        }
    }

    public class BranchInfo
    {
        public List<LevelInfo> levelTracker = new List<LevelInfo>();
    }

    public class LevelInfo
    {
        M_Level level;

        public LevelInfo(string levelName)
        {
            if (levelName != null)
            {
                level = new M_Level { name = levelName, levelName = levelName };
            }
        }

        // null for a level that is missing
        public M_Level GetLevel()
        {
            return level;
        }
    }
}

public class UT_BranchGenerator : MonoBehaviour
{
    public List<M_GenerationBranch> branch = new List<M_GenerationBranch>();

    // builds the branches in the list (nothing to build here)
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Generate()
    {
    }
}

public class UT_ZoneTitler : MonoBehaviour
{
    public string region;
    public string subRegion;
    public TextMeshProUGUI titleText;

    // shows the zone's title for a few seconds
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play()
    {
        StopAllCoroutines();
        StartCoroutine(ShowTitle());
    }

    IEnumerator ShowTitle()
    {
        titleText.text = (region ?? "").ToUpperInvariant() + "\n" + (subRegion ?? "");
        yield return new WaitForSeconds(3f);
        titleText.text = "";
    }
}

// builds a run scene: the game manager, the world, the player, the generator, the titler and the game's
// own screen (status line, zone title, pause menu, end screen)
public static class RunScene
{
    public static void Build()
    {
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject canvas = GameUI.Canvas("GameScreen", 0);
        TextMeshProUGUI status = GameUI.Text(canvas, "Status", "");
        TextMeshProUGUI title = GameUI.Text(canvas, "ZoneTitle", "");

        GameObject pause = GameUI.Panel(canvas, "PauseMenu");
        pause.SetActive(false);
        GameUI.Text(pause, "Title", "PAUSED");
        GameUI.Button(pause, "Resume", "RESUME", () => CL_GameManager.gMan.TogglePause());
        GameUI.Button(pause, "Quit", "SAVE AND QUIT", () => CL_GameManager.gMan.SaveAndQuit());

        GameObject end = GameUI.Panel(canvas, "EndScreen");
        end.SetActive(false);
        TextMeshProUGUI endTitle = GameUI.Text(end, "Title", "");
        TextMeshProUGUI endText = GameUI.Text(end, "Result", "");
        GameUI.Button(end, "Restart", "RESTART", () => CL_GameManager.gMan.RestartScene());
        GameUI.Button(end, "Menu", "MAIN MENU", () => GameStart.LoadMenu(CL_GameManager.GetBaseGamemode()));

        GameObject world = new GameObject("World");
        world.AddComponent<WorldLoader>();
        new GameObject("Player").AddComponent<ENT_Player>();
        GameObject generator = new GameObject("BranchGenerator");
        generator.transform.SetParent(world.transform, false);
        generator.AddComponent<UT_BranchGenerator>();
        GameObject titler = new GameObject("ZoneTitler");
        titler.transform.SetParent(world.transform, false);
        titler.AddComponent<UT_ZoneTitler>().titleText = title;

        // last, so the world and the player are there when a patch on its Awake looks at them
        GameObject manager = new GameObject("GameManager");
        manager.SetActive(false);
        CL_GameManager man = manager.AddComponent<CL_GameManager>();
        man.statusText = status;
        man.pauseMenu = pause;
        man.endScreen = end;
        man.endTitle = endTitle;
        man.endText = endText;
        manager.SetActive(true);
    }
}
