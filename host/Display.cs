using IceEngine;
using UnityEngine.UI;

/// <summary>
/// The console's picture of the screen: a line whenever the screen or popup on top changes, with a
/// popup's title and content.
/// </summary>
public class Display
{
    GameScreen shown;

    public void Show()
    {
        GameScreen top = ScreenManager.Instance.PeekScene();
        if (top == shown)
            return;
        shown = top;
        if (top == null)
            return;
        var popup = top as PopupScreen;
        System.Console.WriteLine(popup == null
            ? "[screen] " + top.name
            : "[popup] " + top.name + ": " + Text(popup.title) + " | " + Text(popup.content));
    }

    static string Text(Text text)
    {
        return text == null ? "" : text.text;
    }
}
