/*
 * Skips the pre-round countdown by making it zero seconds.
 */
using Derby.Gameplay.GameModes.Derby;

namespace Derby.Gameplay.GameModes.Development {
    public class DevelopmentGameMode : DerbyGameMode {
        protected override float GetCountdownDuration() {
            return 0f;
        }
    }
}
