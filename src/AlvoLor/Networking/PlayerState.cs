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
        public bool HasFinishedJoining { get; private set; }
        public PlayerController Controller { get; set; }
        public PlayerInfo PlayerInfo { get; set; }

        public event Action<PlayerState, Pawn, Pawn> OnPawnChanged;

        /// <summary>Weaver-style SyncVar setter (bit 0x40): on a host every server write runs the hook.</summary>
        internal bool NetworkHasFinishedJoining
        {
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    SetHasFinishedJoining(value);
                    syncVarHookGuard = false;
                }
                HasFinishedJoining = value;
                SetDirtyBit(0x40u);
            }
        }

        private void SetHasFinishedJoining(bool value)
        {
            HasFinishedJoining = value;
            if (value && GameState.Instance != null)
            {
                GameState.Instance.NotifyPlayerFinishedJoining(this);
            }
        }

        public virtual void SerializePlayerProfile(NetworkWriter writer)
        {
        }

        public virtual void DeserializePlayerProfile(NetworkReader reader)
        {
        }

        public virtual void DeserializeBotPlayerProfile()
        {
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            if (GameState.Instance != null) GameState.Instance.AddPlayerState(this);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (GameState.Instance != null) GameState.Instance.AddPlayerState(this);
        }

        /// <summary>The local player sends its profile; the server then finishes its joining.</summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            if (GameState.Instance != null) GameState.Instance.SendPlayerProfile(this);
        }

        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();
            if (GameState.Instance != null)
            {
                GameState.Instance.RemovePlayerState(this);
            }
        }

        /// <summary>Raised by the controller's Possess (which also tells the game state).</summary>
        internal void RaisePawnChanged(Pawn newPawn, Pawn oldPawn)
        {
            OnPawnChanged?.Invoke(this, newPawn, oldPawn);
        }
    }
}
