using System;
using System.Globalization;
using System.Linq;
using DALVERO.Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: plays the engine's part from the boot scene on. The optional argument is the saved
/// chapter. Each input line is a number of seconds to run, "click", "back" or "options".
/// </summary>
public static class Program
{
    const float FrameTime = 1f / 30f;

    static string lastScene, lastScreen;

    public static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            PlayerPrefs.SetInt("CurrentLevel", int.Parse(args[0]));
        }

        Scenes.Register();
        Engine.LoadScene(0);
        PrintScreen();

        string line;
        while ((line = Console.ReadLine()) != null && !Application.quitRequested)
        {
            line = line.Trim();
            Console.WriteLine("> " + line);
            if (line == "click")
            {
                Input.mouseButtonsDown.Add(0);
                Frame();
                Input.mouseButtonsUp.Add(0);
                Frame();
            }
            else if (line == "back")
            {
                Input.keysDown.Add("escape");
                Frame();
            }
            else if (line == "options")
            {
                var button = GameObject.Find("Options Button");
                if (button != null)
                {
                    button.GetComponent<Button>().onClick.Invoke();
                }
                Frame();
            }
            else if (line.Length > 0)
            {
                var frames = (int)Math.Round(float.Parse(line, CultureInfo.InvariantCulture) / FrameTime);
                for (var i = 0; i < frames && !Application.quitRequested; i++)
                {
                    Frame();
                }
            }
        }

        if (Application.quitRequested)
        {
            Console.WriteLine("The game quit.");
        }
    }

    static void Frame()
    {
        Engine.Frame(FrameTime);
        PrintScreen();
    }

    // Prints the screens that show, with their texts, whenever that changes; a text that is still
    // being typed is printed once it is done.
    static void PrintScreen()
    {
        if (Scenes.loaded != lastScene)
        {
            Console.WriteLine("[scene] " + Scenes.loaded);
            lastScene = Scenes.loaded;
        }

        if (Scenes.screens.Any(s => s != null && s.GetComponentsInChildren<TypewriterShader>().Any(t => t.State == TypewriterShader.WriterState.InProgress)))
        {
            return;
        }

        var shown = Scenes.screens.Where(s => s != null && s.activeInHierarchy)
            .Select(s => s.name + string.Concat(s.GetComponentsInChildren<Text>().Where(t => t.text.Length > 0).Select(t => " \"" + t.text + "\"")))
            .ToList();
        var screen = shown.Count == 0 ? "(nothing)" : string.Join(" | ", shown);
        if (screen != lastScreen)
        {
            Console.WriteLine("[screen] " + screen);
            lastScreen = screen;
        }
    }
}
