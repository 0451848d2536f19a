/*
 * Base class for the game tests. The constructor resets the engine, the two ad flags and the build
 * data, then hooks Unity's log so that exception messages go to a private list and error messages
 * go to `errors`. Dispose fails the test if any exception was logged. The helpers advance the
 * engine in fixed 1/30 s frames, click across two frames, create components, and read or write
 * fields by reflection. StartChapter and Play boot a chapter from PlayerPrefs. Parallel runs are
 * disabled because all of this state is static.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DALVERO.Core;
using DALVERO.Core.UI;
using DALVERO.SharedCore;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the stand-in engine afresh; an exception in a script fails the test.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Fixed frame step. Run turns a duration into a whole number of frames of this length.
    /// </summary>
    protected const float Dt = 1f / 30f;
    /// <summary>
    /// Logged error messages. Subclasses assert on their text; warnings and ordinary logs reach
    /// neither list.
    /// </summary>
    protected readonly List<string> errors = new List<string>();
    readonly List<string> exceptions = new List<string>();

    protected GameTest()
    {
        // Reset runs first, so the log hook added below and the objects each test builds start
        // from an empty engine.
        Engine.Reset();
        GoogleMobileAdsManager.HasWatchedVRMovie = GoogleMobileAdsManager.HasWatchedBonusChapterMovie = false;
        GeneratedBuildData.instance = new GeneratedBuildData();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Exception)
                exceptions.Add(message);
            else if (type == LogType.Error)
                errors.Add(message);
        };
    }

    public void Dispose()
    {
        // Runs after every test, so one logged exception fails it even if all of its asserts
        // passed.
        Assert.Empty(exceptions);
    }

    protected static void Run(float seconds)
    {
        // The count is rounded rather than truncated. For example, Run(0.1f) gives 0.1 / (1/30) =
        // 3 frames and Run(1.1f) gives 33.
        for (var i = 0; i < Math.Round(seconds / Dt); i++)
            Engine.Frame(Dt);
    }

    protected static void Frame() { Engine.Frame(Dt); }

    /// <summary>
    /// The press and the release fall on separate frames, so scripts see the button go down in one
    /// frame and come up in the next.
    /// </summary>
    protected static void Click()
    {
        Input.mouseButtonsDown.Add(0);
        Frame();
        Input.mouseButtonsUp.Add(0);
        Frame();
    }

    protected static T Make<T>(string name = "object", Transform parent = null) where T : Component
    {
        return Scenes.Make(name, parent).AddComponent<T>();
    }

    protected static LocalizedStringEntry Text(string text) { return new LocalizedStringEntry(text); }

    /// <summary>
    /// Takes an instance or a Type; for a Type it reads a static field with a null target. A field
    /// name that does not exist makes GetField return null, so GetValue throws
    /// NullReferenceException.
    /// </summary>
    protected static object Get(object target, string field)
    {
        var type = target as Type ?? target.GetType();
        return type.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target is Type ? null : target);
    }

    protected static void SetStatic(Type type, string field, object value)
    {
        // Finds only non-public static fields.
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    protected static Progression P { get { return Progression.instance; } }
    protected static Progression.State State { get { return (Progression.State)Get(P, "state"); } }

    // Boots the game as the player does, into the saved chapter's first state.
    protected static void StartChapter(int chapter, Action<Night> setup = null)
    {
        // The chapter is written under "CurrentLevel" before scene 0 loads.
        PlayerPrefs.SetInt("CurrentLevel", chapter);
        Scenes.Register();
        Engine.LoadScene(0);
        Frame();
        if (setup != null)
            setup(Array.Find(P.GetComponentsInChildren<Night>(), n => n.night == chapter));
        Run(0.1f);
    }

    // Into PLAY: past the intro, out of the starting room.
    protected static void Play(int chapter, Action<Night> setup = null)
    {
        StartChapter(chapter, setup);
        if (State == Progression.State.INTRODUCTION)
            Click();
        // Moves the player onto the kitchen's safe node, out of the starting room.
        PlayerNodeController.instance.currentNode = Scenes.kitchen.safeNode;
        Frame();
    }

    protected static void RunUntil(Func<bool> condition)
    {
        // Stops after at most 1000 frames, about 33 s of game time; the assert then fails if the
        // condition still does not hold.
        for (var i = 0; i < 1000 && !condition(); i++)
            Frame();
        Assert.True(condition());
    }
}
