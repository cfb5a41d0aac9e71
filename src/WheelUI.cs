using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Febucci.UI;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WheelOfJalnovia;

public class WheelUI : MonoBehaviour
{
    public static WheelUI Current { get; private set; }
    public static bool IsOpen => Current != null;

    // Where each half of the screen sits, and how big they are.
    static readonly Vector2 WheelCentre = new(-290f, -50f);
    static readonly Vector2 PanelCentre = new(335f, -50f);
    static readonly Vector2 PanelSize = new(440f, 560f);
    static readonly Vector2 Middle = new(.5f, .5f);

    public static readonly Color Ink = Color.white;
    public static readonly Color Frame = Utils.Hex("#A1A1A1");
    public static readonly Color Orange = Utils.Hex("#FF9D00");
    public static readonly Color Red = Utils.Hex("#FF2F39");
    public static readonly Color Magenta = Utils.Hex("#B43EA8");
    public static readonly Color Dim = Utils.Hex("#9F9F9F");

    public static float SpinSeconds = 6f;
    public static int SpinTurns = 5;

    const float Radius = 290f;

    WheelSet set;
    Func<Roll, List<string>> apply;
    float pointerReturn = 160f;
    M_Gamemode mode;

    RectTransform wheelGroup;
    RectTransform wheel;
    RectTransform pointer;
    Image wheelImage;

    TextMeshProUGUI resultsText;
    TextMeshProUGUI hint;
    GameObject winnerPanel;
    TextAnimator_TMP winnerText;

    Button actionButton;
    Button resetButton;
    Button settingsButton;
    Button cancelButton;
    Button lastButton;

    GameObject selectedBefore;
    List<WheelResult> results = new();

    AudioClip tickClip;
    AudioClip winClip;

    float[] starts;
    float[] spans;
    Color[] sliceColors;
    Sprite highlight;
    int lastSlice;

    float pointerKick;

    UI_LerpOpen window;
    UI_LerpOpen winnerLerp;
    bool closing;

    float lastDegrees;
    float lastDegreesTime;
    float wheelSpeed;
    int spinCount;
    bool actionPressed;
    bool resetPressed;
    bool useLast;
    bool previewLast;
    bool wasReset;

    public static void Open(WheelSet set, M_Gamemode mode, Func<Roll, List<string>> apply)
    {
        // Only one overlay at a time; a second call while one is open does nothing.
        if (Current != null)
            return;
        var go = new GameObject("WheelOfJalnovia_Overlay");
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Close to the 32767 limit, so the overlay draws over the game's own canvases.
        canvas.sortingOrder = 32000;
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = .5f;
        go.AddComponent<GraphicRaycaster>();

        // set, mode and apply are filled in after AddComponent but before Start, where Build and
        // Run first use them.
        Current = go.AddComponent<WheelUI>();
        Current.set = set;
        Current.mode = mode;
        Current.apply = apply;
    }

    public void Press()
    {
        // Ignored while the button is locked, as it is during a spin.
        if (actionButton.interactable)
            actionPressed = true;
    }

    public void Reset()
    {
        if (!resetButton.interactable)
            return;
        // Also sets actionPressed, which releases whichever WaitForAction Run is in; Run then sees
        // resetPressed.
        resetPressed = true;
        actionPressed = true;
    }

    void Start()
    {
        Build();
        window.Show();
        // Kept so OnDestroy can hand the selection back.
        selectedBefore = EventSystem.current.currentSelectedGameObject;

        // click_01 plays softly under every menu move, which makes it the wheel's tick.
        foreach (var clip in Resources.FindObjectsOfTypeAll<AudioClip>())
        {
            // If no clip has either name, the matching field stays null.
            if (clip.name == "click_01")
                tickClip = clip;
            if (clip.name == "mbutton1")
                winClip = clip;
        }
        StartCoroutine(Run());
    }

    void OnDestroy()
    {
        StopFades(gameObject);
        ClearWheel();
        DestroySprite(pointer.GetComponent<Image>().sprite);
        EventSystem.current?.SetSelectedGameObject(selectedBefore);
        // Close has already cleared Current if it ran; this covers the object being destroyed some
        // other way.
        if (Current == this)
            Current = null;
    }

    // Closes the settings page when it's open, otherwise cancels the wheel.
    public void Back()
    {
        if (closing)
            return;
        if (WheelSettings.IsOpen)
        {
            WheelSettings.Current.Close();
            return;
        }
        Cancel();
    }

    void Update()
    {
        if (closing)
            return;
        if (Input.GetKeyDown(KeyCode.Escape))
            Back();

        // Buttons still respond when clicked, but their highlight sticks in selected colour otherwise.
        if (EventSystem.current.currentSelectedGameObject != null)
            EventSystem.current.SetSelectedGameObject(null);

        // Eases the pointer back at the speed the last tick set, in degrees per second. Unscaled
        // time is used throughout, so the overlay keeps its pace whatever Time.timeScale is.
        pointerKick = Mathf.MoveTowards(pointerKick, 0, Time.unscaledDeltaTime * pointerReturn);
        pointer.localRotation = Quaternion.Euler(0, 0, pointerKick);
    }

