/*
 * Carries one float, the next contact-timer expiry time, across the network, written and read back
 * as a single value.
 */
using UnityEngine.Networking;

namespace Derby.Gameplay.GameModes.Destruction {
    public class ContactTimerSyncMessage : MessageBase {
        public float NextExpireTime;

        public override void Serialize(NetworkWriter writer) {
            writer.Write(NextExpireTime);
        }

        public override void Deserialize(NetworkReader reader) {
            NextExpireTime = reader.ReadSingle();
        }
    }
}
