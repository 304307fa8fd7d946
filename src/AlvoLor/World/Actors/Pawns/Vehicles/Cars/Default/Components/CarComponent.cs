using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using UnityEngine;

namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components
{
    /// <summary>
    /// A part of a car, woken by the car's Awake through AwakeComponent.
    /// </summary>
    public abstract class CarComponent : MonoBehaviour
    {
        public Car Car { get; private set; }

        public Vehicle Vehicle { get { return Car; } }

        internal void Initialize(Car car)
        {
            Car = car;
            AwakeComponent();
        }

        public virtual void AwakeComponent()
        {
        }
    }
}
