using UnityEngine;
using AlvoLor.Tools;

namespace Derby.AI {
    /// <summary>
    /// Per-frame geometry from an owner transform to its target, read by the AI states for steering
    /// and distance checks.
    /// </summary>
    public class TrackingInfo {
        /// <summary>
        /// The direction to the target in world space
        /// </summary>
        public Vector3 DirectionToTarget;

        /// <summary>
        /// The direction to the target in local space
        /// </summary>
        public Vector3 LocalDirectionToTarget;

        /// <summary>
        /// The rotation to the target in world space
        /// </summary>
        public Quaternion RotationToTarget;

        /// <summary>
        /// The rotation to the target in local space
        /// </summary>
        public Quaternion LocalRotationToTarget;

        /// <summary>
        /// The angle to the target in local space
        /// </summary>
        public float UnsignedAngleToTarget;

        /// <summary>
        /// The angle to the target in local space (between -180° and 180°)
        /// </summary>
        public float AngleToTarget;

        /// <summary>
        /// The angle to the target in local space (between 0° and 180°)
        /// </summary>
        public float AbsAngleToTarget;

        /// <summary>
        /// Angle to the target measured from the rear of the car, signed like AngleToTarget.
        /// </summary>
        public float ReverseAngleToTarget;

        public float ReverseAbsAngleToTarget;

        public float DistanceToTarget;

        public Transform Owner { get; private set; }

        public Transform Target { get; private set; }

        public TrackingInfo() {
        }

        public void Update(Transform owner, Transform target) {
            Owner = owner;
            Target = target;

            // A target at the owner's exact position gives a zero direction, for which
            // LookRotation has no defined rotation.
            DirectionToTarget = (Target.position - Owner.position).normalized;
            RotationToTarget = Quaternion.LookRotation(DirectionToTarget);
            LocalDirectionToTarget = Owner.InverseTransformDirection(DirectionToTarget);
            LocalRotationToTarget = Quaternion.LookRotation(LocalDirectionToTarget);

            UnsignedAngleToTarget = LocalRotationToTarget.eulerAngles.y;
            AngleToTarget = AngleTools.SignAngle(UnsignedAngleToTarget);
            AbsAngleToTarget = Mathf.Abs(AngleToTarget);
            // Example: a target 150 degrees to the right gives 30 degrees from the rear.
            ReverseAbsAngleToTarget = 180f - AbsAngleToTarget;
            ReverseAngleToTarget = ReverseAbsAngleToTarget * Mathf.Sign(AngleToTarget);

            DistanceToTarget = Vector3.Distance(owner.position, target.position);
        }
    }
}
