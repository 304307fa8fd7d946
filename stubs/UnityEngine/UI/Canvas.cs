// Stand-in for the Unity engine (UnityEngine): Canvas, CanvasGroup and RectTransformUtility; nothing is drawn or laid out.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>No layout is computed, so there is nothing to update.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;

        public bool interactable = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>Treats the screen as the canvas plane (screen-space overlay); the camera is not used.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
