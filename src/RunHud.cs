using System.Collections;
using System.Collections.Generic;
using Febucci.UI;
using Febucci.UI.Core;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// the hud and the skipped route check: the current region, subregion, level and area title are
// matched against the route, and arriving at one after missing part of it counts as skipping it,
// and then the game kills the player
namespace WheelOfJalnovia
{
    public class RunHud : MonoBehaviour
    {
        public static RunHud Instance;
        static readonly List<string> ladderLabs = new List<string>() { "M3_Habitation_Lab_01", "M3_Habitation_Lab_03",
            "M3_Habitation_Lab_05", "M3_Habitation_Lab_07", "M3_Habitation_Lab_09", "M3_Habitation_Lab_11" };
        GameObject canvas, notice;
        CanvasGroup noticeGroup;
        TextMeshProUGUI text;
        bool killing;
        int asked;
        bool inLoopRoom, asking;

        HudCorner builtCorner;
        float builtScale;
        CL_GameManager seenManager;

        static string Compose(Roll roll)
        {
            var lines = new List<string>();
            lines.Add("<b><color=#EEB211>WHEEL OF JALNOVIA</color></b>");
            // each wheel that has picked something, with what it picked
            foreach (var item in roll.results) if (item.winners.Count > 0)
            {
                var names = "";
                foreach (var w in item.winners) names += (names == "" ? "" : ", ") + w;
                lines.Add("<color=#AAAAAA>" + item.title + ":</color> " + names);
            }
            // one line per run, this one called out, so a three leg campaign reads at a glance
            if (roll.legs.Count > 1)
            {
                for (int i = 0; i < roll.legs.Count; i++)
                {
                    var parts = new List<string>();
                    foreach (var key in roll.legs[i])
                    {
                        var colour = i < roll.leg ? "#55DD55" : i > roll.leg ? "#777777"
                            : roll.visited.Contains(key) ? "#55DD55" : roll.skipped.Contains(key) ? "#FF5555" : "#FFFFFF";
                        parts.Add("<color=" + colour + ">" + Roll.Label(key) + "</color>");
                    }
                    var head = i == roll.leg ? "<color=#EEB211>Run " + (i + 1) + ":</color>" : "<color=#AAAAAA>Run " + (i + 1) + ":</color>";
                    if (parts.Count == 0) parts.Add(i < roll.leg ? "<color=#55DD55>Campaign</color>" : i > roll.leg ? "<color=#777777>Campaign</color>" : "<color=#FFFFFF>Campaign</color>");
                    lines.Add(head + " " + string.Join(" > ", parts));
                }
            }
            else if (roll.Route.Count > 0)
            {
                var parts = new List<string>();
                foreach (var key in roll.Route)
                {
                    var colour = roll.visited.Contains(key) ? "#55DD55" : roll.skipped.Contains(key) ? "#FF5555" : "#FFFFFF";
                    parts.Add("<color=" + colour + ">" + Roll.Label(key) + "</color>");
                }
                lines.Add("<color=#AAAAAA>Path:</color> " + string.Join(" > ", parts));
            }
            if (roll.offRoute.Count > 0)
                lines.Add("<color=#FF5555>Off route: " + string.Join(", ", roll.offRoute.ConvertAll(Roll.Label)) + "</color>");
            return string.Join("\n", lines);
        }

        void Awake() { Instance = this; }

        void Update()
        {
            var roll = Roll.Current;
            // a prompt still open when the game is left or replaced is answered as staying
            if (asking && (CL_GameManager.gMan != seenManager || !CL_GameManager.IsInGame())) asked = 1;
            seenManager = CL_GameManager.gMan;
            var active = roll != null && roll.inPlay && CL_GameManager.IsInGame() && roll.AppliesTo(CL_GameManager.GetBaseGamemode());
            if (active && Input.GetKeyDown(Plugin.HudKey.Value)) Plugin.ShowHud.Value = !Plugin.ShowHud.Value;
            if (active) Track(roll);

            // the chimney loop choice is taken while its card is fully shown
            if (notice != null && asked == 0 && noticeGroup != null && noticeGroup.alpha > 0.9f && !killing)
            {
                if (Input.GetKeyDown(Plugin.ChimneyStayKey.Value)) asked = 1;
                if (Input.GetKeyDown(Plugin.ChimneyGoKey.Value)) asked = 2;
            }

            if (!active || !Plugin.ShowHud.Value)
            {
                if (canvas != null) canvas.SetActive(false);
                return;
            }
            // built against one corner and size: changing either rebuilds it
            if (canvas == null || builtCorner != Plugin.HudPosition.Value || builtScale != Plugin.HudScale.Value) Build();
            // hidden while paused or an OS screen is in use
            canvas.SetActive(!CL_GameManager.gMan.isPaused && !OS_Manager.inUse);
            var composed = Compose(roll);
            if (text.text != composed)
            {
                text.text = composed;
                // the panel is laid out by its group, so it is rebuilt to fit the new lines
                LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform.parent as RectTransform);
            }
        }

