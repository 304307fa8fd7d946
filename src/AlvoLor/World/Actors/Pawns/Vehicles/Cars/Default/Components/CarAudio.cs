/*
 * Adds a looping engine source on a child object in AwakeComponent, then each frame plays it while
 * it is enabled, has a clip and the car is alive, stops it otherwise, and raises its pitch with
 * speed.
 */
using UnityEngine;

namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components
{
    /// <summary>
    /// Engine loop pitched by speed, crash clips, and child audio sources.
    /// </summary>
    public class CarAudio : CarComponent
    {
        public AudioClip EngineClip;
        public AudioClip[] CrashClips;

        private AudioSource engineSource;
        private bool isEngineAudioEnabled = true;

        public override void AwakeComponent()
        {
            engineSource = AddAudioSource(EngineClip, true, "Engine");
        }

        public void SetEngineAudioEnabled(bool isEnabled)
        {
            isEngineAudioEnabled = isEnabled;
        }

        public AudioSource AddAudioSource(AudioClip clip, bool loop, string name)
        {
            var child = new GameObject(name);
            // The source sits at the car's origin; it is set up here but not started.
            child.transform.parent = transform;
            child.transform.localPosition = Vector3.zero;
            var source = child.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            return source;
        }

        protected virtual void Update()
        {
            if (engineSource == null)
            {
                return;
            }
            bool play = isEngineAudioEnabled && EngineClip != null && Car.IsAlive;
            if (play && !engineSource.isPlaying)
            {
                engineSource.Play();
            }
            else if (!play && engineSource.isPlaying)
            {
                engineSource.Stop();
            }
            // Pitch is 1 at rest and grows by 1 per 100 km/h: 50 km/h gives 1.5. It is updated
            // even while the source is stopped.
            engineSource.pitch = 1f + Car.AbsSpeedKmh / 100f;
        }
    }
}
