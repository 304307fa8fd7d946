// The host program: it does the engine's part and no more. It points the engine stand-in at the game's data, calls the
// start, runs the frame loop in real time and feeds typed input: `click <name>`, `type <name> <text>`, `key <KeyCode>`,
// `wait <seconds>`, `quit`; any other line goes to the game's console.
using System;
using System.Collections.Concurrent;
using System.Threading;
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
        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var line) && !Execute(line.Trim()))
                break;
            Frame();
        }
        return 0;
    }

    private static void Frame()
    {
        EngineHost.Step();
        Thread.Sleep((int) (EngineHost.FrameTime * 1000));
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
            case "wait":
                for (var end = Time.time + float.Parse(parts[1]); Time.time < end;)
                    Frame();
                return true;
            case "key":
                EngineHost.PressKey(Enum.Parse<KeyCode>(parts[1], true));
                return true;
            case "click":
                var button = Find<Button>(parts[1]);
                if (button == null || !button.interactable)
                    System.Console.WriteLine("No active button named " + parts[1]);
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
            if (c.name == name && c.gameObject.activeInHierarchy)
                return c;
        return null;
    }
}
