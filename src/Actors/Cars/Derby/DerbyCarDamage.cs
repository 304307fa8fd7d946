/*
 * Car damage component whose only addition is an inspector context-menu entry that kills the car
 * on demand.
 */
using UnityEngine;
using AlvoLor.World.Actors;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;
using AlvoLor.World.Damage;
using AlvoLor.World.Damage.Impacts;

namespace Derby.Actors.Cars.Derby {
    public class DerbyCarDamage : CarDamage {
        public DerbyCarDamage() {
        }

        [ContextMenu("Kill")]
        private void TestKill() {
            Car.Die();
        }
    }
}
