// The host's part: helpers the scene builders use to make objects, UI and blank placeholder art
// (a sprite, sound or video is only a name and a length).
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Creates game objects by name, optionally under a parent, and adds one component to each. Obj
/// makes the bare object, and Ui adds a sized and positioned RectTransform. The widget helpers
/// build on Ui and set each component's starting state. Sound, Video and Frames make audio clips,
/// video clips and sprite sequences from names and lengths alone. Wire sets a field through
/// reflection for fields the scene builders cannot assign directly.
/// </summary>
public static class Build
{
    public static GameObject Obj(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // worldPositionStays is false, so the new object keeps its local position, rotation and
        // scale as created instead of being shifted to hold its world placement under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

    /// <summary>A UI object of the given size at (x, y) in its parent.</summary>
    public static RectTransform Ui(string name, Transform parent, float x = 0f, float y = 0f, float w = 160f, float h = 40f)
    {
        var rt = Obj(name, parent).AddComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    public static Canvas Canvas(string name = "Canvas", Transform parent = null) => Add<Canvas>(name, parent);

    public static Image Image(string name, Transform parent, string sprite = null, float x = 0f, float y = 0f, float w = 160f, float h = 40f)
    {
        var image = Ui(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
        // With no sprite name the Image is left without a sprite, which is how Button gets a bare
        // image.
        if (sprite != null) image.sprite = new Sprite(sprite);
        return image;
    }

    public static Text Text(string name, Transform parent, string text = "", float x = 0f, float y = 0f)
    {
        var t = Ui(name, parent, x, y).gameObject.AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
    {
        var t = Ui(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    /// <summary>A button with an Image; onClick is wired as a persistent call in the editor would be.</summary>
    public static Button Button(string name, Transform parent, UnityAction onClick = null, float x = 0f, float y = 0f)
    {
        // The Button is added to the object of an Image, so every button carries its own Image and
        // has the default 160 by 40 size.
        var button = Image(name, parent, null, x, y).gameObject.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, float value)
    {
        var slider = Ui(name, parent).gameObject.AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        return slider;
    }

    public static Toggle Toggle(string name, Transform parent, bool on = false)
    {
        var toggle = Ui(name, parent).gameObject.AddComponent<Toggle>();
        toggle.isOn = on;
        return toggle;
    }

    public static T Dropdown<T>(string name, Transform parent, params string[] options) where T : Dropdown
    {
        var dropdown = Ui(name, parent).gameObject.AddComponent<T>();
        // The params array is copied into a List for AddOptions; called with no options, the
        // dropdown starts empty.
        dropdown.AddOptions(new List<string>(options));
        return dropdown;
    }

    public static AudioSource Source(string name, Transform parent = null, AudioClip clip = null)
    {
        var source = Add<AudioSource>(name, parent);
        source.clip = clip;
        return source;
    }

    public static AudioClip Sound(string name, float length = 1f) => new AudioClip(name, length);
    public static VideoClip Video(string name, double length) => new VideoClip(name, length);

    public static Sprite[] Frames(string prefix, int count)
    {
        var frames = new Sprite[count];
        // Names are numbered from 1 with two digits: Frames("Chara_Light", 2) gives Chara_Light_01
        // and Chara_Light_02.
        for (int i = 0; i < count; i++) frames[i] = new Sprite($"{prefix}_{i + 1:00}");
        return frames;
    }

    /// <summary>Sets a field as the inspector would, private [SerializeField] ones included.</summary>
    public static void Wire(object target, string field, object value)
    {
        // Public fields and fields declared on the target's runtime type are found; a private
        // field of a base class is not. A name that matches nothing makes GetField return null, so
        // SetValue throws a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
