using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: does the engine's part for the game's scripts. It loads the first scene (the persistent
/// root and the splash screen), runs frames at the engine's fixed step and reads the player's actions as
/// typed lines on standard input (see Commands).
/// </summary>
public static class Program
{
    const float frameStep = 0.02f;

    public static int Main(string[] args)
    {
        HostOptions options = HostOptions.Parse(args);
        if (options == null)
        {
            Console.Error.WriteLine(HostOptions.Usage);
            return 2;
        }
        options.Apply();
        AudioSource.Started = source => Console.WriteLine("[sound] " + source.clip.name);
        Scenes.Register();
        Scenes.CreateRoot();
        IceEngine.ScreenManager.Instance.PushScene("SplashScene");

        var lines = new ConcurrentQueue<string>();
        bool inputClosed = false;
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
            inputClosed = true;
        }) { IsBackground = true };
        reader.Start();

        var commands = new Commands();
        var display = new Display();
        var clock = Stopwatch.StartNew();
        double gameSeconds = 0;
        while (!Engine.QuitRequested)
        {
            string line;
            if (commands.Waiting)
                commands.Waited(frameStep);
            else if (lines.TryDequeue(out line))
            {
                commands.Execute(line);
                display.Show();
            }
            else if (inputClosed && !commands.QuitAsked)
                commands.Execute("quit");

            Engine.Frame(frameStep);
            commands.AfterFrame();
            display.Show();
            SettingsScreens.ShowChanges();
            ServiceScreens.ShowChanges();
            gameSeconds += frameStep;
            if (!options.Unpaced)
            {
                double ahead = gameSeconds - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }
        return 0;
    }
}
