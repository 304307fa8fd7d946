/*
 * Maps one handling rating onto several car settings at once: steer helper, brake torque, traction
 * control, downforce, steering speed, and a sideways friction curve copied to every wheel
 * collider. Each is a linear interpolation between its Min and Max field; a rating of 0.5 gives a
 * brake torque of 3500 and a steer helper of 0.45 with the defaults.
 */
using UnityEngine;

namespace Derby.Garage.Tuning.Tuners
{
    public class HandlingTuner : CarStatTuner
    {
        public float MinTractionControl = 0f;
        public float MinSteerHelper = 0.4f;
        public float MaxSteerHelper = 0.5f;
        public float MinBrakeTorque = 2000f;
        public float MaxBrakeTorque = 5000f;
        public float MaxTractionControl = 1f;
        /// <summary>
        /// Only the extremum and asymptote values scale with the rating; slip points stay fixed.
        /// With the defaults, a rating of 0.5 gives both values 1.05.
        /// </summary>
        public FrictionCurveLimits SideFriction = new FrictionCurveLimits
        {
            ExtremumSlip = 0.15f,
            ExtremumValueMin = 0.9f,
            ExtremumValueMax = 1.2f,
            AsymptoteSlip = 1f,
            AsymptoteValueMin = 0.9f,
            AsymptoteValueMax = 1.2f,
        };
        public float MinDownforce = 150f;
        /// <summary>
        /// With equal defaults, downforce stays 150 whatever the rating.
        /// </summary>
        public float MaxDownforce = 150f;
        public float MinSteeringSpeed = 5f;
        public float MaxSteeringSpeed = 8f;

        public struct FrictionCurveLimits
        {
            public float ExtremumSlip;
            public float ExtremumValueMin;
            public float ExtremumValueMax;

            public float AsymptoteSlip;
            public float AsymptoteValueMin;
            public float AsymptoteValueMax;

            public WheelFrictionCurve ToWheelFrictionCurve(float t)
            {
                // Stiffness is fixed at 1, so grip changes come only from the interpolated values.
                return new WheelFrictionCurve
                {
                    extremumSlip = ExtremumSlip,
                    extremumValue = Mathf.Lerp(ExtremumValueMin, ExtremumValueMax, t),
                    asymptoteSlip = AsymptoteSlip,
                    asymptoteValue = Mathf.Lerp(AsymptoteValueMin, AsymptoteValueMax, t),
                    stiffness = 1f,
                };
            }
        }

        public HandlingTuner(CarTuner tuner) : base(tuner)
        {
        }

        public override CarStatType GetStatType()
        {
            return CarStatType.Handling;
        }

        protected override void SetRating(float newRating)
        {
            Car.SteerHelper = Mathf.Lerp(MinSteerHelper, MaxSteerHelper, newRating);
            Car.BrakeTorque = Mathf.Lerp(MinBrakeTorque, MaxBrakeTorque, newRating);
            Car.TractionControl = Mathf.Lerp(MinTractionControl, MaxTractionControl, newRating);
            Car.Downforce = Mathf.Lerp(MinDownforce, MaxDownforce, newRating);
            Car.SteeringSpeed = Mathf.Lerp(MinSteeringSpeed, MaxSteeringSpeed, newRating);

            var sideFriction = SideFriction.ToWheelFrictionCurve(newRating);
            for (var i = 0 ; i < Car.Wheels.Length ; i++)
            {
                var wheelCollider = Car.Wheels[i].Collider;
                // WheelFrictionCurve is a struct, so the whole curve must be assigned to the
                // property for the collider to take it; each collider gets its own copy.
                wheelCollider.sidewaysFriction = sideFriction;
            }
        }
    }
}
