using AlvoLor.Core;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Messages;
using AlvoLor.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using SceneManager = AlvoLor.World.SceneManager;

namespace AlvoLor.Networking
{
    /// <summary>
    /// Starts and stops the host or client; its Time is the one clock of server and clients.
    /// </summary>
    public class NetplayManager : Manager<NetplayManager>
    {
        /// <summary>
        /// The server's clock minus this process's (0 on a host); remote clients follow the
        /// server's time messages.
        /// </summary>
        private static float clockOffset;

        public static float Time => UnityEngine.Time.time + clockOffset;

        protected override void AwakeManager()
        {
            base.AwakeManager();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// A server with remote clients tells them its clock every frame.
        /// </summary>
        private void Update()
        {
            if (Server.Instance == null)
            {
                return;
            }
            foreach (NetworkConnection conn in NetworkServer.connections)
            {
                if (conn.connectionId != 0)
                {
                    conn.Send(NetplayMsgType.Time, new TimeMessage { Time = Time });
                }
            }
        }

        /// <summary>
        /// Server and its local client in this process; the level loads next, then the game mode
        /// starts and the player joins.
        /// </summary>
        public static void StartHost(ServerSettings settings)
        {
            Shutdown(DisconnectReason.None);
            clockOffset = 0f;
            SetMatchInfo(settings.MatchInfo);
            NetworkServer.Listen(NetworkManager.singleton.networkPort);
            Server.Instance = new Server { Settings = settings };
            Server.Instance.Start();
            Client.Instance = new Client
            {
                NetworkClient = ClientScene.ConnectLocalServer(),
                ServerInfo = new ServerInfo { IsPrivate = settings.IsPrivate, MaxPlayers = settings.MaxPlayers }
            };
            UnityEngine.SceneManagement.SceneManager.LoadScene(settings.Scene);
        }

        /// <summary>
        /// Connects to the match's host; the host's settings message then loads its scene here.
        /// </summary>
        public static void StartClient(MatchInfo matchInfo)
        {
            Shutdown(DisconnectReason.None);
            SetMatchInfo(matchInfo);
            var networkClient = new NetworkClient();
            Client.Instance = new Client { NetworkClient = networkClient };
            Client.Instance.RegisterHandlers();
            networkClient.Connect(matchInfo);
        }

        /// <summary>
        /// Ends the session (the game state saves what it must), then loads the main menu.
        /// </summary>
        public static void Disconnect()
        {
            Leave(DisconnectReason.None);
        }

        /// <summary>
        /// Ends the session as pausing the app during gameplay does: the main menu tells why.
        /// </summary>
        public static void DisconnectImmediate()
        {
            Leave(DisconnectReason.PausedDuringGameplay);
        }

        /// <summary>
        /// The remote client lost its server: the host left (or could not be reached).
        /// </summary>
        internal static void OnServerLost()
        {
            Leave(DisconnectReason.Host);
        }

        internal static void SetClock(float serverTime)
        {
            clockOffset = serverTime - UnityEngine.Time.time;
        }

        private static void Leave(DisconnectReason reason)
        {
            if (!Shutdown(reason))
            {
                return;
            }
            MenuManager.DeactivateMenus();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Manager<SceneManager>.Instance.MainMenuScene.FileName);
        }

        private static bool Shutdown(DisconnectReason reason)
        {
            Server server = Server.Instance;
            Client client = Client.Instance;
            if (server == null && client == null)
            {
                return false;
            }
            if (GameState.Instance != null)
            {
                GameState.Instance.StopMatch(reason);
            }
            Server.Instance = null;
            Client.Instance = null;
            if (client != null)
            {
                client.Stop(reason);
            }
            NetworkClient.ShutdownAll();
            NetworkServer.Shutdown();
            if (server != null)
            {
                server.Stop();
            }
            MatchInfo match = NetworkManager.singleton.matchInfo;
            if (server != null && match != null && NetworkManager.singleton.matchMaker != null)
            {
                NetworkManager.singleton.matchMaker.DestroyMatch(match.networkId, 0, null);
            }
            SetMatchInfo(null);
            clockOffset = 0f;
            return true;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Server server = Server.Instance;
            Client client = Client.Instance;
            if (server != null && scene.name == server.Settings.Scene)
            {
                MenuManager.DeactivateMenus();
                server.LoadGameMode();
                client.OnSceneLoaded();
            }
            else if (server == null && client != null && scene.name == client.PendingScene)
            {
                MenuManager.DeactivateMenus();
                client.PendingScene = null;
                client.OnSceneLoaded();
            }
        }

        private static void SetMatchInfo(MatchInfo matchInfo)
        {
            NetworkManager.singleton.matchInfo = matchInfo;
        }
    }
}
