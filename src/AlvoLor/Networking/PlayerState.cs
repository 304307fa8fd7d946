using System;
using AlvoLor.Gameplay.GameType;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Controlling;
using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    /// <summary>A player's networked state, on the server and every client. Subclasses own SyncVar bits 0x01-0x20.</summary>
    public class PlayerState : NetworkBehaviour
    {
        public string Name { get; set; }
        public bool IsBot { get; set; }
        public bool IsHost { get; set; }
        public NetworkInstanceId NumId { get; set; }
        public short ControllerId { get; set; }
        public bool HasFinishedJoining { get; set; }
        public PlayerController Controller { get; set; }
        public PlayerInfo PlayerInfo { get; set; }

        public event Action<PlayerState, Pawn, Pawn> OnPawnChanged;

        public virtual void SerializePlayerProfile(NetworkWriter writer)
        {
        }

        public virtual void DeserializePlayerProfile(NetworkReader reader)
        {
        }

        public virtual void DeserializeBotPlayerProfile()
        {
        }

        internal void RaisePawnChanged(Pawn newPawn, Pawn oldPawn)
        {
            OnPawnChanged?.Invoke(this, newPawn, oldPawn);
            if (GameState.Instance != null)
            {
                GameState.Instance.NotifyPawnChanged(this, newPawn, oldPawn);
            }
        }
    }
}
