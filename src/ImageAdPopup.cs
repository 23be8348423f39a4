/*
 * Image ad popup: a click runs the assigned callback, then closes.
 */
using IceEngine;
using System;
using UnityEngine.UI;

public class ImageAdPopup : PopupScreen {
  public Image adImage;
  public Action onAdClick;

  public void OnAdClick() {
    onAdClick();
    ClosePopup(true);
  }
}
