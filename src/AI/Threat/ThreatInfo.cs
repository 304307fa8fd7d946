using AlvoLor.Networking;

namespace Derby.AI.Threat {
    /// <summary>
    /// Contains information about the threat level the AI has in respect to another player
    /// </summary>
    public class ThreatInfo {
        /// <summary>
        /// Player this threat value belongs to; fixed at construction.
        /// </summary>
        public PlayerState Target { get; private set; }

        /// <summary>
        /// Higher values make this player the more likely target; reset to 0 while the player has
        /// no live car.
        /// </summary>
        public int Threat;

        public ThreatInfo(PlayerState target) {
            Target = target;
        }
    }
}
