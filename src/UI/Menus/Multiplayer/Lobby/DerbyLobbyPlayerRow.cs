/*
 * Lobby row that adds a rank badge and a player-type icon and label to the base row. SetPlayer
 * moves the level-change subscription from the old player to the new one before the base class
 * applies the player, and OnDestroy drops the subscription. Any level change redraws the row. The
 * type is decided in order: bot, then host, then the local player shown as "You" and everyone else
 * as "Player".
 */
using UnityEngine;
using UnityEngine.UI;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby.UI.Components;
using Derby.Gameplay.GameModes.Derby;
using Derby.Progression;
using Derby.UI.Components;

namespace Derby.UI.Menus.Multiplayer.Lobby
{
    public class DerbyLobbyPlayerRow : LobbyPlayerRow
    {
        public Text PlayerTypeText;
        public RankBadgeDisplay RankBadgeDisplay;
        public Image PlayerTypeImage;
        public Sprite HumanPlayerIcon;
        public Sprite BotPlayerIcon;
        public Sprite HostPlayerIcon;

        public DerbyPlayerState DerbyPlayer { get; private set; }

        public override void SetPlayer(PlayerState newPlayer)
        {
            if (this.DerbyPlayer != null)
            {
                this.DerbyPlayer.OnLevelChanged -= this.OnPlayerLevelChanged;
            }
            // Every row player must be a DerbyPlayerState; the cast throws otherwise.
            this.DerbyPlayer = (DerbyPlayerState) newPlayer;
            this.DerbyPlayer.OnLevelChanged += this.OnPlayerLevelChanged;

            base.SetPlayer(newPlayer);
        }

        protected virtual void OnDestroy()
        {
            if (this.DerbyPlayer != null)
            {
                this.DerbyPlayer.OnLevelChanged -= this.OnPlayerLevelChanged;
            }
        }

        private void OnPlayerLevelChanged(int level)
        {
            this.UpdateUi();
        }

        protected override void UpdateUi()
        {
            base.UpdateUi();

            // player level and rank
            Rank rank = DerbyPlayerProfileManager.GetRank(this.DerbyPlayer.Level);
            this.RankBadgeDisplay.Rank = rank;

            // player type
            if (this.DerbyPlayer.IsBot)
            {
                this.PlayerTypeImage.sprite = this.BotPlayerIcon;
                this.PlayerTypeText.text = "Bot";
            }
            else if (this.DerbyPlayer.IsHost)
            {
                this.PlayerTypeImage.sprite = this.HostPlayerIcon;
                this.PlayerTypeText.text = "Host";
            }
            else
            {
                this.PlayerTypeImage.sprite = this.HumanPlayerIcon;
                this.PlayerTypeText.text = this.DerbyPlayer.isLocalPlayer ? "You" : "Player";
            }
        }
    }
}
