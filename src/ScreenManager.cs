using System.Collections.Generic;
using UnityEngine;

namespace IceEngine
{
    /// <summary>
    /// Stack of screens on the persistent root object. A pushed scene hides the scene below it
    /// together with that scene's popups; a pushed popup sits over its scene and hides nothing.
    /// Screens are built from Resources by name.
    /// </summary>
    public class ScreenManager : MonoBehaviour
    {
        private static ScreenManager instance;
        private readonly List<GameScreen> stack = new List<GameScreen>();

        public static ScreenManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ScreenManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns null if there is no such screen. animateIn and animateOut ask for the slide-in of
        /// the new scene and the slide-out of the covered one; screens here have no transition
        /// animations, so the covered scene is hidden at once either way.
        /// </summary>
        public GameScreen PushScene(string name, bool animateIn = true, bool animateOut = true)
        {
            GameObject prefab = Load(name);
            if (prefab == null)
            {
                return null;
            }
            // The covered screens are hidden first, so the new scene's Awake finds only its own objects.
            ShowTopScene(false);
            GameScreen screen = Create<GameScreen>(prefab, name);
            if (screen == null)
            {
                ShowTopScene(true);
                return null;
            }
            return screen;
        }

        /// <summary>
        /// Title and content are translated when they are keys; an empty one keeps the popup's own
        /// text. No popup in this game shows the extra string.
        /// </summary>
        public PopupScreen PushPopup(string name, string title = "", string content = "", string extra = "")
        {
            GameObject prefab = Load(name);
            if (prefab == null)
            {
                return null;
            }
            PopupScreen popup = Create<PopupScreen>(prefab, name);
            if (popup == null)
            {
                return null;
            }
            SetText(popup.title, title);
            SetText(popup.content, content);
            return popup;
        }

        /// <summary>
        /// Pops the top screen or popup; popping a scene shows the scene below it again.
        /// </summary>
        public void PopScene()
        {
            stack.RemoveAll(s => s == null);
            if (stack.Count == 0)
            {
                Debug.LogWarning("PopScene called with no screens");
                return;
            }
            Close(stack[stack.Count - 1]);
        }

        public void PopAllActivePopups()
        {
            while (HasActivePopups())
            {
                PopScene();
            }
        }

        public bool HasActivePopups()
        {
            stack.RemoveAll(s => s == null);
            return stack.Count > 0 && stack[stack.Count - 1] is PopupScreen;
        }

        /// <summary>
        /// Returns the top screen, or with skipPopups the top scene under any popups; null if none.
        /// </summary>
        public GameScreen PeekScene(bool skipPopups = false)
        {
            stack.RemoveAll(s => s == null);
            int index = skipPopups ? TopSceneIndex() : stack.Count - 1;
            return index >= 0 ? stack[index] : null;
        }

        /// <summary>
        /// The device's back button: goes to the screen on top.
        /// </summary>
        public void OnBackButton()
        {
            GameScreen top = PeekScene();
            if (top != null)
            {
                top.OnBackButton();
            }
        }

        /// <summary>
        /// Removes the given screen wherever it is in the stack: AnimateExit, then destroy. The
        /// destroy is immediate so that a scene pushed in the same frame finds none of its objects.
        /// </summary>
        internal void Close(GameScreen screen)
        {
            if (!stack.Remove(screen))
            {
                return;
            }
            screen.AnimateExit();
            DestroyImmediate(screen.gameObject);
            if (!(screen is PopupScreen))
            {
                ShowTopScene(true);
            }
        }

        private static GameObject Load(string name)
        {
            GameObject prefab = Resources.Load<GameObject>(name);
            if (prefab == null)
            {
                Debug.LogWarning("No screen named " + name);
            }
            return prefab;
        }

        private T Create<T>(GameObject prefab, string name) where T : GameScreen
        {
            GameObject go = (GameObject)Instantiate(prefab);
            go.name = name;
            T screen = go.GetComponent<T>();
            if (screen == null)
            {
                Debug.LogWarning("Screen " + name + " has no " + typeof(T).Name);
                Destroy(go);
                return null;
            }
            stack.Add(screen);
            return screen;
        }

        private static void SetText(UnityEngine.UI.Text text, string value)
        {
            if (text != null && !string.IsNullOrEmpty(value))
            {
                text.text = Translate.String(value);
            }
        }

        /// <summary>
        /// Index of the topmost scene (not popup), or -1 when there is none.
        /// </summary>
        private int TopSceneIndex()
        {
            int i = stack.Count - 1;
            while (i >= 0 && stack[i] is PopupScreen)
            {
                i--;
            }
            return i;
        }

        /// <summary>
        /// Shows or hides the topmost scene and the popups over it.
        /// </summary>
        private void ShowTopScene(bool active)
        {
            stack.RemoveAll(s => s == null);
            for (int i = System.Math.Max(TopSceneIndex(), 0); i < stack.Count; i++)
            {
                stack[i].gameObject.SetActive(active);
            }
        }
    }
}
