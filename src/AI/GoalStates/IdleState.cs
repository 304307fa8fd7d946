/*
 * Goal state that keeps the car still until the owner has a target, then switches to an attack.
 */
using UnityEngine;

namespace Derby.AI.GoalStates {
    public class IdleState : DerbyAiState {
        public IdleState() {
        }

        public override void Enter() {
            Owner.MoveStateMachine.ChangeState(new MoveStates.StandStillState());
        }

        public override void Update() {
            if (Owner.Target != null) {
                Owner.GoalStateMachine.ChangeState(new AttackState());
            }
        }
    }
}
