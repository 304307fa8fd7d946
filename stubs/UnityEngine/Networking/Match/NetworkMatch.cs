// Stand-in for the Unity engine (UnityEngine.Networking.Match): the matchmaker, kept in a local file every process shares.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    /// <summary>
    /// Matches live in one tab-separated file (id, name, size, max, listed, password, address, port, owner pid), so
    /// two processes on this machine see each other's matches. Ids have 16 decimal digits. Callbacks run next frame.
    /// </summary>
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);

        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        /// <summary>The shared store: setting DERBY_MATCHES, by default a file in the temp folder.</summary>
        public static string storePath = Environment.GetEnvironmentVariable("DERBY_MATCHES") ?? Path.Combine(Path.GetTempPath(), "derby-matches.txt");

        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// Unlike Unity, whose matchmaker answers with a relay server's address, the MatchInfo here
        /// carries this process's own NetworkManager address and port, and the client addresses,
        /// Elo score and request domain are ignored.
        /// </summary>
        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword,
            string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain,
            DataResponseDelegate<MatchInfo> callback)
        {
            int port = NetworkManager.singleton.networkPort;
            string address = NetworkManager.singleton.networkAddress;
            NetworkID id = NetworkID.Invalid;
            Edit(list =>
            {
                do id = (NetworkID) (ulong) random.NextInt64(1000000000000000L, 10000000000000000L);
                while (list.Any(e => e[0] == Id(id)));
                list.Add(new[] { Id(id), Clean(matchName), "1", matchSize.ToString(), matchAdvertise ? "1" : "0",
                    Clean(matchPassword), address, port.ToString(), Environment.ProcessId.ToString() });
            });
            Reply(() => callback?.Invoke(true, null, new MatchInfo { networkId = id, address = address, port = port }));
        }

        /// <summary>
        /// The Elo target and request domain are ignored here, while Unity's service uses them to
        /// rank and scope results.
        /// </summary>
        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter,
            bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain,
            DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            List<MatchInfoSnapshot> result = Edit(null)
                .Where(e => e[4] == "1" && (!filterOutPrivateMatchesFromResults || e[5].Length == 0))
                .Where(e => string.IsNullOrEmpty(matchNameFilter) || e[1].Contains(matchNameFilter))
                .Skip(Math.Max(0, startPageNumber) * resultPageSize).Take(resultPageSize)
                .Select(e => new MatchInfoSnapshot
                {
                    networkId = (NetworkID) ulong.Parse(e[0]), name = e[1],
                    currentSize = int.Parse(e[2]), maxSize = int.Parse(e[3])
                }).ToList();
            Reply(() => callback?.Invoke(true, null, result));
        }

        /// <summary>
        /// The answer holds the host's own address and port rather than a relay's, and the client
        /// addresses, Elo score and domain are ignored.
        /// </summary>
        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            string error = null;
            MatchInfo info = null;
            Edit(list =>
            {
                string[] e = list.FirstOrDefault(x => x[0] == Id(netId));
                if (e == null) error = "Match not found";
                else if (e[5] != Clean(matchPassword)) error = "Wrong password";
                else if (int.Parse(e[2]) >= int.Parse(e[3])) error = "Match is full";
                else
                {
                    e[2] = (int.Parse(e[2]) + 1).ToString();
                    info = new MatchInfo { networkId = netId, address = e[6], port = int.Parse(e[7]) };
                }
            });
            Reply(() => callback?.Invoke(error == null, error, info));
        }

        public void DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback)
        {
            bool found = false;
            Edit(list => found = list.RemoveAll(e => e[0] == Id(netId)) > 0);
            Reply(() => callback?.Invoke(found, found ? null : "Match not found"));
        }

        private static string Id(NetworkID id) => ((ulong) id).ToString();

        private static string Clean(string s) => (s ?? string.Empty).Replace('\t', ' ').Replace('\n', ' ');

        /// <summary>
        /// Answers arrive on a later frame through NetworkUpdater, not after a web request to
        /// Unity's matchmaking service.
        /// </summary>
        private static void Reply(Action action) => NetworkUpdater.Post(action);

        /// <summary>Reads the store under an exclusive lock, drops matches whose process ended, lets change edit, writes back.</summary>
        private static List<string[]> Edit(Action<List<string[]>> change)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (FileStream fs = new FileStream(storePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        List<string[]> list = new StreamReader(fs).ReadToEnd()
                            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                            .Select(l => l.Split('\t')).Where(e => e.Length == 9 && IsAlive(e[8])).ToList();
                        change?.Invoke(list);
                        fs.SetLength(0);
                        StreamWriter w = new StreamWriter(fs);
                        foreach (string[] e in list) w.Write(string.Join("\t", e) + "\n");
                        w.Flush();
                        return list;
                    }
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(20);
                }
            }
        }

        private static bool IsAlive(string pid)
        {
            try
            {
                return !Process.GetProcessById(int.Parse(pid)).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
