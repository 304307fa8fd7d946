// Stand-in for the Unity engine (UnityEngine): text-related enums used by the UI stand-in.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter }
}
