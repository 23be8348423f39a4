/*
 * Button handlers for the offline menu. Each one plays the click sound, sets the next match mode
 * in the runtime configuration, fills in opponent info on the server singleton, then pushes the
 * in-game scene. The two-player and speed buttons run identical steps.
 */
using UnityEngine;
using IceEngine;

public class OfflineStarter : MonoBehaviour
{
    public void OnTwoPlayer()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        RuntimeConfiguration.Instance.NextMatchOffline();
        WELTADORServer.Instance.SetOfflineOpponentInfo();
        ScreenManager.Instance.PushScene("IngameScene");
    }

    public void OnSpeed()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        RuntimeConfiguration.Instance.NextMatchOffline();
        WELTADORServer.Instance.SetOfflineOpponentInfo();
        ScreenManager.Instance.PushScene("IngameScene");
    }

    public void OnSinglePlayer()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        RuntimeConfiguration.Instance.NextMatchSinglePlayer();
        WELTADORServer.Instance.SetComputerOpponentInfo();
        ScreenManager.Instance.PushScene("IngameScene");
    }
}
