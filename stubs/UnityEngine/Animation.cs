// Stand-in for the Unity engine (UnityEngine): legacy Animation with named states whose time runs on the simulated clock.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0 }

    public sealed class AnimationState
    {
        float baseTime, baseAt, spd = 1f;
        bool running;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length { get { return clip != null ? clip.length : 1f; } }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get { return running; } set { Rebase(); running = value; } }

        public float time
        {
            get { return running ? baseTime + (Time.time - baseAt) * spd : baseTime; }
            set { baseTime = value; baseAt = Time.time; }
        }

        public float speed { get { return spd; } set { Rebase(); spd = value; } }
        public float normalizedTime { get { return time / length; } set { time = value * length; } }

        void Rebase() { baseTime = time; baseAt = Time.time; }

        internal bool Playing
        {
            get
            {
                if (!running) return false;
                var w = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default;
                return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever || (spd >= 0 ? time < length : time > 0);
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        /// <summary>The state for a name; an unknown name gets a fresh state of a 1 s blank clip.</summary>
        public AnimationState this[string name] { get { return State(name); } }

        AnimationState State(string name)
        {
            var s = states.FirstOrDefault(x => x.name == name);
            if (s == null) states.Add(s = new AnimationState { name = name, clip = new AnimationClip { name = name } });
            return s;
        }

        public bool isPlaying { get { return states.Any(s => s.Playing); } }
        public bool IsPlaying(string name) { return states.Any(s => s.name == name && s.Playing); }
        public bool Play() { return clip != null && Play(clip.name); }

        /// <summary>
        /// Unlike Unity, which returns false for an animation it doesn't have, this stub creates
        /// the state and always returns true.
        /// </summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            Stop();
            var s = State(animation);
            s.time = 0f;
            s.enabled = true;
            return true;
        }

        /// <summary>
        /// fadeLength and mode are ignored: unlike Unity, which blends over fadeLength seconds,
        /// this stub switches at once through Play.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0f; } }
    }
}
