using AlvoLor.World.Actors;

namespace AlvoLor.World.Damage
{
    /// <summary>
    /// One hit on an actor. IsSimulation marks damage predicted on a client and not applied.
    /// </summary>
    public class DamageEvent
    {
        public Actor Receiver { get; set; }
        public Actor Instigator { get; set; }
        public int Damage { get; set; }
        public bool IsSimulation { get; set; }

        public DamageEvent(Actor receiver, Actor instigator, int damage, bool isSimulation = false)
        {
            Receiver = receiver;
            Instigator = instigator;
            Damage = damage;
            IsSimulation = isSimulation;
        }
    }
}
