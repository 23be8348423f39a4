// Stands in for the Facebook SDK's FB and FBResult. Login answers from the account the host or a
// test gives with FB.SetAccount; with none, the player cancels the login.
using System;

public static class FB
{
    static string accountUserId;
    static string accountAccessToken;

    /// <summary>The account Login signs in; a null userId makes the player cancel.</summary>
    public static void SetAccount(string userId, string accessToken)
    {
        accountUserId = userId;
        accountAccessToken = accessToken;
    }

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; }
    public static string AccessToken { get; private set; }

    /// <summary>onHideUnity would be told when the SDK covers the game; it never does here.</summary>
    public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse)
    {
        IsInitialized = true;
        onInitComplete();
    }

    public static void Login(string scope, Action<FBResult> callback)
    {
        if (accountUserId != null)
        {
            IsLoggedIn = true;
            UserId = accountUserId;
            AccessToken = accountAccessToken;
        }
        callback(new FBResult(IsLoggedIn ? string.Empty : "{\"cancelled\":true}"));
    }
}

public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    /// <summary>Null unless the SDK call failed.</summary>
    public string Error { get; private set; }
}
