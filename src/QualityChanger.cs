/*
 * Cycles through Unity's quality levels on each call and shows the current level's name, prefixed
 * by "Q: ", in the attached Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class QualityChanger : MonoBehaviour {
  private string[] names;
  private Text text;

  private void Start() {
    names = QualitySettings.names;
    text = GetComponent<Text>();
    SetQualityToText();
  }

  public void ShiftQuality() {
    int selectedQualityLevel = QualitySettings.GetQualityLevel() + 1;
    // Past the last level it wraps back to 0.
    if (selectedQualityLevel >= names.Length) {
      selectedQualityLevel = 0;
    }

    QualitySettings.SetQualityLevel(selectedQualityLevel, true);
    SetQualityToText();
  }

  private void SetQualityToText() {
    text.text = "Q: " + names[QualitySettings.GetQualityLevel()];
  }
}
