/*
 * Shows a Facebook-link button only when the player's info says no Facebook account is linked, and
 * rechecks whenever new player info arrives. Pressing the button opens a connection popup.
 * FacebookConnection initializes the Facebook SDK if needed, then logs in with the public_profile
 * permission. It reports the user id and access token to one stored callback, or two nulls on
 * error or cancellation.
 */
using IceEngine;
using UnityEngine;

/// <summary>
/// Simple button to be shown in the main screens to link a Facebook account
/// </summary>
public class FacebookButton : MonoBehaviour {
    public GameState gameState;

    private void Start()
    {
        // Stays hidden until the connection is up, because Show reads userInfo from
        // WELTADORServer.
        gameObject.SetActive(false);
        Authenticator.Instance.RunWhenConnected(Show);

        gameState.OnPlayerInfoReceived += Show;
    }

    private void Show()
    {
        gameObject.SetActive(!WELTADORServer.Instance.userInfo.facebookConnected);
    }

    public void OnConnectFacebook()
    {
        IceEngine.SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        ScreenManager.Instance.PushPopup("PopupFacebookConnection", "Connecting to Facebook", string.Empty, string.Empty);
    }
}


class FacebookConnection {
    static FacebookConnection s_Instance;
    public static FacebookConnection Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new FacebookConnection();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Only one callback is kept; a later Init replaces it.
    /// </summary>
    System.Action<string, string> callback;
    public void Init(System.Action<string, string> callback)
    {
        this.callback = callback;
        if (FB.IsInitialized)
        {
            Login();
        }
        else
        {
            FB.Init(Login, null, "https://game.example/");
        }
    }

    void Login()
    {
        if (FB.IsLoggedIn)
        {
            Debug.Log("Already logged in to FB");
            // Runs LoginCallback as though a login had just finished, so the already-logged-in
            // case goes through the same checks.
            LoginCallback(new FBResult(string.Empty));
        }
        else {
            FB.Login("public_profile", LoginCallback);
        }
    }

    void LoginCallback(FBResult result)
    {
        if (result.Error != null)
        {
            Debug.Log("While connecting to FB: "+result.Error);
            callback(null, null);
        }
        else if (!FB.IsLoggedIn)
        {
            Debug.Log("FB login cancelled by player");
            callback(null, null);
        }
        else
        {
            Debug.Log("FB login successful");
            callback(FB.UserId, FB.AccessToken);
        }
    }
}