    void Build()
    {
        // Stretched over the whole screen.
        var screen = transform.Rect("Window", Vector2.zero, Vector2.zero);
        screen.anchorMin = Vector2.zero;
        screen.anchorMax = Vector2.one;
        screen.offsetMin = screen.offsetMax = Vector2.zero;
        var dim = screen.gameObject.Fill("Dim", new Color(.02f, .02f, .03f, .92f));
        // Catches every click, so nothing under the overlay receives one.
        dim.raycastTarget = true;

        // Reaches past the screen's edges so nothing shows around it.
        dim.rectTransform.offsetMin = new(-300, -200);
        dim.rectTransform.offsetMax = new(300, 200);

        Shaky(screen.Text("Title", new(1200, 80), new(0, -10), "", 56, TextAlignmentOptions.Center, Ink, Middle + new Vector2(0, .5f))).SetText(set.title.ToUpperInvariant());

        // One parent for the whole wheel, pointer included, with no layout of its
        // own, so every stage can move the pair without pushing them apart.
        wheelGroup = screen.Rect("WheelGroup", Vector2.zero, Vector2.zero);
        wheel = wheelGroup.Rect("Wheel", new(580, 580), WheelCentre);
        wheelImage = wheel.gameObject.AddComponent<Image>();
        wheelImage.raycastTarget = false;

        // The pivot is on the right, so the tip reaches 342 - 60 = 282 from the centre, 8 inside
        // the 290 radius. The sprite is drawn at twice this size.
        pointer = wheelGroup.Image("Pointer", new(60, 42), WheelCentre + new Vector2(342, 0), Color.white, PointerSprite(120, 84, Color.white, Color.black, 5f), new(1, .5f)).rectTransform;

        // Takes the previous roll again rather than spinning a new one.
        lastButton = wheelGroup.Button("Last", new(240, 48), WheelCentre - new Vector2(0, 334), "LAST ROLL", () => { useLast = true; actionPressed = true; }, primary: false);

        var panel = Panel("Results", screen, PanelSize, PanelCentre, "THE RUN", Magenta, Magenta);

        resultsText = panel.Text("ResultsText", new(PanelSize.x - 44, PanelSize.y - 150), new(0, -62), "", 22, TextAlignmentOptions.TopLeft, Ink, Middle + new Vector2(0, .5f));
        resultsText.font = Utils.GetFont("Ticketing SDF");

        hint = panel.Text("Hint", new(PanelSize.x - 44, 60), new(0, 16), "", 18, TextAlignmentOptions.Bottom, Dim, Middle - new Vector2(0, .5f));
        hint.font = Utils.GetFont("Ticketing SDF");

        // 40 below the panel's bottom edge: -50 - 280 - 40 = -370.
        var row = screen.Rect("Buttons", new(PanelSize.x, 50), new(PanelCentre.x, PanelCentre.y - PanelSize.y / 2 - 40));
        var rowLayout = row.gameObject.AddComponent<HorizontalLayoutGroup>();
        rowLayout.spacing = 16;
        rowLayout.childAlignment = TextAnchor.MiddleCenter;
        rowLayout.childControlWidth = rowLayout.childControlHeight = false;
        rowLayout.childForceExpandWidth = rowLayout.childForceExpandHeight = false;

        actionButton = row.Button("Action", new(136, 50), Vector2.zero, "SPIN", () => Press());
        resetButton = row.Button("Reset", new(136, 50), Vector2.zero, "RESET", () => Reset(), primary: false);

        settingsButton = row.Button("Settings", new(136, 50), Vector2.zero, "SETTINGS", OpenSettings, primary: false);
        cancelButton = row.Button("Cancel", new(136, 50), Vector2.zero, "CANCEL", Cancel, primary: false);

        var winner = screen.Rect("Winner", new(520, 160), WheelCentre);

        // Framed apart from the wheel side so the result reads as its own panel rather
        // than a second head on the one already open.
        Panel("Frame", winner, new(520, 160), Vector2.zero, "THE WHEEL SAYS", Red, Red);
        winnerPanel = winner.gameObject;
        winnerText = Shaky(winner.Text("WinnerText", new(500, 90), new(0, 12), "", 40, TextAlignmentOptions.Center, Ink, Middle - new Vector2(0, .5f)));
        // With no fade, only the scale moves: the panel unfolds from (1, 0, 1), flat to full
        // height.
        winnerLerp = Lerp(winnerPanel, new(1f, 0f, 1f), fadeIn: 0f, fadeOut: 0f);
        winnerPanel.SetActive(false);

        window = Lerp(screen.gameObject, Vector3.one * .9f, .5f, .3f);
    }

    static TextAnimator_TMP Shaky(TextMeshProUGUI text)
    {
        var animator = text.gameObject.AddComponent<TextAnimator_TMP>();
        animator.DefaultBehaviorsTags = new[] { "shake" };
        animator.DefaultAppearancesTags = new string[0];
        animator.defaultTagsMode = TAnimCore.DefaultTagsMode.Constant;
        animator.useDynamicScaling = true;
        animator.referenceFontSize = 250;
        return animator;
    }

    void OpenSettings()
    {
        if (WheelSettings.IsOpen)
            return;
        WheelSettings.Open(transform, set, mode, () => { resetPressed = true; actionPressed = true; });
    }

