using UnityEngine.Networking;

namespace AlvoLor.Networking.Messages
{
    /// <summary>
    /// A client's report of a collision between two vehicles, checked by the server.
    /// </summary>
    public class VehicleCollisionMessage : MessageBase
    {
    }
}
