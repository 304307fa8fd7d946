using AlvoLor.Tools;
using UnityEngine;

namespace Derby.Garage
{
    /// <summary>
    /// Represents a car slot. Used in the garage to swap between different cars, via swipe.
    /// </summary>
    public class CarSlot
    {
        /// <summary>
        /// Placeholder Id until a load assigns one.
        /// </summary>
        public string Id = "UNKNOWN";

        public CarSlot()
        {
            Load();
        }

        public void Load()
        {
        }

        /// <summary>
        /// Load and Save have empty bodies, so a slot keeps no state.
        /// </summary>
        public void Save()
        {
        }
    }
}
