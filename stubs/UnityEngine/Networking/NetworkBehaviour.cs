// Stand-in for the Unity engine (UnityEngine.Networking): base of networked scripts, with the weaver's SyncVar helpers.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SyncVar helpers are public here (protected in Unity) so hand-written weaver code outside the class can use them.
    /// </summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity;

        /// <summary>True while a weaver-style setter runs the hook on a host, so the hook's own write does not recurse.</summary>
        public bool syncVarHookGuard;

        public uint syncVarDirtyBits { get; private set; }

        private NetworkIdentity Identity => identity != null ? identity : (identity = GetComponent<NetworkIdentity>());

        public bool isServer => Identity != null && Identity.isServer;
        public bool isClient => Identity != null && Identity.isClient;
        public bool isLocalPlayer => Identity != null && Identity.isLocalPlayer;
        public NetworkInstanceId netId => Identity != null ? Identity.netId : NetworkInstanceId.Zero;

        /// <summary>Writes the field and marks it dirty when the value changed (hooks are the caller's part).</summary>
        public void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            fieldValue = value;
            SetDirtyBit(dirtyBit);
        }

        public void SetDirtyBit(uint dirtyBit) { syncVarDirtyBits |= dirtyBit; }

        public void ClearAllDirtyBits() { syncVarDirtyBits = 0; }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        /// <summary>
        /// Weaver-style ClientRpc call: the host's local client runs the method here; remote ready clients get the
        /// behaviour, the method's name and the arguments, written as MessageBase writes fields.
        /// </summary>
        public void CallRpc(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (NetworkServer.localClientActive) method.Invoke(this, args);
            NetworkWriter writer = new NetworkWriter();
            writer.Write(netId);
            writer.Write((byte) System.Array.IndexOf(Identity.Behaviours, this));
            writer.Write(methodName);
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++) MessageBase.Write(writer, parameters[i].ParameterType, args[i]);
            NetworkServer.SendToRemoteReady(MsgType.Rpc, writer);
        }

        internal static void InvokeRpc(NetworkReader reader)
        {
            NetworkIdentity identity;
            if (!ClientScene.objects.TryGetValue(reader.ReadNetworkId(), out identity) || identity == null) return;
            NetworkBehaviour behaviour = identity.Behaviours[reader.ReadByte()];
            MethodInfo method = behaviour.GetType().GetMethod(reader.ReadString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++) args[i] = MessageBase.Read(reader, parameters[i].ParameterType);
            method.Invoke(behaviour, args);
        }

        public virtual void OnStartServer() { }

        public virtual void OnStartClient() { }

        public virtual void OnStartLocalPlayer() { }

        public virtual void OnStartAuthority() { }

        public virtual void OnNetworkDestroy() { }
    }
}
