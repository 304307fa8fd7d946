using UnityEngine;

namespace AlvoLor.World.Actors
{
    /// <summary>
    /// A collision between two actors as seen by the receiver; Normal points from the other actor
    /// to it.
    /// </summary>
    public class ActorCollision
    {
        public Actor Other;
        public Vector3 Normal;
        public Vector3 RelativeVelocity;
    }
}
