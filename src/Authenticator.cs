/*
 * Drives automatic sign-in. StartConnecting waits for WELTADORServer to pick a server, then either
 * registers a new random account or logs in with the credentials saved in PlayerPrefs. Login
 * repeats every few seconds until the server reports a session. It then sets IsConnected and
 * invokes the callbacks queued through RunWhenConnected. One instance is found or created on
 * demand, and IsConnecting keeps connection attempts from overlapping.
 */
using IceEngine;
using System.Collections;
using UnityEngine;

class Authenticator : MonoBehaviour {
    static Authenticator s_Instance;
    /// <summary>
    /// Uses an existing component if one is found; otherwise a new one is attached to
    /// ScreenManager's object.
    /// </summary>
    public static Authenticator Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType<Authenticator>();
                if (s_Instance == null)
                {
                    s_Instance = ScreenManager.Instance.gameObject.AddComponent<Authenticator>();
                }
            }
            return s_Instance;
        }
    }

    public delegate void StateChange();
    StateChange OnAuthorized;
    bool IsConnecting;
    const float loginRetrySeconds = 5f;

    /// <summary>
    /// OnAuthorized starts with an empty handler, so invoking it later needs no null check. A
    /// non-empty ProxyAddress preference routes BestHTTP traffic through that proxy.
    /// </summary>
    void Awake()
    {
        OnAuthorized += () => { };
        string proxyAddress = PlayerPrefs.GetString("ProxyAddress");
        if (!string.IsNullOrEmpty(proxyAddress))
        {
            BestHTTP.HTTPManager.Proxy = new BestHTTP.HTTPProxy(new System.Uri(proxyAddress));
            BestHTTP.HTTPManager.Proxy.IsTransparent = true;
        }
    }

    void Msg(string msg)
    {
        msg = msg.String();
        Debug.Log(msg);
    }

    public bool IsConnected { get; private set; }

    /// <summary>
    /// In the editor the key is prefixed with the project folder. For example, data path
    /// "C:/Work/PoolGame/Assets" gives "PoolGame_username", so separate project copies keep
    /// separate saved accounts.
    /// </summary>
    public static string GetUserNamePref()
    {
        string pref = "username";
        if (Application.isEditor)
        {
            pref = GetPath() + "_" + pref;
        }
        return pref;
    }

    public static string GetPasswordPref()
    {
        string pref = "password";
        if (Application.isEditor)
        {
            pref = GetPath() + "_" + pref;
        }
        return pref;
    }

    private static string GetPath()
    {
        string[] splitted = Application.dataPath.Split('/');
        return splitted[splitted.Length - 2];
    }

	public void StartConnecting()
	{
		if (IsConnecting) {
			return;
		}
		// IsConnecting is set before the offline check and cleared only when registration fails,
		// so after going offline, later calls do nothing.
		IsConnecting = true;

        IGameClient gameClient = FindObjectOfType<IGameClient>();
        if (gameClient != null && gameClient.offline) {
            return;
        }

        string username = PlayerPrefs.GetString(GetUserNamePref());
        string password = PlayerPrefs.GetString(GetPasswordPref());
        StartCoroutine(SelectFastestServer(username, password));
    }

    IEnumerator SelectFastestServer(string username, string password)
    {
        WELTADORServer.Instance.SelectFastestServerAsync();
        while (true)
        {
            if (WELTADORServer.Instance.ServerSelected()) break;
            // Polls every 0.2 seconds until a server has been chosen; only then is the account
            // step started.
            yield return new WaitForSeconds(0.2f);
        }

        // An empty saved username means no account has been saved yet, so a new one is registered
        // instead.
        if (string.IsNullOrEmpty(username))
        {
            yield return StartCoroutine(Register());
        }
        else {
            yield return StartCoroutine(Login(username, password));
        }
    }

    /// <summary>
    /// Runs s at once when already connected; otherwise queues it on OnAuthorized, which fires
    /// after a login succeeds.
    /// </summary>
    public void RunWhenConnected(StateChange s)
    {
        if (IsConnected)
        {
            s();
        }
        else {
            OnAuthorized += s;
            StartConnecting();
        }
    }

    private IEnumerator Register()
    {
        Msg("#MESSAGE_REGISTER");

        // Credentials are generated on the client and saved to PlayerPrefs only after the server
        // has accepted them.
        string userId = PasswordGenerator.GetRandomAlphanumericString(32);
        string password = PasswordGenerator.GetRandomAlphanumericString(32);

        var register = WELTADORServer.Instance.Register(userId, password);
        yield return register.coroutine;
        if (register.returnVal)
        {
            PlayerPrefs.SetString(GetUserNamePref(), userId);
            PlayerPrefs.SetString(GetPasswordPref(), password);
            StartCoroutine(Login(userId, password));
        }
        else
        {
            // A later StartConnecting tries again.
            Debug.LogWarning("Registration failed");
            IsConnecting = false;
        }
    }

    private void FBLoggedIn(string userId, string accessToken)
    {
        if (string.IsNullOrEmpty(userId))
        {
            Msg("#MESSAGE_FB_FAILED");
            return;
        }

        StartCoroutine(Login(userId, accessToken));
    }

    private IEnumerator Login(string userId, string accessToken)
    {
        Msg("#MESSAGE_AUTHENTICATING");

        WELTADORServer serv = WELTADORServer.Instance;
        yield return StartCoroutine(serv.Login(userId, accessToken));
        if (!serv.IsLoggedIn())
        {
            // login failed, or server doesn't yet know about new account, so try again after a while
            Debug.LogWarning("Login failed, trying again in " + loginRetrySeconds + " seconds");
            yield return new WaitForSeconds(loginRetrySeconds);
            // Each retry starts a fresh coroutine and this one ends, so attempts follow one
            // another instead of nesting.
            StartCoroutine(Login(userId, accessToken));
            yield break;
        }

        Debug.Log("Authenticated successfully");
        // IsConnected is set before the callbacks run, so a RunWhenConnected call made from inside
        // one of them runs immediately.
        IsConnected = true;
        OnAuthorized();
    }
}
