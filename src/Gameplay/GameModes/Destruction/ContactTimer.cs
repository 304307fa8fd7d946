using AlvoLor.Networking;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Destruction
{
	/// <summary>
	/// Contact timer component. Used by the Destruction game state.
	/// </summary>
	public class ContactTimer
	{
		/// <summary>
		/// Time the contact timer will expire at. Can be in the past.
		/// </summary>
		public float ExpireTime;

		/// <summary>
		/// Maximum amount of seconds the timer can have left.
		/// </summary>
		public float MaxContactInterval { get; private set; }

		/// <summary>
		/// Whether the timer is enabled.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// The player this contact timer belongs to.
		/// </summary>
		public PlayerState Player { get; set; }

		/// <summary>
		/// Seconds remaining on the timer, or the maximum contact interval
		/// if not enabled.
		/// </summary>
		public float RemainingTime
		{
			// Always in [0, MaxContactInterval], even after Reset added extra time.
			get { return Mathf.Clamp(RemainingTimeUnclamped, 0, MaxContactInterval); }
		}

		/// <summary>
		/// Like <see cref="RemainingTime"/>, but does not clamp the value if it's above the
		/// maximum contact interval.
		/// </summary>
		public float RemainingTimeUnclamped
		{
			// Disabled timers report the full interval, so they never expire.
			get { return Enabled ? Mathf.Max(ExpireTime - NetplayManager.Time, 0) : MaxContactInterval; }
		}

		/// <summary>
		/// Returns a value between 0 and 1
		/// </summary>
		public float RemainingTimeNormalized
		{
			// Gives NaN or infinity when MaxContactInterval is 0.
			get { return RemainingTime / MaxContactInterval; }
		}

		/// <summary>
		/// Whether the timer has expired and the player should be wrecked.
		/// </summary>
		public bool HasExpired
		{
			// A disabled timer with a positive interval never counts as expired.
			get { return RemainingTime <= 0; }
		}

		/// <summary>
		/// Creates a new contact timer.
		/// </summary>
		public ContactTimer(PlayerState player, float maxContactInterval)
		{
			Player = player;
			MaxContactInterval = maxContactInterval;
			Enabled = true;
		}

		/// <summary>
		/// Resets the contact timer back to it's maximum value.
		/// </summary>
		/// <param name="additionalTime">Optional additional time added to the timer.</param>
		public void Reset(float additionalTime = 0)
		{
			// Extra time can push the expiry past the maximum; only RemainingTimeUnclamped shows
			// that surplus.
			ExpireTime = NetplayManager.Time + MaxContactInterval + additionalTime;
		}
	}
}
