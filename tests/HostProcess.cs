using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// One player: the host program as its own process with its own prefs file, fed typed actions and read
/// line by line, for tests of play between two game instances.
/// </summary>
public sealed class HostProcess : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    readonly string prefs;

    public string Prefs { get { return prefs; } }

    /// <summary>
    /// A new player, or the one whose prefs file is given.
    /// </summary>
    public HostProcess(string server, string prefsFile = null)
    {
        prefs = prefsFile ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N") + ".prefs");
        var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--prefs", prefs, "--server", server })
            start.ArgumentList.Add(arg);
        process = new Process { StartInfo = start };
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
    }

    public void Send(params string[] actions)
    {
        foreach (string action in actions)
            process.StandardInput.WriteLine(action);
        process.StandardInput.Flush();
    }

    /// <summary>
    /// Index of the first line from the given one on that contains the text, or -1 after the wait.
    /// </summary>
    public int WaitFor(string text, int from = 0, int seconds = 60)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            lock (lines)
            {
                for (int i = from; i < lines.Count; i++)
                    if (lines[i].Contains(text))
                        return i;
            }
            Thread.Sleep(50);
        }
        return -1;
    }

    /// <summary>
    /// The account this player registered, from its prefs file.
    /// </summary>
    public (string user, string password) Account()
    {
        var json = System.Text.Json.JsonDocument.Parse(File.ReadAllText(prefs)).RootElement;
        return (json.GetProperty("username")[1].GetString(), json.GetProperty("password")[1].GetString());
    }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill(true);
        process.WaitForExit();
        File.Delete(prefs);
    }
}
