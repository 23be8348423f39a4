/*
 * Activates the configured tab once the IAP data loader connects, unless this component was
 * destroyed meanwhile.
 */
using UnityEngine;

public class TabBarIapLoader : MonoBehaviour
{
    void Start ()
    {
        IapDataLoader.Instance.RunWhenConnected(delegate()
        {
            if (this == null)
                return;

            GetComponent<TabBar>().ActivateTab(RuntimeConfiguration.Instance.tabToBeActivated);
        });
    }
}
