/*
 * Shows a connecting message with only Cancel usable and starts the Facebook login. When the
 * callback arrives, only OK becomes usable and the popup reports success or failure, registering
 * the connection with the server on success.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookConnectionPopup : OkCancelPopup {
  public override void Start() {
    base.Start();
    ShowCancel(true);
    ShowOk(false);
    content.text = "Connecting..";
    FacebookConnection.Instance.Init(OnFBAuthenticated);
  }

  private void ShowCancel(bool status) {
    Show(CancelText, status);
  }

  private void ShowOk(bool status) {
    Show(OkText, status);
  }

  private static void Show(Text t, bool status) {
    t.GetComponentInParent<Button>().interactable = status;
  }

  private void OnFBAuthenticated(string userId, string accessToken) {
    if (this == null) {
      return;
    }
    ShowCancel(false);
    ShowOk(true);
    // Either value missing counts as a failed login.
    if (userId == null || accessToken == null) {
      content.text = "Connecting to Facebook failed";
    } else {
      content.text = "Connecting to Facebook succeeded! Credits awarded!";
      WELTADORServer.Instance.AddFacebookConnection(userId, accessToken);
    }
  }
}
