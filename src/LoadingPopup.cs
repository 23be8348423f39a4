/*
 * Popup screen with no behaviour beyond its PopupScreen base.
 */
using UnityEngine;
using IceEngine;

public class LoadingPopup : PopupScreen
{
}
