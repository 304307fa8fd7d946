using System.Collections.Generic;
using AlvoLor.Core;
using UnityEngine.EventSystems;

namespace AlvoLor.Input
{
    public class InputManager : Manager<InputManager>
    {
        public MotionInputProcessor MotionInputProcessor { get; private set; } = new MotionInputProcessor();
        public TouchInputProcessor TouchInputProcessor { get; private set; } = new TouchInputProcessor();
    }

    /// <summary>
    /// Tilt steering settings.
    /// </summary>
    public class MotionInputProcessor
    {
        public bool IsAccelerometerEnabled { get; set; }

        /// <summary>
        /// The tilt angle in degrees that gives full steering.
        /// </summary>
        public float AccelerometerMaxAngleX { get; set; } = 50f;
    }

    /// <summary>
    /// The UI elements that act as touch controls.
    /// </summary>
    public class TouchInputProcessor
    {
        public List<UIBehaviour> UiBehaviours { get; } = new List<UIBehaviour>();

        public void AddUiBehaviours(params UIBehaviour[] behaviours)
        {
            UiBehaviours.AddRange(behaviours);
        }
    }
}
