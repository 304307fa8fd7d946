// Stand-in for the Unity engine (UnityEngine): asset types (ScriptableObject, TextAsset, Sprite, clips); art assets are blank.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serial.InitFields(so);
            so.Wake();
            return so;
        }

        internal void Wake() { Call("Awake"); Call("OnEnable"); }

        internal void Call(string method)
        {
            var m = Behaviour.Find(GetType(), method, 0);
            if (m != null) Behaviour.Invoke(this, m, null);
        }
    }

    public class TextAsset : Object
    {
        internal string content = "";
        public TextAsset() { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public sealed class Sprite : Object
    {
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Unlike Unity, where an AudioClip's length is read-only and comes from the audio data,
        /// this stub's length can be set and starts at 1 second.
        /// </summary>
        public float length { get; set; } = 1f;
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }
}
