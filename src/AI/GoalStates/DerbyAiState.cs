/*
 * Base type for both the goal and the move state machines. DerbyAiPlayer forwards car, target,
 * collision and damage events to the current state through these virtual hooks, which do nothing
 * by default.
 */
using Derby.Actors.Cars.Derby;
using AlvoLor.Tools.StateMachine;
using AlvoLor.World.Actors;
using AlvoLor.World.Damage;
using UnityEngine;

namespace Derby.AI.GoalStates
{
    public class DerbyAiState : State<DerbyAiPlayer>
    {
        public virtual void OnCarChanged(DerbyCar newCar)
        {
        }

        public virtual void OnTargetChanged(Transform newTarget)
        {
        }

        public virtual void OnCollision(DerbyCar otherCar, ActorCollision collision)
        {
        }

        public virtual void OnDamaged(DamageEvent damageEvent)
        {
        }
    }
}
