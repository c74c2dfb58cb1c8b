using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One run of the game as a player drives it: example's scenes on the engine stand-in, typed
/// commands, and the saved data in a file of its own.
/// </summary>
public sealed class Play : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    readonly string prefs = Path.Combine(Path.GetTempPath(), $"prefs-{Guid.NewGuid():N}.json");

    public Play(string scene = "TitleScene")
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
        Console.SetOut(output);
        Program.RegisterScenes();
        Start(scene);
    }

    /// <summary>Starts the program again: a new world, the same saved data.</summary>
    public void Start(string scene = "TitleScene")
    {
        EngineHost.Reset();
        SceneManager.LoadScene(scene);
        EngineHost.Frame();
    }

    public void Do(params string[] commands)
    {
        foreach (var command in commands) Commands.Run(command);
    }

    public string Scene => SceneManager.GetActiveScene().name;
    public string Log => output.ToString();
    public int Count(string text) => Log.Split(text).Length - 1;

    public GameObject Obj(string name) => Commands.Find(name);
    public bool Shown(string name) => Obj(name) != null;
    public T Get<T>(string name) => Obj(name).GetComponent<T>();
    public string Text(string name) => Get<Text>(name).text;
    public Sprite Sprite(string name) => Get<Image>(name).sprite;

    public void Dispose()
    {
        EngineHost.Reset();
        Console.SetOut(console);
        File.Delete(prefs);
    }
}
