/*
 * Starts the game server build with dotnet as a child process and blocks until it both prints a
 * "listening" line and accepts a TCP connection. Tests then talk to it through Url, or through Get
 * and Post, which sign in for a bearer token on each call. Dispose kills the process if it is
 * still running; the constructor also calls Dispose when startup fails, then throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The game server stand-in as its own process on a free local port, for tests that sign in or play
/// online. Runs the build beside the tests': stubs/GameServer/bin/CONFIGURATION/net10.0/GameServer.dll.
/// </summary>
public sealed class ServerProcess : IDisposable
{
    readonly Process process;
    public readonly int Port;

    public string Url { get { return "http://127.0.0.1:" + Port; } }

    /// <summary>
    /// Starts the server and returns once it takes connections; args follow the port on its command line.
    /// </summary>
    public ServerProcess(params string[] args) : this(FreePort(), args)
    {
    }

    public ServerProcess(int port, params string[] args)
    {
        Port = port;
        // Both output streams are redirected so that the output handler can watch for the ready
        // line; stderr is read too, and its lines are thrown away.
        var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Dll());
        start.ArgumentList.Add(Port.ToString());
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        var listening = new TaskCompletionSource<bool>();
        process = new Process { StartInfo = start };
        // TrySetResult is used because more than one line may contain "listening"; only the first
        // one completes the task.
        process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.TrySetResult(true); };
        process.ErrorDataReceived += (s, e) => { };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // Up to 30 seconds for the ready line, then up to 10 more for the port itself to accept a
        // connection.
        if (!listening.Task.Wait(TimeSpan.FromSeconds(30)) || !Accepts(TimeSpan.FromSeconds(10)))
        {
            Dispose();
            throw new InvalidOperationException("The game server did not start on port " + Port);
        }
    }

    static string Dll()
    {
        // With tests built to repo/tests/bin/Debug/net10.0/, dir is net10.0 and its parent is
        // Debug, and four parents up is repo. The result is
        // repo/stubs/GameServer/bin/Debug/net10.0/GameServer.dll, matching the test's
        // configuration and target framework.
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string configuration = dir.Parent.Name;
        string root = dir.Parent.Parent.Parent.Parent.FullName;
        string dll = Path.Combine(root, "stubs", "GameServer", "bin", configuration, dir.Name, "GameServer.dll");
        if (!File.Exists(dll))
            throw new FileNotFoundException("Build the solution first: no game server at " + dll);
        return dll;
    }

    public static int FreePort()
    {
        // Binding port 0 lets the OS choose a free loopback port. The listener is stopped at once
        // so the server can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The "listening" line comes just before the server binds its port.
    /// </summary>
    bool Accepts(TimeSpan limit)
    {
        var clock = Stopwatch.StartNew();
        // The loop ends early if the server exits, so a crashed server fails after at most one
        // more attempt instead of waiting out the full limit.
        while (clock.Elapsed < limit && !process.HasExited)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                // Connection refused means the port is not bound yet; retry every 50 ms.
                Thread.Sleep(50);
            }
        }
        return false;
    }

    /// <summary>
    /// A GET of an account's data, signed in as the game does.
    /// </summary>
    public string Get(string path, string user, string password)
    {
        return Call(System.Net.Http.HttpMethod.Get, path, user, password);
    }

    public string Post(string path, string user, string password)
    {
        return Call(System.Net.Http.HttpMethod.Post, path, user, password);
    }

    /// <summary>
    /// Each call first makes a password-grant POST to /api/token, then sends the request with the
    /// returned access_token as a Bearer header. It blocks on .Result and returns the body whatever
    /// the status code.
    /// </summary>
    string Call(System.Net.Http.HttpMethod method, string path, string user, string password)
    {
        using (var client = new System.Net.Http.HttpClient())
        {
            var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> {
                ["username"] = user, ["password"] = password, ["grant_type"] = "password" });
            string token = System.Text.Json.JsonDocument.Parse(client.PostAsync(Url + "/api/token", form).Result.Content.ReadAsStringAsync().Result)
                .RootElement.GetProperty("access_token").GetString();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var answer = client.SendAsync(new System.Net.Http.HttpRequestMessage(method, Url + "/api/" + path)).Result;
            return answer.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>
    /// Kill and then wait, so the process has ended before its handle is disposed.
    /// </summary>
    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }
        process.Dispose();
    }
}
