// The host's part: the typed commands a player gives (wait, press, click, set, drag, call, add,
// load, show, quit); each command then runs one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Parses one typed line into a command, applies it to the objects of the loaded scenes, and then
/// lets EngineHost run one frame for every non-blank line except quit. Find addresses objects by
/// name and walks the hierarchy in the same depth-first order that Show prints, so NAME#N counts
/// match the listing. Click, set and drag act through the UI components and their drag and drop
/// handlers. Call and add reach game scripts by reflection, limited to the assembly that holds
/// GameManager.
/// </summary>
public static class Commands
{
    public const string Help = "commands: wait SECONDS | press KEY | click NAME | set NAME VALUE | drag FROM TO | call NAME METHOD [ARG] | add TYPE | load SCENE | show | quit";

    public static void Run(string line)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs of
        // it, so "  set  Slider 0.5 " yields three words.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // A blank line returns before the closing frame step, so it does not advance time.
        if (words.Length == 0) return;
        // A missing argument comes back as null rather than throwing, and each handler reports it
        // in its own message.
        string arg(int i) => i < words.Length ? words[i] : null;
        try
        {
            switch (words[0])
            {
                case "wait":
                    if (!float.TryParse(arg(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f) { Say($"wait: '{arg(1)}' is not a number of seconds"); break; }
                    // The loop starts one frame in because Run's closing Frame() supplies the last
                    // frame. If FrameTime were 0.5, wait 2 runs frames at t = 0.5, 1 and 1.5, and
                    // the closing call makes four frames, or two seconds. A quit during the wait
                    // ends the loop.
                    for (float t = EngineHost.FrameTime; t < seconds && !EngineHost.QuitRequested; t += EngineHost.FrameTime) EngineHost.Frame();
                    break;
                case "press":
                    // Enum.TryParse also accepts numeric strings, so the int check refuses input
                    // such as "32". Only key names, in any letter case, are pressed.
                    if (Enum.TryParse(arg(1), true, out KeyCode key) && !int.TryParse(arg(1), out _)) EngineHost.Press(key);
                    else Say($"press: no key named '{arg(1)}'");
                    break;
                case "click": Click(arg(1)); break;
                case "set": SetValue(arg(1), arg(2)); break;
                case "drag": Drag(arg(1), arg(2)); break;
                case "call": Call(arg(1), arg(2), arg(3)); break;
                case "add": AddComponent(arg(1)); break;
                case "load":
                    if (arg(1) != null && EngineHost.HasScene(arg(1))) SceneManager.LoadScene(arg(1));
                    else Say($"load: no scene named '{arg(1)}'");
                    break;
                case "show": Console.Write(Show()); break;
                // Returns before the closing frame, since the application has been asked to quit.
                case "quit": Application.Quit(); return;
                default: Say($"unknown command '{words[0]}'. {Help}"); break;
            }
        }
        catch (Exception e)
        {
            // An exception from a game script is logged instead of ending the command loop, and
            // the frame below still runs.
            Debug.LogException(e);
        }
        if (!EngineHost.QuitRequested) EngineHost.Frame();
    }

    static void Say(string message) => Console.WriteLine(message);

    /// <summary>An active object by name; NAME#N is the Nth of that name, in the order show lists them.</summary>
    public static GameObject Find(string name)
    {
        if (name == null) return null;
        int nth = 1;
        int hash = name.LastIndexOf('#');
        // A #N suffix counts matches from 1: "Slot#2" becomes "Slot" and returns the second active
        // object of that name. A '#' at the very start stays part of the name.
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
        foreach (var go in ActiveObjects())
            if (go.name == name && --nth == 0) return go;
        return null;
    }

    /// <summary>
    /// Visits parents before children, pushing roots and children in reverse so they pop in their
    /// original order, the same order ShowTree recurses in. An inactive object is skipped with its
    /// whole subtree, since its children are never pushed.
    /// </summary>
    static IEnumerable<GameObject> ActiveObjects()
    {
        var stack = new Stack<Transform>();
        foreach (var root in Enumerable.Reverse(EngineHost.Roots())) stack.Push(root.transform);
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            if (!t.gameObject.activeInHierarchy) continue;
            yield return t.gameObject;
            var children = new List<Transform>();
            // Children are first copied into a list so they can be pushed last to first.
            foreach (Transform child in t) children.Add(child);
            for (int i = children.Count - 1; i >= 0; i--) stack.Push(children[i]);
        }
    }

