/*
 * Wraps BestHTTP requests to one server as Unity coroutines, and adds a bearer token once login
 * has stored one. The public Get, Post and PostJSON calls, plus Login and Register, all go through
 * the outer HandleRequest. It tracks the request in activityUnderWay, runs the retrying inner
 * HandleRequest, then moves the request into activityLog with its start and end times. The typed
 * variants turn the response text into objects with JSONConverter. GetActivityLog marks log
 * entries as printed and ReportStats marks them as reported, so each of these skips entries it has
 * already handled.
 */
using BestHTTP;
using IceEngine;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Sends HTTP requests to our server, using bearer token authorization once logged in
/// </summary>
class AuthenticatedHTTPs : MonoBehaviour {
    /// <summary>
    /// One finished request with its wall-clock start and end; the two flags let GetActivityLog and
    /// ReportStats each skip entries they have already handled.
    /// </summary>
    private class HttpActivityLog
    {
        public HTTPActivity activity;
        public DateTime startTime;
        public DateTime endTime;

        public bool reported;
        public bool printed;
    }

    /// <summary>
    /// Retries are counted from zero and the give-up check is retriesAttempted &gt; maxRetries, so
    /// a request is tried at most 21 times: the first try plus 20 retries.
    /// </summary>
    private const int maxRetries = 20;
    /// <summary>
    /// Bearer token from the last successful login; null until then, which is exactly what
    /// IsLoggedIn tests.
    /// </summary>
    string token;

    UTF8Encoding encoding = new UTF8Encoding();

    /// <summary>
    /// Prefix joined with the login and register paths only; every other call takes a full URL.
    /// </summary>
    public string baseUrl;

    /// <summary>
    /// One logical request, shared by all of its retries, so retriesAttempted keeps counting on the
    /// same object that ends up in the log.
    /// </summary>
    class HTTPActivity
    {
        public string url;
        public int retriesAttempted;
        public HTTPMethods method;

        public HTTPActivity(HTTPMethods method, string url)
        {
            this.method = method;
            this.url = url;
            retriesAttempted = 0;
        }

        public override string ToString()
        {
            return method + " " + url;
        }
    }
    /// <summary>
    /// Requests started but not yet finished, in start order; GetCurrentActivityRetries reads the
    /// newest one.
    /// </summary>
    private List<HTTPActivity> activityUnderWay = new List<HTTPActivity>();
    private List<HttpActivityLog> activityLog = new List<HttpActivityLog>();

    public Coroutine<bool> Login(string userId, string fbToken, string loginPath)
    {
        return this.StartCoroutine<bool>(LoginInner(userId, fbToken, loginPath));
    }
    /// <summary>
    /// Sends the credentials as form fields for a password grant. When a body comes back, its
    /// access_token field is stored as the bearer token for every later request. When no body comes
    /// back, the token is left unchanged.
    /// </summary>
    public IEnumerator LoginInner(string userId, string fbToken, string loginPath)
    {
        string url = baseUrl + loginPath;

        Debug.Log("logging in to " + url);

        // login using username and password
        Dictionary<string, string> fields = new Dictionary<string, string>();
        fields.Add("username", userId);
        fields.Add("password", fbToken);
        fields.Add("grant_type", "password");

        var routine = this.StartCoroutine<string>(Post(url, fields));
        yield return routine.coroutine;

        if (routine.returnVal != null)
        {
            JSONNode loginResults = JSON.Parse(routine.returnVal);
            token = loginResults["access_token"];
            yield return true;
        }
        yield return false;
    }

    public Coroutine<bool> Register(string userId, string password, string registerPath)
    {
        return this.StartCoroutine<bool>(RegisterInner(userId, password, registerPath));
    }

    /// <summary>
    /// Posts the new credentials as form fields. Success here only means that a status 200 came
    /// back with a body; nothing in the body is parsed.
    /// </summary>
    private IEnumerator RegisterInner(string userId, string password, string registerPath)
    {
        string url = baseUrl + registerPath;

        Debug.Log("registering at " + url);

        // login using username and password
        Dictionary<string, string> fields = new Dictionary<string, string>();
        // Field names here are capitalised, unlike the lowercase ones the login form sends.
        fields.Add("Username", userId);
        fields.Add("Password", password);

        var routine = this.StartCoroutine<string>(Post(url, fields));
        yield return routine.coroutine;

        if (routine.returnVal != null)
        {
            yield return true;
        }
        yield return false;
    }

