// Stand-in for the game's menu classes (the gamemode screen, its difficulty toggles, the trinket picker
// with PLAY, the back button, the open/close animation) and for its "Main-Menu" scene, which is built in
// code when it loads: no scene file, no art.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI_GamemodeScreen : MonoBehaviour
{
    public static UI_GamemodeScreen instance;

    private M_Gamemode baseGamemode;
    public GameObject loadingText;
    public TextMeshProUGUI titleText;
    public UI_TrinketPicker trinketPicker;
    public List<UI_GamemodeSetting> settings = new List<UI_GamemodeSetting>();

    private void Awake()
    {
        instance = this;
    }

    public M_Gamemode GetGamemode()
    {
        return baseGamemode;
    }

    // shows a gamemode as the game does: the picker is initialized, then enabled with the screen
    public void Open(M_Gamemode mode)
    {
        gameObject.SetActive(false);
        baseGamemode = mode;
        titleText.text = mode.gamemodeName.ToUpperInvariant();
        foreach (UI_GamemodeSetting setting in settings)
        {
            setting.Setup(mode);
        }
        trinketPicker.Initialize(mode);
        gameObject.SetActive(true);
    }

    // shows what the save now holds
    public void RefreshCurrentGamemode()
    {
        foreach (UI_GamemodeSetting setting in settings)
        {
            setting.Refresh();
        }
        trinketPicker.ReloadTrinkets();
    }

    // what PLAY calls
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadGamemode()
    {
        CL_GameManager.gamemode = baseGamemode;
        if (loadingText != null)
        {
            loadingText.SetActive(true);
        }
        SceneManager.LoadScene(baseGamemode.gamemodeScene);
    }

    // continues the run saved with quit; false when there is none
    public bool ContinueRun()
    {
        StatManager.SaveData.SavedRun run = CL_SaveManager.GetSessionSave();
        M_Gamemode mode = run == null ? null : GameContent.Find(run.gamemode);
        if (mode == null)
        {
            return false;
        }
        CL_SaveManager.loadSessionSaveOnLoad = true;
        baseGamemode = mode;
        LoadGamemode();
        return true;
    }
}

public class UI_TrinketPicker : MonoBehaviour
{
    public Button playButton;
    public TextMeshProUGUI trinketText;
    public TextMeshProUGUI bindingText;
    public TextMeshProUGUI budgetText;
    private M_Gamemode currentGamemode;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(M_Gamemode gamemode)
    {
        currentGamemode = gamemode;
        ReloadTrinkets();
    }

    // shows the save's trinkets of the gamemode; PLAY is locked while they cost more than the bindings give
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReloadTrinkets()
    {
        if (currentGamemode == null)
        {
            return;
        }
        List<string> trinkets = new List<string>();
        List<string> bindings = new List<string>();
        int budget = 1;
        foreach (string id in StatManager.saveData.GetGamemodeTrinkets(currentGamemode.GetGamemodeName(true)))
        {
            Trinket trinket = currentGamemode.availableTrinkets.trinkets.Find(t => t.name == id)
                ?? currentGamemode.availableTrinkets.bindings.Find(t => t.name == id);
            if (trinket == null)
            {
                trinkets.Add(id + " (unknown)");
            }
            else if (trinket.isBinding)
            {
                bindings.Add(trinket.title);
                budget += trinket.cost;
            }
            else
            {
                trinkets.Add(trinket.title);
                budget -= trinket.cost;
            }
        }
        trinketText.text = "Trinkets: " + (trinkets.Count == 0 ? "none" : string.Join(", ", trinkets));
        bindingText.text = "Bindings: " + (bindings.Count == 0 ? "none" : string.Join(", ", bindings));
        budgetText.text = budget < 0 ? "Too expensive: " + (-budget) + " over budget" : "Budget left: " + budget;
        playButton.interactable = budget >= 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
        ReloadTrinkets();
    }
}

// one difficulty setting of the gamemode screen: ticking it writes the setting to the save
public class UI_GamemodeSetting : MonoBehaviour
{
    public Toggle toggle;
    public GamemodeSetting gamemodeSetting;
    public TextMeshProUGUI label;
    private M_Gamemode gamemode;

    public void Setup(M_Gamemode mode)
    {
        gamemode = mode;
        // the toggle is named after the setting id
        gamemodeSetting = mode.gamemodeSettings.Find(s => s.id == name);
        label.text = gamemodeSetting.title;
        string id = gamemodeSetting.id;
        bool allowed = id == "hardmode" ? mode.allowHardmode : id == "ironknuckle" ? mode.allowIronKnuckle : mode.allowCompetitive;
        toggle.interactable = allowed && (gamemodeSetting.unlock == null || gamemodeSetting.unlock.CheckUnlock());
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(Changed);
        Refresh();
    }

    public void Refresh()
    {
        toggle.SetIsOnWithoutNotify(StatManager.saveData.IsSettingActive(gamemode.gamemodeName, gamemodeSetting.id));
        UpdateColor();
    }

