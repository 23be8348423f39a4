using UnityEngine.UI;

namespace IceEngine
{
    /// <summary>
    /// A screen over the current scene, with a title and content filled by ScreenManager.PushPopup.
    /// </summary>
    public class PopupScreen : GameScreen
    {
        public Text title, content;

        public delegate void CloseEvent(bool ok);
        public event CloseEvent OnClose;

        /// <summary>
        /// Raises OnClose, then removes this popup from the screen stack.
        /// </summary>
        public void ClosePopup(bool ok)
        {
            if (OnClose != null)
            {
                OnClose(ok);
            }
            ScreenManager.Instance.Close(this);
        }

        /// <summary>
        /// Back closes the popup as not confirmed.
        /// </summary>
        public override void OnBackButton()
        {
            ClosePopup(false);
        }
    }
}
