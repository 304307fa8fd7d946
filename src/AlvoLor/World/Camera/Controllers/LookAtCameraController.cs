using UnityEngine;

namespace AlvoLor.World.Camera.Controllers
{
    /// <summary>
    /// Keeps the camera where it is and turns it to the view target.
    /// </summary>
    public class LookAtCameraController : CameraController
    {
        protected override void GetPose(Transform camera, Transform target, out Vector3 position, out Quaternion rotation)
        {
            position = camera.position;
            rotation = Quaternion.LookRotation(target.position - camera.position);
        }
    }
}