    void Changed(bool on)
    {
        StatManager.saveData.SetSetting(gamemode.gamemodeName, gamemodeSetting.id, on);
        if (on)
        {
            foreach (string other in gamemodeSetting.exclusiveSettings)
            {
                StatManager.saveData.SetSetting(gamemode.gamemodeName, other, false);
            }
        }
        StatManager.instance.SaveStats(true);
        UI_GamemodeScreen.instance.RefreshCurrentGamemode();
    }

    private void UpdateColor()
    {
        label.color = toggle.isOn ? Color.white : Color.gray;
    }
}

// on PLAY: the button selected when the screen opens (no selection is drawn here)
public class UI_FirstSelect : MonoBehaviour
{
}

// on PLAY: copies the button's selected colour to its label (no colours are drawn here)
public class UI_CopySelectedColor : MonoBehaviour
{
}

// Escape presses the button it is on
public class UI_CloseButtonOnBack : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        Button button = GetComponent<Button>();
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
        }
    }
}

// opens and closes a panel; no tweens here, so Show and Hide take effect at once
public class UI_LerpOpen : MonoBehaviour
{
    public bool startHidden;
    public Vector3 startScale = new Vector3(0.9f, 0.9f, 1f);
    public float scaleLerpTime = 0.2f;
    public bool affectPosition;
    public Ease easeIn = Ease.OutCubic;
    public Ease easeOut = Ease.InCubic;
    public bool fadeInCanvasGroup = true;
    public float fadeInLerpTime = 0.3f;
    public float fadeOutLerpTime = 0.3f;
    public UnityEvent eventOnShow = new UnityEvent();
    public UnityEvent eventOnHide = new UnityEvent();

    private void Awake()
    {
        if (startHidden)
        {
            Apply(false);
        }
    }

    public void Show()
    {
        Apply(true);
        if (eventOnShow != null)
        {
            eventOnShow.Invoke();
        }
    }

    public void Hide()
    {
        Apply(false);
        if (eventOnHide != null)
        {
            eventOnHide.Invoke();
        }
    }

    void Apply(bool shown)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.alpha = shown ? 1f : 0f;
        }
        transform.localScale = shown ? Vector3.one : startScale;
    }
}

// builds the "Main-Menu" scene: a gamemode list (where BACK goes) and the gamemode screen of one gamemode
public static class MainMenu
{
    public static void Build(M_Gamemode mode)
    {
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject canvas = GameUI.Canvas("MainMenu", 0);

        GameObject list = GameUI.Panel(canvas, "GamemodeList");
        list.SetActive(false);
        GameUI.Text(list, "Title", "GAMEMODES");
        foreach (M_Gamemode each in GameContent.gamemodes)
        {
            M_Gamemode target = each;
            Button pick = GameUI.Button(list, target.gamemodeName, target.gamemodeName.ToUpperInvariant(), () => GameStart.LoadMenu(target));
            pick.interactable = GameContent.Unlocked(target);
        }

        // built inactive, so the picker wakes once PLAY is in place
        GameObject screenObject = GameUI.Panel(canvas, "GamemodeScreen");
        screenObject.SetActive(false);
        UI_GamemodeScreen screen = screenObject.AddComponent<UI_GamemodeScreen>();
        screen.titleText = GameUI.Text(screenObject, "Title", "");

        GameObject settings = GameUI.Panel(screenObject, "Settings");
        foreach (GamemodeSetting setting in mode.gamemodeSettings)
        {
            TextMeshProUGUI label;
            Toggle toggle = GameUI.Toggle(settings, setting.id, setting.title, out label);
            UI_GamemodeSetting option = toggle.gameObject.AddComponent<UI_GamemodeSetting>();
            option.toggle = toggle;
            option.label = label;
            screen.settings.Add(option);
        }

        GameObject pickerObject = GameUI.Panel(screenObject, "TrinketPicker");
        UI_TrinketPicker picker = pickerObject.AddComponent<UI_TrinketPicker>();
        picker.trinketText = GameUI.Text(pickerObject, "Trinkets", "");
        picker.bindingText = GameUI.Text(pickerObject, "Bindings", "");
        picker.budgetText = GameUI.Text(pickerObject, "Budget", "");
        GameObject row = GameUI.Panel(pickerObject, "PlayRow");
        row.AddComponent<HorizontalLayoutGroup>();
        Button play = GameUI.Button(row, "PlayButton", "PLAY", screen.LoadGamemode);
        play.gameObject.AddComponent<UI_FirstSelect>();
        play.gameObject.AddComponent<UI_CopySelectedColor>();
        picker.playButton = play;
        screen.trinketPicker = picker;

        screen.loadingText = GameUI.Text(screenObject, "Loading", "LOADING...").gameObject;
        screen.loadingText.SetActive(false);

        Button back = GameUI.Button(screenObject, "BackButton", "BACK", () =>
        {
            screenObject.SetActive(false);
            list.SetActive(true);
        });
        back.gameObject.AddComponent<UI_CloseButtonOnBack>();

        screen.Open(mode);
    }
}
