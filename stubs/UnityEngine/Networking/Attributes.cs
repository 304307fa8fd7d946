// Stand-in for the Unity engine (UnityEngine.Networking): the UNet attributes the weaver reads.
using System;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { public int channel; }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { public int channel; }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public int channel; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkSettingsAttribute : Attribute
    {
        public int channel;
        public float sendInterval = 0.1f;
    }
}
