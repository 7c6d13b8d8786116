// What a user does to the scene: the host's commands, also driven by the tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UPersian.Components;
using Debug = UnityEngine.Debug;

public static class UserInput
{
    /// <summary>
    /// Runs one command line; false for quit. Commands print their own reports; a user's input is
    /// followed by one frame, as input lands within a frame.
    /// </summary>
    public static bool Run(string line)
    {
        // Splitting at most twice keeps everything after the first space as rest, and args splits
        // rest again: "type inputs#2 a b" gives path "inputs#2" and text "a b", so typed text may
        // hold spaces but a path may not.
        var words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        var args = rest.Split(' ', 2);
        try
        {
            switch (words[0])
            {
                // Blank lines, wait, show and unknown commands return at once; only the input
                // commands fall through to the frame at the end.
                case "": return true;
                case "quit": return false;
                case "wait": Wait(double.Parse(rest, CultureInfo.InvariantCulture)); return true;
                case "show": EngineHost.Output(Show(rest == "" ? null : rest)); return true;
                case "click": Click(rest); break;
                case "type": Type(args[0], args.Length > 1 ? args[1] : ""); break;
                case "key": Key(rest); break;
                case "mouse": Mouse(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture)); break;
                case "scroll": Scroll(args[0], float.Parse(args[1], CultureInfo.InvariantCulture)); break;
                case "leave": Leave(rest); break;
                default: EngineHost.Output("unknown command " + words[0]); return true;
            }
        }
        catch (Exception e)
        {
            // Parse errors and failures inside commands are logged, and the frame after the input
            // still runs.
            Debug.LogException(e);
        }
        // Wait(0) runs exactly one frame, since the time check comes after the first frame.
        Wait(0);
        return true;
    }

    /// <summary>
    /// Runs frames, about 60 a second, for that many seconds (at least one frame).
    /// </summary>
    public static void Wait(double seconds)
    {
        var clock = Stopwatch.StartNew();
        for (int frames = 1; ; frames++)
        {
            EngineHost.Frame();
            if (clock.Elapsed.TotalSeconds >= seconds) return;
            // After frame n it sleeps until n/60 seconds have passed: wait 0.5 runs about 30
            // frames; when frames run slow, ahead is negative, there is no sleep and fewer frames
            // run.
            double ahead = frames / 60.0 - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    /// <summary>
    /// Names separated by '/', each found depth-first among the active descendants of the one before
    /// (the scene's roots first); NAME#N takes the Nth match.
    /// </summary>
    public static GameObject Find(string path)
    {
        GameObject found = null;
        foreach (var part in path.Split('/'))
        {
            int hash = part.LastIndexOf('#'), n = 1;
            string name = part;
            // hash > 0 means a leading '#' or a non-number suffix keeps the whole part as the
            // name: "Close#2" is name Close with n 2, and "#2" is looked up as "#2".
            if (hash > 0 && int.TryParse(part.Substring(hash + 1), out int nth))
            {
                name = part.Substring(0, hash);
                n = nth;
            }
            // The first part is matched against every active object in the scene, not just the
            // roots; Skip with n of zero or less skips nothing, so "#0" also gives the first
            // match.
            found = Active(found is null ? EngineHost.Roots.ToList() : Children(found)).Where(g => g.name == name).Skip(n - 1).FirstOrDefault();
            if (found is null) return null;
        }
        return found;
    }

    public static bool Click(string path)
    {
        var g = Find(path);
        // Looked up before the null check, so both stay null for a missing object.
        var selectable = g?.GetComponent<Selectable>();
        var handlers = g?.GetComponents<IPointerClickHandler>();
        if (g is null) return Fail("click", path, "not found");
        if (selectable != null && !selectable.interactable) return Fail("click", path, "not interactable");
        // Objects that are neither Button nor Toggle need at least one pointer-click handler.
        if (!(selectable is Button || selectable is Toggle) && handlers.Length == 0) return Fail("click", path, "nothing to click");
        EngineHost.Output("clicked " + path);
        if (selectable is Button button) button.onClick.Invoke();
        else if (selectable is Toggle toggle) toggle.isOn = true;
        else foreach (var h in handlers) h.OnPointerClick(new PointerEventData(EventSystem.current) { clickCount = 1 });
        return true;
    }

    public static bool Type(string path, string text)
    {
        var g = Find(path);
        if (g is null) return Fail("type", path, "not found");
        if (g.GetComponent<InputField>() is InputField field)
        {
            // Select comes before the text, and onEndEdit gets the same text, as after typing into
            // a focused field.
            field.Select();
            field.text = text;
            field.onEndEdit.Invoke(text);
        }
        else if (g.GetComponent<TMP_InputField>() is TMP_InputField tmp)
        {
            tmp.Select();
            tmp.text = text;
            tmp.onEndEdit.Invoke(text);
        }
        else return Fail("type", path, "not an input field");
        return true;
    }

    public static bool Key(string key)
    {
        if (!Enum.TryParse(key, true, out KeyCode code)) return Fail("press", key, "no such key");
        Input.SetKeyDown(code);
        return true;
    }

    /// <summary>
    /// Moves the mouse by dx, dy: the axes for the next frame.
    /// </summary>
    public static void Mouse(float dx, float dy)
    {
        Input.SetAxis("Mouse X", dx);
        Input.SetAxis("Mouse Y", dy);
    }

    public static bool Scroll(string path, float value)
    {
        var g = Find(path);
        if (g is null) return Fail("scroll", path, "not found");
        // Setting value through the property notifies the bar's or slider's listeners, so
        // scrolling home's bar reaches scrollbarCallBack.
        if (g.GetComponent<Scrollbar>() is Scrollbar bar) bar.value = value;
        else if (g.GetComponent<Slider>() is Slider slider) slider.value = value;
        else return Fail("scroll", path, "not a scrollbar or slider");
        return true;
    }

    public static bool Leave(string path)
    {
        var g = Find(path);
        if (g is null) return Fail("leave", path, "not found");
        var handlers = g.GetComponents<IPointerExitHandler>();
        if (handlers.Length == 0) return Fail("leave", path, "nothing notices");
        // Each exit handler gets a fresh event.
        foreach (var h in handlers) h.OnPointerExit(new PointerEventData(EventSystem.current));
        return true;
    }

    static bool Fail(string verb, string path, string why)
    {
        EngineHost.Output("cannot " + verb + " " + path + ": " + why);
        return false;
    }

    /// <summary>
    /// The active objects under path (the whole scene without), one a line, indented two spaces a
    /// level: name, a text's original text in quotes, [sprite WxH], (disabled), (on), (alpha A).
    /// </summary>
    public static string Show(string path = null)
    {
        var lines = new StringBuilder();
        if (path == null)
            foreach (var root in EngineHost.Roots.ToList()) Describe(root, 0, lines);
        else if (Find(path) is GameObject g) Describe(g, 0, lines);
        else return "cannot show " + path + ": not found";
        // Trimming the last newline leaves an empty string when nothing is active.
        return lines.ToString().TrimEnd('\n');
    }

    static void Describe(GameObject g, int depth, StringBuilder lines)
    {
        // Checks activeSelf only, so an inactive object hides its whole subtree.
        if (!g.activeSelf) return;
        lines.Append(' ', 2 * depth).Append(g.name);
        var text = TextOf(g);
        // Newlines are escaped so each object stays on one line.
        if (text != null) lines.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
        if (g.GetComponent<Image>() is Image image && image.sprite != null)
            lines.Append(" [sprite ").Append((int)image.sprite.rect.width).Append('x').Append((int)image.sprite.rect.height).Append(']');
        if (g.GetComponent<Selectable>() is Selectable s && !s.interactable) lines.Append(" (disabled)");
        if (g.GetComponent<Toggle>() is Toggle t && t.isOn) lines.Append(" (on)");
        if (g.GetComponent<CanvasGroup>() is CanvasGroup group) lines.Append(" (alpha ").Append(group.alpha.ToString("0.00", CultureInfo.InvariantCulture)).Append(')');
        lines.Append('\n');
        foreach (var child in Children(g)) Describe(child, depth + 1, lines);
    }

    static string TextOf(GameObject g)
    {
        // RTL components report the text they were given rather than the shaped text they display.
        if (g.GetComponent<Text>() is Text text) return text is RtlText rtl ? rtl.BaseText : text.text;
        if (g.GetComponent<TMP_Text>() is TMP_Text tmp) return tmp is RTLTextMeshPro rtlTmp ? rtlTmp.OriginalText : tmp.text;
        if (g.GetComponent<InputField>() is InputField field) return field.text;
        if (g.GetComponent<TMP_InputField>() is TMP_InputField tmpField) return tmpField.text;
        return null;
    }

    static List<GameObject> Children(GameObject g)
    {
        var list = new List<GameObject>();
        foreach (Transform t in g.transform) list.Add(t.gameObject);
        return list;
    }

    static IEnumerable<GameObject> Active(List<GameObject> tops)
    {
        foreach (var g in tops)
        {
            // An inactive object is skipped together with all its descendants.
            if (!g.activeSelf) continue;
            yield return g;
            foreach (var d in Active(Children(g))) yield return d;
        }
    }
}
