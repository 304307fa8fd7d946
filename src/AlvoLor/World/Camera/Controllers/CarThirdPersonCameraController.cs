using UnityEngine;

namespace AlvoLor.World.Camera.Controllers
{
    /// <summary>
    /// Follows behind and above the view target, looking at it.
    /// </summary>
    public class CarThirdPersonCameraController : CameraController
    {
        public float Distance = 7f;
        public float Height = 3f;

        protected override void GetPose(Transform camera, Transform target, out Vector3 position, out Quaternion rotation)
        {
            position = target.position - target.forward * Distance + Vector3.up * Height;
            rotation = Quaternion.LookRotation(target.position - position);
        }
    }
}
