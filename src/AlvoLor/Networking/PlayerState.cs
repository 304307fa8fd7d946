/*
 * Networked per-player component that writes its name, bot and host flags, ids and controller id
 * once, in the initial state. After that it writes a packed dirty mask, then only the join flag
 * and possessed-pawn id whose bits are set. Clients read the same layout in the same order. A pure
 * client creates its own PlayerController in OnStartClient and possesses the pawn by network id
 * once ClientScene can find it, retrying each Update while an id is pending. The local player on a
 * pure client also sends an InputMessage whenever its controller's move, speed or enabled state
 * changes. Lifecycle callbacks add and remove the state in GameState.Instance.
 */
using System;
using AlvoLor.Gameplay.GameType;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.Networking.Messages;
using AlvoLor.World.Controlling;
using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    /// <summary>
    /// A player's networked state, on the server and every client. Subclasses own SyncVar bits
    /// 0x01-0x20.
    /// </summary>
    public class PlayerState : NetworkBehaviour
    {
        public string Name { get; set; }
        public bool IsBot { get; set; }
        public bool IsHost { get; set; }
        public NetworkInstanceId NumId { get; set; }
        public short ControllerId { get; set; }
        /// <summary>
        /// Server code writes this through NetworkHasFinishedJoining, so the change is marked dirty
        /// and reaches clients.
        /// </summary>
        public bool HasFinishedJoining { get; private set; }
        public PlayerController Controller { get; set; }
        public PlayerInfo PlayerInfo { get; set; }

        /// <summary>
        /// Raised on the server and on clients with (this, new pawn, old pawn).
        /// </summary>
        public event Action<PlayerState, Pawn, Pawn> OnPawnChanged;

        /// <summary>
        /// Bits of this class's state: finished joining (0x40), the possessed pawn (0x80).
        /// </summary>
        private const uint JoinedBit = 0x40u, PawnBit = 0x80u;

        /// <summary>
        /// On a remote client: the pawn the server gave this player, until it has spawned here.
        /// </summary>
        private NetworkInstanceId pendingPawnId;
        /// <summary>
        /// The last input sent, which Update compares against. It starts as a fresh message, so the
        /// first input that differs from its defaults is sent.
        /// </summary>
        private InputMessage sentInput = new InputMessage();

        /// <summary>
        /// Weaver-style SyncVar setter (bit 0x40): on a host every server write runs the hook.
        /// </summary>
        internal bool NetworkHasFinishedJoining
        {
            set
            {
                // On a host the server and local client share this object, so the join
                // notification runs here as well. syncVarHookGuard keeps a write made from inside
                // the hook from running the hook again.
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    SetHasFinishedJoining(value);
                    syncVarHookGuard = false;
                }
                HasFinishedJoining = value;
                // Marks bit 0x40 so the next OnSerialize includes the join flag.
                SetDirtyBit(JoinedBit);
            }
        }

        private void SetHasFinishedJoining(bool value)
        {
            HasFinishedJoining = value;
            // Only a true value notifies GameState; writing false just stores it.
            if (value && GameState.Instance != null)
            {
                GameState.Instance.NotifyPlayerFinishedJoining(this);
            }
        }

        /// <summary>
        /// Weaver-style: the whole state first (name, kind, ids), then only the changed bits.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            // The initial state always writes both fields. Otherwise the mask keeps only this
            // class's bits: syncVarDirtyBits 0x81 gives 0x80, so only the pawn id follows.
            uint dirty = initialState ? JoinedBit | PawnBit : syncVarDirtyBits & (JoinedBit | PawnBit);
            if (initialState)
            {
                writer.Write(Name);
                writer.Write(IsBot);
                writer.Write(IsHost);
                writer.Write(NumId);
                writer.Write(ControllerId);
            }
            else
            {
                // The mask goes before the values so OnDeserialize knows which ones follow. The
                // initial state writes no mask, and the reader assumes both bits.
                writer.WritePackedUInt32(dirty);
            }
            if ((dirty & JoinedBit) != 0)
            {
                writer.Write(HasFinishedJoining);
            }
            if ((dirty & PawnBit) != 0)
            {
                // The id comes from the controller's current pawn at write time. With no
                // controller or no pawn it is an empty id, which makes clients unpossess.
                Pawn pawn = Controller != null ? Controller.Pawn : null;
                writer.Write(pawn != null ? pawn.netId : default(NetworkInstanceId));
            }
            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Both bits by default, matching the initial state written by OnSerialize.
            uint dirty = JoinedBit | PawnBit;
            if (initialState)
            {
                Name = reader.ReadString();
                IsBot = reader.ReadBoolean();
                IsHost = reader.ReadBoolean();
                NumId = reader.ReadNetworkId();
                ControllerId = reader.ReadInt16();
            }
            else
            {
                // Reads must stay in the exact order OnSerialize wrote them.
                dirty = reader.ReadPackedUInt32();
            }
            if ((dirty & JoinedBit) != 0)
            {
                bool joined = reader.ReadBoolean();
                // The first snapshot sets the flag silently. Only later updates go through
                // SetHasFinishedJoining and can notify GameState.
                if (initialState) HasFinishedJoining = joined;
                else SetHasFinishedJoining(joined);
            }
            if ((dirty & PawnBit) != 0)
            {
                // The id is kept first. If the pawn has not spawned on this client yet, it stays
                // pending and Update retries it.
                pendingPawnId = reader.ReadNetworkId();
                PossessPendingPawn();
            }
        }

        private void PossessPendingPawn()
        {
            // With no controller the id stays pending; OnStartClient calls this again after
            // creating one.
            if (Controller == null)
            {
                return;
            }
            // An empty id means the server's controller has no pawn, so this side unpossesses too.
            if (pendingPawnId.IsEmpty())
            {
                Controller.Possess(null);
                return;
            }
            UnityEngine.GameObject go = ClientScene.FindLocalObject(pendingPawnId);
            Pawn pawn = go != null ? go.GetComponent<Pawn>() : null;
            if (pawn != null)
            {
                // Clearing the id before possessing stops Update from retrying.
                pendingPawnId = default(NetworkInstanceId);
                Controller.Possess(pawn);
            }
        }

        /// <summary>
        /// A remote client's local player: resolves its pawn once spawned, and sends its input
        /// when it changes.
        /// </summary>
        protected virtual void Update()
        {
            // Only pure clients with a controller get past this point; the server and host skip
            // it.
            if (isServer || !isClient || Controller == null)
            {
                return;
            }
            if (!pendingPawnId.IsEmpty())
            {
                PossessPendingPawn();
            }
            ControllerInput input = Controller.ControllerInput;
            // Non-local players stop here after resolving their pawn. Input is sent only when a
            // field differs from the last message.
            if (!isLocalPlayer || (sentInput.MoveX == input.MoveX.Value && sentInput.MoveY == input.MoveY.Value
                && sentInput.Speed == input.Speed && sentInput.Enabled == Controller.InputEnabled))
            {
                return;
            }
            sentInput = new InputMessage
            {
                ControllerId = ControllerId, MoveX = input.MoveX.Value, MoveY = input.MoveY.Value, Speed = input.Speed, Enabled = Controller.InputEnabled
            };
            if (Client.Instance != null)
            {
                Client.Instance.Send(NetplayMsgType.Input, sentInput);
            }
        }

        /// <summary>
        /// These profile hooks do nothing here; subclasses override them with their own profile
        /// data.
        /// </summary>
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
            // Only pure clients create a controller here. A server-side instance keeps whatever
            // Controller was assigned to it.
            if (!isServer)
            {
                Controller = this.TryAddComponent<PlayerController>();
                Controller.Player = this;
                // Resolves a pawn id from the initial state that arrived before the controller
                // existed.
                PossessPendingPawn();
            }
            if (GameState.Instance != null) GameState.Instance.AddPlayerState(this);
        }

        /// <summary>
        /// The local player sends its profile; the server then finishes its joining.
        /// </summary>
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

        /// <summary>
        /// Raised by the controller's Possess (which also tells the game state).
        /// </summary>
        internal void RaisePawnChanged(Pawn newPawn, Pawn oldPawn)
        {
            // Only the server marks the pawn bit, so the next serialization carries the new pawn's
            // id. Clients only raise the event.
            if (isServer)
            {
                SetDirtyBit(PawnBit);
            }
            if (OnPawnChanged != null)
            {
                OnPawnChanged(this, newPawn, oldPawn);
            }
        }
    }
}
