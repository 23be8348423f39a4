/*
 * Plays the button click, then pushes PausePopup over the current scene.
 */
using IceEngine;
using UnityEngine;

public class PauseButton : MonoBehaviour
{
    public void OnPause()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        ScreenManager.Instance.PushPopup("PausePopup");
    }
}
