using Derby.Actors.Cars.Derby;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Damage;
using UnityEngine;
using UnityEngine.Networking;

namespace Derby.Gameplay.GameModes.Destruction {
    /// <summary>
    /// Client-side counterpart of DestructionGameMode. It keeps the local player's ContactTimer and
    /// overwrites its ExpireTime from server sync messages. It holds the synced maximum contact
    /// time and turns kills and damage into HUD notifications and hit ratings. SetContactTimer is
    /// the single assignment point for the timer, and subclasses override it to adjust each timer
    /// that gets assigned.
    /// </summary>
    public abstract class DestructionGameState : DerbyGameState {
        private const short ContactTimerSyncMsgType = 2000;

        public new static DestructionGameState Instance { get; private set; }
        public ContactTimer ContactTimer { get { return contactTimer; } set { SetContactTimer(value); } }
        /// <summary>
        /// Setting this goes through NetworkmaxContactTime, so a server-side change is replicated.
        /// The server mode sets it in Awake and on every convar change.
        /// </summary>
        public float MaxContactTime { get { return maxContactTime; } set { NetworkmaxContactTime = value; } }

        [SyncVar] private float maxContactTime;
        /// <summary>
        /// Routes writes through SetSyncVar with this field's dirty bit, so the change is marked
        /// for sending to clients.
        /// </summary>
        public float NetworkmaxContactTime { get { return maxContactTime; } set { SetSyncVar(value, ref maxContactTime, 64u); } }

        private ContactTimer contactTimer;

        /// <summary>
        /// Kept in ascending RequiredDamage order, because GetHitRating scans from the end and
        /// returns the first threshold met.
        /// </summary>
        private readonly HitRating[] hitRatingsByDamage = {
            new HitRating(8, 1, "Nudge"),
            new HitRating(15, 2, "Smash"),
            new HitRating(20, 3, "Power smash!"),
            new HitRating(25, 4, "Ultra smash!"),
        };
        /// <summary>
        /// Its threshold is int.MaxValue, so GetHitRating never returns it. It is shown only when
        /// the local player causes a wreck.
        /// </summary>
        private readonly HitRating wreckedHitRating = new HitRating(int.MaxValue, 5, "WRECKED!");

        protected override void Awake() {
            base.Awake();
            Instance = this;
        }

        protected override void OnPlayerStateAdded(PlayerState playerState) {
            base.OnPlayerStateAdded(playerState);
            if(playerState.isLocalPlayer) {
                // A timer that already exists, for example one made by OnContactTimerReceived, is
                // kept and only rebound to the player. This preserves its synced ExpireTime.
                if(ContactTimer == null) {
                    SetContactTimer(new ContactTimer(playerState, MaxContactTime));
                } else {
                    ContactTimer.Player = playerState;
                }
            }
        }

        protected override void RegisterMessageHandlers(NetworkClient client) {
            base.RegisterMessageHandlers(client);
            // Uses the same id as DestructionGameMode's sender.
            Client.RegisterMessageHandler(ContactTimerSyncMsgType, OnContactTimerReceived);
        }

        protected override void UnregisterMessageHandlers(NetworkClient client) {
            base.UnregisterMessageHandlers(client);
            Client.UnregisterMessageHandler(ContactTimerSyncMsgType);
        }

        protected override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags flags = DeathFlags.None) {
            base.OnPlayerKilled(receiver, instigator, flags);
            // The server sets this flag in ModifyDeathFlags for self kills while the contact timer
            // has expired.
            bool wasWreckedByContactTimer = (flags & DeathFlags.ContactTimer) == DeathFlags.ContactTimer;
            if(receiver.isLocalPlayer) {
                // The local player's own death swaps the derby HUD for the full-screen
                // notification HUD. Other players' deaths go to the derby HUD feed instead.
                DerbyHudPart.gameObject.SetActive(false);
                NotificationHud.gameObject.SetActive(true);
                if(wasWreckedByContactTimer) {
                    NotificationHud.ShowContactTimerExpiredNotification();
                } else {
                    NotificationHud.ShowWreckedNotification();
                }
            } else {
                if(wasWreckedByContactTimer) {
                    DerbyHudPart.ShowContactTimerExpiredNotification(receiver);
                } else {
                    DerbyHudPart.ShowWreckedNotification(receiver, instigator);
                }
            }
            // Show hit for local player that destroyed this car
            if(instigator != null && instigator.isLocalPlayer) {
                DerbyHudPart.ShowHitRating(wreckedHitRating);
            }
        }

        private void CreateContactTimer() {
            if(ContactTimer != null && ContactTimer.Player != null) {
                return;
            }
            ContactTimer = new ContactTimer(LocalPlayerState, MaxContactTime);
        }

        private void OnContactTimerReceived(NetworkMessage networkMessage) {
            if(ContactTimer == null) {
                // A sync message can arrive before any timer exists, so one is created here
                // through SetContactTimer, letting subclass overrides apply.
                SetContactTimer(new ContactTimer(LocalPlayerState, MaxContactTime));
            }
            var message = networkMessage.ReadMessage<ContactTimerSyncMessage>();
            // The server's expiry time replaces whatever the local timer held.
            contactTimer.ExpireTime = message.NextExpireTime;
        }

        protected virtual void SetContactTimer(ContactTimer timer) {
            contactTimer = timer;
        }

        public override void OnLocalPlayerDamagedOpponent(DerbyCar derbyCar, DerbyCar receiver, DamageEvent damageEvent) {
            base.OnLocalPlayerDamagedOpponent(derbyCar, receiver, damageEvent);

            // Don't show hit if there was a recent collision
            if(HasRecentVehicleCollision(derbyCar, receiver)) {
                return;
            }

            // Don't show hit if receiver was destroyed or is in the process of being destroyed.
            bool wasReceiverDestroyed = damageEvent.IsSimulation ? receiver.Health - damageEvent.Damage <= 0f : !receiver.IsAlive;
            if(wasReceiverDestroyed) {
                return;
            }
            HitRating hitRating = GetHitRating(damageEvent.Damage);
            if(hitRating != null) {
                DerbyHudPart.ShowHitRating(hitRating);
            }
        }

        private HitRating GetHitRating(int damage) {
            // Returns the highest rating reached. For example, 17 damage passes 15 but not 20, so
            // it gives "Smash" with 2 stars. Damage below 8 returns null, and no hit is shown.
            for(int i = hitRatingsByDamage.Length - 1; i >= 0; i--) {
                HitRating hitRating = hitRatingsByDamage[i];
                if(damage >= hitRating.RequiredDamage) {
                    return hitRating;
                }
            }
            return null;
        }
    }
}