    // Only worth offering when there is a last roll and it was made for this gamemode.
    bool HasLast()
    {
        var roll = Roll.Current;
        if (roll == null)
            return false;
        if (!Utils.Same(roll.gamemode, mode.gamemodeName))
            return false;
        return true;
    }

    IEnumerator Run()
    {
        // Reset starts the same decided-wheel list spinning again, until
        // everything's decided and Continue takes over.
        while (true)
        {
            // Every pass starts empty, so wins and results from a pass thrown away by Reset are
            // dropped.
            resetPressed = false;
            useLast = false;
            WheelLogic.wins.Clear();
            results = new();

            // The previous roll's results are left on screen until the first
            // spin overwrites them, so Reset throws that away and offers a
            // fresh spin from the top rather than the exact same roll back.
            var lastAvailable = HasLast();
            // wasReset is never cleared, so after one reset the old roll isn't previewed again for
            // the rest of this overlay.
            previewLast = lastAvailable && !wasReset;
            lastButton.gameObject.SetActive(lastAvailable);
            resetButton.gameObject.SetActive(false);

            settingsButton.gameObject.SetActive(true);
            wheelGroup.gameObject.SetActive(true);
            cancelButton.gameObject.SetActive(true);
            hint.text = "";

            foreach (var def in set.wheels)
            {
                if (!WheelLogic.Offered(def, mode))
                    continue;

                var spins = WheelLogic.Spins(def);
                var result = new WheelResult { id = def.id, title = def.title };

                for (var spin = 0; spin < spins; spin++)
                {
                    // Asked again on every spin, after the previous spin's winner has gone into
                    // WheelLogic.wins.
                    var live = WheelLogic.Live(def, mode);
                    if (live.Count == 0)
                    {
                        Plugin.Logger.LogWarning($"nothing left to spin on the {def.title} wheel");
                        break;
                    }

                    EntryDef winner;

                    // A wheel restricted to a single entry has nothing to spin between,
                    // so it decides itself rather than making the player press for a
                    // pointer that can only ever land on one thing.
                    if (live.Count == 1)
                    {
                        winner = live[0];
                        Plugin.Logger.LogInfo($"only {winner.text} can land on the {def.title} wheel, no spin needed");

                        WheelLogic.wins.Add((def, winner));
                        result.winners.Add(winner.text);
                        // result is one object per wheel. So it is added on the first win only,
                        // and later wins of a multi-spin wheel go into its winners list.
                        if (!results.Contains(result))
                            results.Add(result);
                        RefreshResults(current: def);
                        continue;
                    }

                    // The winner is decided here, before the wheel is even drawn, and the spin
                    // only animates onto it.
                    winner = WheelLogic.Pick(live);
                    ShowWheel(live);
                    RefreshResults(current: def);
                    yield return WaitForAction("SPIN");
                    // Either LAST ROLL or a reset came during the wait, so the wheel isn't spun.
                    if (useLast || resetPressed)
                        break;
                    // The preview goes once a real spin starts, along with LAST ROLL and settings.
                    previewLast = false;
                    lastButton.gameObject.SetActive(false);
                    settingsButton.gameObject.SetActive(false);
                    RefreshResults(current: def);
                    // Reset stays locked through the spin until the next WaitForAction unlocks it.
                    resetButton.interactable = false;
                    yield return Spin(live.IndexOf(winner));

                    WheelLogic.wins.Add((def, winner));
                    result.winners.Add(winner.text);
                    if (!results.Contains(result))
                        results.Add(result);
                    RefreshResults(current: def);

                    // Offered once a run is decided, so the whole thing can
                    // spin again before Continue gives up and gets on with
                    // applying it.
                    resetButton.gameObject.SetActive(true);

                    winnerPanel.SetActive(true);
                    winnerText.SetText(winner.text);
                    yield return Fold(open: true);
                    AudioManager.PlayUISound(winClip, .8f, 1);

                    yield return WaitForAction("NEXT");
                    yield return Fold(open: false);

                    if (resetPressed)
                        break;
                }

                if (useLast || resetPressed)
                    break;
            }

            // Reset throws this pass away and starts the decided-wheel list
            // spinning again from the top. Anything spun before the reset
            // stays out of the run, since results is thrown away with it.
            if (resetPressed)
            {
                wasReset = true;
                continue;
            }

            ClearWheel();
            wheelGroup.gameObject.SetActive(false);
            cancelButton.gameObject.SetActive(false);
            settingsButton.gameObject.SetActive(false);

            // With LAST ROLL, Roll.Current is used as it is and nothing decided in this pass
            // counts.
            var roll = useLast ? Roll.Current : WheelLogic.BuildRoll(results);
            results = roll.results;
            previewLast = false;
            // apply has to return a list, and the roll's own notes are put in front of it. A reset
            // after DONE comes back round and calls apply again with the new roll.
            var notes = apply(roll);
            notes.InsertRange(0, roll.notes);
            RefreshResults(null, notes);
            hint.text = "Everything is picked. Press Play when you're ready, or Reset to spin again.";
            resetButton.gameObject.SetActive(true);
            yield return WaitForAction("DONE");

            // Reset throws this pass away and starts over; anything else closes.
            if (resetPressed)
            {
                wasReset = true;
                continue;
            }
            break;
        }

        Close();
    }

    void Cancel()
    {
        if (closing)
            return;
        Plugin.Logger.LogInfo("wheel cancelled, nothing changed");
        Close();
    }

