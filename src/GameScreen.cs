using UnityEngine;

namespace IceEngine
{
    /// <summary>
    /// Base of every screen that ScreenManager pushes. The engine calls the message methods;
    /// screens override them and call the base.
    /// </summary>
    public class GameScreen : MonoBehaviour
    {
        public virtual void Start()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void OnEnable()
        {
        }

        public virtual void OnDisable()
        {
        }

        /// <summary>
        /// Called by ScreenManager just before the screen is destroyed; screens end their work here.
        /// </summary>
        public virtual void AnimateExit()
        {
        }

        /// <summary>
        /// The back button pops this screen.
        /// </summary>
        public virtual void OnBackButton()
        {
            ScreenManager.Instance.Close(this);
        }
    }
}
