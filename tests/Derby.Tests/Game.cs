using System;
using System.Collections.Generic;
using System.IO;
using Derby.App;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Derby.Tests
{
    /// <summary>
    /// The game started once through its own start, as the host starts it, on a fresh data folder.
    /// </summary>
    public class Game
    {
        public readonly List<string> Log = new List<string>();

        public Game()
        {
            EngineHost.DataPath = Directory.CreateTempSubdirectory("derby-tests").FullName;
            Application.logMessageReceived += (message, stackTrace, type) => Log.Add(message);
            Boot.Start();
            EngineHost.Step();
        }

        /// <summary>Runs a console line and returns what it printed.</summary>
        public string Console(string line)
        {
            Log.Clear();
            AlvoLor.Core.Console.Execute(line);
            return string.Join("\n", Log);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<Game>
    {
    }
}