        void Build()
        {
            if (canvas != null) Destroy(canvas);
            builtCorner = Plugin.HudPosition.Value;
            builtScale = Plugin.HudScale.Value;
            canvas = new GameObject("WheelOfJalnovia_Hud");
            var c = canvas.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 100;
            var scaler = canvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            var right = builtCorner == HudCorner.TopRight || builtCorner == HudCorner.BottomRight;
            var top = builtCorner == HudCorner.TopLeft || builtCorner == HudCorner.TopRight;
            var back = new GameObject("Panel", typeof(RectTransform));
            var rt = back.GetComponent<RectTransform>();
            rt.SetParent(canvas.transform, false);
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(right ? 1 : 0, top ? 1 : 0);
            rt.sizeDelta = new Vector2(320, 100);
            rt.anchoredPosition = new Vector2(right ? -24 : 24, top ? -24 : 24);
            rt.localScale = Vector3.one * builtScale;

            var fitter = back.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var box = back.AddComponent<VerticalLayoutGroup>();
            box.childForceExpandHeight = false;
            box.childControlHeight = box.childControlWidth = true;

            text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            text.rectTransform.SetParent(back.transform, false);
            text.rectTransform.sizeDelta = new Vector2(320, 80);
            text.font = Utils.GetFont();
            text.fontSize = 14f;
            text.alignment = right ? TextAlignmentOptions.TopRight : TextAlignmentOptions.TopLeft;
            text.raycastTarget = false;
        }

        // watched each frame: the loader's region and subregion are private fields, read by reflection
        void Track(Roll roll)
        {
            if (WorldLoader.instance == null) return;
            var loader = Traverse.Create(WorldLoader.instance);
            var region = loader.Field("currentRegion").GetValue<M_Region>()?.regionName;
            var subregion = loader.Field("currentSubregion").GetValue<M_Subregion>()?.subregionName;
            var level = WorldLoader.instance.GetCurrentLevel()?.GetLevel()?.levelName;
            var campaign = Roll.RouteKey(region, subregion, CL_GameManager.GetCurrentGamemode()?.gamemodeName);

            if (roll.Visit(campaign)) Plugin.Logger.LogInfo("entered " + Roll.Label(campaign) + (roll.offRoute.Contains(campaign) ? " (off route)" : ""));
            Skipped(roll, roll.Arrive(region));
            Skipped(roll, roll.Arrive(subregion));
            Skipped(roll, roll.Arrive(level));
            if (campaign != null) Skipped(roll, roll.Arrive(campaign));

            // entering the Chimney's loop room is one loop done; the first one also ends the
            // Chimney's leg, and each entry asks whether to keep climbing
            var loopRoom = level != null && level.StartsWith("MX_Chimney_LoopRoom") && roll.route.Contains("chimney");
            if (loopRoom && !inLoopRoom)
            {
                if (!roll.chimneyLooped && roll.Route.Contains("chimney"))
                {
                    // the next leg clears the progress, so the loop is marked after it
                    roll.NextLeg();
                    roll.chimneyLooped = true;
                    roll.Save();
                    Plugin.Logger.LogInfo("one loop of the Chimney is done");
                }
                else Plugin.Logger.LogInfo("another loop of the Chimney is done");
                if (!asking) StartCoroutine(AskAfterLoop(roll));
            }
            inLoopRoom = loopRoom;

            if (roll.Route.Contains("ladder")) CheckLadder(roll);
            // reaching the Ladder's loop counts the Ladder as beaten, once per run
            if (level != null && level.StartsWith("M3_Habitation_LadderWarp_Loop") && roll.Route.Contains("ladder") && !roll.ladderLooped)
            {
                roll.ladderLooped = true;
                roll.Save();
                Plugin.Logger.LogInfo("one loop of the Ladder is done, dying from here still counts as beating it");
                StartCoroutine(Flash("ONE LOOP OF THE LADDER DONE.\n<size=60%>Walk out to end the run or keep climbing - this run counts as complete either way.</size>"));
            }
        }

