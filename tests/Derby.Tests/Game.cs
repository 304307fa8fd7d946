using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using Derby.App;
using Derby.Gameplay.GameModes.Derby;
using Derby.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Derby.Tests
{
    /// <summary>
    /// The game started once in this process through its own start, on a fresh data folder of a player who has
    /// finished the tutorial, then taken to the main menu as a player does: Start, a name, Confirm.
    /// </summary>
    public class Game
    {
        public readonly List<string> Log = new List<string>();

        public Game()
        {
            EngineHost.DataPath = Directory.CreateTempSubdirectory("derby-tests").FullName;
            Application.logMessageReceived += (message, stackTrace, type) => Log.Add(message);
            UnityEngine.Random.InitState(1);
            PlayerPrefs.SetInt("HasFinishedTutorial", 1);
            Boot.Start();
            Run(1);
            Click("StartButton");
            Type("NameInputField", "Tester");
            Click("ConfirmButton");
            Run(1);
        }

        public Menu ActiveMenu => MenuManager.MainWindow.ActiveMenu;

        public void Run(float seconds) => EngineHost.Run(seconds);

        /// <summary>Runs a console line and returns what it printed.</summary>
        public string Console(string line)
        {
            Log.Clear();
            AlvoLor.Core.Console.Execute(line);
            return string.Join("\n", Log);
        }

        /// <summary>Clicks the active, interactable button with that name or label, as the host does, then lets a frame pass.</summary>
        public void Click(string name)
        {
            var button = Find<Button>(name);
            Assert.True(button != null && button.interactable, "No active button " + name);
            button.onClick.Invoke();
            EngineHost.Step();
        }

        public void Type(string name, string text)
        {
            var field = Find<InputField>(name);
            Assert.True(field != null, "No active input field " + name);
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        /// <summary>Closes every menu and opens the main menu, as coming back to it does.</summary>
        public T Show<T>() where T : Menu
        {
            MenuManager.DeactivateMenus();
            var menu = MenuManager.ActivateMenu<T>();
            EngineHost.Step();
            return menu;
        }

        /// <summary>
        /// Main menu, Practice, the first level: the host starts, loads it and the round begins.
        /// </summary>
        public DerbyGameState StartPractice()
        {
            Show<MainMenu>();
            Click("PracticeButton");
            Click("Parking Lot (Day)");
            return DerbyGameState.Instance;
        }

        /// <summary>
        /// Leaves the match, if one runs, for the main menu.
        /// </summary>
        public void Leave()
        {
            if (Server.Instance == null && Client.Instance == null)
                return;
            NetplayManager.Disconnect();
            Run(1);
        }

        public void RunUntil(Func<bool> done, float seconds)
        {
            for (float end = Time.time + seconds; !done() && Time.time < end;)
                EngineHost.Step();
            Assert.True(done());
        }

        public static T Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy &&
                (c.name == name || c.GetComponentInChildren<Text>()?.text == name));
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<Game>
    {
    }

    /// <summary>
    /// The host program run as a separate process on a data folder, fed typed lines; returns what it printed.
    /// </summary>
    public static class Host
    {
        public static string Run(string dataPath, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Derby.Example.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory
            };
            start.Environment["DERBY_DATA"] = dataPath;
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var line in lines.Append("quit"))
                process.StandardInput.WriteLine(line);
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(60000), "The host did not end");
            Assert.Equal(0, process.ExitCode);
            return output.Result;
        }
    }
}
