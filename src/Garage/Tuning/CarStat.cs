using System;

namespace Derby.Garage.Tuning
{
    /// <summary>
    /// Represents an important car stat.
    /// </summary>
    public class CarStat
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public CarStat(CarStatType type, string name)
        {
            Type = type;
            Name = name;
        }

        public CarStatType Type { get; private set; }

        public string Name { get; private set; }
    }
}
