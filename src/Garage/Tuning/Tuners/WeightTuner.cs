/*
 * One weight rating sets both the Rigidbody mass and the car's AttackDamageMultiplier, so a
 * heavier car also deals more damage; ResetCenterOfMass runs after the mass changes. A rating of
 * 0.5 gives a mass of 1350 and a multiplier of 1.025 with the defaults.
 */
using UnityEngine;

namespace Derby.Garage.Tuning.Tuners
{
    public class WeightTuner : CarStatTuner
    {
        public float MinWeight = 900f;
        public float MaxWeight = 1800f;

        public float MinAttackMultiplier = 0.8f;
        public float MaxAttackMultiplier = 1.25f;

        public WeightTuner(CarTuner tuner) : base(tuner)
        {
        }

        public override CarStatType GetStatType()
        {
            return CarStatType.Weight;
        }

        protected override void SetRating(float newRating)
        {
            Car.Rigidbody.mass = Mathf.Lerp(MinWeight, MaxWeight, newRating);
            Car.ResetCenterOfMass();

            Car.AttackDamageMultiplier = Mathf.Lerp(MinAttackMultiplier, MaxAttackMultiplier, newRating);
        }
    }
}
