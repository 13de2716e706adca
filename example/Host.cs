// The host: does the engine's part for the game's scripts. It registers the five scenes, loads
// the title, runs frames of 1/30 s and reads typed commands, one a line, from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    public const float FrameTime = 1f / 30f;

    private static bool registered;

    public static void Main()
    {
        Start("Title");
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null && Run(line, Console.Out))
        {
        }
    }

    /// <summary>
    /// Registers the scenes, loads the named one in a first frame and starts it in a second.
    /// </summary>
    public static void Start(string scene)
    {
        if (!registered)
        {
            registered = true;
            Scenes.Register();
            Engine.SceneLoaded += name => Console.WriteLine("Scene: " + name);
        }
        SceneManager.LoadScene(scene);
        Engine.Frame(FrameTime);
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Runs one command; false once the host is to end.
    /// </summary>
    public static bool Run(string line, TextWriter output)
    {
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "wait" when words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                for (int i = (int)Math.Round(seconds / FrameTime); i > 0 && !Application.quitRequested; i--)
                    Engine.Frame(FrameTime);
                break;
            case "key" when words.Length > 1 && Enum.TryParse(words[1], out KeyCode key) && key != KeyCode.None:
                Engine.PressKey(key);
                Engine.Frame(FrameTime);
                break;
            case "mouse" when words.Length > 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y):
                Engine.PressMouse(x, y);
                Engine.Frame(FrameTime);
                break;
            case "click" when words.Length > 1:
                Find<Button>(words[1], output)?.onClick.Invoke();
                break;
            case "toggle" when words.Length > 1:
                var toggle = Find<Toggle>(words[1], output);
                if (toggle)
                    toggle.isOn = !toggle.isOn;
                break;
            case "type" when words.Length > 1:
                var field = Find<InputField>(words[1], output);
                if (field)
                    field.text = words.Length > 2 ? words[2] : "";
                break;
            case "show":
                Show(output);
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("Not a command: " + line);
                break;
        }
        return !Application.quitRequested;
    }

    private static T Find<T>(string name, TextWriter output) where T : MonoBehaviour
    {
        var found = Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(c => c.name == name && c.enabled);
        if (!found)
            output.WriteLine("No active " + typeof(T).Name + " named " + name);
        return found;
    }

    /// <summary>
    /// Prints the active texts, the active buttons and toggles, the screen and the sound, the
    /// state of each animated object that is not a clone, the debug labels and the cloned objects
    /// at the root of the scene with their positions.
    /// </summary>
    private static void Show(TextWriter output)
    {
        foreach (Text text in Object.FindObjectsOfType(typeof(Text)))
            output.WriteLine(text.name + ": " + text.text);
        output.WriteLine("Buttons: " + string.Join(", ", Object.FindObjectsOfType(typeof(Button)).Select(b => b.name)));
        foreach (Toggle toggle in Object.FindObjectsOfType(typeof(Toggle)))
            output.WriteLine(toggle.name + (toggle.isOn ? ": on" : ": off"));
        output.WriteLine("Screen: " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : " windowed")
            + (AudioListener.pause ? ", sound paused" : ", sound on"));
        foreach (Animator animator in Object.FindObjectsOfType(typeof(Animator)))
            if (!animator.name.Contains("(Clone)") && animator.runtimeAnimatorController)
                output.WriteLine(animator.name + ": " + Engine.AnimatorState(animator));
        foreach (var label in Engine.guiLabels)
            output.WriteLine("Debug: " + label);
        foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject)))
            if (go.name.Contains("(Clone)") && go.transform.parent == null)
                output.WriteLine(go.name + " at " + (Vector2)go.transform.position);
    }
}
