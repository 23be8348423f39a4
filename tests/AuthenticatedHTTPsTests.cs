using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's HTTP layer: answers, errors, retries and the activity log.
/// </summary>
public class AuthenticatedHTTPsTests
{
    /// <summary>
    /// Runs one GET through AuthenticatedHTTPs and returns what it yielded.
    /// </summary>
    static string Get(GameRunner game, AuthenticatedHTTPs http, string url)
    {
        bool done = false;
        string result = "unset";
        IEnumerator Run()
        {
            var routine = http.StartCoroutine<string>(http.Get(url, 5));
            yield return routine.coroutine;
            result = routine.returnVal;
            done = true;
        }
        http.StartCoroutine(Run());
        Assert.True(game.RunUntil(() => done, 60));
        return result;
    }

    /// <summary>
    /// A web server on the port that answers the page at the path with its text and status 200,
    /// and every other request with the status given and "no such page".
    /// </summary>
    internal static HttpListener Serve(int port, string path, string text, int otherStatus)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); } catch (HttpListenerException) { return; }
                bool found = c.Request.Url.AbsolutePath == path;
                c.Response.StatusCode = found ? 200 : otherStatus;
                byte[] body = Encoding.UTF8.GetBytes(found ? text : "no such page");
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    [Fact]
    public void AnswersErrorsAndGivingUp()
    {
        int port = ServerProcess.FreePort();
        using (var listener = Serve(port, "/api/hello", "hello", 404))
        using (var game = new GameRunner { Paced = true })
        {
            var http = new GameObject("http").AddComponent<AuthenticatedHTTPs>();
            string server = "http://127.0.0.1:" + port + "/api/";
            // Nothing has been asked yet: the log is empty.
            Assert.Equal(string.Empty, http.GetActivityLog());

            Assert.Equal("hello", Get(game, http, server + "hello?x=1"));

            Assert.Null(Get(game, http, server + "missing"));
            Assert.True(game.Logged("Response from HTTP server (404): no such page"));

            Assert.Null(Get(game, http, "http://127.0.0.1:9/api/closed"));
            Assert.Equal(21, game.Log.Count(l => l.StartsWith("While handling request to http://127.0.0.1:9/api/closed")));
            Assert.True(game.Logged("Gave up after maximum amount of attempts reached"));

            string[] log = http.GetActivityLog().Split('\n');
            Assert.Equal(4, log.Length);
            Assert.StartsWith("Get\t" + server + "hello?x=1\t0\t", log[0]);
            Assert.StartsWith("Get\thttp://127.0.0.1:9/api/closed\t21\t", log[2]);
            // Entries are printed once; the total stays.
            Assert.Single(http.GetActivityLog().Split('\n'));
            listener.Stop();
        }
    }
}
