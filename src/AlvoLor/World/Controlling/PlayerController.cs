using UnityEngine;

namespace AlvoLor.World.Controlling
{
    /// <summary>
    /// The controller of a player (human or bot), linked to its PlayerState; a local human drives
    /// with the keys.
    /// </summary>
    public class PlayerController : Controller
    {
        protected virtual void Update()
        {
            if (Player == null || Player.IsBot || !Player.isLocalPlayer || !InputEnabled)
            {
                return;
            }
            ControllerInput.MoveX.Value = Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
            ControllerInput.MoveY.Value = Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
            ControllerInput.Speed = UnityEngine.Input.GetKey(KeyCode.Space);
        }

        private static float Axis(KeyCode key, KeyCode altKey)
        {
            return UnityEngine.Input.GetKey(key) || UnityEngine.Input.GetKey(altKey) ? 1f : 0f;
        }
    }
}
