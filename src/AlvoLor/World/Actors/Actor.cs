/*
 * Keeps health for a networked object and syncs it to clients by writing max and current health
 * whenever it is marked dirty. ApplyDamage lowers health unless the event is a simulation, raises
 * OnDamaged, and at zero calls Die, which flags the actor dead once and raises OnDeath;
 * ResetHealth revives it.
 */
using System;
using AlvoLor.World.Damage;
using UnityEngine;
using UnityEngine.Networking;

namespace AlvoLor.World.Actors
{
    /// <summary>
    /// A networked world object with health; damage and death raise events.
    /// </summary>
    public class Actor : NetworkBehaviour
    {
        [SerializeField]
        private int maxHealth = 100;
        /// <summary>
        /// -1 means unset: Health then reports maxHealth until damage, a reset or the server's
        /// value sets it.
        /// </summary>
        private int health = -1;
        private bool isDead;
        private NetworkIdentity networkIdentity;

        public event Action<DamageEvent> OnDamaged;
        public event Action<DamageEvent> OnDeath;

        public Transform Transform { get { return transform; } }

        public NetworkIdentity NetworkIdentity
        {
            get { return networkIdentity != null ? networkIdentity : (networkIdentity = GetComponent<NetworkIdentity>()); }
        }

        /// <summary>
        /// SetDirtyBit flags the behaviour so OnSerialize sends the new values in the next network
        /// update.
        /// </summary>
        public int MaxHealth { get { return maxHealth; } set { maxHealth = value; SetDirtyBit(1u); } }

        public int Health { get { return health < 0 ? maxHealth : health; } protected set { health = value; SetDirtyBit(1u); } }

        public bool IsAlive { get { return !isDead; } }

        public virtual void ResetHealth()
        {
            health = maxHealth;
            isDead = false;
            SetDirtyBit(1u);
        }

        /// <summary>
        /// Clients get the server's health, for their HUD.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            writer.Write(maxHealth);
            // Writes Health, not the field, so an unset value goes out as maxHealth.
            writer.Write(Health);
            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            maxHealth = reader.ReadInt32();
            health = reader.ReadInt32();
        }

        /// <summary>
        /// Applies the damage (simulated damage only raises OnDamaged); dies at 0 HP.
        /// </summary>
        public virtual void ApplyDamage(DamageEvent damageEvent)
        {
            if (isDead)
            {
                return;
            }
            if (!damageEvent.IsSimulation)
            {
                // Clamped at 0: health 30 and damage 50 give 0, which triggers Die below.
                Health = Mathf.Max(0, Health - damageEvent.Damage);
            }
            if (OnDamaged != null)
            {
                OnDamaged(damageEvent);
            }
            // OnDamaged runs before death, so its listeners still see IsAlive as true.
            if (!damageEvent.IsSimulation && Health == 0)
            {
                Die(damageEvent);
            }
        }

        public void Die()
        {
            Die(new DamageEvent(this, null, Health));
        }

        protected virtual void Die(DamageEvent damageEvent)
        {
            // Makes a second death, e.g. Die after lethal damage, raise OnDeath only once.
            if (isDead)
            {
                return;
            }
            health = 0;
            isDead = true;
            if (OnDeath != null)
            {
                OnDeath(damageEvent);
            }
        }
    }
}
