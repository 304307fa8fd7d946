// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Text and Image; they keep their values, nothing is drawn.
namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public bool raycastTarget = true;

        public RectTransform rectTransform
        {
            get
            {
                var rect = GetComponent<RectTransform>();
                return rect != null ? rect : gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public class Text : Graphic
    {
        public string text = "";

        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite;

        public Type type;

        [SerializeField] private float m_FillAmount = 1f;

        /// <summary>Clamped to 0..1 (NaN passes through, as in Unity).</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }
}
