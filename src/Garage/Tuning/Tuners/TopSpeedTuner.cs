/*
 * Sets the car's MaxSpeedKmh by interpolating between MinTopSpeed and MaxTopSpeed; with the
 * defaults, ratings 0, 0.5 and 1 give 80, 107.5 and 135.
 */
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using UnityEngine;

namespace Derby.Garage.Tuning.Tuners
{
    public class TopSpeedTuner : CarStatTuner
    {
        public float MinTopSpeed = 80f;
        public float MaxTopSpeed = 135f;

        public TopSpeedTuner(CarTuner tuner) : base(tuner)
        {
        }

        public override CarStatType GetStatType()
        {
            return CarStatType.TopSpeed;
        }

        protected override void SetRating(float newRating)
        {
            Car.MaxSpeedKmh = Mathf.Lerp(MinTopSpeed, MaxTopSpeed, newRating);
        }
    }
}
