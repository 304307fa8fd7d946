/*
 * Turns its box collider into a trigger and raises OnPawnEntered when a collider with an attached
 * rigidbody carrying a Pawn enters. Colliders without a rigidbody are ignored.
 */
using AlvoLor.World.Actors.Pawns;
using UnityEngine;

namespace Derby.Gameplay.Racing {
    [RequireComponent(typeof(BoxCollider))]
    public class CheckPoint : MonoBehaviour {
        public delegate void PawnEnteredHandler(Pawn pawn, CheckPoint checkpoint);
        public event PawnEnteredHandler OnPawnEntered;

        private BoxCollider boxCollider;

        protected virtual void Awake() {
            boxCollider = GetComponent<BoxCollider>();
            boxCollider.isTrigger = true;
        }

        private void OnTriggerEnter(Collider collider) {
            if(collider.attachedRigidbody == null) {
                return;
            }
            // Looks for the Pawn on the rigidbody's object, not the collider's, so colliders on
            // child objects of a vehicle still resolve to its pawn.
            Pawn pawn = collider.attachedRigidbody.GetComponent<Pawn>();
            if(pawn != null && OnPawnEntered != null) {
                OnPawnEntered(pawn, this);
            }
        }
    }
}
