using UnityEngine;
using IceEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScene : GameScreen
{   
    public void AnimationOver()
    {
        // When splash is done, continue to main menu
        ScreenManager.Instance.PushScene("MainMenuScene");
    }

    /// <summary>
    /// Left empty on purpose so back does nothing during the splash.
    /// </summary>
    public override void OnBackButton()
    {
        // No one likes their game quit when they press back at the splash screen
    }
}
