/*
 * Sets the car's MaxNitroTime between MinNitroTime and MaxNitroTime, 10 at a rating of 0.5 with
 * the defaults, then calls ResetNitro on the car.
 */
using UnityEngine;

namespace Derby.Garage.Tuning.Tuners
{
    public class NitroTuner : CarStatTuner
    {
        public float MinNitroTime = 5f;
        public float MaxNitroTime = 15f;

        public NitroTuner(CarTuner tuner) : base(tuner)
        {
        }

        public override CarStatType GetStatType()
        {
            return CarStatType.Nitro;
        }

        protected override void SetRating(float newRating)
        {
            Car.MaxNitroTime = Mathf.Lerp(MinNitroTime, MaxNitroTime, newRating);
            Car.ResetNitro();
        }
    }
}
