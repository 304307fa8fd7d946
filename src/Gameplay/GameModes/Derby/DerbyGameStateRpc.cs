using UnityEngine.Networking;

namespace Derby.Gameplay.GameModes.Derby
{
    /// <summary>
    /// Weaver-style RPC sender for DerbyGameState (the class isn't partial).
    /// </summary>
    public static class DerbyGameStateRpc
    {
        /// <summary>
        /// Runs RpcOnPlayerKilled on every client; the host's local client runs it here, remote
        /// clients get a message.
        /// </summary>
        public static void CallRpcOnPlayerKilled(this DerbyGameState gameState, NetworkInstanceId receiverId,
            NetworkInstanceId instigatorId, byte deathFlags)
        {
            gameState.CallRpc(nameof(DerbyGameState.RpcOnPlayerKilled), receiverId, instigatorId, deathFlags);
        }
    }
}
