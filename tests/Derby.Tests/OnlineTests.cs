/*
 * Plays online between this test process and example programs started with dotnet, all pointed at
 * one matchmaker store file and one loopback port. Player drives one program by writing command
 * lines to its standard input, collects its standard output, and WaitFor polls that output with a
 * regex. PlayHere points this process at the same store and port, then puts the old values back.
 * RunUntil steps this process's engine in real time so it keeps pace with the other programs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AlvoLor.Networking;
using Derby.Actors.Cars.Derby;
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Lobby;
using Derby.UI.Menus;
using Derby.UI.Menus.Multiplayer.Lobby;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;

namespace Derby.Tests
{
    /// <summary>Online play: host programs and this process on one matchmaker store and port; join errors in-process.</summary>
    [Collection("Game")]
    public class OnlineTests
    {
        private readonly Game game;

        public OnlineTests(Game game)
        {
            this.game = game;
        }

        /// <summary>A host program fed lines while its output is read live.</summary>
        private sealed class Player : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Output lines arrive on the process reader's thread, so appending and WaitFor's reads
            /// lock the builder.
            /// </summary>
            private readonly StringBuilder output = new StringBuilder();

            public Player(string name, string matches, int port)
            {
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Derby.Example.dll"))
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory
                };
                // Each program gets its own empty data directory, so the name entry in the
                // constructor always runs. The DERBY_MATCHES and DERBY_PORT variables are what
                // make the programs share a store and port.
                start.Environment["DERBY_DATA"] = Directory.CreateTempSubdirectory("derby-online").FullName;
                start.Environment["DERBY_MATCHES"] = matches;
                start.Environment["DERBY_PORT"] = port.ToString();
                process = Process.Start(start);
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                // Signs in as the given name and declines the next prompt, so the program then
                // sits at the main menu.
                Send("click StartButton", "type NameInputField " + name, "click ConfirmButton", "click No", "wait 1");
            }

            public void Send(params string[] lines)
            {
                foreach (var line in lines)
                    process.StandardInput.WriteLine(line);
            }

            /// <summary>
            /// Polls every 50 ms, matching against all output so far rather than only new lines, so
            /// a pattern that matched once keeps matching. After the timeout it fails the test and
            /// includes the full output.
            /// </summary>
            public Match WaitFor(string pattern, int seconds = 60)
            {
                for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
                {
                    Match match;
                    lock (output) match = Regex.Match(output.ToString(), pattern);
                    if (match.Success)
                        return match;
                }
                lock (output) Assert.Fail("No \"" + pattern + "\" in:\n" + output);
                return null;
            }

            public void Dispose()
            {
                Send("quit");
                // Waits up to 20 s after "quit" before killing the program.
                if (!process.WaitForExit(20000))
                    process.Kill();
                // Fails if the output has "Exception" followed by at least four more lines; the
                // match must come back empty.
                Assert.Equal("", Regex.Match(output.ToString(), @"Exception.*(\n.*){4}").Value);
            }
        }

        /// <summary>
        /// Gets a port by opening a loopback listener on port 0 so the system picks a free one,
        /// then stops it so the programs can bind that port. It pairs the port with matches.txt in
        /// a new temp directory.
        /// </summary>
        private static (string, int) Setting()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return (Path.Combine(Directory.CreateTempSubdirectory("derby-matches").FullName, "matches.txt"), port);
        }

        /// <summary>
        /// This process plays from the main menu on a store and port of its own, which the body's programs share, until the body ends.
        /// </summary>
        private void PlayHere(System.Action<string, int> body)
        {
            var (matches, port) = Setting();
            string store = NetworkMatch.storePath;
            int oldPort = NetworkManager.singleton.networkPort;
            (NetworkMatch.storePath, NetworkManager.singleton.networkPort) = (matches, port);
            try
            {
                game.Show<MainMenu>();
                body(matches, port);
            }
            finally
            {
                game.Leave();
                (NetworkMatch.storePath, NetworkManager.singleton.networkPort) = (store, oldPort);
            }
        }

        /// <summary>
        /// Runs this process's frames in real time, so that the other program keeps pace, until done.
        /// </summary>
        private static void RunUntil(System.Func<bool> done, int seconds = 60)
        {
            // Steps one engine frame about every 10 ms until done() holds or the time runs out.
            // The final assert fails the test on timeout.
            for (var end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; Thread.Sleep(10))
                EngineHost.Step();
            Assert.True(done());
        }

        [Fact]
        public void PlayerComingFromTheLobbyIntoTheMatchGetsOneCar()
        {
            PlayHere((matches, port) =>
            {
                game.Click("HostFriendMatchButton");
                game.Click("Parking Lot (Day)");
                // Waits for the lobby menu, whose LobbyIdText holds the code the friend types in.
                RunUntil(() => UnityEngine.Object.FindObjectOfType<DerbyLobbyMenu>() != null);
                string code = UnityEngine.Object.FindObjectOfType<DerbyLobbyMenu>().LobbyIdText.text;
                using var friend = new Player("Bob", matches, port);
                friend.Send("click JoinFriendMatchButton", "type NetworkIdInputField " + code, "click JoinButton");
                RunUntil(() => DerbyLobbyGameMode.Instance.HumanPlayers.Count == 2);
                // A zero-length countdown starts the match straight away.
                DerbyLobbyGameMode.Instance.StartMatchCountdown(0f);
                RunUntil(() => DerbyGameState.Instance != null && DerbyGameState.Instance.HasCountdownEnded);
                // After the countdown, the friend's program gets two seconds on its own before
                // this process runs one more second.
                Thread.Sleep(2000);
                game.Run(1);

                var cars = UnityEngine.Object.FindObjectsOfType<DerbyCar>();
                // Two humans must give exactly two cars, each with a controller; an extra car for
                // the player coming from the lobby would raise the count.
                Assert.Equal(2, cars.Length);
                Assert.All(cars, car => Assert.NotNull(car.Controller));
            });
        }

        [Fact]
        public void PlayerJoiningAPublicLobbyThatBotsFilledTakesABotsPlace()
        {
            PlayHere((matches, port) =>
            {
                game.Click("OnlineMatchButton");
                // With nothing listed, quick match hosts a public lobby that fills to six players.
                RunUntil(() => Server.Instance != null && Server.Instance.PlayerInfos.Count == 6);
                using var other = new Player("Bob", matches, port);
                other.Send("click OnlineMatchButton");
                RunUntil(() => Server.Instance.ClientInfos.Count == 2 && DerbyLobbyGameMode.Instance.HumanPlayers.Count == 2);
                game.Run(1);

                // Still six players, but only four bots: the second human took a bot's place
                // instead of adding a seventh player.
                Assert.Equal(6, Server.Instance.PlayerInfos.Count);
                Assert.Equal((6, 4), (DerbyLobbyGameMode.Instance.Players.Count, DerbyLobbyGameMode.Instance.BotPlayers.Count));
            });
        }

        [Fact]
        public void FriendJoinsByCodePlaysTheRoundAndBothReturnToTheLobbyForTheNextLevel()
        {
            var (matches, port) = Setting();
            using var host = new Player("Alice", matches, port);
            host.Send("click HostFriendMatchButton", "click Parking Lot (Day)");
            // The host program prints the lobby code as four groups of four digits.
            string code = host.WaitFor(@"\d{4}-\d{4}-\d{4}-\d{4}").Value;
            using var friend = new Player("Bob", matches, port);
            friend.Send("click JoinFriendMatchButton", "type NetworkIdInputField " + code, "click JoinButton");
            // The friend sees itself as "You", while the host sees Bob as "Player".
            friend.WaitFor(@"Alice\s+Host\s+Bob\s+You");
            host.WaitFor(@"Alice\s+Host\s+Bob\s+Player");
            host.Send("click YesButton", "wait 1", "click StartButton");
            // The pattern needs the order start, end, then a score row for Alice before Bob.
            friend.WaitFor(@"Round started[\s\S]*Round ended[\s\S]*Alice\s+\d+\s+\d+\s+\d+[\s\S]*Bob");
            friend.WaitFor(@"Returning to lobby[\s\S]*== MessageBox ==\s+Lobby");
            // Both sides return to the lobby on MainMenu, and the host starts again from there.
            host.WaitFor(@"Round ended[\s\S]*DerbyLobbyGameMode on MainMenu");
            host.Send("click YesButton", "wait 1", "click StartButton");
            // The second start loads the next level, ParkingLot1-Night.
            host.WaitFor("DeathmatchGameMode on ParkingLot1-Night");
            // WaitFor searches the whole output, so "Round ended" followed by "Round started"
            // needs a second round after the first one ended.
            friend.WaitFor(@"Round ended[\s\S]*Round started");
        }

        [Fact]
        public void QuickMatchHostsAPublicLobbyWhenNoneIsListedAndTheNextPlayerJoinsIt()
        {
            PlayHere((matches, port) =>
            {
                // No using here: the host is disposed by hand partway through to cause the
                // disconnect.
                var host = new Player("Alice", matches, port);
                host.Send("click OnlineMatchButton");
                host.WaitFor("DerbyLobbyGameMode on MainMenu");
                game.Click("OnlineMatchButton");
                RunUntil(() => DerbyGameState.Instance != null && DerbyGameState.Instance.HasRoundStarted);
                // This process joined Alice's lobby instead of hosting, so it runs no server.
                Assert.Null(Server.Instance);
                // The bots ram cars on Alice's host: the damage reaches this client.
                RunUntil(() => UnityEngine.Object.FindObjectsOfType<DerbyCar>().Any(car => car.Health < car.MaxHealth), 30);
                // Disposing quits Alice's program, which this client must see as the host
                // disconnecting.
                host.Dispose();
                RunUntil(() => (game.ActiveMenu as AlvoLor.UI.Menus.MessageBox)?.Text == "The host disconnected.");
                game.Click("OK");
            });
        }

        [Fact]
        public void JoiningByACodeThatNoLobbyHasShowsABox()
        {
            game.Show<MainMenu>();
            game.Click("JoinFriendMatchButton");
            // The code matches no lobby in the store, so the join fails with a box.
            game.Type("NetworkIdInputField", "1234-5678-9012-3456");
            game.Click("JoinButton");
            game.Run(0.5f);
            Assert.Contains("Unable to find lobby.", ((AlvoLor.UI.Menus.MessageBox) game.ActiveMenu).Text);
            game.Show<MainMenu>();
        }
    }
}
