/*
 * Goal state that drives aimlessly at a preferred speed for a fixed time, then returns the goal
 * machine to the state that was active before it.
 */
using UnityEngine;
using Derby.AI.MoveStates;

namespace Derby.AI.GoalStates {
    public class FleeState : DerbyAiState {
        private float fleeStartTime;

        public FleeState(float maxFleeTime, float preferredSpeedKmh = 75f) {
            MaxFleeTime = maxFleeTime;
            PreferredSpeedKmh = preferredSpeedKmh;
        }

        public float MaxFleeTime { get; private set; }
        public float PreferredSpeedKmh { get; private set; }

        public override void Enter() {
            base.Enter();

            Owner.MoveStateMachine.ChangeState(new DriveAimlesslyState(PreferredSpeedKmh));
            // The start time is taken on entry, so the timer counts from when the flee begins, not
            // from when the state was built.
            fleeStartTime = Time.time;
        }

        public override void Update() {
            base.Update();

            if (Time.time - fleeStartTime < MaxFleeTime) {
                return;
            }

            Owner.GoalStateMachine.ChangeToPreviousState();
        }
    }
}
