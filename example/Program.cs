using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host: loads the level, then plays it from commands on standard input, one a line, and
/// prints the player's state after each.
/// </summary>
public static class Program
{
    // Keys and buttons pressed with `down`, held until `up`.
    static readonly HashSet<string> down = new HashSet<string>();
    static bool quitting;

    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.quitting += () => quitting = true;
        Level.Load();
        Console.WriteLine(Status());
        string line;
        while (!quitting && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try
            {
                Run(words);
                Console.WriteLine(Status());
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"? {line}: KEY[+KEY] [seconds], down KEY[+KEY], up KEY[+KEY], mouse DX DY, lmb [seconds], rmb, " +
                    "click NAME, slider NAME VALUE, wait SECONDS, quit");
            }
        }
    }

    // Every name and number of a line is read before anything is pressed, so a refused line
    // changes nothing.
    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                Host.Run(Number(words[1], 0f));
                break;
            case "mouse":
                float x = Number(words[1]), y = Number(words[2]);
                Input.SetAxis("Mouse X", x);
                Input.SetAxis("Mouse Y", y);
                Host.Frame();
                Input.SetAxis("Mouse X", 0f);
                Input.SetAxis("Mouse Y", 0f);
                break;
            case "down":
            case "up":
                string[] keys = Keys(words[1]);
                Press(keys, words[0] == "down");
                if (words[0] == "down") down.UnionWith(keys);
                else down.ExceptWith(keys);
                break;
            case "click":
                OnOpenCanvas<Button>(words[1]).onClick.Invoke();
                break;
            case "slider":
                Scrollbar slider = OnOpenCanvas<Scrollbar>(words[1]);
                slider.value = Number(words[2], 0f, 1f);
                break;
            default:
                string[] held = Keys(words[0]);
                float seconds = words.Length > 1 ? Number(words[1], 0f) : 0f;
                Press(held, true);
                Hold(seconds);
                Press(held.Except(down).ToArray(), false);
                break;
        }
        Host.Frame();
    }

    static float Number(string text, float min = float.MinValue, float max = float.MaxValue)
    {
        float value = float.Parse(text);
        return value >= min && value <= max ? value : throw new FormatException(text);
    }

    // Keys by their KeyCode names; lmb and rmb are the mouse buttons.
    static string[] Keys(string names) => names.Split('+').Select(name => name == "lmb" || name == "rmb" ? name
        : Enum.GetNames<KeyCode>().First(key => key.Equals(name, StringComparison.OrdinalIgnoreCase))).ToArray();

    static void Press(string[] keys, bool pressed)
    {
        foreach (string key in keys)
        {
            if (key == "lmb" || key == "rmb") Input.SetMouseButton(key == "lmb" ? 0 : 1, pressed);
            else Input.SetKey(Enum.Parse<KeyCode>(key), pressed);
        }
    }

    // A button or slider on the open canvas, by its name.
    static T OnOpenCanvas<T>(string name) where T : Component =>
        CanvasController.Instance.canvases.Where(canvas => canvas.activeSelf).SelectMany(canvas => canvas.GetComponentsInChildren<T>())
            .First(control => control.name == name);

    static void Hold(float seconds)
    {
        if (seconds > 0f) Host.Run(seconds);
        else Host.Frame();
    }

    public static string Status()
    {
        PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        PlayerInteractor interactor = UnityEngine.Object.FindObjectOfType<PlayerInteractor>();
        OxygenHpController oxygen = OxygenHpController.Instance;
        string text = $"t={Time.time:0.00}";
        if (player != null)
        {
            var stamina = (FillableVar)typeof(PlayerController).GetField("currentStamina", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player);
            text += $" pos={player.transform.position} yaw={player.transform.rotation.eulerAngles.y:0.0} stamina={stamina.Value:0}";
        }
        if (oxygen != null)
        {
            Ballon[] tanks = oxygen.GetComponentsInChildren<Ballon>();
            text += $" tanks={string.Join("/", tanks.Select(t => t.GetValue().ToString("0.0")))} hp={oxygen.hp.Value:0.0}";
        }
        if (interactor != null)
        {
            Interactable target = interactor.Target;
            string hint = target == null ? "" : (string)typeof(Interactable).GetMethod("GetHintText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
            text += $" look={(target == null ? "-" : $"{target.name} \"{hint.Replace("\n", " | ")}\"{(interactor.TargetInReach ? "" : " (far)")}")}";
            text += $" held={(interactor.Held == null ? "-" : interactor.Held.name)}";
        }
        if (CanvasController.Instance != null)
        {
            string canvas = CanvasController.Instance.GetActiveCanvas();
            text += $" canvas={(canvas == "" ? "-" : canvas)}";
        }
        GameObject quest = GameObject.Find("Quest");
        if (quest != null) text += $" quest=\"{quest.GetComponent<TMPro.TMP_Text>().text}\"";
        text += $" storm={(StormController.Instance != null && StormController.Instance.IsStormActive ? "on" : "off")} timescale={Time.timeScale:0.##}";
        return text;
    }
}
