/*
 * Clones the trinket picker's Play button into a "The Wheel" button beside it. Clicking it reloads
 * the wheel set and opens WheelUI for the picker's gamemode, and the roll the wheel produces is
 * handed to RunSetup.Apply with that same gamemode.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WheelOfJalnovia
{
    public static class MenuHook
    {
        /// <summary>
        /// Found by this name under Play's parent, which is what lets AddButton be called again and
        /// again without piling up copies.
        /// </summary>
        public const string ButtonName = "WheelOfJalnovia_Button";

        public static void AddButton(UI_TrinketPicker picker)
        {
            Transform parent = picker.playButton.transform.parent;
            if (parent.Find(ButtonName) != null)
            {
                return;
            }

            GameObject go = Object.Instantiate(picker.playButton.gameObject, parent);
            go.name = ButtonName;
            // Puts the clone directly after Play among its siblings.
            go.transform.SetSiblingIndex(picker.playButton.transform.GetSiblingIndex() + 1);
            foreach (UI_FirstSelect sel in go.GetComponents<UI_FirstSelect>())
            {
                Object.Destroy(sel);
            }

            Button b = go.GetComponent<Button>();
            // A fresh event replaces every listener copied from Play, so the clone opens the wheel
            // and doesn't also start the run.
            b.onClick = new Button.ButtonClickedEvent();
            b.onClick.AddListener(delegate ()
            {
                Open(picker);
            });
            b.interactable = true;

            go.GetComponentInChildren<TMP_Text>(true).text = "The Wheel";
            go.SetActive(true);

            Plugin.Logger.LogInfo("Wheel button added next to Play in " + parent.name + ".");
        }

        private static void Open(UI_TrinketPicker picker)
        {
            Traverse state = Traverse.Create(picker);
            // Read through Traverse because the field is private. If it is null, the base gamemode
            // is used instead.
            M_Gamemode mode = state.Field("currentGamemode").GetValue<M_Gamemode>();
            if (mode == null)
            {
                mode = CL_GameManager.GetBaseGamemode();
            }

            // pick it up fresh, so an edit to the file doesn't need a restart
            WheelSet.Load();

            WheelUI.Open(WheelSet.Current, mode, delegate (Roll roll)
            {
                return RunSetup.Apply(roll, mode);
            });
        }
    }
}
