/*
 * Shows one player's name as rich text. LobbyMenu instantiates a row for each PlayerState and
 * calls SetPlayer.
 */
using AlvoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.Networking.Lobby.UI.Components
{
    /// <summary>
    /// One player's row in the lobby.
    /// </summary>
    public class LobbyPlayerRow : MonoBehaviour
    {
        public Text NameText;

        public PlayerState Player { get; private set; }

        public virtual void SetPlayer(PlayerState newPlayer)
        {
            Player = newPlayer;
            UpdateUi();
        }

        protected virtual void UpdateUi()
        {
            // Needs SetPlayer to have supplied a player, and here only SetPlayer calls it.
            NameText.text = Player.Name.ToRichText();
        }
    }
}
