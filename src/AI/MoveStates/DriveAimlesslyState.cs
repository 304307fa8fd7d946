/*
 * Move state that drives forward at a desired speed while avoiding static and moving obstacles on
 * the Default and Vehicles layers. It hands off to a short back-away move when the car gets stuck.
 */
using UnityEngine;
using Derby.AI.GoalStates;

namespace Derby.AI.MoveStates {
    public class DriveAimlesslyState : DerbyAiState {
        public float DesiredSpeedKmh;

        public DriveAimlesslyState(float desiredSpeedKmh) {
            DesiredSpeedKmh = desiredSpeedKmh;
        }

        public override void Enter() {
            base.Enter();

            var obstacleAvoider = Owner.ObstacleAvoider;
            obstacleAvoider.AvoidStaticObjectsOnly = false;
            obstacleAvoider.ObstacleLayerMask = LayerMask.GetMask("Default", "Vehicles");
        }

        public override void Update() {
            base.Update();

            var obstacleAvoider = Owner.ObstacleAvoider;
            obstacleAvoider.Update(1f, true);
            
            if (!obstacleAvoider.ShouldBrake) {
                // Throttle is set only when the avoider does not ask to brake; a desired speed of
                // 0 passes false as the second argument.
                Owner.MoveTowardsSpeed(DesiredSpeedKmh, DesiredSpeedKmh > 0, 5f);
            }
            
            Owner.SetNitroEnabled(false);

            if (Owner.IsStuck) {
                Owner.MoveStateMachine.ChangeState(new DistanceState(false, 10, 3));
                return;
            }
        }
    }
}
