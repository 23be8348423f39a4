/*
 * An OK/Cancel popup that also holds a credit icon and a cost label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseConfirmPopup : OkCancelPopup {
  public Image creditIcon;
  public Text costText;
}
