/*
 * Component on a DerbyCar that turns six 0–1 ratings, set in the inspector, into concrete car
 * settings. Awake registers one CarStatTuner per stat type and applies the inspector ratings
 * through SetStatRating, which clamps each rating and assigns it to that stat's tuner; the tuner
 * then writes the matching values on the car. TuneStats can also be run from the component's
 * context menu to reapply edited ratings. GetStatRating reads the inspector fields back, not the
 * ratings stored in the tuners.
 */
using System.Collections.Generic;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using Derby.Actors.Cars.Derby;
using Derby.Garage.Tuning.Tuners;
using UnityEngine;
using AlvoLor.World.Actors.Pawns.Vehicles.Wheels;

namespace Derby.Garage.Tuning
{
    /// <summary>
    /// Used to compute an appropriate car tuning, based on several factors.
    /// </summary>
    [RequireComponent(typeof(DerbyCar))]
    public class CarTuner : MonoBehaviour
    {
        public DerbyCar Car { get; private set; }

        /// <summary>
        /// The Range attribute limits only the inspector slider; SetStatRating clamps again for
        /// values set from code.
        /// </summary>
        [Range(0, 1)]
        public float Acceleration = 0.5f;
        [Range(0, 1)]
        public float Handling = 0.5f;
        [Range(0, 1)]
        public float Health = 0.5f;
        [Range(0, 1)]
        public float Nitro = 0.5f;
        [Range(0, 1)]
        public float TopSpeed = 0.5f;
        [Range(0, 1)]
        public float Weight = 0.5f;

        /// <summary>
        /// Holds tuners in registration order, alongside the type lookup below, which AddStatTuner
        /// keeps in step.
        /// </summary>
        private List<CarStatTuner> statTuners;

        private Dictionary<CarStatType, CarStatTuner> statTunersByType;

        protected virtual void Awake()
        {
            Car = GetComponent<DerbyCar>();

            statTuners = new List<CarStatTuner>(10);
            statTunersByType = new Dictionary<CarStatType, CarStatTuner>(10);

            // Tuners exist only after Awake, so SetStatRating on a component that has not awakened
            // has nothing to work with.
            AddStatTuner(new TopSpeedTuner(this));
            AddStatTuner(new AccelerationTuner(this));
            AddStatTuner(new HandlingTuner(this));
            AddStatTuner(new HealthTuner(this));
            AddStatTuner(new WeightTuner(this));
            AddStatTuner(new NitroTuner(this));

            TuneStats();
        }

        /// <summary>
        /// Tunes all stats.
        /// </summary>
        [ContextMenu("Tune stats")]
        protected virtual void TuneStats()
        {
            // Car is assigned only in Awake, so a call made before that, such as from the context
            // menu on an uninstantiated prefab, is skipped with a warning.
            if (Car == null)
            {
                Debug.LogWarning("Tune stats invoked on a car prefab. Ignoring.");
                return;
            }

            SetStatRating(CarStatType.TopSpeed, TopSpeed);
            SetStatRating(CarStatType.Acceleration, Acceleration);
            SetStatRating(CarStatType.Handling, Handling);
            SetStatRating(CarStatType.Health, Health);
            SetStatRating(CarStatType.Weight, Weight);
            SetStatRating(CarStatType.Nitro, Nitro);
        }

        /// <summary>
        /// Adds the specified stat tuner.
        /// </summary>
        public void AddStatTuner(CarStatTuner statTuner)
        {
            var newStatType = statTuner.GetStatType();
            var existingStatTuner = GetStatTuner(newStatType);
            // A second tuner for the same stat type replaces the first in both collections.
            if (existingStatTuner != null)
            {
                Debug.LogWarningFormat("Overwriting stat tuner for stat type {0}.", newStatType);
                statTuners.Remove(existingStatTuner);
            }

            statTuners.Add(statTuner);
            statTunersByType[newStatType] = statTuner;
        }

        /// <summary>
        /// Gets the stat tuner with the specified stat type.
        /// </summary>
        public CarStatTuner GetStatTuner(CarStatType statType)
        {
            CarStatTuner result;
            return statTunersByType.TryGetValue(statType, out result) ? result : null;
        }

        /// <summary>
        /// Sets a certain car stat rating.
        /// </summary>
        public void SetStatRating(CarStatType statType, float rating)
        {
            var tuner = GetStatTuner(statType);
            if (tuner == null)
            {
                Debug.LogWarningFormat("Can't tune stat {0} for car {1} because no tuner for that stat is registered.", statType, Car.name);
                return;
            }

            // Clamping keeps tuners within their Min–Max range: 1.4 becomes 1 and -0.2 becomes 0.
            // Assigning Rating runs the tuner's SetRating, which writes to the car.
            tuner.Rating = Mathf.Clamp01(rating);
        }

        /// <summary>
        /// Gets a certain car's stat rating in this tuner.
        /// </summary>
        public float GetStatRating(CarStatType statType)
        {
            // Values come from the inspector fields, so a rating passed straight to SetStatRating
            // is not reflected here; an unknown type returns 0.
            switch (statType)
            {
                case CarStatType.Acceleration:
                    return Acceleration;

                case CarStatType.Handling:
                    return Handling;

                case CarStatType.Health:
                    return Health;

                case CarStatType.Nitro:
                    return Nitro;

                case CarStatType.TopSpeed:
                    return TopSpeed;

                case CarStatType.Weight:
                    return Weight;

                default:
                    return 0f;
            }
        }
    }
}
