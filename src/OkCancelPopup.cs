using IceEngine;
using UnityEngine;
using UnityEngine.UI;

public class OkCancelPopup : PopupScreen {
  public Text OkText, CancelText;

  public bool backButtonDisabled;
  public delegate void ClickedEvent();
  private ClickedEvent onCancel, onOk;
  /// <summary>
  /// Events wrap private delegates so the handlers can invoke them directly.
  /// </summary>
  public event ClickedEvent OnCancel { add { onCancel += value; } remove { onCancel -= value; }

  }
  public event ClickedEvent OnOk { add { onOk += value; } remove { onOk -= value; }
  }

  private void Awake() {
    // so it always holds a valid function for the implementors
    // inserts a dummy function that always gets called upon the event with no function assigned
    OnCancel += delegate { return; };
    OnOk += delegate { return; };
  }

  public void CancelButtonHandler() {
    // The popup is popped before the callback, so callbacks can push new screens on top.
    ScreenManager.Instance.PopScene();
    onCancel();
  }

  public void OkButtonHandler() {
    ScreenManager.Instance.PopScene();
    onOk();
  }

  public override void OnBackButton() {
    // Lets dialogs that demand an explicit answer ignore the back button.
    if (backButtonDisabled) {
      return;
    }
    base.OnBackButton();
  }

  public void SetOkInteractable(bool status) {
    OkText.GetComponentInParent<Button>().interactable = status;
  }
}
