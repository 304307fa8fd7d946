/*
 * Ranks every player at position 0 and shows the deathmatch result menu as this mode's score
 * screen.
 */
using Derby.Gameplay.GameModes.Deathmatch.Menus;
using Derby.Gameplay.GameModes.Derby;
using Derby.UI.Menus;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.UI;
using AlvoLor.Utility.Attributes;

namespace Derby.Gameplay.GameModes.Development {
    public class DevelopmentGameState : DerbyGameState {
        #region Game mode specific

        public override int GetRankingPosition(DerbyPlayerState player) {
            return 0;
        }

        public override ScoreMenu GetScoreMenuPrefab() {
            return MenuManager.GetMenuPrefab<DeathmatchResultMenu>();
        }

        #endregion
    }
}
