// Stand-in for the Unity engine (UnityEngine.Networking): the UNet attributes the weaver reads.
using System;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}
