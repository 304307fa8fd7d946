using AlvoLor.Core;
using AlvoLor.Gameplay.GameType;
using AlvoLor.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using SceneManager = AlvoLor.World.SceneManager;

namespace AlvoLor.Networking
{
    /// <summary>Starts and stops the host or client; its Time is the one clock of server and clients.</summary>
    public class NetplayManager : Manager<NetplayManager>
    {
        public static float Time => UnityEngine.Time.time;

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

        /// <summary>Server and its local client in this process; the level loads next, then the game mode starts and the player joins.</summary>
        public static void StartHost(ServerSettings settings)
        {
            Shutdown(DisconnectReason.None);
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

        public static void StartClient(MatchInfo matchInfo)
        {
            SetMatchInfo(matchInfo);
            throw new System.NotImplementedException("online play");
        }

        public static void Disconnect()
        {
            DisconnectImmediate();
        }

        /// <summary>Ends the session (the game state saves what it must), then loads the main menu.</summary>
        public static void DisconnectImmediate()
        {
            if (!Shutdown(DisconnectReason.None))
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
            client?.Stop(reason);
            NetworkClient.ShutdownAll();
            NetworkServer.Shutdown();
            server?.Stop();
            SetMatchInfo(null);
            return true;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Server server = Server.Instance;
            if (server == null || scene.name != server.Settings.Scene)
            {
                return;
            }
            MenuManager.DeactivateMenus();
            server.LoadGameMode();
            Client.Instance.OnSceneLoaded();
        }

        private static void SetMatchInfo(MatchInfo matchInfo)
        {
            NetworkManager.singleton.matchInfo = matchInfo;
        }
    }
}
