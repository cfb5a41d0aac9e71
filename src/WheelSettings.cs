/*
 * Builds a modal screen where the player ticks which entries may land on each wheel offered in the
 * current mode. Open makes a full-screen root, stores the new component as the static Current,
 * builds a scrolling list of ticks and fades it in; Close clears Current, runs the callback and
 * hides. Entry ticks write through WheelPicks and are kept in the parallel lists toggles and rows,
 * which AnotherOn and Defaults walk by the same index. Option ticks write straight to BepInEx
 * config entries. Unticking the last usable entry of a wheel is refused, with a timed warning in
 * the hint line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WheelOfJalnovia
{
	public class WheelSettings : MonoBehaviour
	{
		public List<Toggle> toggles = new();
		/// <summary>
		/// Parallel to optionEntries: options[o] edits optionEntries[o]; AddOption appends both
		/// together.
		/// </summary>
		public List<Toggle> options = new();
		private List<ConfigEntry<bool>> optionEntries = new();

		/// <summary>
		/// Parallel to toggles: rows[i] names the wheel and entry behind toggles[i], and both lists
		/// must stay in the same order.
		/// </summary>
		public List<(WheelDef wheel, EntryDef entry)> rows = new();
		private WheelSet set;
		private M_Gamemode mode;
		private Action onClose;
		public static WheelSettings Current { get; private set; }
		public static bool IsOpen => Current != null;
		private UI_LerpOpen lerp;
		/// <summary>
		/// Stops a second Close, such as another click on DONE while the panel fades out, from
		/// running the callback twice.
		/// </summary>
		private bool closing;
		/// <summary>
		/// The running warning, kept so a new warning can cancel it and restart the timer.
		/// </summary>
		private Coroutine warning;
		private AudioClip tickOn;
		private AudioClip tickOff;
		private TextMeshProUGUI hint;

		private static readonly Color Box = Utils.Hex("#FF7800");
		private static readonly Color Faded = Utils.Hex("#A66922");
		private static readonly Color Grey = Utils.Hex("#575757");
		private const string HintText = "Tick what can land on each wheel.";

		public static void Open(Transform parent, WheelSet set, M_Gamemode mode, Action onClose)
		{
			// Only one screen at a time; a second Open while one exists is ignored and its
			// callback is never stored.
			if (Current != null) return;
			RectTransform root = WheelUI.Rect("Settings", parent, Vector2.zero, Vector2.zero);
			// Stretches the root over the whole parent so the dim layer covers everything behind
			// it.
			root.anchorMin = Vector2.zero;
			root.anchorMax = Vector2.one;
			root.offsetMin = Vector2.zero;
			root.offsetMax = Vector2.zero;
			Current = root.gameObject.AddComponent<WheelSettings>();
			Current.set = set;
			Current.mode = mode;
			Current.onClose = onClose;
			Current.Build();
			Current.lerp = WheelUI.Lerp(root.gameObject, new Vector3(0.95f, 0.95f, 1f));
			Current.lerp.Show();
		}

		public void Close()
		{
			if (closing) return;
			closing = true;
			// Cleared at once, not after the fade, so IsOpen turns false and a new screen can open
			// while this one hides.
			if (Current == this) Current = null;
			onClose?.Invoke();
			// Stops any pending warning before starting the delayed call below, so that call is
			// not stopped as well.
			StopAllCoroutines();
			lerp.Hide();
			StartCoroutine(WheelUI.Later(gameObject, 0.5f));
		}

		/// <summary>
		/// Sets every entry tick to its definition's enabled flag and every option to its config
		/// default. SetIsOnWithoutNotify skips the listeners, so there is no per-row sound and no
		/// last-entry check; locked rows are reset too, but Tint leaves their grey alone.
		/// </summary>
		public void Defaults()
		{
			if (tickOff != null) AudioManager.PlayUISound(tickOff, 0.8f);
			WheelPicks.Clear();
			int i = 0;
			foreach (Toggle toggle in toggles)
			{
				// Relies on rows and toggles sharing an index.
				bool on = rows[i].entry.enabled;
				toggle.SetIsOnWithoutNotify(on);
				Tint(toggle, on);
				i++;
			}
			for (int o = 0; o < options.Count; o++)
			{
				bool on = (bool)optionEntries[o].DefaultValue;
				optionEntries[o].Value = on;
				options[o].SetIsOnWithoutNotify(on);
				Tint(options[o], on);
			}
		}

		/// <summary>
		/// Also clears Current when the object is destroyed without Close, though onClose does not
		/// run on that path.
		/// </summary>
		private void OnDestroy()
		{
			WheelUI.StopFades(gameObject);
			if (Current == this) Current = null;
		}

		private void Build()
		{
			Vector2 top = new Vector2(0.5f, 1f);

			// Looks up the tick sounds by name among all loaded clips; if either is missing its
			// field stays null and every play call skips it.
			foreach (AudioClip clip in Resources.FindObjectsOfTypeAll<AudioClip>())
			{
				if (clip.name == "mbutton4") tickOn = clip;
				if (clip.name == "mbutton5") tickOff = clip;
			}

			// The dim layer catches raycasts, so clicks cannot reach the UI behind the panel.
			WheelUI.Fill("Dim", transform, new Color(0f, 0f, 0f, 0.6f)).raycastTarget = true;

			Transform panel = WheelUI.Panel("Panel", transform, new Vector2(1100f, 920f), Vector2.zero, "WHEEL SETTINGS", Utils.Hex("#606060"), Utils.Hex("#959595"));

			hint = WheelUI.Text("Hint", panel, new Vector2(1000f, 30f), new Vector2(0f, -54f), HintText, 18f, TextAlignmentOptions.Center, WheelUI.Dim, top);
			hint.font = Utils.GetFont("Ticketing SDF");

			RectTransform viewport = WheelUI.Rect("View", panel, new Vector2(1040f, 740f), new Vector2(0f, -90f), top);
			viewport.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.45f);
			viewport.gameObject.AddComponent<RectMask2D>();

			// Content is pinned to the top and spans the viewport width; the size fitter sets its
			// height from the layout, and the ScrollRect scrolls it vertically only.
			RectTransform content = WheelUI.Rect("Content", viewport, Vector2.zero, Vector2.zero, top);
			content.anchorMin = new Vector2(0f, 1f);
			content.anchorMax = new Vector2(1f, 1f);
			content.pivot = top;
			content.sizeDelta = Vector2.zero;
			VerticalLayoutGroup layout = content.gameObject.AddComponent<VerticalLayoutGroup>();
			layout.padding = new RectOffset(16, 16, 6, 10);
			layout.spacing = 4f;
			layout.childControlWidth = true;
			layout.childControlHeight = true;
			layout.childForceExpandWidth = true;
			layout.childForceExpandHeight = false;
			ContentSizeFitter fit = content.gameObject.AddComponent<ContentSizeFitter>();
			fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
			scroll.content = content;
			scroll.horizontal = false;
			scroll.vertical = true;
			scroll.movementType = ScrollRect.MovementType.Clamped;
			scroll.scrollSensitivity = 30f;

			foreach (WheelDef wheel in set.wheels)
			{
				// A wheel not offered in this mode gets no header, no grid and no rows.
				if (!WheelLogic.Offered(wheel, mode)) continue;

				TextMeshProUGUI header = WheelUI.Text("Header", content, new Vector2(0f, 34f), Vector2.zero, wheel.title.ToUpperInvariant(), 24f, TextAlignmentOptions.BottomLeft, WheelUI.Orange);
				header.font = Utils.GetFont("Ticketing SDF GreyGlow");
				header.gameObject.AddComponent<LayoutElement>().preferredHeight = 34f;

				WheelUI.Image("Rule", content, Vector2.zero, Vector2.zero, new Color(0.58f, 0.58f, 0.58f, 0.6f)).gameObject.AddComponent<LayoutElement>().preferredHeight = 2f;

				RectTransform gridTransform = WheelUI.Rect("Grid", content, Vector2.zero, Vector2.zero);
				GridLayoutGroup grid = gridTransform.gameObject.AddComponent<GridLayoutGroup>();
				// Four 246-wide cells with three 8-wide gaps take 1008, the 1040 viewport minus 16
				// padding each side.
				grid.cellSize = new Vector2(246f, 34f);
				grid.spacing = new Vector2(8f, 2f);
				grid.padding = new RectOffset(0, 0, 4, 2);
				grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
				grid.constraintCount = 4;
				grid.childAlignment = TextAnchor.UpperLeft;

				foreach (EntryDef entry in wheel.entries)
				{
					if (WheelLogic.Offered(entry, mode)) AddRow(gridTransform, wheel, entry);
				}

				// The trinket wheel gets an extra option tick placed inside its header rather than
				// in the grid.
				if (wheel.id == "trinket")
				{
					AddOption(header.transform, "1 trinket per binding + 1 free", Plugin.TrinketPerBinding);
				}
			}

			Vector2 bottom = new Vector2(0f, -416f);
			WheelUI.Button("Defaults", panel, new Vector2(170f, 48f), bottom + new Vector2(-100f, 0f), "DEFAULTS", Defaults);
			WheelUI.Button("Done", panel, new Vector2(170f, 48f), bottom + new Vector2(100f, 0f), "DONE", Close, true);
		}

		/// <summary>
		/// Builds one tick row and returns its Toggle; the box, check and label come back through
		/// out parameters for callers that restyle them.
		/// </summary>
		private Toggle MakeTick(Transform parent, string text, out Image box, out Image check, out TextMeshProUGUI label)
		{
			RectTransform row = WheelUI.Rect("Entry", parent, Vector2.zero, Vector2.zero);
			// A clear Image makes the whole row, not only the box, catch clicks for the Toggle.
			row.gameObject.AddComponent<Image>().color = Color.clear;

			Vector2 left = new Vector2(0f, 0.5f);
			box = WheelUI.Image("Box", row, new Vector2(26f, 26f), new Vector2(6f, 0f), Box, Utils.GetSprite("window_outline_02"), left, left);
			box.type = Image.Type.Sliced;
			box.pixelsPerUnitMultiplier = 0.5f;
			check = WheelUI.Image("Check", box.transform, new Vector2(30f, 30f), Vector2.zero, WheelUI.Orange, Utils.GetSprite("window_X_02"));

			label = WheelUI.Text("Label", row, Vector2.zero, Vector2.zero, text, 20f, TextAlignmentOptions.MidlineLeft, WheelUI.Ink);
			label.font = Utils.GetFont("Ticketing SDF");
			label.rectTransform.anchorMin = Vector2.zero;
			label.rectTransform.anchorMax = Vector2.one;
			// The 42 left inset clears the box, which sits 6 in and is 26 wide.
			label.rectTransform.offsetMin = new Vector2(42f, 0f);
			label.rectTransform.offsetMax = new Vector2(-4f, 0f);
			// Long labels shrink from 20 down to 12 before being cut with an ellipsis.
			label.enableAutoSizing = true;
			label.fontSizeMin = 12f;
			label.fontSizeMax = 20f;
			label.textWrappingMode = TextWrappingModes.NoWrap;
			label.overflowMode = TextOverflowModes.Ellipsis;

			Toggle toggle = row.gameObject.AddComponent<Toggle>();
			toggle.targetGraphic = box;
			toggle.graphic = check;
			toggle.toggleTransition = Toggle.ToggleTransition.None;
			toggle.navigation = new Navigation { mode = Navigation.Mode.None };
			ColorBlock colors = toggle.colors;
			colors.normalColor = Color.white;
			colors.highlightedColor = Utils.Hex("#FF0000");
			colors.pressedColor = Utils.Hex("#C8C8C8");
			colors.selectedColor = Color.white;
			colors.disabledColor = Utils.Hex("#7D7D7D80");
			toggle.colors = colors;
			return toggle;
		}

		/// <summary>
		/// Adds a config-backed tick pinned to the bottom-right of its parent at 80% scale; unlike
		/// entry rows it has no minimum rule.
		/// </summary>
		private void AddOption(Transform parent, string text, ConfigEntry<bool> entry)
		{
			Toggle toggle = MakeTick(parent, text, out _, out _, out _);
			RectTransform rect = (RectTransform)toggle.transform;
			rect.anchorMin = new Vector2(1f, 0f);
			rect.anchorMax = new Vector2(1f, 0f);
			rect.pivot = new Vector2(1f, 0f);
			rect.sizeDelta = new Vector2(300f, 30f);
			rect.anchoredPosition = new Vector2(0f, 3f);
			rect.localScale = new Vector3(0.8f, 0.8f, 1f);

			// Set without notifying so showing the screen neither writes config nor plays a sound.
			toggle.SetIsOnWithoutNotify(entry.Value);
			Tint(toggle, entry.Value);
			toggle.onValueChanged.AddListener(value =>
			{
				entry.Value = value;
				Tint(toggle, value);
				AudioClip sound = value ? tickOn : tickOff;
				if (sound != null) AudioManager.PlayUISound(sound, 0.8f);
			});
			options.Add(toggle);
			optionEntries.Add(entry);
		}

		private void AddRow(Transform parent, WheelDef wheel, EntryDef entry)
		{
			Toggle toggle = MakeTick(parent, entry.text, out Image box, out _, out TextMeshProUGUI label);
			bool on = WheelPicks.IsEnabled(wheel, entry);
			toggle.SetIsOnWithoutNotify(on);

			// A locked entry keeps its stored state but hides the check, shows a lock icon, greys
			// out and ignores clicks.
			if (WheelLogic.Locked(entry, mode) != null)
			{
				toggle.interactable = false;
				toggle.graphic.gameObject.SetActive(false);
				WheelUI.Image("Lock", box.transform, new Vector2(28f, 28f), Vector2.zero, Grey, Utils.GetSprite("Icon_Lock"));
				box.color = Grey;
				label.color = Grey;
				label.text = entry.text + "  <size=65%>locked</size>";
			}
			else
			{
				Tint(toggle, on);
				toggle.onValueChanged.AddListener(value =>
				{
					// The Toggle has already turned off here, so it is forced back on silently and
					// WheelPicks is left unchanged.
					if (!value && !AnotherOn(wheel, toggle))
					{
						toggle.SetIsOnWithoutNotify(true);
						Tint(toggle, true);
						if (tickOff != null) AudioManager.PlayUISound(tickOff, 0.8f);
						Warn("At least one entry has to stay on for " + wheel.title + ".");
						return;
					}
					WheelPicks.Set(wheel, entry, value);
					Tint(toggle, value);
					AudioClip sound = value ? tickOn : tickOff;
					if (sound != null) AudioManager.PlayUISound(sound, 0.8f);
				});
			}

			// Locked rows are added too, so rows and toggles stay aligned.
			toggles.Add(toggle);
			rows.Add((wheel, entry));
		}

		/// <summary>
		/// Counts ticked, interactable toggles of the same wheel other than except. With one locked
		/// entry ticked and one other unticked, unticking the third returns false, because locked
		/// entries do not count.
		/// </summary>
		public bool AnotherOn(WheelDef wheel, Toggle except)
		{
			int on = 0;
			for (int i = 0; i < toggles.Count; i++)
			{
				if (rows[i].wheel != wheel) continue;
				Toggle item = toggles[i];
				if (item == except || !item.interactable || !item.isOn) continue;
				on++;
			}
			return on > 0;
		}

		private void Warn(string message)
		{
			if (hint == null) return;
			// Restarts the timer, so a repeated warning shows the full 2.5 seconds.
			if (warning != null) StopCoroutine(warning);
			warning = StartCoroutine(WarnFor(message, 2.5f));
		}

		private IEnumerator WarnFor(string message, float seconds)
		{
			hint.text = message;
			hint.color = WheelUI.Red;
			// Real time, so the warning clears even when the game's time scale is zero.
			yield return new WaitForSecondsRealtime(seconds);
			// The hint may be destroyed during the wait, so it is checked again before restoring.
			if (hint != null)
			{
				hint.text = HintText;
				hint.color = WheelUI.Dim;
			}
		}

		private static void Tint(Toggle toggle, bool on)
		{
			// Skips locked toggles so their grey colours set in AddRow are not overwritten.
			if (!toggle.interactable) return;
			// The label is taken as the first TMP_Text under the row.
			toggle.GetComponentInChildren<TMP_Text>().color = on ? WheelUI.Ink : Faded;
			Color box = Box;
			// Unticked boxes drop to 55% opacity.
			box.a = on ? 1f : 0.55f;
			toggle.targetGraphic.color = box;
		}
	}
}
