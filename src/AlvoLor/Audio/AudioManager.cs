/*
 * Plays audio clips on throwaway GameObjects and keeps a volume for each category in PlayerPrefs.
 * SetVolume saves a value and raises OnVolumeChanged. GetVolume reads the saved value, and each
 * AudioCategorizer reads it again every frame.
 */
using System;
using AlvoLor.Core;
using UnityEngine;

namespace AlvoLor.Audio
{
    public enum AudioCategory
    {
        Music,
        Effects
    }

    /// <summary>
    /// Plays one-shot and looping clips and keeps the per-category volumes (saved in PlayerPrefs).
    /// </summary>
    public class AudioManager : Manager<AudioManager>
    {
        public static event Action<AudioCategory, float, float> OnVolumeChanged;

        public static float GetVolume(AudioCategory category)
        {
            // With nothing saved, the volume is 1 (full).
            return PlayerPrefs.GetFloat(GetVolumeKey(category), 1f);
        }

        public static void SetVolume(AudioCategory category, float volume)
        {
            // Example: 1.4 is stored as 1. If the value is about the same as the stored one,
            // nothing is saved and no event is raised.
            volume = Mathf.Clamp01(volume);
            var previous = GetVolume(category);
            if (Mathf.Approximately(previous, volume))
                return;

            PlayerPrefs.SetFloat(GetVolumeKey(category), volume);
            if (OnVolumeChanged != null)
                OnVolumeChanged(category, previous, volume);
        }

        /// <summary>
        /// Plays a clip without position on a new object in the current scene; a one-shot object
        /// destroys itself when done.
        /// </summary>
        public static AudioSource PlayClip2D(AudioClip clip, bool loop = false)
        {
            // 2D and 3D playback differ only in the object's position.
            return Play(clip, Vector3.zero, loop);
        }

        public static AudioSource PlayClip3D(AudioClip clip, Vector3 position, bool loop = false)
        {
            return Play(clip, position, loop);
        }

        private static AudioSource Play(AudioClip clip, Vector3 position, bool loop)
        {
            var go = new GameObject("Audio: " + (clip != null ? clip.name : "none"));
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            // The categorizer keeps this source at the Effects volume, so later volume changes
            // reach clips that are already playing.
            go.AddComponent<AudioCategorizer>().Category = AudioCategory.Effects;
            source.Play();
            if (!loop)
                Destroy(go, clip != null ? clip.length + 0.1f : 0f);
            return source;
        }

        private static string GetVolumeKey(AudioCategory category)
        {
            // Example: the Music category is saved under the key "VolumeMusic".
            return "Volume" + category;
        }
    }
}
