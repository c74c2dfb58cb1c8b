// The host's part: loads TitleScene (or the scene named on the command line), then reads commands,
// one a line, from standard input until quit or Application.Quit.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void RegisterScenes()
    {
        MenuScenes.Register();
        StageScene.Register();
        FreeStyleScene.Register();
    }

    public static int Main(string[] args)
    {
        RegisterScenes();
        string start = args.Length > 0 ? args[0] : "TitleScene";
        if (!EngineHost.HasScene(start))
        {
            Console.WriteLine($"no scene named '{start}'");
            return 1;
        }
        SceneManager.LoadScene(start);
        EngineHost.Frame();
        if (!Console.IsInputRedirected) Console.WriteLine(Commands.Help);
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
            Commands.Run(line);
        }
        return 0;
    }
}
