/*
 * Move state that holds the car in place by zeroing throttle, steering and nitro on every update.
 */
using UnityEngine;

namespace Derby.AI.MoveStates {
    public class StandStillState : GoalStates.DerbyAiState {
        public StandStillState() {
        }

        public override void Update() {
            Owner.SetAcceleration(0f);
            Owner.SetSteerAngle(0f);
            Owner.SetNitroEnabled(false);
        }
    }
}
