using UnityEngine;

namespace AlvoLor.World.Actors.Pawns.Vehicles.Wheels
{
    /// <summary>
    /// A car wheel: its collider and whether it steers and/or drives.
    /// </summary>
    public class Wheel : MonoBehaviour
    {
        public bool IsSteering;
        public bool IsMotor = true;

        private WheelCollider wheelCollider;

        public WheelCollider Collider
        {
            get { return wheelCollider != null ? wheelCollider : (wheelCollider = GetComponent<WheelCollider>()); }
        }
    }
}
