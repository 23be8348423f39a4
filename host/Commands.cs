using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The player's actions, one typed line each:
///   press METHOD [ARG...]  a button: calls the public handler on the screen or popup on top
///   click NAME             a UI button wired in the game's code: runs the onClick of the button named NAME
///   slide NAME VALUE       moves the slider named NAME to VALUE
///   shot ANGLE STRENGTH    a shot: press, drag and release on the table (degrees, 0..1)
///   touch X Y              a tap at a table point in world units (held for a moment)
///   back                   the device's back button
///   key KEYCODE            a key press, e.g. key T
///   type TEXT              typing into the focused input field
///   wait SECONDS           lets the game run
///   quit                   closes the game
/// Lines starting with # are comments.
/// </summary>
public class Commands
{
    float waitLeft;
    readonly List<KeyCode> keysToRelease = new List<KeyCode>();
    readonly Queue<Action> steps = new Queue<Action>();

    /// <summary>
    /// The game is asked to close once; it may delay that (OnApplicationQuit and CancelQuit).
    /// </summary>
    public bool QuitAsked { get; private set; }

    /// <summary>
    /// True while a wait or a multi-frame action (a shot's drag) is still running.
    /// </summary>
    public bool Waiting { get { return waitLeft > 0 || steps.Count > 0; } }

    /// <summary>
    /// Called once per frame while Waiting.
    /// </summary>
    public void Waited(float seconds)
    {
        if (steps.Count > 0)
            steps.Dequeue()();
        else
            waitLeft -= seconds;
    }

    /// <summary>
    /// Called after every frame: a key is held for exactly one frame.
    /// </summary>
    public void AfterFrame()
    {
        foreach (var key in keysToRelease)
            Input.SetKey(key, false);
        keysToRelease.Clear();
    }

    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return;
        Console.WriteLine("> " + line);
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        try
        {
            switch (words[0])
            {
                case "press": Press(words[1], words.Skip(2).ToArray()); break;
                case "click": Click(words[1]); break;
                case "slide": Slide(words[1], Number(words[2])); break;
                case "shot": Shot(Number(words[1]), Number(words[2])); break;
                case "touch": Touch(Number(words[1]), Number(words[2])); break;
                case "back": IceEngine.ScreenManager.Instance.OnBackButton(); break;
                case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
                case "type": Type(rest); break;
                case "wait": waitLeft = Number(words[1]); break;
                case "quit": Quit(); break;
                default: Console.WriteLine("Unknown action: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.WriteLine("Could not do \"" + line + "\": " + e.Message);
        }
    }

    void Quit()
    {
        if (QuitAsked)
            return;
        QuitAsked = true;
        Application.Quit();
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Like a click on a button whose listener is the handler: a script of the screen or popup on top
    /// that has a public method of that name and arity. The persistent root answers only what a menu
    /// button asks of ScreenManager (PushScene, PushPopup) and what a platform calls (ChallengeAccepted).
    /// </summary>
    static void Press(string method, string[] args)
    {
        IceEngine.ScreenManager manager = IceEngine.ScreenManager.Instance;
        IceEngine.GameScreen top = manager.PeekScene();
        MonoBehaviour[] scripts = method == "PushScene" || method == "PushPopup" || method == "ChallengeAccepted"
            ? manager.GetComponents<MonoBehaviour>()
            : top == null ? new MonoBehaviour[0] : top.GetComponentsInChildren<MonoBehaviour>();
        foreach (var script in scripts.Reverse())
        {
            foreach (MethodInfo m in script.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != method || args.Length > ps.Length || ps.Count(p => !p.IsOptional) > args.Length)
                    continue;
                object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                m.Invoke(script, values);
                return;
            }
        }
        Console.WriteLine("Nothing on screen handles " + method);
    }

    /// <summary>
    /// The newest active button of that name, as on the screen on top.
    /// </summary>
    static void Click(string name)
    {
        Button button = Object.FindObjectsOfType<Button>().LastOrDefault(b => b.name == name && b.interactable);
        if (button == null)
            Console.WriteLine("No button named " + name);
        else
            button.onClick.Invoke();
    }

    static void Slide(string name, float value)
    {
        Slider slider = Object.FindObjectsOfType<Slider>().LastOrDefault(s => s.name == name && s.interactable);
        if (slider == null)
            Console.WriteLine("No slider named " + name);
        else
            slider.value = value;
    }

    static object Convert(string arg, System.Type type)
    {
        return type.IsEnum ? Enum.Parse(type, arg, true) : System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        keysToRelease.Add(key);
    }

    static void Type(string text)
    {
        InputField field = Object.FindObjectsOfType<InputField>().LastOrDefault(f => f.isFocused);
        if (field == null)
        {
            Console.WriteLine("No input field has focus");
            return;
        }
        field.text = text;
    }

    /// <summary>
    /// The pointer goes down at a point, stays for a moment and comes up, delivered to the handlers
    /// of the screen on top as the UI's pointer events would be.
    /// </summary>
    void Touch(float x, float y)
    {
        Vector2 screen = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
        steps.Enqueue(() => { Input.SetMousePosition(screen); Input.SetMouseButton(0, true); Press("OnPointerDown", new string[0]); });
        for (int i = 0; i < 15; i++)
            steps.Enqueue(() => { });
        steps.Enqueue(() => { Input.SetMouseButton(0, false); Press("OnPointerUp", new string[0]); });
    }

    /// <summary>
    /// Press on the table, drag back opposite the shot's direction and release, one frame each step.
    /// </summary>
    void Shot(float angle, float strength)
    {
        Vector2 from, to;
        if (!Shots.Drag(angle, strength, out from, out to))
            return;
        steps.Enqueue(() => { Input.SetMousePosition(from); Shots.PointerDown(); Input.SetMouseButton(0, true); });
        for (int i = 1; i <= 5; i++)
        {
            Vector2 p = Vector2.Lerp(from, to, i / 5f);
            steps.Enqueue(() => Input.SetMousePosition(p));
        }
        steps.Enqueue(() => Input.SetMouseButton(0, false));
    }
}
