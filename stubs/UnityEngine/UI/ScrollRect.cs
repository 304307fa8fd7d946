// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect; the scroll position is a stored value (no layout).
namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition;

        public float horizontalNormalizedPosition { get => normalizedPosition.x; set => normalizedPosition.x = value; }
    }
}
