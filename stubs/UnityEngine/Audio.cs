// Stand-in for the Unity engine (UnityEngine): AudioSource keeps its values; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        float startedAt;
        bool playing, paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        /// <summary>Playing while looping, or until the clip's length has passed (scaled by pitch).</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (loop) return true;
                if (clip == null || (Time.time - startedAt) * Mathf.Abs(pitch) >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play() { playing = true; paused = false; startedAt = Time.time; }
        public void Stop() { playing = false; paused = false; }
    }
}
