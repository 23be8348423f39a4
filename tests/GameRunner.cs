using System;
using System.Collections.Generic;
using System.Linq;
using IceEngine;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the game as the host does (its root object, screens and typed actions), frame by frame,
/// with the log kept for the test to read.
/// </summary>
public sealed class GameRunner : IDisposable
{
    public readonly List<string> Log = new List<string>();
    readonly Commands commands = new Commands();

    /// <summary>
    /// The game server's address; by default a closed local port, so signing in keeps failing.
    /// </summary>
    public GameRunner(string server = "http://127.0.0.1:9", string prefsFile = null)
    {
        Engine.Reset();
        Debug.Sink = line => { lock (Log) Log.Add(line); };
        if (prefsFile != null)
            PlayerPrefs.UseFile(prefsFile);
        PlayerPrefs.SetString("CloudHost", server);
        UnityEngine.Networking.IRelay.Current = new UnityEngine.Networking.HttpRelay(server);
        UnityEngine.Random.InitState(7);
        Scenes.Register();
        Scenes.CreateRoot();
        ScreenManager.Instance.PushScene("SplashScene");
    }

    /// <summary>
    /// A new PlayerPrefs file's path in the temporary folder; the test deletes it.
    /// </summary>
    public static string TempPrefs()
    {
        return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".prefs");
    }

    public GameScreen Top { get { return ScreenManager.Instance.PeekScene(); } }

    /// <summary>
    /// Frames at real-time pace, for waits on HTTP answers.
    /// </summary>
    public bool Paced;

    public void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
            Frame();
    }

    void Frame()
    {
        Engine.Frame(0.02f);
        commands.AfterFrame();
        if (Paced)
            System.Threading.Thread.Sleep(20);
    }

    /// <summary>
    /// A typed action, run until it is done (a shot's drag takes several frames).
    /// </summary>
    public void Do(string action)
    {
        commands.Execute(action);
        while (commands.Waiting)
        {
            commands.Waited(0.02f);
            Frame();
        }
        Frame();
    }

    /// <summary>
    /// Runs frames until the condition holds; false if it did not within the game seconds given.
    /// </summary>
    public bool RunUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            if (condition())
                return true;
            Frame();
        }
        return condition();
    }

    public bool Logged(string text)
    {
        lock (Log) return Log.Any(l => l.Contains(text));
    }

    public void Dispose()
    {
        // The game closes: its network links end with it.
        UnityEngine.Networking.NetworkTransport.Shutdown();
        Debug.Sink = Console.WriteLine;
        Engine.Reset();
    }
}