    /// <summary>
    /// Useful for e.g. caching which is done by BestHTTP automatically
    /// </summary>
    public IEnumerator Get(string url, double timeoutSeconds = 300)
    {
        // Untyped variant: its last yielded value is the raw response text, so callers that wrap
        // it in StartCoroutine<string> read the body from returnVal.
        var routine = this.StartCoroutine<string>(HandleRequest(url, timeoutSeconds, HTTPMethods.Get, null, null));
        yield return routine.coroutine;
        yield return routine.returnVal;
    }

    /// <summary>
    /// Gets data as typed objects
    /// </summary>
    /// <typeparam name="T">Type of returned data</typeparam>
    /// <param name="url">Url the server</param>
    /// <returns>Object of requested type</returns>
    public Coroutine<T> Get<T>(string url, double timeoutSeconds = 300) where T : new()
    {
        return this.StartCoroutine<T>(GetInner<T>(url, timeoutSeconds));
    }

    public Coroutine<T> Get<T>(string baseUrl, Dictionary<string, string> parameters, double timeoutSeconds = 300) where T : new()
    {
        return Get<T>(GetParameterizedUrl(baseUrl, parameters), timeoutSeconds);
    }
    /// <summary>
    /// Appends the parameters as a query string in dictionary enumeration order, with keys and
    /// values as given. Example: base "/api/items" with {page: 2, size: 10} gives
    /// "/api/items?page=2&amp;size=10". An empty dictionary returns the base unchanged.
    /// </summary>
    string GetParameterizedUrl(string baseUrl, Dictionary<string, string> parameters)
    {
        string url = baseUrl;
        if (parameters.Count > 0)
        {
            bool first = true;
            foreach (var kvp in parameters)
            {
                if (first)
                {
					url += "?";
                    first = false;
                }
                else
                {
                    url += "&";
                }
                url += kvp.Key + "=" + kvp.Value;
            }
        }
        return url;
    }

    /// <summary>
    /// Waits for the text response and converts it to T. When no text arrives, nothing is yielded
    /// after the wait, so the caller gets no converted object.
    /// </summary>
    IEnumerator GetInner<T>(string url, double timeoutSeconds = 300) where T : new()
    {
        var routine = this.StartCoroutine<string>(Get(url, timeoutSeconds));
        yield return routine.coroutine;

        if (routine.returnVal != null)
        {
            T returnObject = JSONConverter.ToObject<T>(routine.returnVal);
            yield return returnObject;
        }
    }

    /// <summary>
    /// Serialises dto to JSON before sending; the raw response text is the last value yielded.
    /// </summary>
    public IEnumerator PostJSON<DTOType>(string url, DTOType dto, double timeoutSeconds = 300)
    {
        var routine = this.StartCoroutine<string>(HandleRequest(url, timeoutSeconds, HTTPMethods.Post, null, JSONConverter.ToJson(dto)));
        yield return routine.coroutine;
        yield return routine.returnVal;
    }

    /// <summary>
    /// Form-encoded post, used by both Login and Register.
    /// </summary>
    public IEnumerator Post(string url, Dictionary<string,string> fields, double timeoutSeconds = 300)
    {
        var routine = this.StartCoroutine<string>(HandleRequest(url, timeoutSeconds, HTTPMethods.Post, fields, null));
        yield return routine.coroutine;
        yield return routine.returnVal;
    }

    public Coroutine<T> Post<T,DTOType>(string url, DTOType dto, double timeoutSeconds = 300) where T : new()
    {
        return this.StartCoroutine<T>(PostInner<T>(url, JSONConverter.ToJson(dto), timeoutSeconds));
    }

