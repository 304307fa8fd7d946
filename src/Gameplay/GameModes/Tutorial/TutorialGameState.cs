/*
 * Client state for the tutorial. It holds a synced flag that switches the local contact timer on
 * and off. The hook applies changes to the current timer, and the SetContactTimer override applies
 * the flag to any timer assigned later. While disabled, a newly assigned timer is also reset to 0.
 */
using Derby.Gameplay.GameModes.Destruction;
using Derby.Gameplay.GameModes.Deathmatch;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Damage;
using UnityEngine;
using UnityEngine.Networking;

namespace Derby.Gameplay.GameModes.Tutorial {
    public class TutorialGameState : DeathmatchGameState {
        public new static TutorialGameState Instance { get; private set; }
        public bool AreContactTimersEnabled { get { return areContactTimersEnabled; } set { NetworkareContactTimersEnabled = value; } }

        [SyncVar(hook = "SetContactTimersEnabled")] private bool areContactTimersEnabled;
        /// <summary>
        /// SetSyncVarHooked calls SetContactTimersEnabled when the value changes. Clients run the
        /// same hook when the synced value arrives.
        /// </summary>
        public bool NetworkareContactTimersEnabled { get { return areContactTimersEnabled; } set { SetSyncVarHooked(value, ref areContactTimersEnabled, 128u, SetContactTimersEnabled); } }

        protected override void Awake() {
            base.Awake();
            Instance = this;
        }

        private void SetContactTimersEnabled(bool areEnabled) {
            // The hook writes the field itself, because on clients the hook runs instead of a
            // plain assignment.
            areContactTimersEnabled = areEnabled;
            if(ContactTimer != null) {
                ContactTimer.Enabled = areEnabled;
            }
        }

        protected override void SetContactTimer(ContactTimer timer) {
            base.SetContactTimer(timer);
            timer.Enabled = areContactTimersEnabled;
            if(!areContactTimersEnabled) {
                // A timer assigned while timers are off is reset with 0 as well as disabled.
                timer.Reset(0f);
            }
        }

    }
}
