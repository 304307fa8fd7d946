using AlvoLor.World.Actors.Pawns;
using UnityEngine;

namespace AlvoLor.World.Actors.Pawns.Vehicles.Base
{
    /// <summary>
    /// A pawn moved by a rigidbody; reports collisions with other vehicles.
    /// </summary>
    public class Vehicle : Pawn
    {
        public delegate void VehicleCollisionHandler(Vehicle receiver, Vehicle inflicter, ActorCollision collision);

        public event VehicleCollisionHandler OnCollidedWithVehicle;

        private Rigidbody body;

        public Rigidbody Rigidbody
        {
            get { return body != null ? body : (body = GetComponent<Rigidbody>()); }
        }

        /// <summary>
        /// Speed along the vehicle's forward axis, negative when reversing.
        /// </summary>
        public float SignedSpeedKmh
        {
            get { return Rigidbody != null ? Vector3.Dot(Rigidbody.velocity, transform.forward) * 3.6f : 0f; }
        }

        public float AbsSpeedMs
        {
            get { return Rigidbody != null ? Rigidbody.velocity.magnitude : 0f; }
        }

        public float AbsSpeedKmh
        {
            get { return AbsSpeedMs * 3.6f; }
        }

        /// <summary>
        /// Raises OnCollidedWithVehicle when another vehicle's rigidbody hits this one.
        /// </summary>
        protected virtual void OnCollisionEnter(Collision collision)
        {
            var other = collision.rigidbody != null ? collision.rigidbody.GetComponent<Vehicle>() : null;
            if (other == null || other == this || OnCollidedWithVehicle == null)
            {
                return;
            }
            var actorCollision = new ActorCollision
            {
                Other = other,
                Normal = (transform.position - other.transform.position).normalized,
                RelativeVelocity = collision.relativeVelocity
            };
            OnCollidedWithVehicle(this, other, actorCollision);
        }
    }
}
