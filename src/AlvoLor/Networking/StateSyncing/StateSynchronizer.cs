using UnityEngine.Networking;

namespace AlvoLor.Networking.StateSyncing
{
    /// <summary>Keeps a networked object's transform and body in step on clients.</summary>
    public class StateSynchronizer : NetworkBehaviour
    {
    }
}
