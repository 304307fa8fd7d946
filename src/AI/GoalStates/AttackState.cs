/*
 * Goal state that drives the car at its target through the move state machine. It backs away when
 * the car is stuck, and may switch the goal machine to a timed flee when damage leaves health low.
 */
using AlvoLor.World.Damage;
using Derby.AI.MoveStates;

namespace Derby.AI.GoalStates {
    public class AttackState : DerbyAiState {
        public AttackState() {
        }

        public override void Enter() {
            Owner.MoveStateMachine.ChangeState(new SeekState());
        }

        public override void Update() {
            if (Owner.IsStuck) {
                OnStuck();
                return;
            }
        }

        private void OnStuck() {
            // Skipping when a DistanceState is already running keeps the back-away timer from
            // restarting on every update while the car stays stuck.
            if (Owner.MoveStateMachine.CurrentState is DistanceState) {
                return;
            }

            // Measures from the starting point rather than from the target, so the car moves 10
            // units away from where it got stuck, giving up after 3 seconds.
            var backAwayState = new DistanceState(false, 10f, 3f) {
                SteerAwayFromTarget = true
            };

            Owner.MoveStateMachine.ChangeState(backAwayState);
        }

        public override void OnDamaged(DamageEvent damageEvent) {
            base.OnDamaged(damageEvent);

            if (damageEvent.IsSimulation) {
                return;
            }

            var car = Owner.Car;

            if (!car.IsAlive) {
                return;
            }

            // Example: 30 of 100 health gives 0.3; with a 0.25 threshold the next check returns
            // and the car keeps attacking.
            float healthPercentage = (float) car.Health / (float) car.MaxHealth;

            if (healthPercentage > Owner.Profile.FleeHealthThreshold) {
                return;
            }

            float fleeChance = Owner.Profile.FleeChance;

            // A FleeChance of 0.3 lets roughly three in ten qualifying hits start a flee.
            if (UnityEngine.Random.Range(0f, 1f) > fleeChance) {
                return;
            }

            var fleeTimeRange = Owner.Profile.FleeTimeRange;
            float fleeTime = UnityEngine.Random.Range(fleeTimeRange.x, fleeTimeRange.y);
            Owner.GoalStateMachine.ChangeState(new FleeState(fleeTime, Owner.Profile.FleeSpeedKmh));
        }
    }
}
