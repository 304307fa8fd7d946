// The host program: it does the engine's part and no more. It points the engine stand-in at the game's data, calls the
// start, runs the frame loop in real time and feeds typed input: `click <name>`, `type <name> <text>`, `key <KeyCode>`,
// `wait <seconds>`, `pause`, `quit`; any other line goes to the game's console. It prints the screen as text when it
// changes: the active menu, its visible texts and its buttons. With piped input, time is simulated and frames pass without
// sleeping.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AlvoLor.UI;
using Derby.App;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static int Main()
    {
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = System.Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Boot.Start();
        for (var end = Time.time + 1f; Time.time < end;)
            Frame();
        while (!lines.IsCompleted && !EngineHost.QuitRequested)
        {
            if (lines.TryTake(out var line))
            {
                Print(previous);
                if (!Execute(line.Trim()))
                    break;
            }
            Frame();
        }
        Print(previous);
        Application.Quit();
        return 0;
    }

    private static string screen, previous;

    private static void Frame()
    {
        EngineHost.Step();
        if (!System.Console.IsInputRedirected)
            Thread.Sleep((int) (EngineHost.FrameTime * 1000));
        var window = MenuManager.MainWindow;
        var now = window == null ? "" : Screen(window);
        if (now == previous) // printed once it holds still for a frame or input comes, not during animations
            Print(now);
        previous = now;
    }

    private static void Print(string now)
    {
        if (now != null && now != screen)
            System.Console.Write(screen = now);
    }

    private static string Screen(Window window)
    {
        var text = new StringBuilder();
        var menu = window.ActiveMenu;
        text.AppendLine("== " + (menu != null ? menu.GetType().Name : "") + " ==");
        foreach (var label in window.GetComponentsInChildren<Text>())
            if (label.GetComponentInParent<Button>() == null && !string.IsNullOrEmpty(label.text) && label.color.a > 0)
                text.AppendLine("  " + Plain(label.text));
        foreach (var button in window.GetComponentsInChildren<Button>().Where(b => b.interactable))
        {
            var label = button.GetComponentInChildren<Text>();
            text.AppendLine("  [" + button.name + (label != null && label.text != "" ? ": " + Plain(label.text) : "") + "]");
        }
        return text.ToString();
    }

    private static string Plain(string richText)
    {
        return Regex.Replace(richText, "<[^>]*>", "").Replace("\n", " ");
    }

    private static bool Execute(string line)
    {
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verb = parts.Length > 0 ? parts[0] : "";
        switch (verb)
        {
            case "":
                return true;
            case "quit":
                return false;
            case "wait": // a bare `wait` lets one frame pass
                var seconds = EngineHost.FrameTime;
                if (parts.Length > 1 && !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    System.Console.WriteLine("Not a number of seconds: " + parts[1]);
                for (var end = Time.time + seconds; Time.time < end;)
                    Frame();
                return true;
            case "pause": // the app goes to the background and comes back
                EngineHost.Pause(true);
                EngineHost.Pause(false);
                return true;
            case "key":
                EngineHost.PressKey(Enum.Parse<KeyCode>(parts[1], true));
                return true;
            case "click":
                var name = line.Substring(verb.Length).Trim();
                var button = Find<Button>(name);
                if (button == null || !button.interactable)
                    System.Console.WriteLine("No active button named " + name);
                else
                    button.onClick.Invoke();
                return true;
            case "type":
                var field = Find<InputField>(parts[1]);
                if (field == null)
                    System.Console.WriteLine("No active input field named " + parts[1]);
                else
                {
                    field.text = parts.Length > 2 ? parts[2] : "";
                    field.onEndEdit.Invoke(field.text);
                }
                return true;
            default:
                AlvoLor.Core.Console.Execute(line);
                return true;
        }
    }

    private static T Find<T>(string name) where T : Component
    {
        foreach (var c in Object.FindObjectsOfType<T>())
            if (c.gameObject.activeInHierarchy && (c.name == name || c.GetComponentInChildren<Text>()?.text == name))
                return c;
        return null;
    }
}
