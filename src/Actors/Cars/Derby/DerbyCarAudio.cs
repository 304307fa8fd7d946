/*
 * Car audio component that adds a nitro sound and starts or stops it each update to follow the
 * car's nitro state. It also loads crash clips from resources on awake.
 */
using UnityEngine;
using AlvoLor.Tools;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;

namespace Derby.Actors.Cars.Derby {
    [RequireComponent(typeof(DerbyCar))]
    public class DerbyCarAudio : CarAudio {
        public DerbyCar DerbyCar { get; private set; }

        public AudioClip NitroClip;

        [Range(0f, 1f)]
        public float NitroVolume = 1f;

        private AudioSource nitroSource;

        public DerbyCarAudio() {
        }

        public override void AwakeComponent() {
            base.AwakeComponent();
            // A direct cast, which throws if the car is not a DerbyCar; RequireComponent only
            // ensures that one is present.
            DerbyCar = (DerbyCar) Car;

            nitroSource = AddAudioSource(NitroClip, true, "Nitro");
            CrashClips = ResourcesManager.LoadAll<AudioClip>("Audio/Car/Crash");
        }

        protected override void Update() {
            base.Update();
            UpdateNitro();
        }

        protected virtual void UpdateNitro() {
            // Volume is reapplied on every update, so changes to NitroVolume take effect while the
            // sound is playing.
            nitroSource.volume = NitroVolume;

            if (DerbyCar.IsNitroActive && !nitroSource.isPlaying) {
                nitroSource.Play();
            } else if (!DerbyCar.IsNitroActive && nitroSource.isPlaying) {
                nitroSource.Stop();
            }
        }
    }
}
