/*
 * Shows one player's details on a death screen: rich-text name, color, position out of the current
 * player count, the health of that player's pawn and a rank badge derived from level. SetPlayer
 * stores the player and position and refreshes the display; UpdateUi can also be run from the
 * editor context menu.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Progression;
using Derby.UI.Components;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
    public class DeathCamMenu : Menu
    {
        public Text WreckedByText;
        public Text NameText;
        public Text PositionText;
        public Text HealthText;
        public Text RankText;
        public RankBadgeDisplay RankBadgeDisplay;

        public Image IconImage;

        public DerbyPlayerState Player { get; private set; }
        public int Position { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Set in Awake so the screen has no back button and hides the menu beneath it.
            DisableBackButton = true;
            HidePreviousMenu = true;
        }

        [ContextMenu("Update UI")]
        protected virtual void UpdateUi()
        {
            // With no player assigned, the texts keep whatever they showed before.
            if (Player == null)
                return;

            string name = Player.Name.ToRichText();
            WreckedByText.text = name;
            NameText.text = name;

            IconImage.color = Player.Color;

            // A position of 0 or less hides the position text; the "position/count" string is
            // still written, for example "2/8".
            PositionText.gameObject.SetActive(Position > 0);
            int playerCount = DerbyGameState.Instance.Players.Count;
            PositionText.text = string.Format("{0}/{1}", Position, playerCount);

            var controlledPawn = Player.Controller.Pawn;
            // Shows "0" when the player's controller no longer has a pawn.
            HealthText.text = controlledPawn != null ? controlledPawn.Health.ToString() : "0";

            int level = Player.Level;
            // The badge shows the rank for the player's level, not a stored rank.
            RankBadgeDisplay.Rank = DerbyPlayerProfileManager.GetRank(level);
        }

        public void SetPlayer(DerbyPlayerState player, int position)
        {
            Player = player;
            Position = position;

            UpdateUi();
        }
    }
}
