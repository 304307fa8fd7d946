/*
 * Casts a ray along the car's direction of travel, reaching further at higher speed, and turns a
 * hit on a wall-like surface into a steering direction and an optional brake request. Results are
 * kept in properties, so a caller can read them or have Update write them straight into the
 * owner's input.
 */
using UnityEngine;

namespace Derby.AI
{
    public class ObstacleAvoider
    {
        public bool IsEnabled = true;
        public int ObstacleLayerMask = -1;
        public bool AvoidStaticObjectsOnly = true;

        public float MinCheckDistance = 3f;
        public float ReflexTime = 1.5f;
        /// <summary>
        /// Measured in seconds; if the estimated time to impact falls below this, a brake is
        /// requested.
        /// </summary>
        public float BrakeAtCollisionEta = 1f;

        public ObstacleAvoider(DerbyAiPlayer owner)
        {
            Owner = owner;
        }

        public DerbyAiPlayer Owner { get; private set; }

        public bool IsAvoidingObstacle { get; private set; }

        public float CollisionDistance { get; private set; }
        public float CollisionEta { get; private set; }

        public float SteerInput { get; private set; }
        public bool ShouldBrake { get; private set; }
        
        public virtual void Update(float accelerationSign, bool autoApplyCarInput)
        {
            if (!IsEnabled)
            {
                return;
            }

            // The outputs are reset before the check, so a tick without a hit leaves steering at 0
            // and no brake.
            ShouldBrake = false;
            SteerInput = 0f;

            // accelerationSign picks the ray direction: positive looks ahead, negative looks
            // behind.
            Vector3 direction = Owner.Transform.forward * accelerationSign;
            // The cast covers 1.5 s of travel, with a 3 m minimum. For example, 20 m/s gives 30 m,
            // and 1 m/s gives 3 m.
            var checkDistance = Mathf.Max(Owner.Car.AbsSpeedMs * ReflexTime, MinCheckDistance);
            RaycastHit hit;

            var intersectionFound = Owner.IsObjectInWay(direction, checkDistance, ObstacleLayerMask, AvoidStaticObjectsOnly, out hit);
            if (intersectionFound)
            {
                if (Mathf.Abs(hit.normal.y) >= 0.1f)
                {
                    // Ignore similar to ground
                    IsAvoidingObstacle = false;
                }
                else
                {
                    IsAvoidingObstacle = true;
                    SteerInput = GetAvoidanceSteerSign(hit.normal, direction);

                    CollisionDistance = Vector3.Distance(Owner.Transform.position, hit.point);
                    // For example, a hit 12 m away at 20 m/s gives an ETA of 0.6 s, which is under
                    // 1 s, so a brake is requested.
                    CollisionEta = CollisionDistance / Owner.Car.AbsSpeedMs;

                    if (CollisionEta < BrakeAtCollisionEta)
                    {
                        ShouldBrake = true;
                    }
                }
            }
            else
            {
                IsAvoidingObstacle = false;
            }

            if (autoApplyCarInput)
            {
                ApplyInputToCar();
            }
        }

        protected virtual float GetAvoidanceSteerSign(Vector3 colliderNormal, Vector3 raycastDirection)
        {
            float angleBetween = Vector3.Angle(colliderNormal, raycastDirection);
            Vector3 cross = Vector3.Cross(colliderNormal, raycastDirection);

            // Since 180 minus the angle is never negative, only the sign of cross.y matters:
            // cross.y ≥ 0 gives -1, and a negative value gives +1.
            float realAngleBetween = (180f - angleBetween) * Mathf.Sign(cross.y);
            return realAngleBetween >= 0f ? -1f : 1f;
        }

        public void ApplyInputToCar()
        {
            // Steering is always written, but a brake is applied only when requested; otherwise
            // the caller's throttle is left alone.
            Owner.SetSteerInput(SteerInput);
            if (ShouldBrake)
            {
                Owner.SetBrake(1f);
            }
        }
    }
}
