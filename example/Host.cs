/*
 * Runs the game without Unity's player and drives it from typed command lines. Start registers
 * SceneBuilder.Build as scene 0 and loads it. Execute turns each line into a simulated press, a UI
 * event, a reflective method call, a wait or a text dump of the screen. Most commands that succeed
 * are followed by exactly one Engine.RunFrame, so their effect is processed before the next line.
 * "wait" runs its own count of frames instead, while "show", unknown commands and failed lookups
 * run none. Call, Argument and Describe resolve a method by name, convert the typed words into its
 * parameters and print its result, and Find supplies the objects by name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part that Unity's player would: loads scene 0, runs frames and feeds them the
/// typed commands (README.md lists them).
/// </summary>
public static class Host
{
    /// <summary>
    /// Turns "wait" seconds into frames: "wait 1.5" gives 1.5 * 60 = 90 frames, and "wait 0.01"
    /// gives 0.6, which rounds to 1.
    /// </summary>
    public const int FramesPerSecond = 60;

    public static void Start()
    {
        // Registration has to come first, so that LoadScene(0) finds a builder for scene 0.
        SceneManager.RegisterScene(0, SceneBuilder.Build);
        SceneManager.LoadScene(0);
    }

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
    }

    public static void Execute(string line)
    {
        // A count of 4 keeps everything after the third word in words[3]. So "call Player Jump 1
        // 2" yields words[3] = "1 2", which "call" splits again, and "type" joins words[2] and
        // words[3] back into one text.
        string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;

        // The when guards send a command with the wrong number of words to default, where it is
        // reported as unknown.
        switch (words[0])
        {
            case "wait" when words.Length == 2:
                // Returns at once, so no extra frame is run after the waited ones.
                RunFrames((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * FramesPerSecond));
                return;
            case "tap":
                // The middle of a phone screen, above the banner.
                Input.PressMouse(new Vector3(540, 960, 0));
                break;
            // TryParse is case-sensitive here, so the word must match a KeyCode member exactly,
            // such as "Space"; any other word falls through to unknown command.
            case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
                Input.PressKey(key);
                break;
            case "click" when words.Length == 2:
                // Only active objects are searched, so a button on a hidden panel is reported as
                // missing and no frame runs.
                var button = Find(words[1], false)?.GetComponent<Button>();
                if (button == null)
                {
                    Console.WriteLine("no active button named " + words[1]);
                    return;
                }
                // Invokes the listeners directly rather than through a simulated press, so the
                // button's position and visibility play no part.
                button.onClick.Invoke();
                break;
            case "type" when words.Length >= 3:
                var field = Find(words[1], false)?.GetComponent<TMP_InputField>();
                if (field == null)
                {
                    Console.WriteLine("no active input field named " + words[1]);
                    return;
                }
                // Words after the field name are joined with single spaces, then onEndEdit gets
                // the final text, as when an edit is finished.
                field.text = string.Join(" ", words.Skip(2));
                field.onEndEdit.Invoke(field.text);
                break;
            case "call" when words.Length >= 3:
                // The remainder is split into separate arguments; with no fourth word the method
                // must take no parameters. A failed call returns early, so no frame runs.
                if (!Call(words[1], words[2], words.Length > 3 ? words[3].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0]))
                    return;
                break;
            case "show":
                // Prints without running a frame, so repeated "show" lines report the same state.
                Show();
                return;
            default:
                Console.WriteLine("unknown command: " + line.Trim());
                return;
        }

        // One frame after each successful action, so triggered coroutines, input reads and state
        // changes happen before the next command.
        Engine.RunFrame();
    }

    /// <summary>
    /// What a control wired in the scene does: METHOD on the object or one of its components, or,
    /// when no object has the name, the public static METHOD of the game's class NAME, as an
    /// outside callback would. Prints what it returns.
    /// </summary>
    private static bool Call(string name, string methodName, string[] arguments)
    {
        // Searches inactive objects too, so components on hidden panels can still be called.
        var target = Find(name, true);
        // The class lookup happens only when no object has the name; it matches the simple type
        // name within the game's assembly and takes the first match.
        var gameClass = target == null ? typeof(GameManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == name) : null;
        if (target == null && gameClass == null)
        {
            Console.WriteLine("no object named " + name);
            return false;
        }

        // The GameObject itself is tried first, then each of its components in order. For a static
        // call there is a single null owner, so owner?.GetType() falls back to gameClass and
        // Invoke receives no instance.
        var owners = target != null ? new object[] { target }.Concat(target.GetComponents<Component>()) : new object[] { null };
        var flags = target != null ? BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance : BindingFlags.Public | BindingFlags.Static;
        foreach (var owner in owners)
        {
            // A method matches on its name and parameter count only, so among overloads with the
            // same count the first one reflection returns is used.
            var method = (owner?.GetType() ?? gameClass).GetMethods(flags)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Length);
            if (method == null)
                continue;

            object[] values;
            try
            {
                // Converts each word for its parameter by position; the counts are already equal,
                // so every index is in range.
                values = method.GetParameters().Select((parameter, i) => Argument(arguments[i], parameter.ParameterType)).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // Conversion failures are reported without invoking anything, and Execute skips
                // its frame.
                Console.WriteLine("cannot pass " + string.Join(" ", arguments) + " to " + methodName);
                return false;
            }

            object result = method.Invoke(owner, values);
            // Void methods print nothing; any other result is printed through Describe, including
            // null.
            if (method.ReturnType != typeof(void))
                Console.WriteLine(Describe(result));
            return true;
        }

        Console.WriteLine("no method " + methodName + " on " + name);
        return false;
    }

    /// <summary>
    /// A typed argument: a Vector3 written x,y,z, else a bool, number or string.
    /// </summary>
    private static object Argument(string text, Type type)
    {
        if (type != typeof(Vector3))
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        float[] parts = text.Split(',').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
        // "1,2,3" becomes (1, 2, 3), while "1,2" parses but has two parts and is rejected as a
        // format error, which Call catches.
        if (parts.Length != 3)
            throw new FormatException();
        return new Vector3(parts[0], parts[1], parts[2]);
    }

    /// <summary>
    /// A number or text as it is, an object as its public fields: name value, in one line.
    /// </summary>
    private static string Describe(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case float number:
                // Floats show at most two decimals: 3.14159 prints "3.14" and 2f prints "2".
                return number.ToString("0.##", CultureInfo.InvariantCulture);
            case IConvertible _:
                // Covers the other primitives, strings and enums, in invariant culture.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            default:
                // Any other object prints as "name value" pairs for its public fields, each
                // described recursively. GetFields() with no flags also returns public static
                // fields.
                return string.Join(" ", value.GetType().GetFields().Select(f => f.Name + " " + Describe(f.GetValue(value))));
        }
    }

    public static GameObject Find(string name, bool includeInactive)
    {
        // Returns the first object whose name matches, in the order the engine lists transforms.
        // Several scene objects share names, such as "mesh", "crown" or "bonusTitle", so only one
        // of them can be reached by name.
        var transforms = includeInactive ? Resources.FindObjectsOfTypeAll<Transform>() : UnityEngine.Object.FindObjectsOfType<Transform>();
        return transforms.Select(t => t.gameObject).FirstOrDefault(go => go.name == name);
    }

    /// <summary>
    /// The screen as text: each active text on the canvas that can be seen, the background plane,
    /// the ground, each swing, then each racing runner.
    /// </summary>
    public static void Show()
    {
        // GetComponentsInChildren without true skips inactive objects, so hidden panels print
        // nothing.
        foreach (var component in SceneBuilder.Canvas.GetComponentsInChildren<Component>())
        {
            string text = (component as TMP_Text)?.text ?? (component as TMP_InputField)?.text;
            // A zero x scale counts as not visible. The final-lap letters and text start at scale
            // zero, so they appear only once their animation scales them up.
            if (!string.IsNullOrEmpty(text) && component.transform.lossyScale.x > 0)
                Console.WriteLine(component.gameObject.name + ": " + text);
        }

        var themes = ThemeManager.instance;
        // Only the background planes that are active themselves are listed, so more than one or
        // none may print.
        foreach (var plane in new[] { themes.bgPlaneTileTexture, themes.bgPlaneOneColor, themes.bgPlaneGradinet }.Where(p => p.activeSelf))
            Console.WriteLine("background " + plane.name);
        // The new theme is reported as its ground colour in hex, and the old theme as the name of
        // the ground texture.
        Console.WriteLine("ground " + (FirebaseController.NewTheme
            ? "#" + ColorUtility.ToHtmlStringRGB(themes.newGroundMaterial.color)
            : themes.groundMaterial.mainTexture?.name));

        foreach (var swing in UnityEngine.Object.FindObjectsOfType<SwingRotate>())
        {
            float angle = swing.transform.eulerAngles.z;
            // eulerAngles.z lies between 0 and 360, so angles above 180 are shifted down: 300
            // prints as -60.0, which matches the swing's authored range of -60 to 60.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "swing {0} angle {1:0.0}", swing.name, angle > 180 ? angle - 360 : angle));
        }

        // Runners that are not active in the race are left out.
        foreach (var runner in GameManager.Instance.players.Where(p => p.PlayerIsActive()))
        {
            Vector3 position = runner.transform.position;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "runner {0} at ({1:0.0}, {2:0.0}) {3} lap {4} rank {5} anim {6}", runner.GetPlayerName(),
                position.x, position.y, runner.GetState(), runner.GetLapCount(), runner.GetPlayerRank(),
                runner.GetCurrentAnim().CurrentState));
        }
    }
}