    static GameObject Need(string name)
    {
        var go = Find(name);
        if (go == null) Say($"no active object named '{name}'");
        return go;
    }

    static void Click(string name)
    {
        var go = Need(name);
        if (go == null) return;
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        // The cast to Selectable lets ?? choose between the two; when an object has both, the
        // Button wins.
        var selectable = (Selectable)button ?? toggle;
        // A disabled or non-interactable control is refused. A toggle is clicked by flipping isOn.
        if (selectable == null) Say($"{name} is not a button or toggle");
        else if (!selectable.interactable || !selectable.enabled) Say($"{name} cannot be pressed");
        else if (button != null) button.onClick.Invoke();
        else toggle.isOn = !toggle.isOn;
    }

    static void SetValue(string name, string value)
    {
        var go = Need(name);
        if (go == null) return;
        var slider = go.GetComponent<Slider>();
        var toggle = go.GetComponent<Toggle>();
        var dropdown = go.GetComponent<Dropdown>();
        // Components are tried in the order slider, toggle, dropdown, and a value that does not
        // fit one falls through to the next. On an object with only a slider, "on" ends in the
        // message. Dropdown indices are zero-based and must be below the option count.
        if (slider != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) slider.value = f;
        else if (toggle != null && (value == "on" || value == "off")) toggle.isOn = value == "on";
        else if (dropdown != null && int.TryParse(value, out int index) && index >= 0 && index < dropdown.options.Count) dropdown.value = index;
        else Say($"set: {name} does not take '{value}' (a slider takes a number, a toggle on/off, a dropdown an option index)");
    }

    static void Drag(string from, string to)
    {
        var source = Need(from);
        // The target is looked up only when the source exists, so a missing source gives one
        // message, not two.
        var target = source == null ? null : Need(to);
        if (target == null) return;
        // Handlers are called in the order begin, drag, drop on the target, end, with the pointer
        // placed at the target's world position. End still runs when the target takes no drop.
        if (source.GetComponent<IBeginDragHandler>() == null) { Say($"{from} cannot be dragged"); return; }
        var pointer = new PointerEventData { pointerDrag = source, position = target.transform.position };
        source.GetComponent<IBeginDragHandler>().OnBeginDrag(pointer);
        source.GetComponent<IDragHandler>()?.OnDrag(pointer);
        var drop = target.GetComponent<IDropHandler>();
        if (drop != null) drop.OnDrop(pointer);
        else Say($"{to} takes no drop");
        source.GetComponent<IEndDragHandler>()?.OnEndDrag(pointer);
    }

    static void Call(string name, string method, string argument)
    {
        var go = Need(name);
        if (go == null) return;
        foreach (var component in go.GetComponents<MonoBehaviour>())
        {
            foreach (var m in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var ps = m.GetParameters();
                // Only public instance methods declared in the game's assembly qualify, which
                // leaves out those inherited from MonoBehaviour. The parameter count must be 0
                // without an argument and 1 with one. The first match across the components is
                // invoked, and an argument that does not convert stops the search.
                if (m.Name != method || m.DeclaringType.Assembly != typeof(GameManager).Assembly || ps.Length != (argument == null ? 0 : 1)) continue;
                object value = null;
                if (argument != null && !TryConvert(argument, ps[0].ParameterType, out value)) { Say($"call: '{argument}' is not a {ps[0].ParameterType.Name}"); return; }
                m.Invoke(component, argument == null ? null : new[] { value });
                return;
            }
        }
        Say($"{name} has no public method {method}" + (argument == null ? "()" : "(1 argument)"));
    }

    static bool TryConvert(string text, Type type, out object value)
    {
        value = null;
        if (type == typeof(string)) value = text;
        else if (type == typeof(int) && int.TryParse(text, out int i)) value = i;
        else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) value = f;
        else if (type == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
        else if (type.IsEnum && Enum.TryParse(type, text, true, out object e)) value = e;
        // A non-null value signals success, so a parameter type other than string, int, float,
        // bool or an enum is never converted. Floats use the invariant culture, so "0.5" parses
        // under any system locale, and enum names match in any case.
        return value != null;
    }

