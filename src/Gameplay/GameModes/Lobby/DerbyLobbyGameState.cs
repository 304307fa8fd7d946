/*
 * Opens the derby lobby menu for this lobby. When the application is paused, it drops the network
 * connection at once.
 */
using Derby.UI.Menus.Multiplayer.Lobby;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby.UI;
using AlvoLor.UI;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Lobby {
    public class DerbyLobbyGameState : LobbyGameState {
        protected override LobbyMenu ActivateLobbyMenu() {
            return MenuManager.ActivateMenu<DerbyLobbyMenu>();
        }

        /// <summary>
        /// Unity calls this on pause and resume. Only the pause side disconnects.
        /// </summary>
        protected virtual void OnApplicationPause(bool isPaused) {
            if(isPaused) {
                NetplayManager.DisconnectImmediate();
            }
        }
    }
}
