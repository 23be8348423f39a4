using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers for making a screen's object graph in code: what a scene file would hold.
/// </summary>
public static class Build
{
    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    public static Text Text(GameObject parent, string name, string text = "")
    {
        var t = Child<Text>(parent, name);
        t.text = text;
        return t;
    }

    /// <summary>
    /// A button with a text label under it, as the engine's UI makes one.
    /// </summary>
    public static Text Button(GameObject parent, string name, string label)
    {
        var button = Child<Button>(parent, name);
        return Text(button.gameObject, "Text", label);
    }

    /// <summary>
    /// A popup with just its title and content texts.
    /// </summary>
    public static T Plain<T>(string name) where T : IceEngine.PopupScreen
    {
        var go = new GameObject(name);
        var popup = go.AddComponent<T>();
        popup.title = Text(go, "Title");
        popup.content = Text(go, "Content");
        return popup;
    }

    /// <summary>
    /// An Ok/Cancel popup's common parts: title, content and the two buttons' labels.
    /// </summary>
    public static T Popup<T>(string name) where T : OkCancelPopup
    {
        T popup = Plain<T>(name);
        GameObject go = popup.gameObject;
        popup.OkText = Button(go, "Ok", "OK");
        popup.CancelText = Button(go, "Cancel", "Cancel");
        return popup;
    }

    /// <summary>
    /// An animator that plays one clip when the object appears and sends its animation events.
    /// </summary>
    public static Animator Clip(GameObject go, string state, float length, params (float time, string method)[] events)
    {
        var animator = go.AddComponent<Animator>();
        animator.AddState(state, length, null, events);
        return animator;
    }
}
