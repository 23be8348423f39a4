/*
 * Shows the text of a setting's current choice, refreshed in the first Update after the setting
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsDisplayer : MonoBehaviour
{
    public PersistedSettings.Setting setting;
    private PersistedSettings persistedSettings;
    private bool updateNeeded;

    void Awake()
    {
        persistedSettings = GetComponentInParent<PersistedSettings>();
        persistedSettings.OnSettingsChange += (setting, newValue) =>
        {
            if (setting == this.setting)
            {
                // Only a flag is raised here, so several changes in one frame cause a single text
                // refresh; a missing entry shows null text.
                updateNeeded = true;
            }
        };
    }

    void Update()
    {
        if (!updateNeeded)
        {
	        return;
        }

        updateNeeded = false;
        SetText();
    }

    private void SetText()
    {
	    GetComponent<Text>().text = persistedSettings.GetTextValue(setting);
    }
}