    public static UI_LerpOpen Lerp(GameObject panel, Vector3 startScale, float fadeIn = .3f, float fadeOut = .3f)
    {
        panel.SetActive(false); // Awake happens on SetActive, so everything else waits for it
        panel.AddComponent<CanvasGroup>();

        var lerp = panel.AddComponent<UI_LerpOpen>();
        lerp.startHidden = true;
        lerp.startScale = startScale;
        lerp.scaleLerpTime = .2f;
        lerp.affectPosition = false;
        lerp.easeIn = Ease.OutCubic;
        lerp.easeOut = Ease.InCubic;
        lerp.fadeInCanvasGroup = fadeIn > 0;
        lerp.fadeInLerpTime = fadeIn;
        lerp.fadeOutLerpTime = fadeOut;
        lerp.eventOnShow ??= new();
        lerp.eventOnHide ??= new();
        panel.SetActive(true);
        return lerp;
    }

    // Stops the fade tweens on a panel and everything under it.
    public static void StopFades(GameObject panel)
    {
        // Kills the DOTween tweens targeting each CanvasGroup, so none runs on once the object is
        // destroyed.
        foreach (var group in panel.GetComponentsInChildren<CanvasGroup>(true))
            group.DOKill();
    }

    public static IEnumerator Later(GameObject gone, float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        StopFades(gone);
        Destroy(gone);
    }

    void Close()
    {
        if (closing)
            return;
        closing = true;
        // Cleared at once rather than when the fade ends, so IsOpen is false and Open can build a
        // new overlay while this one fades.
        if (Current == this)
            Current = null;
        // Stops Run and any spin or fold in progress. Later is started after this, so it survives.
        StopAllCoroutines();
        if (window == null)
            Destroy(gameObject);
        else
        {
            window.Hide();
            // .3 matches the window's fade-out set in Build.
            StartCoroutine(Later(gameObject, .3f));
        }
    }

    IEnumerator WaitForAction(string label)
    {
        // Cleared first so an earlier press can't skip this wait; the wait therefore always lasts
        // at least one frame.
        actionPressed = false;
        actionButton.interactable = true;
        // Reset is unlocked for every wait, SPIN included, though it is only shown once something
        // has been decided.
        resetButton.interactable = true;
        SetLabel(actionButton, label);
        while (!actionPressed)
            yield return null;
        actionPressed = false;
    }

    // The decided wheels get text, the wheel being spun gets a marker so the player can
    // see which one is which, and the ones still ahead say what they are even so.
    void RefreshResults(WheelDef current, List<string> notes = null)
    {
        var lines = new List<string>();
        foreach (var def in set.wheels)
        {
            if (!WheelLogic.Offered(def, mode))
                continue;

            var result = results.Find(r => r.id == def.id);

            // The previous roll sits on screen as a preview until the first spin,
            // so it's obvious what it would give. Once that goes, the rest revert
            // to blank.
            var preview = previewLast ? Roll.Current.results.Find(r => r.id == def.id) : null;

            if (def == current)
                lines.Add($"<color=#FF9D00>{def.title}:</color> {Winners(result)}");
            else if (result != null)
                lines.Add($"<color=#AAAAAA>{def.title}:</color> {Winners(result)}");
            else if (preview != null)
                lines.Add($"<color=#555555>{def.title}: {Winners(preview)}</color>");
            else
                lines.Add($"<color=#555555>{def.title}</color>");
        }

        if (notes != null)
            foreach (var note in notes)
                lines.Add($"<color=#FF9D00>{note}</color>");

        resultsText.text = string.Join("\n", lines);
    }

    static string Winners(WheelResult result)
    {
        if (result == null)
            return "";
        var output = "";
        for (var i = 0; i < result.winners.Count; i++)
        {
            if (i != 0)
                output += ", ";
            output += result.winners[i];
        }
        return output;
    }

    // Draws the wheel with a slice per entry, sized by its weight, and a label along each.
    // The pointer stays where it is and everything inside spins under it.
    void ShowWheel(List<EntryDef> live)
    {
        ClearWheel();

        var total = 0f;
        foreach (var entry in live)
            total += entry.weight;

        starts = new float[live.Count];
        spans = new float[live.Count];
        for (var i = 0; i < live.Count; i++)
        {
            starts[i] = i == 0 ? 0 : starts[i - 1] + spans[i - 1];
            // For example, weights 1, 1 and 2 give total 4, spans 90, 90 and 180, and starts 0, 90
            // and 180.
            spans[i] = 360f * live[i].weight / total;
        }
        spans[^1] = 360f - starts[^1]; // soaks up float rounding so there isn't a sliver left bare

        var colors = set.colors.ConvertAll(Utils.Hex);
        sliceColors = new Color[live.Count];
        for (var i = 0; i < live.Count; i++)
            sliceColors[i] = colors[i % colors.Count];

        // The last slice can share the first's colour, and then the two sit side by
        // side with no join to tell them apart. The last borrows the second colour instead.
        var last = live.Count - 1;
        // Needs three slices and three colours, because with two colours colors[1] would just
        // match the slice before it. For example, 4 entries over 3 colours go 0, 1, 2, 0 and
        // become 0, 1, 2, 1.
        if (last > 1 && colors.Count > 2 && sliceColors[last] == sliceColors[0])
            sliceColors[last] = colors[1];

        wheelImage.sprite = WheelSprite(1024, starts, spans, sliceColors);
        wheelImage.color = Color.white;
        wheel.localRotation = Quaternion.identity;
        lastSlice = -1;

        for (var i = 0; i < live.Count; i++)
        {
            var angle = starts[i] + spans[i] / 2;

            // A label wide in angle but thin in radius fits between the ring and the pointer whole, instead of
            // running past the slice and getting cut at its boundary.
            var width = Mathf.Clamp(348 * Mathf.Sin(spans[i] * Mathf.Deg2Rad / 2f), 16, 64);
            // The pivot is on the right edge, 272.6 out, so the right-aligned text hugs the rim
            // and reaches at most 214.6 in towards the centre.
            var label = wheel.Text("Label", new(214.6f, width), new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * (Radius - 17.4f),
                live[i].text, 24, TextAlignmentOptions.MidlineRight, Color.white, null, new(1f, .5f));
            label.rectTransform.localRotation = Quaternion.Euler(0, 0, angle);

            label.enableAutoSizing = true;
            label.fontSizeMin = 11;
            label.fontSizeMax = Mathf.Min(26, width * .8f);
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.fontStyle = FontStyles.Bold;
            label.outlineColor = Color.black;
            label.outlineWidth = .25f;
        }
    }