        IEnumerator AskAfterLoop(Roll roll)
        {
            asking = true;
            asked = 0;
            Notice("ONE LOOP OF THE CHIMNEY DONE.\n<size=60%>" + Plugin.ChimneyStayKey.Value + ": keep climbing      " + Plugin.ChimneyGoKey.Value + ": end the run here and proceed to the campaign</size>");

            yield return Fade(0f, 1f, 0.5f);
            while (asked == 0) yield return null;
            yield return Fade(1f, 0f, 0.5f);
            if (notice != null) Destroy(notice);

            // ending the run is done by killing the player, so the game ends it and keeps the score
            if (asked == 2 && CL_GameManager.gMan != null && CL_GameManager.IsInGame() && ENT_Player.playerObject != null)
            {
                Plugin.Logger.LogInfo("ending the Chimney run so the score counts, restart goes to the campaign");
                ENT_Player.playerObject.Kill("", null);
            }
            asked = 0;
            asking = false;
        }

        IEnumerator Flash(string message)
        {
            Notice(message);
            yield return Fade(0f, 1f, 0.5f);
            yield return new WaitForSecondsRealtime(5f);
            yield return Fade(1f, 0f, 0.8f);
            if (notice != null) Destroy(notice);
        }

        // called with the name of each branch the game builds
        public void BranchTaken(string branchName)
        {
            var roll = Roll.Current;
            if (roll == null || !roll.inPlay) return;
            branchName = branchName ?? "";
            string key = null;
            if (branchName.Contains("TangledSink")) key = "sink";
            else if (branchName.Contains("ExpulsionChute")) key = "chute";
            else if (branchName.Contains("RottenDuct")) key = "duct";
            else if (branchName.Contains("HadalDiver")) key = "diver";
            else if (branchName.Contains("Ladder")) key = "ladder";
            else if (branchName.Contains("Nest_HotZone")) key = "hotzone";
            else if (branchName.Contains("InfestedLabs")) key = "infested";
            if (key == null) return;
            Plugin.Logger.LogInfo("the game is building the " + Roll.Label(key) + " (" + branchName + ")");
            if (roll.Visit(key)) Plugin.Logger.LogInfo("entered " + Roll.Label(key) + (roll.offRoute.Contains(key) ? " (off route)" : ""));
            if (key == "infested") Skipped(roll, roll.Arrive("infested"));
        }

        // called with the region and subregion of each area title the game shows
        public void Titled(string region, string subregion)
        {
            var roll = Roll.Current;
            if (roll == null || !roll.inPlay) return;
            Plugin.Logger.LogInfo("area title: " + region + " / " + subregion);
            Skipped(roll, roll.Arrive("title:" + subregion));
            Skipped(roll, roll.Arrive("title:" + region));
        }

        public void Skipped(Roll roll, List<string> keys)
        {
            if (keys.Count == 0) return;
            var names = "";
            for (int i = 0; i < keys.Count; i++) names += (i > 0 ? " and the " : "") + Roll.Label(keys[i]);
            Plugin.Logger.LogInfo("skipped the " + names);
            if (!Plugin.RestartOnSkip.Value || killing) return;

            StartCoroutine(Kill(roll, keys, names));
        }

        // how many of the branch's delta lab rooms have the ladder; -1 when a level is missing or the
        // branch has no lab rooms or no lab ending
        public static int LadderRooms(WorldLoader.BranchInfo branch)
        {
            int total = 0, withLadder = 0;
            bool hasEnd = false;
            for (int i = 0; i < branch.levelTracker.Count; i++)
            {
                var level = branch.levelTracker[i].GetLevel();
                if (level == null) return -1;
                var name = level.levelName;
                if (name == "M3_Habitation_Lab_Ending") hasEnd = true;
                if (name.StartsWith("M3_Habitation_Lab_0") || name.StartsWith("M3_Habitation_Lab_1"))
                {
                    total++;
                    if (ladderLabs.Contains(name)) withLadder++;
                }
            }
            return hasEnd && total > 0 ? withLadder : -1;
        }

