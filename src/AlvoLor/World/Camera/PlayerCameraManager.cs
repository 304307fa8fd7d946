using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Camera.Controllers;
using UnityEngine;

namespace AlvoLor.World.Camera
{
    /// <summary>
    /// Points a player's camera at a view target through the active camera controller.
    /// </summary>
    public class PlayerCameraManager : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.Camera playerCamera;

        /// <summary>
        /// The camera this manager moves; by default the main camera.
        /// </summary>
        public UnityEngine.Camera Camera
        {
            get { return playerCamera != null ? playerCamera : (playerCamera = UnityEngine.Camera.main); }
        }

        public Pawn ViewTarget { get; private set; }

        public CameraController CameraController { get; private set; }

        public void SetViewTarget(Pawn target)
        {
            ViewTarget = target;
        }

        /// <summary>
        /// Switches to the controller of type T (added on first use); snap jumps straight to its
        /// pose.
        /// </summary>
        public T SetCameraController<T>(bool snap) where T : CameraController
        {
            var controller = GetComponent<T>();
            if (controller == null)
            {
                controller = gameObject.AddComponent<T>();
            }
            if (CameraController != null && CameraController != controller)
            {
                CameraController.enabled = false;
            }
            controller.Manager = this;
            controller.enabled = true;
            CameraController = controller;
            if (snap)
            {
                controller.UpdateCamera(1f);
            }
            return controller;
        }

        protected virtual void Update()
        {
            if (CameraController != null && CameraController.enabled)
            {
                CameraController.UpdateCamera(Mathf.Clamp01(5f * Time.deltaTime));
            }
        }
    }
}
