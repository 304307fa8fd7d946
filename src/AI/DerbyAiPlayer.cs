/*
 * Drives a bot car by writing steering, throttle and nitro into the PlayerController's input, at a
 * throttled rate. Each tick refreshes tracking data for the target, updates a stuck flag, then
 * runs a goal state machine, a move state machine and the threat handler, in that order. Car,
 * target, collision and damage events are forwarded to the current state of both machines. The
 * states call back into the steering, speed and raycast helpers here, and ObstacleAvoider uses
 * them too.
 */
using Derby.AI.GoalStates;
using Derby.AI.MoveStates;
using Derby.AI.Threat;
using Derby.Actors.Cars.Derby;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Input;
using AlvoLor.Networking;
using AlvoLor.Tools;
using AlvoLor.Tools.StateMachine;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using AlvoLor.World.Controlling;
using AlvoLor.World.Damage;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derby.AI
{
    [RequireComponent(typeof(PlayerController))]
    public class DerbyAiPlayer : MonoBehaviour
    {
        /// <summary>
        /// The three stuck constants are in km/h, seconds and world units; UpdateStuck explains how
        /// they combine.
        /// </summary>
        private const float StuckSpeedThreshold = 2f;
        private const float StuckTime = 1.5f;
        private const float StuckMinMovement = 2f;

        // Convars

        public static BoolConVar ConVarAiEnabled = new BoolConVar("ai_enabled", true, "Toggles AI processing.", AlvoLor.Core.ConFlags.Server);
        /// <summary>
        /// The rate is in ticks per second; for example, 15 gives one AI tick every 1/15 ≈ 0.067 s.
        /// </summary>
        public static FloatConVar ConVarUpdateRate = new FloatConVar("ai_rate", 15f, "The AI update rate in ticks per second.", AlvoLor.Core.ConFlags.HideFromList);

        public Transform Transform
        {
            get { return Car.Transform; }
        }
        
        public PlayerController Controller { get; private set; }
        public DerbyPlayerState PlayerState { get; private set; }

        public ControllerInput ControllerInput
        {
            get { return Controller.ControllerInput; }
        }

        private DerbyCar car;
        [SerializeField]
        private Transform target;

        public DerbyCar Car
        {
            get { return car; }
            set { SetCar(value); }
        }

        public Transform Target
        {
            get { return target; }
            set { SetTarget(value); }
        }

        public TrackingInfo TrackingInfo { get; private set; }
        public AiProfile Profile { get; private set; }

        public ThreatHandler ThreatHandler { get; private set; }
        public ObstacleAvoider ObstacleAvoider { get; private set; }

        public bool IsStuck { get; private set; }

        private float updateTime = 0f;

        public StateMachine<DerbyAiPlayer, DerbyAiState> GoalStateMachine;
        public StateMachine<DerbyAiPlayer, DerbyAiState> MoveStateMachine;

        private float lastNotStuckTime = 0f;
        private Vector3 lastNotStuckPosition;
        
        public bool ShowDebug;

        private void Awake()
        {
            Profile = AiProfile.GetRandomProfile();

            Controller = GetComponent<PlayerController>();

            // The cast assumes the controller's player is a DerbyPlayerState. Subscribing here
            // lets later pawn swaps rebind Car through OnPawnChanged.
            PlayerState = (DerbyPlayerState)Controller.Player;
            PlayerState.OnPawnChanged += OnPawnChanged;

            TrackingInfo = new TrackingInfo();
            ObstacleAvoider = new ObstacleAvoider(this);

            GoalStateMachine = new StateMachine<DerbyAiPlayer, DerbyAiState>(this);
            MoveStateMachine = new StateMachine<DerbyAiPlayer, DerbyAiState>(this);

            ThreatHandler = new ThreatHandler(this);

            // A pawn that already exists when Awake runs never raises OnPawnChanged, so it is
            // bound here. Any pawn that is not a DerbyCar leaves Car null.
            var pawn = PlayerState.Controller.Pawn;
            if (pawn != null)
            {
                Car = pawn as DerbyCar;
            }
        }

        private void Start()
        {
            // Start runs after Awake, so the state machines, tracking info and threat handler all
            // exist before the first state is entered.
            GoalStateMachine.ChangeState(new AttackState());
        }

        private void OnDestroy()
        {
            if (PlayerState != null)
            {
                PlayerState.OnPawnChanged -= OnPawnChanged;
            }
            // Detaches this bot's handlers from the car's collision and damage events.
            SetCar(null);

            ThreatHandler.OnDestroy();
        }

        private void Update()
        {
            if (!ConVarAiEnabled.Value)
            {
                return;
            }

            if (Car == null)
            {
                return;
            }

            // Leftover time is dropped when the counter resets to zero, so an AI tick never fires
            // more often than the rate, though it can fire less often.
            updateTime += Time.deltaTime;
            if (updateTime < 1f / ConVarUpdateRate.Value)
            {
                return;
            }
            updateTime = 0f;

            // Tracking is refreshed before the states run, so they read angles from this tick.
            // Without a target the bot drops to IdleState, and the type check stops the state from
            // being re-entered on every tick.
            if (target != null)
            {
                TrackingInfo.Update(Transform, target);
            }
            else
            {
                if (!(GoalStateMachine.CurrentState is IdleState))
                {
                    GoalStateMachine.ChangeState(new IdleState());
                }
            }

            UpdateStuck();

            GoalStateMachine.Update();
            MoveStateMachine.Update();

            ThreatHandler.Update();

            // States write input every tick, so when the controller has input disabled, that input
            // is cleared afterwards.
            if (!Controller.InputEnabled)
            {
                Controller.ResetInput();
            }
        }

        private void UpdateStuck()
        {
            // The not-stuck timestamp and position are refreshed while the car moves faster than 2
            // km/h, while DistanceState is active, or while throttle is near zero. Only pressing
            // throttle while slow lets the timer run.
            if (Car.AbsSpeedKmh > StuckSpeedThreshold || MoveStateMachine.CurrentState is DistanceState || Math.Abs(ControllerInput.MoveY.Value) < 0.001f)
            {
                lastNotStuckTime = Time.time;
                lastNotStuckPosition = Car.Transform.position;
            }

            // For example, after 1.5 s without a refresh, a car within 2 units of the last
            // refreshed position is flagged stuck. IsStuck is reset to false only while the timer
            // is under 1.5 s.
            float timeDiff = Time.time - lastNotStuckTime;
            if (timeDiff < StuckTime)
            {
                IsStuck = false;
                return;
            }

            float distanceDiff = Vector3.Distance(lastNotStuckPosition, Car.Transform.position);
            if (distanceDiff <= StuckMinMovement)
            {
                IsStuck = true;
            }
        }

        private void SetCar(DerbyCar newCar)
        {
            // Unsubscribing from the old car first stops its events from still reaching this bot
            // after a swap.
            if (car != null)
            {
                car.OnCollidedWithVehicle -= OnCollision;
                car.OnDamaged -= OnDamaged;
            }

            car = newCar;
            if (car != null)
            {
                car.OnCollidedWithVehicle += OnCollision;
                car.OnDamaged += OnDamaged;
                car.name = "Bot";
            }
        }

        /// <summary>
        /// Both current states are told about the new target; a machine with no state yet is
        /// skipped.
        /// </summary>
        protected virtual void SetTarget(Transform newTarget)
        {
            target = newTarget;

            if (GoalStateMachine.CurrentState != null)
            {
                GoalStateMachine.CurrentState.OnTargetChanged(target);
            }
            if (MoveStateMachine.CurrentState != null)
            {
                MoveStateMachine.CurrentState.OnTargetChanged(target);
            }
        }

        private void OnPawnChanged(PlayerState player, Pawn newPawn, Pawn oldPawn)
        {
            // A pawn that is not a DerbyCar makes Car null, and Update then returns early until a
            // car is bound.
            Car = newPawn as DerbyCar;
            if (GoalStateMachine.CurrentState != null)
            {
                GoalStateMachine.CurrentState.OnCarChanged(Car);
            }
            if (MoveStateMachine.CurrentState != null)
            {
                MoveStateMachine.CurrentState.OnCarChanged(car);
            }
        }

        private void OnCollision(Vehicle receiver, Vehicle inflicter, AlvoLor.World.Actors.ActorCollision collision)
        {
            var inflictingCar = inflicter as DerbyCar;
            if (inflictingCar == null)
            {
                return;
            }

            var goalState = GoalStateMachine.CurrentState;
            goalState.OnCollision(inflictingCar, collision);

            var moveState = MoveStateMachine.CurrentState;
            moveState.OnCollision(inflictingCar, collision);
        }

        private void OnDamaged(DamageEvent damageEvent)
        {
            GoalStateMachine.CurrentState.OnDamaged(damageEvent);
            MoveStateMachine.CurrentState.OnDamaged(damageEvent);
        }

        public void SetSteerAngle(float angle)
        {
            // Turns degrees into a [-1, 1] steering input. For example, 15° with a 30°
            // MaxSteerAngle gives 0.5, and 90° clamps to 1.
            SetSteerInput(Mathf.Clamp(angle / Car.MaxSteerAngle, -1f, 1f));
        }

        public void SetSteerInput(float steerInput)
        {
            ControllerInput.MoveX.Value = steerInput;
        }

        public void SteerTowards(Vector3 position)
        {
            // The direction is taken into car space, so the yaw of its look rotation is the angle
            // relative to the car's heading.
            Vector3 carSpaceDirection = Transform.InverseTransformDirection(position - Transform.position);
            Quaternion rotationToPosition = Quaternion.LookRotation(carSpaceDirection);

            float angle = rotationToPosition.eulerAngles.y.SignAngle();

            SetSteerAngle(angle);
        }

        public void SteerTowardsTarget(bool invertSteering = false)
        {
            float angle = invertSteering ? -TrackingInfo.AngleToTarget : TrackingInfo.AngleToTarget;
            SetSteerAngle(angle);
        }

        public void ReverseSteerTowardsTarget(bool invertSteering = false)
        {
            // Used when driving backwards toward a target behind. A target at 170° off the nose
            // gives a 10° steer on the same side, while one at 30° gives 150°, which clamps to
            // full lock.
            float angle = (180f - TrackingInfo.AbsAngleToTarget) * Mathf.Sign(TrackingInfo.AngleToTarget);
            SetSteerAngle(angle * (invertSteering ? -1f : 1f));
        }

        public void SetAcceleration(float acceleration)
        {
            ControllerInput.MoveY.Value = Mathf.Clamp(acceleration, -1f, 1f);
        }

        public void SetBrake(float brake)
        {
            // Drives throttle against the current motion. Mathf.Sign returns 1 for zero, so a
            // standing car gets -1, which means reverse.
            var invert = -Mathf.Sign(Car.SignedSpeedKmh);
            SetAcceleration(Mathf.Clamp(invert * brake, -1f, 1f));
        }

        public void SetNitroEnabled(bool nitroEnabled)
        {
            ControllerInput.Speed = nitroEnabled;
        }

        /// <summary>
        /// For example, wanting 60 km/h at 40 accelerates at +1. Wanting 40 km/h at 55 brakes,
        /// since the car is 15 over. At 48, the gap is above the 5 km/h deadzone but within 10
        /// km/h, so it still accelerates. A request in the opposite direction brakes until the
        /// direction of motion flips.
        /// </summary>
        public void MoveTowardsSpeed(float speedKmh, bool allowNitro, float deadzoneKmh = 5f)
        {
            if (Mathf.Abs(speedKmh - Car.SignedSpeedKmh) < deadzoneKmh)
            {
                SetAcceleration(0f);
                return;
            }

            if (Math.Abs(Mathf.Sign(Car.SignedSpeedKmh) - Mathf.Sign(speedKmh)) > 0.001f)
            {
                SetBrake(1f);
                return;
            }

            var sign = Mathf.Sign(speedKmh);
            var speedDiffKmh = Mathf.Abs(speedKmh) - Car.AbsSpeedKmh;
            if (speedDiffKmh < 0f && Mathf.Abs(speedDiffKmh) > 10f)
            {
                SetBrake(1f);
                return;
            }

            SetAcceleration(sign);
        }
        
        /// <summary>
        /// A single buffer is reused by every raycast, so at most 20 hits are seen per cast; each
        /// hit is copied out as a struct.
        /// </summary>
        private readonly RaycastHit[] hitBuffer = new RaycastHit[20];

        private static readonly Comparer<RaycastHit> HitDistanceComparer =
            Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));

        public bool IsObjectInWay(Vector3 direction, float maxDistance, bool staticObjectsOnly, out RaycastHit hit)
        {
            return IsObjectInWay(direction, maxDistance, -1, staticObjectsOnly, out hit);
        }

        /// <summary>
        /// The ray starts half a unit above the car's pivot, and a mask of -1 tests all layers. The
        /// nearest hit passing both filters is returned: the car's own Rigidbody is skipped, and so
        /// are non-static objects when staticObjectsOnly is set.
        /// </summary>
        public bool IsObjectInWay(Vector3 direction, float maxDistance, int layerMask, bool staticObjectsOnly, out RaycastHit hit)
        {
            var origin = Transform.position + Vector3.up * 0.5f;
            int count = Physics.RaycastNonAlloc(origin, direction, hitBuffer, maxDistance, layerMask);
            // The hits come back in no order, so the nearest is checked first.
            Array.Sort(hitBuffer, 0, count, HitDistanceComparer);

            for (int i = 0; i < count; i++)
            {
                hit = hitBuffer[i];
                if (staticObjectsOnly && !hit.transform.gameObject.isStatic)
                {
                    continue;
                }

                if (hit.rigidbody != null && hit.rigidbody == Car.Rigidbody)
                {
                    continue;
                }

                return true;
            }

            hit = new RaycastHit();
            return false;
        }

        public bool IsTargetInFront(float maxInFrontAngle = 90f)
        {
            // With the default of 90°, the target counts as in front when it lies anywhere in the
            // forward half-plane.
            return TrackingInfo.AbsAngleToTarget < maxInFrontAngle;
        }

        public bool IsBeingBlocked(Vector3 direction, out RaycastHit blockHit)
        {
            // Sweeps the car's Rigidbody 0.3 units along the direction and returns the first hit
            // that passes the filter below, in the order SweepTestAll gives them.
            var hits = Car.Rigidbody.SweepTestAll(direction, 0.3f);
            for (int i = 0; i < hits.Length; i++)
            {
                var hit = hits[i];
                var hitObject = hit.transform.gameObject;

                if (!hitObject.isStatic || hitObject.GetComponent<Rigidbody>() == null)
                {
                    continue;
                }

                blockHit = hit;
                return true;
            }

            blockHit = new RaycastHit();
            return false;
        }
    }
}