        // a delta lab without any ladder room means the Ladder cannot be reached this run
        void CheckLadder(Roll roll)
        {
            if (roll.visited.Contains("ladder") || roll.skipped.Contains("ladder")) return;
            var branch = WorldLoader.instance.currentBranch;
            if (branch == null) return;
            var rooms = LadderRooms(branch);
            if (rooms == 0)
            {
                roll.skipped.Add("ladder");
                roll.Save();
                Plugin.Logger.LogInfo("no room with the ladder in this run's delta lab");
                if (Plugin.RestartOnSkip.Value && !killing) LadderRestart();
            }
        }

        // the session save is deleted first, or the restart would resume it
        void LadderRestart()
        {
            Plugin.Logger.LogInfo("restarting the run to get the ladder entrance");
            AccessTools.Method(typeof(CL_SaveManager), "DeleteSessionSave")
                .Invoke(null, new object[] { CL_GameManager.GetGamemodeName(false, true), CL_GameManager.IsHardmode() });
            CL_SaveManager.isSavedRun = false;
            CL_GameManager.ChangeState("restart");
        }

        IEnumerator Kill(Roll roll, List<string> keys, string names)
        {
            killing = true;
            var message = "YOU SKIPPED THE " + names.ToUpperInvariant() + ".\n<size=60%><shake>The wheel will now kill you.</shake></size>";
            Notice(message);
            var animator = notice.GetComponentInChildren<TMP_Text>().gameObject.AddComponent<TextAnimator_TMP>();
            animator.timeScale = TimeScale.Unscaled;
            animator.referenceFontSize = notice.GetComponentInChildren<TMP_Text>().fontSize;
            animator.SetText(message);

            yield return Fade(0f, 1f, 0.5f);
            yield return new WaitForSecondsRealtime(3.7f);
            yield return Fade(1f, 0f, 0.8f);
            if (notice != null) Destroy(notice);

            // revived, not dead: the skipped parts of the route can then be taken again
            bool revived = false;
            if (CL_GameManager.gMan != null && CL_GameManager.IsInGame() && ENT_Player.playerObject != null)
            {
                Plugin.Logger.LogInfo("killing the player due to a skipped route");
                ENT_Player.playerObject.Kill("", null);
                while (CL_GameManager.gMan != null && CL_GameManager.gMan.IsReviving()) { revived = true; yield return null; }
            }
            if (revived)
            {
                for (int i = 0; i < keys.Count; i++) roll.skipped.Remove(keys[i]);
                roll.Save();
                Plugin.Logger.LogInfo("revived from a save, the " + names + " can be taken again");
            }
            // a chimney loop card this one replaced can no longer be answered, so it is taken as staying
            if (asking) asked = 1;
            killing = false;
        }

        IEnumerator Fade(float from, float to, float seconds)
        {
            // stops early if the card has gone
            for (float t = 0; t < seconds && noticeGroup != null; t += Time.unscaledDeltaTime)
            {
                noticeGroup.alpha = Mathf.SmoothStep(from, to, t / seconds);
                yield return null;
            }
            if (noticeGroup != null) noticeGroup.alpha = to;
        }

        void Notice(string message)
        {
            if (notice != null) Destroy(notice);
            notice = new GameObject("WheelOfJalnovia_Notice");
            // kept across a level load, so the card can still fade out after one
            DontDestroyOnLoad(notice);
            var c = notice.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 101;
            noticeGroup = notice.AddComponent<CanvasGroup>();
            noticeGroup.alpha = 0f;
            var scaler = notice.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            var t = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            t.rectTransform.SetParent(notice.transform, false);
            t.rectTransform.sizeDelta = new Vector2(1400, 200);
            t.rectTransform.anchoredPosition = new Vector2(0, 280);
            t.font = Utils.GetFont("Ticketing SDF GreyGlow");
            t.fontSize = 48f;
            t.color = WheelUI.Red;
            t.alignment = TextAlignmentOptions.Center;
            t.raycastTarget = false;
            t.text = message;
        }
    }
}
