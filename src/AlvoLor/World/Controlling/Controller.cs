using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Camera;
using AlvoLor.World.Camera.Controllers;
using UnityEngine;

namespace AlvoLor.World.Controlling
{
    /// <summary>
    /// Possesses a pawn and holds the input that drives it.
    /// </summary>
    public class Controller : MonoBehaviour
    {
        public delegate void PossessPawnHandler(Pawn newPawn, Pawn oldPawn);

        public event PossessPawnHandler OnPossessPawn;

        private PlayerCameraManager playerCameraManager;

        public Pawn Pawn { get; private set; }

        public PlayerState Player { get; set; }

        public ControllerInput ControllerInput { get; private set; } = new ControllerInput();

        /// <summary>
        /// On from the start, so a bot added mid-round drives (DerbyGameMode spawns it at once);
        /// rounds switch it off and on.
        /// </summary>
        public bool InputEnabled { get; set; } = true;

        public PlayerCameraManager PlayerCameraManager
        {
            get
            {
                if (playerCameraManager == null)
                {
                    playerCameraManager = GetComponent<PlayerCameraManager>() ?? gameObject.AddComponent<PlayerCameraManager>();
                }
                return playerCameraManager;
            }
        }

        public void ResetInput()
        {
            ControllerInput.Reset();
        }

        /// <summary>
        /// Takes the pawn (null releases it); raises OnPossessPawn, the player's OnPawnChanged and
        /// the game state's pawn-change hooks.
        /// </summary>
        public virtual void Possess(Pawn newPawn)
        {
            var oldPawn = Pawn;
            if (oldPawn == newPawn)
            {
                return;
            }
            if (oldPawn != null && oldPawn.Controller == this)
            {
                oldPawn.Controller = null;
            }
            Pawn = newPawn;
            if (newPawn != null)
            {
                if (newPawn.Controller != null && newPawn.Controller != this)
                {
                    newPawn.Controller.Possess(null);
                }
                newPawn.Controller = this;
            }
            if (OnPossessPawn != null)
            {
                OnPossessPawn(newPawn, oldPawn);
            }
            if (newPawn != null && Player != null && Player.isLocalPlayer)
            {
                PlayerCameraManager.SetViewTarget(newPawn);
                PlayerCameraManager.SetCameraController<CarThirdPersonCameraController>(true);
            }
            if (Player != null)
            {
                Player.RaisePawnChanged(newPawn, oldPawn);
                if (GameState.Instance != null)
                {
                    GameState.Instance.NotifyPawnChanged(Player, newPawn, oldPawn);
                }
            }
        }
    }
}
