/*
 * Each frame turns the controller's input into steer angle, motor torque and brake torque on every
 * wheel collider, using zero input when there is no controller, input is disabled or the car is
 * dead. Awake caches the child wheels, fills health and initializes each car component with this
 * car.
 */
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;
using AlvoLor.World.Actors.Pawns.Vehicles.Wheels;
using UnityEngine;

namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default
{
    /// <summary>
    /// A wheeled vehicle driven by its controller's input; wakes its car components.
    /// </summary>
    public class Car : Vehicle
    {
        public float MaxSteerAngle = 30f;
        public float MaxSpeedKmh = 100f;
        public float AccelTorque = 2000f;
        public float BrakeTorque = 3500f;
        public float SteerHelper = 0.45f;
        public float TractionControl = 0.5f;
        public float Downforce = 150f;
        public float SteeringSpeed = 6.5f;
        public Vector3 CenterOfMass = new Vector3(0f, -0.5f, 0f);

        private Wheel[] wheels;
        private CarAudio carAudio;
        private float steer;

        public Wheel[] Wheels
        {
            // Before Awake caches the array, each read searches the children again.
            get { return wheels ?? GetComponentsInChildren<Wheel>(); }
        }

        public CarAudio CarAudio
        {
            get { return carAudio != null ? carAudio : (carAudio = GetComponent<CarAudio>()); }
        }

        protected virtual void Awake()
        {
            wheels = GetComponentsInChildren<Wheel>();
            ResetHealth();
            foreach (var component in GetComponents<CarComponent>())
            {
                component.Initialize(this);
            }
        }

        public void ResetCenterOfMass()
        {
            if (Rigidbody != null)
            {
                Rigidbody.centerOfMass = CenterOfMass;
            }
        }

        protected virtual void Update()
        {
            var input = Controller != null && Controller.InputEnabled && IsAlive ? Controller.ControllerInput : null;
            float targetSteer = input != null ? input.MoveX.Value : 0f;
            float throttle = input != null ? input.MoveY.Value : 0f;
            // Steer eases toward the target at SteeringSpeed per second: from 0 to full lock takes
            // 1 / 6.5, about 0.15 s, with the default.
            steer = Mathf.MoveTowards(steer, targetSteer, SteeringSpeed * Time.deltaTime);
            float speed = SignedSpeedKmh;
            // Braking means throttle against the motion above 1 km/h; example: 20 km/h forward
            // with throttle -0.5 gives 1750 brake torque and no motor torque, while near
            // standstill the same throttle drives in reverse.
            bool braking = Mathf.Abs(speed) > 1f && throttle * speed < 0f;
            foreach (var wheel in Wheels)
            {
                var wheelCollider = wheel.Collider;
                if (wheelCollider == null)
                {
                    continue;
                }
                if (wheel.IsSteering)
                {
                    wheelCollider.steerAngle = steer * MaxSteerAngle;
                }
                // Motor torque is cut once speed reaches MaxSpeedKmh in either direction.
                wheelCollider.motorTorque = wheel.IsMotor && !braking && Mathf.Abs(speed) < MaxSpeedKmh ? throttle * AccelTorque : 0f;
                wheelCollider.brakeTorque = braking ? Mathf.Abs(throttle) * BrakeTorque : 0f;
            }
        }
    }
}
