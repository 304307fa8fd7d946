/*
 * Car visuals component that adds nitro exhaust particles and a pooled explosion effect. On awake
 * it subscribes to the vehicle's death, builds a pool of five explosion effects and creates one
 * stopped nitro effect under each exhaust root. SetNitroEffectEnabled starts or stops them all,
 * and each death moves the next pooled explosion to the car's position.
 */
using UnityEngine;
using AlvoLor.World.Damage;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;
using AlvoLor.Core;
using AlvoLor.Tools.Pooling;
using AlvoLor.Tools;

namespace Derby.Actors.Cars.Derby.Components {
    public class DerbyCarVisuals : CarVisuals {
        public Transform[] ExhaustEmissionRoots;
        public ParticleSystem NitroEffectPrefab;

        private ParticleSystem[] nitroEffects;

        private GameObjectPool explosionEffectPool;

        public DerbyCarVisuals() {
        }

        public DerbyCar DerbyCar { get; private set; }

        public bool IsNitroActive { get; private set; }

        public override void AwakeComponent() {
            base.AwakeComponent();

            DerbyCar = Vehicle as DerbyCar;
            Vehicle.OnDeath += OnDeath;

            explosionEffectPool = PoolingManager.Instance.CreatePool<ParticleSystem>(
                "FX/car_explosion", 5, false);

            CreateNitroEffect();
        }

        protected virtual void Update() {
        }

        protected virtual void CreateNitroEffect() {
            if (NitroEffectPrefab == null) {
                return;
            }

            // With no prefab this is skipped entirely and nitroEffects stays null, which
            // SetNitroEffectEnabled treats as nothing to toggle.
            nitroEffects = new ParticleSystem[ExhaustEmissionRoots.Length];

            for (int i = 0; i < ExhaustEmissionRoots.Length; i++) {
                var effect = GameObject.Instantiate(NitroEffectPrefab);
                // Stopped at creation, so the exhaust stays off until nitro is enabled.
                effect.Stop(true);

                var effectTransform = effect.transform;
                // Parented with zeroed local position, rotation and unit scale, so each effect
                // sits exactly on its exhaust root and follows the car.
                effectTransform.parent = ExhaustEmissionRoots[i];
                effectTransform.localPosition = Vector3.zero;
                effectTransform.localRotation = Quaternion.identity;
                effectTransform.localScale = Vector3.one;

                nitroEffects[i] = effect;
            }
        }

        public void SetNitroEffectEnabled(bool isEnabled) {
            // Returning early when the requested state matches IsNitroActive avoids touching every
            // particle system on repeated calls.
            if (isEnabled == IsNitroActive
                || nitroEffects == null) {
                return;
            }

            for (int i = 0; i < nitroEffects.Length; i++) {
                var effect = nitroEffects[i];

                if (isEnabled && !effect.isPlaying) {
                    effect.Play(true);
                } else if (!isEnabled && effect.isPlaying) {
                    effect.Stop(true);
                }
            }
            
            // Recorded after the loop, so the unchanged-state check above matches what was last
            // applied.
            IsNitroActive = isEnabled;
        }

        protected virtual void OnDeath(DamageEvent damageEvent) {
            var poolHandle = explosionEffectPool.GetNext();
            poolHandle.Transform.position = Vehicle.Transform.position;
        }
    }
}
