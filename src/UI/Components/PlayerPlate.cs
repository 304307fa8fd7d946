/*
 * Shows a player's name, color icon and health bar above their pawn. Setting Player subscribes to
 * the controller's pawn possession, and each new pawn gets damage and death handlers and becomes
 * the plate's parent at Offset. Every frame the plate turns to match the main camera, follows the
 * pawn and redraws the health and damage fills; hits add to a damage segment that holds for a
 * second and then eases away. Death hides the plate, and destruction unbinds events and reports to
 * OnDestroyed.
 */
namespace Derby.UI.Components
{
	using System;
	using Derby.Gameplay.GameModes.Derby;
	using AlvoLor.UI;
	using AlvoLor.Networking;
	using AlvoLor.World.Actors.Pawns;
	using AlvoLor.World.Damage;
	using UnityEngine;
	using UnityEngine.UI;

	public class PlayerPlate : MonoBehaviour
	{
		/// <summary>
		/// Seconds the damage segment stays at full size after the latest hit before it starts
		/// shrinking.
		/// </summary>
		private const float MaxDamageDisplayTime = 1.0f;

		public Action<PlayerPlate> OnDestroyed;

		public Text NameText;

		public Image HealthBarFill;

		public Image DamageBarFill;

		public Image IconImage;

		private float normalizedHealth;

		/// <summary>
		/// Fraction of max health taken by recent hits, summed per hit and eased toward zero.
		/// </summary>
		private float normalizedDamage;

		private float damageDisplayTime;

		private float healthLerpSpeed = 5.0f;

		private Pawn pawn;

		private PlayerState player;

		public RectTransform RectTransform
		{
			get;
			private set;
		}

		public string Name
		{
			get
			{
				return this.NameText.text;
			}
			set
			{
				this.NameText.text = TextTools.ToRichText(value);
			}
		}

		public float HealthLerpSpeed
		{
			get
			{
				return healthLerpSpeed;
			}
			set
			{
				healthLerpSpeed = value;
			}
		}

		public Vector3 Offset
		{
			get;
			set;
		}

		public PlayerState Player
		{
			get
			{
				return this.player;
			}
			set
			{
				this.SetPlayer(value);
			}
		}

		protected virtual void Awake()
		{
			this.RectTransform = this.GetComponent<RectTransform>();
		}

		protected virtual void OnDestroy()
		{
			this.UnbindEvents();

			if (this.OnDestroyed != null)
			{
				this.OnDestroyed.Invoke(this);
			}
		}

		protected virtual void Update()
		{
			this.UpdatePose();
			this.UpdateHealth();
		}

		public virtual void UpdatePose()
		{
			Camera camera = Camera.main;

			if (camera != null)
			{
				this.RectTransform.rotation = camera.transform.rotation;
			}
			
			if (this.pawn != null)
			{
				this.RectTransform.position = this.pawn.Transform.position + this.Offset;
			}
		}

		private void UpdateHealth()
		{
			// No pawn reads as zero health.
			this.normalizedHealth = this.pawn != null ? (this.pawn.Health / (float)this.pawn.MaxHealth) : 0.0f;

			if (Math.Abs(this.HealthBarFill.fillAmount - this.normalizedHealth) > 0.001)
			{
				this.HealthBarFill.fillAmount = this.normalizedHealth;
			}

			// Damage fill is not visible.
			if (Math.Abs(this.normalizedDamage) < 0.001)
			{
				this.DamageBarFill.fillAmount = 0.0f;
			}
			else
			{
				// Calculations for Damage fill.
				// As the amount of damage increases, the Damage bar progresses backward towards the DamageBarFill.
				float fillWidth = this.HealthBarFill.rectTransform.rect.width;
				
				// Example: bar width 200, health 0.6 and damage 0.2 give minValue 120, damage
				// width 40 and remaining width 80, so the damage fill starts at 120 and fills 0.5
				// of the rest, covering just the health lost.
				float minValue = fillWidth * this.normalizedHealth;
				float adjustedDamageWidth = this.normalizedDamage * fillWidth;
				float remainingWidth = fillWidth - minValue;
				float normalizedDamageWidth = adjustedDamageWidth / remainingWidth;

				this.DamageBarFill.rectTransform.offsetMin = new Vector2(minValue, 0.0f);
				this.DamageBarFill.rectTransform.offsetMax = Vector2.zero;
				this.DamageBarFill.fillAmount = normalizedDamageWidth;

				// Decrease the damage with time.
				this.damageDisplayTime += Time.deltaTime;

				if (this.damageDisplayTime > MaxDamageDisplayTime)
				{
					// With speed 5 at 0.02 seconds a frame, each frame keeps 90 percent of the
					// damage fraction.
					this.normalizedDamage = Mathf.Lerp(this.normalizedDamage, 0.0f, Time.deltaTime * this.HealthLerpSpeed);
				}
			}
		}

		private void SetPlayer(PlayerState newPlayer)
		{
			this.UnbindEvents();

			this.player = newPlayer;

			this.Name = this.player.Name;

			// The player must be a DerbyPlayerState; the cast throws otherwise.
			DerbyPlayerState derbyPlayer = (DerbyPlayerState)this.player;
			this.IconImage.color = derbyPlayer.Color;

			this.player.Controller.OnPossessPawn += this.OnPawnChanged;
			
			this.pawn = this.Player.Controller.Pawn;

			if (this.pawn != null)
			{
				// Runs the same binding and parenting that a later possession would.
				this.OnPawnChanged(this.pawn, null);
			}

			this.UpdatePose();
		}

		private void UnbindEvents()
		{
			if (this.player != null)
			{
				this.player.Controller.OnPossessPawn -= this.OnPawnChanged;
			}

			if (this.pawn != null)
			{
				this.UnbindPawnEvents(this.pawn);
			}
		}

		private void BindPawnEvents(Pawn newPawn)
		{
			newPawn.OnDamaged += this.OnPawnDamaged;
			newPawn.OnDeath += this.OnPawnDeath;
		}

		private void UnbindPawnEvents(Pawn oldPawn)
		{
			oldPawn.OnDamaged -= this.OnPawnDamaged;
			oldPawn.OnDeath -= this.OnPawnDeath;
		}

		private void OnPawnChanged(Pawn newPawn, Pawn oldPawn)
		{
			if (this.pawn != null)
			{
				this.UnbindPawnEvents(this.pawn);
			}

			this.pawn = newPawn;

			if (this.pawn == null)
			{
				return;
			}

			this.BindPawnEvents(this.pawn);

			// Parents the plate to the pawn so it moves with it; Update still sets the world
			// position each frame.
			this.RectTransform.SetParent(this.pawn.Transform);
			this.RectTransform.localRotation = Quaternion.identity;
			this.RectTransform.localPosition = this.Offset;

			this.UpdateHealth();
		}

		private void OnPawnDamaged(DamageEvent damageEvent)
		{
			// Simulated damage events leave the plate unchanged.
			if (damageEvent.IsSimulation)
			{
				return;
			}

			this.damageDisplayTime = 0.0f;
			// Hits add up: two hits of 10 on a pawn with 100 max health give 0.2.
			this.normalizedDamage += (float)damageEvent.Damage / (float)this.pawn.MaxHealth;
		}

		private void OnPawnDeath(DamageEvent damageEvent)
		{
			this.UnbindPawnEvents(this.pawn);
			this.gameObject.SetActive(false);
		}
	}
}
