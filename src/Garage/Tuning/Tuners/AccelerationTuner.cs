/*
 * Sets the car's AccelTorque by linear interpolation between MinAccelTorque and MaxAccelTorque, so
 * a rating of 0.5 gives 2000 with the defaults.
 */
using UnityEngine;

namespace Derby.Garage.Tuning.Tuners
{
    public class AccelerationTuner : CarStatTuner
    {
        public float MinAccelTorque = 1000f;
        public float MaxAccelTorque = 3000f;

        public AccelerationTuner(CarTuner tuner) : base(tuner)
        {
        }

        public override CarStatType GetStatType()
        {
            return CarStatType.Acceleration;
        }

        protected override void SetRating(float newRating)
        {
            Car.AccelTorque = Mathf.Lerp(MinAccelTorque, MaxAccelTorque, newRating);
        }
    }
}
