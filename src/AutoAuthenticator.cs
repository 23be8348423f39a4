using UnityEngine;

/// <summary>
/// Makes the Authenticator initialize, which will then try to log use in automatically
/// </summary>
class AutoAuthenticator : MonoBehaviour {
	/// <summary>
	/// Accessing Instance creates the Authenticator if needed, and the auto-login starts here.
	/// </summary>
	void Start() {
        Authenticator.Instance.StartConnecting();
    }
}
