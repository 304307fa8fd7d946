using UnityEngine;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;

namespace Derby.AI.MoveStates {
    /// <summary>
    /// Move state that drives at the target, reversing onto it when it is close and behind a slow
    /// car.
    /// </summary>
    public class SeekState : GoalStates.DerbyAiState {
        public SeekState() {
        }

        public override void Update() {
            if (Owner.Target == null) {
                Owner.MoveStateMachine.ChangeState(new StandStillState());
                return;
            }

            UpdateSeek();
        }

        private void UpdateSeek() {
            float maxSteerAngle = Owner.Car.MaxSteerAngle;
            float absAngleToTarget = Owner.TrackingInfo.AbsAngleToTarget;

            // If driving backwards, this will be the absolute angle to the target from the front of the car
            float reverseAbsAngleToTarget = 180f - absAngleToTarget;

            // Reverse only when the target is behind, the car is slower than 5 km/h forward, and
            // closer than 10 units.
            bool reverseSeek =
                absAngleToTarget > 90f &&
                Owner.Car.SignedSpeedKmh < 5f &&
                Owner.TrackingInfo.DistanceToTarget < 10f;

            // The target lies inside the steering cone, either ahead or behind when reversing, so
            // a full-throttle approach can hit it.
            if (absAngleToTarget < maxSteerAngle ||
                (reverseAbsAngleToTarget < maxSteerAngle) && reverseSeek) {
                UpdateNoOvershoot(reverseSeek);
            }
            else {
                UpdateOvershoot(reverseSeek, reverseAbsAngleToTarget);
            }
        }

        private void UpdateNoOvershoot(bool reverseSeek) {
            if (reverseSeek) {
                Owner.ReverseSteerTowardsTarget(false);
                Owner.SetAcceleration(-1);
                Owner.SetNitroEnabled(false);
            }
            else {
                Owner.SteerTowardsTarget(false);
                Owner.SetAcceleration(1);
                Owner.SetNitroEnabled(true);
            }
        }

        /// <summary>
        /// The target lies outside the steering cone: the car turns as far as possible, sheds
        /// speed, and backs off if too close.
        /// </summary>
        private void UpdateOvershoot(bool reverseSeek, float reverseAbsAngleToTarget) {
            Owner.SetNitroEnabled(false);

            float absAngleToTarget = Owner.TrackingInfo.AbsAngleToTarget;
            // Degrees beyond full lock; example: 40 degrees to the target with a 30 degree lock
            // gives 10.
            float absAngleToMax = (reverseSeek ? reverseAbsAngleToTarget : absAngleToTarget) - Owner.Car.MaxSteerAngle;

            if (reverseSeek) {
                Owner.ReverseSteerTowardsTarget(false);
            }
            else {
                Owner.SteerTowardsTarget(false);
            }

            float signedSpeedKmh = Owner.Car.SignedSpeedKmh;
            if ((reverseSeek && signedSpeedKmh > 0.1f) || (!reverseSeek && signedSpeedKmh < -0.1f)) {
                // When the speed if opposite of our seek direction, then we wait until we slow down
                Owner.SetBrake(1f);
                return;
            }

            // If our speed is too high, then we need to hit the brakes first and chill out for a bit.
            if (Owner.Car.AbsSpeedKmh > 50f) {
                Owner.SetBrake(1f);
                return;
            }

            float accelerationSign = reverseSeek ? -1f : 1f;

            if (Owner.TrackingInfo.DistanceToTarget < 10f) {
                // Need to move away because the target is too close
                var distanceState = new DistanceState(true, 20f, 3f);
                Owner.MoveStateMachine.ChangeState(distanceState);
                // Assigned after ChangeState so it replaces the sign the state picked on Enter,
                // keeping the current direction of travel.
                distanceState.AccelerationSign = accelerationSign;
                return;
            }
            
            if (Owner.Car.AbsSpeedKmh > 5f) {
                // Calculate the absolute angle to the max steer angle in respect to the part of the circle created
                // by the maximum steer angle
                var circleBackwardOvershootAngle = 90 - Owner.Car.MaxSteerAngle;

                // The percentage the angle is overshot (e.g. 106° overshot is 2° / 16° = 12.5%
                var absAngleOvershootPercentage = Mathf.Clamp(absAngleToMax / circleBackwardOvershootAngle, 0f, 1f);

                // Accelerate with a speed between 1x and 0.9x speed
                float acceleration = Mathf.Lerp(1f, 0.9f, absAngleOvershootPercentage) * accelerationSign;
                Owner.SetAcceleration(acceleration);
            }
            else {
                // Accelerate / reverse normally
                Owner.SetAcceleration(accelerationSign);
            }
        }
    }
}
