// The example host's eyes and mouse: what a player would see on the shown canvases (the screen
// command) and clicking a shown button or toggle by its label (the click command).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class View
{
    // a shown button, toggle or text, in drawing order
    class Item
    {
        public Canvas canvas;
        public Component control;
        public string label;
    }

    public static void Print()
    {
        Console.WriteLine("  scene " + SceneManager.GetActiveScene().name);
        Canvas last = null;
        foreach (Item item in Items())
        {
            if (item.canvas != last)
            {
                last = item.canvas;
                string head = "  == " + last.name + " (order " + last.sortingOrder + ")";
                if (last.name == "WheelOfJalnovia_Hud")
                {
                    // as the panel was built: its pivot is its corner
                    RectTransform panel = (RectTransform)last.transform.GetChild(0);
                    head += " corner " + (panel.pivot.y > 0.5f ? "Top" : "Bottom") + (panel.pivot.x > 0.5f ? "Right" : "Left") + ", scale " + panel.localScale.x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                }
                Console.WriteLine(head);
            }
            if (item.control is Button button)
            {
                Console.WriteLine("    [" + item.label + "]" + (button.interactable ? "" : " (locked)"));
            }
            else if (item.control is Toggle toggle)
            {
                Console.WriteLine("    " + (toggle.isOn ? "[x] " : "[ ] ") + item.label + (toggle.interactable ? "" : " (locked)"));
            }
            else
            {
                foreach (string line in item.label.Split('\n'))
                {
                    if (line != "")
                    {
                        Console.WriteLine("    " + line);
                    }
                }
            }
        }
        if (last == null)
        {
            Console.WriteLine("  (nothing shown)");
        }
    }

    public static void Click(string label)
    {
        // only the topmost shown canvas that takes clicks (one with a GraphicRaycaster) gets them, as
        // it covers the ones beneath; the last match is the one drawn on top: canvases go by sorting
        // order, and within one the later in the hierarchy is drawn over the earlier
        List<Item> items = Items();
        Canvas top = items.Select(i => i.canvas).LastOrDefault(c => c.GetComponent<GraphicRaycaster>() != null);
        Item hit = items.LastOrDefault(i => i.canvas == top && (i.control is Button || i.control is Toggle) && string.Equals(i.label, label.Trim(), StringComparison.OrdinalIgnoreCase));
        if (hit == null)
        {
            Program.Say("no shown button or toggle called '" + label + "'");
            return;
        }
        Selectable selectable = (Selectable)hit.control;
        if (!selectable.interactable)
        {
            Program.Say("'" + hit.label + "' is locked");
            return;
        }
        if (hit.control is Button button)
        {
            button.onClick.Invoke();
        }
        else
        {
            Toggle toggle = (Toggle)hit.control;
            toggle.isOn = !toggle.isOn;
        }
        Engine.RunFrame();
    }

    static List<Item> Items()
    {
        List<Item> items = new List<Item>();
        IEnumerable<Canvas> roots = UnityEngine.Object.FindObjectsOfType<Canvas>()
            .Where(c => c.enabled && CanvasAbove(c.transform.parent) == null)
            .OrderBy(c => c.sortingOrder);
        foreach (Canvas canvas in roots)
        {
            Walk(canvas, canvas.transform, items);
        }
        return items;
    }

    static Canvas CanvasAbove(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            Canvas c = t.GetComponent<Canvas>();
            if (c != null)
            {
                return c;
            }
        }
        return null;
    }

    static void Walk(Canvas canvas, Transform at, List<Item> items)
    {
        GameObject go = at.gameObject;
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (!go.activeInHierarchy || group != null && group.enabled && group.alpha <= 0f)
        {
            return;
        }
        Selectable control = go.GetComponent<Button>() ?? (Selectable)go.GetComponent<Toggle>();
        if (control != null && control.enabled)
        {
            TMP_Text text = go.GetComponentInChildren<TMP_Text>();
            items.Add(new Item { canvas = canvas, control = control, label = text == null ? go.name : Clean(text.text) });
            return;
        }
        TMP_Text own = go.GetComponent<TMP_Text>();
        string shown = own != null && own.enabled ? Clean(own.text) : "";
        if (shown != "")
        {
            items.Add(new Item { canvas = canvas, control = own, label = shown });
        }
        foreach (Transform child in at)
        {
            Walk(canvas, child, items);
        }
    }

    // rich-text tags stripped, spaces collapsed, each line trimmed
    public static string Clean(string text)
    {
        string plain = Regex.Replace(text ?? "", "<[^>]*>", "");
        IEnumerable<string> lines = plain.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim());
        return string.Join("\n", lines).Trim();
    }
}
