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
    public const int FramesPerSecond = 60;

    public static void Start()
    {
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
        string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;

        switch (words[0])
        {
            case "wait" when words.Length == 2:
                RunFrames((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * FramesPerSecond));
                return;
            case "tap":
                // The middle of a phone screen, above the banner.
                Input.PressMouse(new Vector3(540, 960, 0));
                break;
            case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
                Input.PressKey(key);
                break;
            case "click" when words.Length == 2:
                var button = Find(words[1], false)?.GetComponent<Button>();
                if (button == null)
                {
                    Console.WriteLine("no active button named " + words[1]);
                    return;
                }
                button.onClick.Invoke();
                break;
            case "type" when words.Length >= 3:
                var field = Find(words[1], false)?.GetComponent<TMP_InputField>();
                if (field == null)
                {
                    Console.WriteLine("no active input field named " + words[1]);
                    return;
                }
                field.text = string.Join(" ", words.Skip(2));
                field.onEndEdit.Invoke(field.text);
                break;
            case "call" when words.Length >= 3:
                if (!Call(words[1], words[2], words.Length > 3 ? words[3] : null))
                    return;
                break;
            case "show":
                Show();
                return;
            default:
                Console.WriteLine("unknown command: " + line.Trim());
                return;
        }

        Engine.RunFrame();
    }

    /// <summary>
    /// What a control wired in the scene does: METHOD on the object or one of its components.
    /// </summary>
    private static bool Call(string name, string methodName, string argument)
    {
        var target = Find(name, true);
        if (target == null)
        {
            Console.WriteLine("no object named " + name);
            return false;
        }

        foreach (var owner in new object[] { target }.Concat(target.GetComponents<Component>()))
        {
            var method = owner.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1));
            if (method == null)
                continue;

            object[] arguments = argument == null
                ? new object[0]
                : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            method.Invoke(owner, arguments);
            return true;
        }

        Console.WriteLine("no method " + methodName + " on " + name);
        return false;
    }

    public static GameObject Find(string name, bool includeInactive)
    {
        var transforms = includeInactive ? Resources.FindObjectsOfTypeAll<Transform>() : UnityEngine.Object.FindObjectsOfType<Transform>();
        return transforms.Select(t => t.gameObject).FirstOrDefault(go => go.name == name);
    }

    /// <summary>
    /// The screen as text: each active text on the canvas that can be seen, then each racing
    /// runner.
    /// </summary>
    public static void Show()
    {
        foreach (var component in SceneBuilder.Canvas.GetComponentsInChildren<Component>())
        {
            string text = (component as TMP_Text)?.text ?? (component as TMP_InputField)?.text;
            if (!string.IsNullOrEmpty(text) && component.transform.lossyScale.x > 0)
                Console.WriteLine(component.gameObject.name + ": " + text);
        }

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
