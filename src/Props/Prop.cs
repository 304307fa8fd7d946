/*
 * A physics prop that reacts to collisions with objects on layers in CollisionMask. It can play a
 * sound at a random pitch and schedule its own destruction after a delay. The default sound clip
 * is loaded once and shared by all props. The default delay comes from the prop_destroy_delay
 * console variable unless a custom delay is set.
 */
using AlvoLor.Audio;
using AlvoLor.Core;
using AlvoLor.Core.Commands;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Derby.Props
{
	public class Prop : MonoBehaviour
	{
		protected const string SoundClipPath = "Audio/FX/PropCollision";

		public LayerMask CollisionMask;

		public bool UseCustomDestroyDelay;
		public bool DestroyOnCollision = true;
		public float CustomDestroyDelay = 5f;

		private bool isDestroying;

		public bool UseCustomCollisionSound;
		public AudioClip CustomCollisionSoundClip;
		public bool PlaySoundOnCollision = true;

		protected Vector2 PitchRange = new Vector2(.9f, 1.1f);

		private static AudioClip collisionSoundClip;
		/// <summary>
		/// A separate flag means the load runs only once, even if the clip is not found and stays
		/// null.
		/// </summary>
		private static bool collisionSoundClipLoaded;

		public static FloatConVar PropDestroyDelay =
			new FloatConVar("prop_destroy_delay", 5f, "How long it takes before props are destroyed after being hit.");

		protected virtual void Awake()
		{
			// Load collision sound clip
			if (!collisionSoundClipLoaded)
			{
				collisionSoundClip = ResourcesManager.Load<AudioClip>(SoundClipPath);
				collisionSoundClipLoaded = true;
			}
		}

		protected virtual void OnCollisionEnter(Collision collision)
		{
			// Make sure we're hitting objects in our collision mask
			if (!IsInCollisionMask(collision.gameObject))
				return;

			if (PlaySoundOnCollision)
				PlayCollisionSound();

			if (DestroyOnCollision)
				Destroy();
		}

		protected virtual void PlayCollisionSound()
		{
			// A null clip, whether custom or default, plays nothing.
			var clip = UseCustomCollisionSound ? CustomCollisionSoundClip : collisionSoundClip;
			if (clip == null)
				return;

			// Play sound
			var audioSource = AudioManager.PlayClip3D(clip, transform.position);
			audioSource.pitch = Random.Range(PitchRange.x, PitchRange.y);
		}

		protected virtual void Destroy()
		{
			// Stops repeated hits from scheduling the destruction again.
			if (isDestroying)
				return;

			isDestroying = true;
			var destroyDelay = UseCustomDestroyDelay ? CustomDestroyDelay : PropDestroyDelay.Value;
			// Written as Object.Destroy because this class's own Destroy method hides Unity's.
			Object.Destroy(gameObject, destroyDelay);
		}

		protected virtual bool IsInCollisionMask(GameObject targetGameObject)
		{
			// A layer matches when its bit is set in the mask. For example, layer 9 gives bit 512.
			var layerBit = 1 << targetGameObject.layer;
			return (CollisionMask.value & layerBit) == layerBit;
		}
	}
}
