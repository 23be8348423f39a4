using IceEngine;
using UnityEngine;

/// <summary>
/// Shown while looking for and connecting to an opponent. Once connected it plays its closing
/// animation, whose last event closes the popup.
/// </summary>
public class MatchMakingPopup : PopupScreen
{
    /// <summary>
    /// Called when the closing animation has finished and the popup is gone.
    /// </summary>
    public System.Action animationFinishedCallback;

    public void MatchConnected()
    {
        GetComponent<Animator>().SetTrigger("MatchConnected");
    }

    /// <summary>
    /// Animation event at the end of the closing animation.
    /// </summary>
    public void AnimationFinished()
    {
        ClosePopup(true);
        if (animationFinishedCallback != null)
        {
            animationFinishedCallback();
        }
    }
}
