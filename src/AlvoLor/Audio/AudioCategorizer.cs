using UnityEngine;

namespace AlvoLor.Audio
{
    /// <summary>
    /// Keeps the AudioSource on this object at its category's volume.
    /// </summary>
    public class AudioCategorizer : MonoBehaviour
    {
        public AudioCategory Category;

        private AudioSource source;

        protected virtual void Update()
        {
            if (source == null)
                source = GetComponent<AudioSource>();
            if (source != null)
                source.volume = AudioManager.GetVolume(Category);
        }
    }
}