    /// <summary>
    /// Sends a POST with no body: fields and jsonData are both null, so the inner handler adds
    /// neither.
    /// </summary>
    public Coroutine<T> PostNoParams<T>(string url, double timeoutSeconds = 300) where T : new()
    {
        return this.StartCoroutine<T>(PostInner<T>(url, null, timeoutSeconds));
    }

    IEnumerator PostInner<T>(string url, string jsonData, double timeoutSeconds = 300) where T : new()
    {
        var routine = this.StartCoroutine<string>(HandleRequest(url, timeoutSeconds, HTTPMethods.Post, null, jsonData));
        yield return routine.coroutine;

        if (routine.returnVal != null)
        {
            T returnObject = JSONConverter.ToObject<T>(routine.returnVal);
            yield return returnObject;
        }
    }

    /// <summary>
    /// No header is added when no token is stored, so requests made before a token exists go out
    /// without one.
    /// </summary>
    void AddAuthorization(HTTPRequest request)
    {
        if (!string.IsNullOrEmpty(token))
        {
            // bearer authorization using token
            request.AddHeader("Authorization", "Bearer " + token);
        }
    }

    /// <summary>
    /// Outer layer for every request. It registers one HTTPActivity, waits for the retrying inner
    /// handler, then logs the whole span including retries, whatever the outcome. The activity
    /// leaves activityUnderWay only after the inner coroutine finishes, so HasActivity stays true
    /// through all retries.
    /// </summary>
    IEnumerator HandleRequest(string url, double timeoutSeconds, HTTPMethods method, Dictionary<string, string> fields, string jsonData)
    {
        HTTPActivity activity = new HTTPActivity(method, url);
        activityUnderWay.Add(activity);
        var startTime = DateTime.Now;

        var routine = this.StartCoroutine<string>(HandleRequest(activity, timeoutSeconds, fields, jsonData));
        yield return routine.coroutine;

        activityUnderWay.Remove(activity);

        activityLog.Add(new HttpActivityLog() { activity = activity, startTime = startTime, endTime = DateTime.Now });

        yield return routine.returnVal;
    }

    /// <summary>
    /// Sends one attempt. On an exception or a missing response it calls itself with
    /// retriesAttempted raised by one, and each retry nests another coroutine. A non-200 status is
    /// logged, is not retried and yields no response text. Only a 200 yields the body.
    /// </summary>
    IEnumerator HandleRequest(HTTPActivity activity, double timeoutSeconds, Dictionary<string, string> fields, string jsonData)
    {
        string error = "While handling request to " + activity.url + ": ";
        // Checked before the request is built, so the attempt past the limit sends nothing.
        if (activity.retriesAttempted > maxRetries)
        {
            Debug.LogWarning(error + "Gave up after maximum amount of attempts reached");
            yield break;
        }

        // start the HTTP request
        var request = new HTTPRequest(new Uri(activity.url), activity.method);
        request.UseAlternateSSL = true;
        // The timeout applies to each attempt, so with the default of 300 s and 21 attempts the
        // total wait can reach 6300 s.
        request.Timeout = TimeSpan.FromSeconds(timeoutSeconds);

        // if we have a login token, use it for authorization
        AddAuthorization(request);

        // post data if data is given
        if (jsonData != null)
        {
            // JSON takes precedence: when jsonData is set, fields are ignored.
            request.SetHeader("Content-Type", "application/json; charset=UTF-8");
            request.RawData = encoding.GetBytes(jsonData);
        }
        else if (fields != null)
        {
            foreach (KeyValuePair<string, string> kvp in fields)
            {
                request.AddField(kvp.Key, kvp.Value);
            }
        }

        // We don't use retries setting of BestHTTP,
        // because it doesn't respect bearer token authorization
        request.DisableRetry = true;

        request.Send(); // Starts the download
        // Waiting on the request itself as a coroutine lets this method resume once BestHTTP has
        // finished, with Exception or Response filled in.
        yield return StartCoroutine(request); // Wait until it's done

        bool retry = false;
        // Check if it finished without any problems, like there wasn't any network error
        if (request.Exception != null)
        {
            Debug.Log(error+request.Exception);
            retry = true;
        }
        else if (request.Response == null)
        {
            Debug.Log(error + "Couldn't get response from HTTP server within "+request.Timeout+", trying again " + (activity.retriesAttempted + 1) + " / " + maxRetries);
            retry = true;
        }
        else if (request.Response.StatusCode != 200)
        {
            Debug.Log(error + "Response from HTTP server (" + request.Response.StatusCode + "): " + request.Response.DataAsText);
        }
        else
        {
            yield return request.Response.DataAsText;
            yield break;
        }

        if (retry)
        {
            activity.retriesAttempted++;
            // The same activity, fields and body are passed on. AddAuthorization runs again on
            // every attempt, so a token stored in the meantime is picked up.
            var routine = this.StartCoroutine<string>(HandleRequest(activity, timeoutSeconds, fields, jsonData));
            yield return routine.coroutine;
            yield return routine.returnVal;
        }
    }

