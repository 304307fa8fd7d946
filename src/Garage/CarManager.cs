/*
 * Persistent manager that, on awake, loads every DerbyCar from the "Cars" resources, registers the
 * six car stats with their display names, indexes cars by Id and builds a second list that leaves
 * out developer cars. The static accessors all read through Instance, so they depend on
 * AwakeManager having filled these collections. GetCars hands out either the full list or the
 * listed one.
 */
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.Garage.Tuning;
using AlvoLor.Core;
using AlvoLor.Tools;

namespace Derby.Garage
{
    public class CarManager : Manager<CarManager>
    {
        public List<CarStat> CarStats { get; private set; }

        /// <summary>
        /// Lookup behind GetCarStat, kept in step with CarStats by AddCarStat.
        /// </summary>
        private Dictionary<CarStatType, CarStat> carStatsByType;

        private List<DerbyCar> listedCars;

        /// <summary>
        /// If two cars share an Id, the one loaded later overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, DerbyCar> carsById;

        private List<DerbyCar> cars;

        protected override void AwakeManager()
        {
            base.AwakeManager();

            cars = new List<DerbyCar>(ResourcesManager.LoadAll<DerbyCar>("Cars"));

            CarStats = new List<CarStat>();
            carStatsByType = new Dictionary<CarStatType, CarStat>();
            AddCarStat(new CarStat(CarStatType.Acceleration, "Acceleration"));
            AddCarStat(new CarStat(CarStatType.Handling, "Handling"));
            AddCarStat(new CarStat(CarStatType.Health, "Health"));
            AddCarStat(new CarStat(CarStatType.Nitro, "Nitro"));
            AddCarStat(new CarStat(CarStatType.TopSpeed, "Top-Speed"));
            AddCarStat(new CarStat(CarStatType.Weight, "Weight"));

            carsById = new Dictionary<string, DerbyCar>();
            for (var i = 0 ; i < cars.Count ; i++)
            {
                var car = cars[i];
                carsById[car.Id] = car;
            }

            // Developer cars stay reachable through GetCar and GetCars(true) but are left out of
            // this list.
            listedCars = new List<DerbyCar>();
            for (var i = 0 ; i < cars.Count ; i++)
            {
                var car = cars[i];
                if (car.IsDeveloperCar)
                {
                    continue;
                }

                listedCars.Add(car);
            }
        }

        private void AddCarStat(CarStat stat)
        {
            // A stat of a type already registered is replaced, so CarStats never holds two entries
            // of one type.
            var existingStat = GetCarStat(stat.Type);
            if (existingStat != null)
            {
                CarStats.Remove(existingStat);
            }

            CarStats.Add(stat);
            carStatsByType[stat.Type] = stat;
        }

        public static CarStat GetCarStat(CarStatType statType)
        {
            CarStat stat;
            var exists = Instance.carStatsByType.TryGetValue(statType, out stat);
            return exists ? stat : null;
        }

        public static DerbyCar GetCar(string carId)
        {
            // A null or empty id returns null before the lookup, since a null dictionary key would
            // throw.
            if (string.IsNullOrEmpty(carId))
            {
                return null;
            }

            DerbyCar car;
            var exists = Instance.carsById.TryGetValue(carId, out car);
            return exists ? car : null;
        }

        public static List<DerbyCar> GetCars()
        {
            return GetCars(false);
        }

        public static List<DerbyCar> GetCars(bool includeUnlisted)
        {
            // Returns the manager's own list objects, not copies, so a caller that modifies them
            // changes what later calls see.
            return includeUnlisted ? Instance.cars : Instance.listedCars;
        }

        public override bool IsPersistentManager()
        {
            return true;
        }
    }
}