    static void AddComponent(string typeName)
    {
        // Assembly.GetType needs the full, case-exact type name, including any namespace.
        var type = typeName == null ? null : typeof(GameManager).Assembly.GetType(typeName);
        if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type)) { Say($"add: no game component named '{typeName}'"); return; }
        // The component goes on a new root object named after the type.
        new GameObject(typeName).AddComponent(type);
    }

    /// <summary>Every active object of the loaded scenes, indented by depth, with what a player sees of it.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        // Roots are printed at depth 1, two spaces in, under the active scene's name.
        sb.AppendLine($"scene {SceneManager.GetActiveScene().name}");
        foreach (var root in EngineHost.Roots()) ShowTree(root.transform, 1, sb);
        return sb.ToString();
    }

    static void ShowTree(Transform t, int depth, StringBuilder sb)
    {
        var go = t.gameObject;
        if (!go.activeInHierarchy) return;
        var seen = new List<string>();
        // Position, rotation and scale appear only when they differ from their defaults, and only
        // x and y are considered; of the scale, just x is printed.
        if (t.localPosition.x != 0f || t.localPosition.y != 0f) seen.Add($"at {(Vector2)t.localPosition}");
        // Reads a turn about z from the quaternion: for an angle θ, z = sin(θ/2) and w = cos(θ/2),
        // so doubling atan2(z, w) gives θ back. For a 90° turn, z = w ≈ 0.707 and atan2 gives 45°,
        // which doubles to 90.
        float angle = (float)(2.0 * Math.Atan2(t.localRotation.z, t.localRotation.w) * 180.0 / Math.PI);
        if (Math.Abs(angle) > 0.01f) seen.Add($"rotated {angle:0.#}°");
        if (t.localScale.x != 1f || t.localScale.y != 1f) seen.Add($"scale {t.localScale.x:0.###}");
        foreach (var c in go.GetComponents<Component>())
        {
            // Each component adds at most one entry, through the first case it matches. A disabled
            // Image, a RawImage without a texture, an opaque CanvasGroup and a stopped VideoPlayer
            // add nothing.
            switch (c)
            {
                case Text text: seen.Add($"\"{text.text}\"" + (text.color != Color.white ? $" {text.color}" : "")); break;
                case Image image when image.enabled:
                    seen.Add("image" + (image.sprite != null ? $" {image.sprite.name}" : "") + (image.color != Color.white ? $" {image.color}" : "") + (image.fillAmount < 1f ? $" fill {image.fillAmount:0.##}" : ""));
                    break;
                case RawImage raw when raw.texture != null: seen.Add($"shows {raw.texture.name}"); break;
                case Button button: seen.Add(button.interactable ? "button" : "button (not pressable)"); break;
                case Toggle toggle: seen.Add(toggle.isOn ? "toggle on" : "toggle off"); break;
                case Slider slider: seen.Add($"slider {slider.value:0.###} ({slider.minValue:0.###}..{slider.maxValue:0.###})"); break;
                // The current option is shown with a one-based position: value 0 of 3 options
                // prints "(1 of 3)".
                case Dropdown dropdown: seen.Add(dropdown.options.Count > 0 ? $"dropdown \"{dropdown.options[dropdown.value].text}\" ({dropdown.value + 1} of {dropdown.options.Count})" : "dropdown (empty)"); break;
                case CanvasGroup group when group.alpha != 1f: seen.Add($"alpha {group.alpha:0.##}"); break;
                case VideoPlayer player when player.isPlaying: seen.Add($"playing {player.clip.name}"); break;
            }
        }
        sb.Append(new string(' ', depth * 2)).Append(go.name);
        if (seen.Count > 0) sb.Append(": ").Append(string.Join(", ", seen));
        sb.AppendLine();
        // Each level of recursion adds two more spaces of indent.
        foreach (Transform child in t) ShowTree(child, depth + 1, sb);
    }
}