    void ClearWheel()
    {
        foreach (Transform child in wheel)
        {
            var label = child.GetComponent<TMP_Text>();
            // The outline settings give each label its own material, and destroying the object
            // leaves that material behind.
            Destroy(label.fontMaterial);
            Destroy(child.gameObject);
        }
        if (highlight != null)
            DestroySprite(highlight);
        highlight = null;
        if (wheelImage.sprite != null)
            DestroySprite(wheelImage.sprite);
        wheelImage.sprite = null;
        wheelImage.color = Color.clear;
    }

    IEnumerator Spin(int winner)
    {
        actionButton.interactable = false;
        spinCount++;

        // Everything but the landing slice goes dark the moment the wheel stops.
        var bleached = (Color[])sliceColors.Clone();
        for (var i = 0; i < bleached.Length; i++)
            if (i != winner)
                bleached[i] = Color.Lerp(bleached[i], Color.black, .6f);
        highlight = WheelSprite(1024, starts, spans, bleached);

        // Lands somewhere in the middle 70% of the winning slice and never on an edge, so the
        // settle below can't tip it into a neighbour.
        var stop = starts[winner] + spans[winner] * UnityEngine.Random.Range(.15f, .85f);
        var start = wheel.localEulerAngles.z;
        // Random.Range on ints leaves out the top value, so this adds -1, 0 or 1. That gives 4 to
        // 6 turns with the default 5, and never fewer than 2.
        var turns = Mathf.Max(2, SpinTurns + UnityEngine.Random.Range(-1, 2));
        // The wheel turns the negative way, so ending on start - delta leaves local angle stop
        // under the pointer at 0°: -(start - delta) comes out as stop plus whole turns. For
        // example, start 0, stop 100 and 5 turns give delta 1900, and 1900 mod 360 is 100.
        var delta = turns * 360f + Mathf.Repeat(start + stop, 360f);
        var duration = SpinSeconds;
        // The pull-back turns the opposite way to the spin and is capped at 14° and at 40% of the
        // slice. At 6 seconds the pull time comes to .3.
        var pullBack = Mathf.Min(14f, spans[winner] * .4f);
        var pullTime = Mathf.Min(.3f, duration * .05f);

        // The travel (degrees covered, as a share of the whole run, by each moment) rather
        // than the position itself, so the whole run comes out exactly delta however the
        // sample count rounds.
        var travel = SpinProfile(512);

        // The speed reading needs a previous position to difference against.
        lastDegrees = start;
        // The first pull-back SetRotation runs in this same frame, so the now > lastDegreesTime
        // check skips its speed reading instead of dividing by zero.
        lastDegreesTime = Time.unscaledTime;

        // Pulled back against the turn first.
        for (var elapsed = 0f; elapsed < pullTime;)
        {
            var t = elapsed / pullTime;
            var remaining = 1 - t;
            SetRotation(start + pullBack * (1 - remaining * remaining));
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        // Starts where the pull-back left off and covers pullBack extra, so at travel 1 it ends
        // exactly on start - delta, where the settle starts.
        var spinFrom = start + pullBack;
        var spinDelta = delta + pullBack;
        for (var elapsed = 0f; elapsed < duration;)
        {
            SetRotation(spinFrom - spinDelta * Sample(travel, elapsed / duration));
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        // Rocks past the stop a touch and back, so the landing isn't dead still.
        var settle = Mathf.Min(1.5f, spans[winner] * .08f);
        for (var elapsed = 0f; elapsed < .35f;)
        {
            var t = elapsed / .35f;
            SetRotation(start - delta - settle * Mathf.Sin(t * Mathf.PI));
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        SetRotation(start - delta);

        // The next spin's speed reading starts from rest.
        wheelSpeed = 0;
        // The sprite in use is destroyed before the highlighted one takes its place, since these
        // textures are never unloaded on their own.
        DestroySprite(wheelImage.sprite);
        wheelImage.sprite = highlight;
        highlight = null;

        // Greys out every label but the winner's.
        for (var i = 0; i < wheel.childCount; i++)
            if (i != winner)
                wheel.GetChild(i).GetComponent<TMP_Text>().color = new Color(.55f, .55f, .55f);

        yield return new WaitForSecondsRealtime(.6f);
    }

    // How far through its travel the wheel is at each sample: a quick launch,
    // then slowing under friction until it stops.
    static float[] SpinProfile(int samples)
    {
        const float launchPart = .06f;
        const float friction = 1.45f;

        var table = new float[samples + 1];
        var total = 0f;
        table[0] = 0;

        for (var i = 1; i <= samples; i++)
        {
            var t = (float)i / samples;
            float a;
            if (t < launchPart)
                a = Mathf.Sin(t / launchPart * Mathf.PI * .5f);
            else
            {
                var u = (t - launchPart) / (1 - launchPart);
                a = Mathf.Pow(1 - u, friction);
            }
            total += a;
            table[i] = total;
        }

        for (var i = 0; i <= samples; i++)
            table[i] /= total;
        // Pins the end to exactly 1 against rounding in the division.
        table[samples] = 1;
        return table;
    }

    static float Sample(float[] table, float t)
    {
        if (t <= 0)
            return 0;
        if (t >= 1)
            return 1;

        // Interpolates linearly between neighbouring samples. For example, t = .5 over 513 entries
        // gives at = 256, index 256 and frac 0.
        var at = t * (table.Length - 1);
        var index = Mathf.FloorToInt(at);
        var frac = at - index;
        // Covers t just under 1, where rounding can put at on the last index.
        if (index >= table.Length - 1)
            return 1;
        return table[index] + (table[index + 1] - table[index]) * frac;
    }

    void SetRotation(float degrees)
    {
        wheel.localRotation = Quaternion.Euler(0, 0, degrees);

        // On raw frame times, which is too coarse to get the speed back out of once
        // the wheel slows down and the gap between frames starts to matter, so the
        // reading is averaged with the one before.
        var now = Time.unscaledTime;
        if (now > lastDegreesTime)
        {
            var measured = Mathf.Abs(degrees - lastDegrees) / (now - lastDegreesTime);
            // Averages the old reading with the new one each frame, so a single hitch moves the
            // speed only halfway.
            wheelSpeed = (wheelSpeed + measured) * .5f;
        }
        lastDegrees = degrees;
        lastDegreesTime = now;

        var index = SliceAt(starts, spans, Mathf.Repeat(-degrees, 360));
        // Ticks at most once per frame, even when several slices are crossed in it. lastSlice is
        // -1 after ShowWheel, so the first reading of a spin is silent.
        if (index == lastSlice)
            return;

        if (lastSlice >= 0)
        {
            // Weaker as the wheel slows down, with more spring back towards rest, so the flicks
            // die away with it rather than all ticking the same distance.
            var ease = Mathf.Clamp01(wheelSpeed / 1200);
            pointerKick = -Mathf.Lerp(9f, 28f, ease);
            pointerReturn = Mathf.Lerp(70f, 420f, ease);
            if (Plugin.TickVolume.Value > 0)
                AudioManager.PlayUISound(tickClip, Plugin.TickVolume.Value,
                    Mathf.Lerp(.88f, 1.12f, ease) + UnityEngine.Random.Range(-.03f, .03f));
        }

        lastSlice = index;
    }

    IEnumerator Fold(bool open)
    {
        if (open)
            winnerLerp.Show();
        else
            winnerLerp.Hide();
        // .2 s matches the scaleLerpTime set in Lerp, and only after it is the panel switched off.
        yield return new WaitForSecondsRealtime(.2f);
        if (!open)
            winnerPanel.SetActive(false);
    }

    public static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 position, Vector2? anchor = null, Vector2? pivot = null)
    {
        var obj = new GameObject(name, typeof(RectTransform));
        var rect = obj.GetComponent<RectTransform>();
        rect.SetParent(parent, false);
        var a = anchor ?? Middle;
        rect.anchorMin = rect.anchorMax = a;
        rect.pivot = pivot ?? a;
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    public static Image Image(string name, Transform parent, Vector2 size, Vector2 position, Color color, Sprite sprite = null, Vector2? anchor = null, Vector2? pivot = null)
    {
        var image = Rect(name, parent, size, position, anchor, pivot).gameObject.AddComponent<Image>();
        image.sprite = sprite;
        image.color = color;
        // Off so decorations don't catch clicks; the dim and the panel frames turn it back on to
        // block the game underneath.
        image.raycastTarget = false;
        return image;
    }

    // Lets a background fill whatever the box around it decides rather than being sized by hand.
    public static Image Fill(string name, Transform parent, Color color, float margin = 0)
    {
        var image = Image(name, parent, Vector2.zero, Vector2.zero, color);
        image.rectTransform.anchorMin = Vector2.zero;
        image.rectTransform.anchorMax = Vector2.one;
        image.rectTransform.offsetMin = new(margin, margin);
        image.rectTransform.offsetMax = new(-margin, -margin);
        return image;
    }

    // One of the game's own sprites, filling the box around it.
    public static Image Picture(string name, Transform parent, string sprite, Color color, Image.Type type, float ppu)
    {
        var image = Fill(name, parent, color);
        image.sprite = Utils.GetSprite(sprite);
        image.type = type;
        image.pixelsPerUnitMultiplier = ppu;
        return image;
    }

    // A framed panel: the sliced outline around the whole box, the background behind
    // it, a coloured header bar with the title across it, and a hollow outline on top.
    public static Transform Panel(string name, Transform parent, Vector2 size, Vector2 position, string title, Color bar, Color line)
    {
        var image = Image(name, parent, size, position, Frame, Utils.GetSprite("window_outline_circle_16px_outline"));
        image.type = UnityEngine.UI.Image.Type.Sliced;
        image.pixelsPerUnitMultiplier = .5f;
        image.raycastTarget = true;
        // Clips the background and header to the frame's shape while still drawing the frame.
        image.gameObject.AddComponent<Mask>().showMaskGraphic = true;

        image.transform.Picture("Background", "GM-Background-Campaign", Utils.Hex("#525252"), UnityEngine.UI.Image.Type.Tiled, 1.8f);

        // The header bar is the game's dashed sprite, tiled and tinted.
        var header = image.transform.Rect("Header", Vector2.zero, Vector2.zero);
        header.anchorMin = new(0, 1);
        header.anchorMax = new(1, 1);
        header.pivot = new(.5f, 1);
        header.sizeDelta = new(0, 44);
        var back = header.gameObject.AddComponent<Image>();
        back.sprite = Utils.GetSprite("window_squirqle_dashed_16px_filled");
        back.type = UnityEngine.UI.Image.Type.Tiled;
        back.pixelsPerUnitMultiplier = .5f;
        back.color = bar;
        back.raycastTarget = false;
        header.gameObject.AddComponent<Mask>().showMaskGraphic = true;

        header.Picture("Line", "window_outline_squircle_16px_outline", line, UnityEngine.UI.Image.Type.Sliced, .5f);

        var banner = header.Text("Title", Vector2.zero, Vector2.zero, title, 26, TextAlignmentOptions.MidlineLeft, Ink);
        banner.font = Utils.GetFont("Ticketing SDF GreyGlow");
        banner.rectTransform.anchorMin = Vector2.zero;
        banner.rectTransform.anchorMax = Vector2.one;
        banner.rectTransform.offsetMin = new(14, 0);
        banner.rectTransform.offsetMax = new(-14, -2);

        image.transform.Picture("Outline", "window_outline_circle_16px_outline_hollow", Frame, UnityEngine.UI.Image.Type.Sliced, .5f);

        return image.transform;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, Vector2 size, Vector2 position, string text, float fontSize, TextAlignmentOptions alignment, Color color, Vector2? anchor = null, Vector2? pivot = null)
    {
        var tmp = Rect(name, parent, size, position, anchor, pivot).gameObject.AddComponent<TextMeshProUGUI>();
        tmp.font = Utils.GetFont();
        tmp.text = text;
        tmp.fontSize = fontSize;
        tmp.alignment = alignment;
        tmp.color = color;
        tmp.raycastTarget = false;
        tmp.overflowMode = TextOverflowModes.Overflow;
        return tmp;
    }

    // Made straight out of the game's own play button rather than an Image and a
    // Text stacked up by hand, so the sprite, the font and the colours are the same
    // ones the game uses.
    public static Button Button(string name, Transform parent, Vector2 size, Vector2 position, string label, Action onClick, bool primary = true)
    {
        // FindObjectsOfTypeAll also returns prefabs and other assets, whose scene has no name, so
        // only a picker in a loaded scene is copied.
        var source = Array.Find(Resources.FindObjectsOfTypeAll<UI_TrinketPicker>(), p => p.gameObject.scene.name != null && p.playButton != null);
        var obj = Instantiate(source.playButton.gameObject, parent);
        obj.name = name;
        foreach (var pick in obj.GetComponents<UI_FirstSelect>())
            Destroy(pick);
        foreach (var back in obj.GetComponents<UI_CloseButtonOnBack>())
            Destroy(back);
        // Left to the layout it's placed in rather than the one it was copied from.
        foreach (var element in obj.GetComponents<LayoutElement>())
            Destroy(element);

        var rect = obj.GetComponent<RectTransform>();
        rect.anchorMin = rect.anchorMax = rect.pivot = Middle;
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        rect.localScale = Vector3.one;

        var text = obj.GetComponentInChildren<TMP_Text>(true);
        text.text = label;
        // Shrinks a label that's too long rather than letting it run past the button.
        text.enableAutoSizing = true;
        text.fontSizeMin = 12;
        // The copied size becomes the ceiling.
        text.fontSizeMax = text.fontSize;

        var button = obj.GetComponent<Button>();
        // A new event drops the listeners copied over with the game's button.
        button.onClick = new();
        button.onClick.AddListener(() => onClick());
        button.interactable = true;
        button.navigation = new() { mode = Navigation.Mode.None }; // arrow keys shouldn't land on a button that isn't lit up

        if (primary)
        {
            var colors = button.colors;
            colors.normalColor = colors.selectedColor; // stays on one look since nothing takes the highlight
            button.colors = colors;
        }
        else
        {
            obj.GetComponent<Image>().color = Utils.Hex("#DDDDDDAE");
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = Utils.Hex("#FF9E00");
            colors.pressedColor = Utils.Hex("#C8C8C8");
            colors.selectedColor = Utils.Hex("#F59206");
            button.colors = colors;

            // These repaint the label back to their own colour, fighting whatever's assigned here.
            foreach (var extra in obj.GetComponentsInChildren<UI_CopySelectedColor>(true))
                Destroy(extra);
            text.color = Color.white;
            text.fontSize = 24;
            text.fontSizeMax = 24;
        }

        obj.SetActive(true);
        return button;
    }

    static void SetLabel(Button button, string label)
    {
        button.GetComponentInChildren<TMP_Text>(true).text = label;
    }

    static Sprite Draw(string name, int width, int height, Vector2 pivot, Func<float, float, Color> shade)
    {
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.name = name;
        // DontUnloadUnusedAsset keeps asset unloading from freeing it, so every sprite made here
        // has to go through DestroySprite.
        texture.hideFlags = HideFlags.DontUnloadUnusedAsset;
        texture.wrapMode = TextureWrapMode.Clamp;

        var pixels = new Color[width * height];
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
                pixels[y * width + x] = shade(x + .5f - width / 2f, y + .5f - height / 2f);
        texture.SetPixels(pixels);

        texture.Apply();
        var sprite = Sprite.Create(texture, new(0, 0, width, height), pivot, 100);
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return sprite;
    }

    // Anti-aliased so the outline doesn't drop out along one edge as it's scaled.
    static Sprite PointerSprite(int width, int height, Color fill, Color edge, float outline)
    {
        // The distance to a slanted side is shorter than the straight-down gap to it;
        // scaling by the slant keeps the outline the same width all the way round.
        var slant = width / Mathf.Sqrt(width * width + height * (float)height / 4);

        return Draw("WheelOfJalnovia_Pointer", width, height, new(0, .5f), (x, y) =>
        {
            // a is the distance inside the nearer of the two slanted sides and the flat base. The
            // tip is at x = -width/2, and the shape widens to the full height at the right.
            var a = Mathf.Min(((x + width / 2f) / width * height / 2f - Mathf.Abs(y)) * slant, width / 2f - x);
            var c = a < outline ? edge : fill;
            c.a *= Mathf.Clamp01(a + .5f);
            return c;
        });
    }

    static Sprite WheelSprite(int size, float[] starts, float[] spans, Color[] colors)
    {
        // Half the texture less 1.5 px, so the anti-aliased edge fits inside it; 1024 gives 510.5.
        var radius = size / 2f - 1.5f;

        return Draw("WheelOfJalnovia_Wheel", size, size, Middle, (x, y) =>
        {
            var distance = Mathf.Sqrt(x * x + y * y);
            // Measured counter-clockwise from +x, the same way as starts, the label angles and the
            // pointer reading in SetRotation.
            var angle = Mathf.Repeat(Mathf.Atan2(y, x) * Mathf.Rad2Deg, 360);
            var c = colors[SliceAt(starts, spans, angle)];
            if (distance > radius - 4)
                c = Color.Lerp(c, Color.black, .45f);
            // Fades alpha over about a pixel at the rim instead of cutting it hard.
            c.a = Mathf.Clamp01(radius - distance + .5f);
            return c;
        });
    }

    static int SliceAt(float[] starts, float[] spans, float angle)
    {
        for (var i = 0; i < starts.Length; i++)
            if (angle >= starts[i] && angle < starts[i] + spans[i])
                return i;
        // Anything past the summed spans, such as exactly 360 or a float gap, counts as the last
        // slice.
        return starts.Length - 1;
    }

    static void DestroySprite(Sprite sprite)
    {
        Destroy(sprite.texture);
        Destroy(sprite);
    }
}

public static class WheelUIExtensions
{
    public static RectTransform Rect(this Transform parent, string name, Vector2 size, Vector2 position) => WheelUI.Rect(name, parent, size, position);

    public static Image Image(this GameObject parent, string name, Vector2 size, Vector2 position, Color color, Sprite sprite = null, Vector2? pivot = null) => WheelUI.Image(name, parent.transform, size, position, color, sprite, null, pivot);

    public static Image Image(this Transform parent, string name, Vector2 size, Vector2 position, Color color, Sprite sprite = null, Vector2? pivot = null) => WheelUI.Image(name, parent, size, position, color, sprite, null, pivot);

    public static Image Fill(this GameObject parent, string name, Color color) => WheelUI.Fill(name, parent.transform, color);

    public static Image Fill(this Transform parent, string name, Color color, float margin = 0) => WheelUI.Fill(name, parent, color, margin);

    public static Image Picture(this Transform parent, string name, string sprite, Color color, Image.Type type, float ppu) => WheelUI.Picture(name, parent, sprite, color, type, ppu);

    public static TextMeshProUGUI Text(this Transform parent, string name, Vector2 size, Vector2 position, string text, float fontSize, TextAlignmentOptions alignment, Color color, Vector2? anchor = null, Vector2? pivot = null) => WheelUI.Text(name, parent, size, position, text, fontSize, alignment, color, anchor, pivot);

    public static Button Button(this Transform parent, string name, Vector2 size, Vector2 position, string label, Action onClick, bool primary = true) => WheelUI.Button(name, parent, size, position, label, onClick, primary);
}