    public bool IsLoggedIn()
    {
        return token != null;
    }

    public bool HasActivity()
    {
        return activityUnderWay.Count > 0;
    }

    /// <summary>
    /// Reports on the most recently started request that is still under way; returns 0 when there
    /// is none.
    /// </summary>
    public int GetCurrentActivityRetries()
    {
        if (activityUnderWay.Count == 0)
        {
            return 0;
        }

        return activityUnderWay.Last().retriesAttempted;
    }

    /// <summary>
    /// Builds tab-separated lines (method, URL, retries, start, end, seconds) for entries not yet
    /// printed and marks them printed. It then appends the seconds between the earliest start and
    /// the latest end across the whole log, already printed entries included. A second call with no
    /// new entries returns only that total.
    /// </summary>
    public string GetActivityLog()
    {
        string altCode = string.Empty;
        char separator = '\t';

        string log = string.Empty;
        foreach (var entry in activityLog.Where(ac => !ac.printed))
        {

            string activitySeconds = InSecs(entry.startTime, entry.endTime);

            log += altCode + entry.activity.method + separator + entry.activity.url + separator 
                + entry.activity.retriesAttempted + separator
                + entry.startTime + separator + entry.endTime + separator + activitySeconds + '\n';

            entry.printed = true;
        }

        // With no logged request there is no span to total, so the log stays empty.
        if (activityLog.Count == 0)
        {
            return log;
        }
        var start = activityLog.Min(a => a.startTime);
        var end = activityLog.Max(a => a.endTime);
        log += InSecs(start, end);
        return log;
    }

    /// <summary>
    /// Seconds as text with dots swapped for commas; for example 1.25 s becomes "1,25".
    /// </summary>
    private static string InSecs(DateTime start, DateTime end)
    {
        return (end - start).TotalSeconds.ToString().Replace('.',',');
    }

    private void Start()
    {
        StartCoroutine(ReportStats());
    }

    /// <summary>
    /// Started from Start and runs for the component's lifetime. Every 60 seconds it takes a
    /// snapshot of unreported entries and sends path, retries and duration for each. It marks them
    /// reported only after the send has been waited on. Entries added during that wait are not in
    /// the snapshot and go out in the next round.
    /// </summary>
    private IEnumerator ReportStats()
    {
        while (true)
        {
            yield return new WaitForSeconds(60);

            var unreported = activityLog.Where(l => !l.reported).ToList();
            if (unreported.Count == 0) continue;

            var stats = unreported.Select(l => new RequestStatDTO()
            {
                path = ParsePath(l.activity.url),
                retries = l.activity.retriesAttempted,
                seconds = (float)(l.endTime - l.startTime).TotalSeconds
            }).ToList();
            
            yield return WELTADORServer.Instance.ReportStats(stats);

            foreach (HttpActivityLog l in unreported) {
                l.reported = true;
            }
        }
    }

    private string ParsePath(string url)
    {
        string[] splitted = url.Split(new string[] {"/api/"}, StringSplitOptions.RemoveEmptyEntries);
        if (splitted.Length != 2) return "error";
        int paramsIndex = splitted[1].IndexOf('?');
        if (paramsIndex < 0) return splitted[1];
        return splitted[1].Substring(0, paramsIndex);
    }
}
