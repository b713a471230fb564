using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host: loads the level, then plays it from commands on standard input, one a line, and
/// prints the player's state after each.
/// </summary>
public static class Program
{
    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Level.Load();
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try
            {
                Run(words);
                Console.WriteLine(Status());
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"? {line}: KEY[+KEY] [seconds], mouse DX DY, lmb [seconds], rmb, wait SECONDS, quit");
            }
        }
    }

    static void Run(string[] words)
    {
        float seconds = words.Length > 1 && words[0] != "mouse" ? float.Parse(words[1]) : 0f;
        switch (words[0])
        {
            case "wait":
                Host.Run(seconds);
                break;
            case "mouse":
                Input.SetAxis("Mouse X", float.Parse(words[1]));
                Input.SetAxis("Mouse Y", float.Parse(words[2]));
                Host.Frame();
                Input.SetAxis("Mouse X", 0f);
                Input.SetAxis("Mouse Y", 0f);
                break;
            default:
                string[] held = words[0].Split('+');
                Press(held, true);
                Hold(seconds);
                Press(held, false);
                break;
        }
        Host.Frame();
    }

    // Keys by their KeyCode names; lmb and rmb are the mouse buttons.
    static void Press(string[] names, bool pressed)
    {
        foreach (string name in names)
        {
            if (name == "lmb" || name == "rmb") Input.SetMouseButton(name == "lmb" ? 0 : 1, pressed);
            else Input.SetKey(Enum.Parse<KeyCode>(name, true), pressed);
        }
    }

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
            text += $" pos={player.transform.position} stamina={stamina.Value:0}";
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
