// Stand-in for the game's start-up: makes the content, loads the save and builds each
// scene in code when it loads (no scene files), plus the plain UI pieces those scenes are made of
// (no art: blank images and placeholder fonts).
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameStart
{
    public const string MenuScene = "Main-Menu";
    // the gamemode the menu shows when it loads
    public static M_Gamemode menuGamemode;

    // starts the game: content, scene builders, the save (GAMEDIR/save.json), then the menu
    public static void Boot(string gameDir)
    {
        GameContent.Create();
        SceneManager.sceneLoaded += Loaded;
        StatManager.SavePath = Path.Combine(gameDir, "save.json");
        GameObject stats = new GameObject("StatManager");
        Object.DontDestroyOnLoad(stats);
        stats.AddComponent<StatManager>().LoadStats();
        LoadMenu(GameContent.Find("Campaign"));
    }

    public static void LoadMenu(M_Gamemode mode)
    {
        menuGamemode = mode;
        SceneManager.LoadScene(MenuScene);
    }

    static void Loaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == MenuScene)
        {
            MainMenu.Build(menuGamemode);
        }
        else if (GameContent.gamemodes.Exists(m => m.gamemodeScene == scene.name))
        {
            RunScene.Build();
        }
    }
}

// the plain UI pieces the game's scenes are built from
public static class GameUI
{
    public static GameObject Canvas(string name, int sortingOrder)
    {
        GameObject go = new GameObject(name);
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        go.AddComponent<CanvasScaler>();
        go.AddComponent<GraphicRaycaster>();
        return go;
    }

    public static GameObject Panel(GameObject parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static TextMeshProUGUI Text(GameObject parent, string name, string text)
    {
        TextMeshProUGUI tmp = Panel(parent, name).AddComponent<TextMeshProUGUI>();
        tmp.font = Font();
        tmp.fontSize = 32f;
        tmp.text = text;
        return tmp;
    }

    public static Button Button(GameObject parent, string name, string label, UnityAction onClick)
    {
        GameObject go = Panel(parent, name);
        Image image = go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        button.targetGraphic = image;
        button.onClick.AddListener(onClick);
        Text(go, "Text", label);
        return button;
    }

    public static Toggle Toggle(GameObject parent, string name, string label, out TextMeshProUGUI text)
    {
        GameObject go = Panel(parent, name);
        Image box = go.AddComponent<Image>();
        Toggle toggle = go.AddComponent<Toggle>();
        toggle.targetGraphic = box;
        toggle.graphic = Panel(go, "Checkmark").AddComponent<Image>();
        text = Text(go, "Label", label);
        return toggle;
    }

    static TMP_FontAsset Font()
    {
        foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
        {
            if (font.name == "Ticketing SDF Smooth")
            {
                return font;
            }
        }
        return TMP_Settings.defaultFontAsset;
    }
}
