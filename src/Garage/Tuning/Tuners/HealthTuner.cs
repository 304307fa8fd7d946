/*
 * Sets the car's MaxHealth by interpolating between MinHealth and MaxHealth and rounding to whole
 * points, so a rating of 0.5 gives 100, then calls ResetHealth.
 */
using UnityEngine;

namespace Derby.Garage.Tuning.Tuners
{
    public class HealthTuner : CarStatTuner
    {
        public int MinHealth = 75;
        public int MaxHealth = 125;

        public HealthTuner(CarTuner tuner) : base(tuner)
        {
        }

        public override CarStatType GetStatType()
        {
            return CarStatType.Health;
        }

        protected override void SetRating(float newRating)
        {
            Car.MaxHealth = Mathf.RoundToInt(Mathf.Lerp(MinHealth, MaxHealth, newRating));
            Car.ResetHealth();
        }
    }
}
