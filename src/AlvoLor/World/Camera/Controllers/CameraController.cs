using UnityEngine;

namespace AlvoLor.World.Camera.Controllers
{
    /// <summary>
    /// Moves the manager's camera towards a pose chosen from the view target.
    /// </summary>
    public abstract class CameraController : MonoBehaviour
    {
        public PlayerCameraManager Manager { get; set; }

        /// <summary>
        /// Moves the camera by blend (0..1) towards this controller's pose.
        /// </summary>
        public void UpdateCamera(float blend)
        {
            var camera = Manager != null ? Manager.Camera : null;
            var target = Manager != null ? Manager.ViewTarget : null;
            if (camera == null || target == null)
            {
                return;
            }
            Vector3 position;
            Quaternion rotation;
            GetPose(camera.transform, target.Transform, out position, out rotation);
            camera.transform.position = Vector3.Lerp(camera.transform.position, position, blend);
            camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, rotation, blend);
        }

        protected abstract void GetPose(Transform camera, Transform target, out Vector3 position, out Quaternion rotation);
    }
}
