/*
 * Server-driven sync of an object's transform and body. On the server, Update marks bit 1 dirty
 * every frame so the next send serializes position, rotation and rigidbody velocity. Clients read
 * these in the same order, set the transform and, when a Rigidbody is present, its velocity.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace AlvoLor.Networking.StateSyncing
{
    /// <summary>
    /// Keeps a networked object's transform and body in step on clients: the server sends them
    /// every frame.
    /// </summary>
    public class StateSynchronizer : NetworkBehaviour
    {
        private Rigidbody body;

        private void Update()
        {
            if (isServer)
            {
                SetDirtyBit(1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            // The Rigidbody is cached on first use. Without one, a zero velocity is written so the
            // layout stays the same.
            body = body != null ? body : GetComponent<Rigidbody>();
            writer.Write(transform.position);
            writer.Write(transform.rotation);
            writer.Write(body != null ? body.velocity : Vector3.zero);
            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            body = body != null ? body : GetComponent<Rigidbody>();
            transform.position = reader.ReadVector3();
            transform.rotation = reader.ReadQuaternion();
            Vector3 velocity = reader.ReadVector3();
            if (body != null)
            {
                body.velocity = velocity;
            }
        }
    }
}
