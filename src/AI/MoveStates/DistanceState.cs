/*
 * Move state that drives straight or steers away from the target until it has covered a set
 * distance or a time limit runs out, then returns the move machine to its previous state. Entry
 * picks the driving direction once and points the obstacle avoider at static objects on every
 * layer.
 */
using UnityEngine;
using AlvoLor.Tools;

namespace Derby.AI.MoveStates {
    public class DistanceState : GoalStates.DerbyAiState {
        /// <summary>
        /// Set to +1 or -1 in Enter; a caller may overwrite it after the state has been entered.
        /// </summary>
        public float AccelerationSign { get; set; }

        public float DesiredDistance;

        public bool SteerAwayFromTarget;

        /// <summary>
        /// When true, progress is the current distance to the target rather than the distance from
        /// the starting point.
        /// </summary>
        public bool DistanceFromTarget;

        private Vector3 startingPosition;

        public float MaxDistancingTime;

        private float startTime;
        
        public DistanceState(bool distanceFromTarget, float desiredDistance, float maxDistancingTime)
            : this(desiredDistance, maxDistancingTime) {
            DistanceFromTarget = distanceFromTarget;
        }

        public DistanceState(float desiredDistance, float maxDistancingTime) {
            DesiredDistance = desiredDistance;
            MaxDistancingTime = maxDistancingTime;
        }

        public override void Enter() {
            ConfigureAccelerationSign();

            startingPosition = Owner.Car.Transform.position;
            startTime = Time.time;

            var obstacleAvoider = Owner.ObstacleAvoider;
            obstacleAvoider.AvoidStaticObjectsOnly = true;
            obstacleAvoider.ObstacleLayerMask = -1;
        }

        public override void Update() {
            // The time limit is checked first, so a car that cannot move still leaves the state
            // after MaxDistancingTime seconds.
            if (Time.time - startTime > MaxDistancingTime) {
                Finish();
                return;
            }

            float distancedSoFar = DistanceFromTarget
                ? Owner.TrackingInfo.DistanceToTarget
                : Vector3.Distance(Owner.Car.Transform.position, startingPosition);

            if (distancedSoFar > DesiredDistance) {
                Finish();
                return;
            }

            var obstacleAvoider = Owner.ObstacleAvoider;
            // The avoider runs first; own steering applies only when it is not steering around
            // something, and throttle only when it does not ask to brake.
            obstacleAvoider.Update(AccelerationSign, true);

            if (!obstacleAvoider.IsAvoidingObstacle) {
                if (SteerAwayFromTarget) {
                    Owner.SteerTowardsTarget(true);
                }
                else {
                    Owner.SetSteerAngle(0f);
                }
            }

            if (!obstacleAvoider.ShouldBrake) {
                Owner.SetAcceleration(AccelerationSign);
                Owner.SetNitroEnabled(false);
            }
        }

        private void ConfigureAccelerationSign() {
            if (DistanceFromTarget) {
                // If IsTargetInFront(90f) holds the car reverses, otherwise it drives forward.
                AccelerationSign = Owner.IsTargetInFront(90f) ? -1 : 1;
                return;
            }

            float moveForce = Owner.ControllerInput.MoveY.Value;
            
            // Input with a magnitude of 0.001 or less counts as standing still.
            if (Mathf.Abs(moveForce) > 0.001f) {
                // Driving -> keep driving
                AccelerationSign = Mathf.Sign(-moveForce);
                return;
            }

            // Standing still -> Check whether there is an obstacle in front or behind. If so, we drive away.
            RaycastHit hit;
            // Only a 5-unit forward check is made; with nothing ahead the car drives forward.
            if (Owner.IsObjectInWay(Owner.Car.Transform.forward, 5f, false, out hit)) {
                // Drive backwards
                AccelerationSign = -1;
                return;
            }

            // Drive forward
            AccelerationSign = 1;
        }

        private void Finish() {
            Owner.MoveStateMachine.ChangeToPreviousState();
        }
    }
}
