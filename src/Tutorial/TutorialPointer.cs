/*
 * Groups everything drawn for one tutorial highlight: the line, the selection frame and an
 * optional overlay button. TutorialManager repositions them together and destroys them together.
 */
namespace Derby.Tutorial {
    using UnityEngine;
    using UnityEngine.UI;
    using AlvoLor.UI;

    public class TutorialPointer {
        public RectTransform Origin;
        public RectTransform Target;
        public LineRenderer LineRenderer;
        public Image Image;
        public RectTransform Overlay;
        public Button Button;
        public Button OverlayButton;
        public bool HasSkippedFrame;
        private bool showLine = true;
        public int CreationFrame;

        public bool ShowLine {
            get { return showLine; }
            set { showLine = value; }
        }

        public void SetSelectionFramePadding(float padding) {
            Vector2 offset = Vector2.one * padding;
            SetSelectionFramePadding(offset, offset);
        }

        /// <summary>
        /// Grows the frame past its parent. min is subtracted from the lower corner and max added
        /// to the upper one, so a padding of 5 extends every edge by 5 units.
        /// </summary>
        public void SetSelectionFramePadding(Vector2 min, Vector2 max) {
            var rect = Image.GetComponent<RectTransform>();
            rect.offsetMin = new Vector2(-min.x, -min.y);
            rect.offsetMax = max;
        }

        /// <summary>
        /// Only pointers with a Button pulsate. Resetting the scale to one undoes the pulsation's
        /// last size.
        /// </summary>
        public void StopPulsate() {
            if (Button == null) return;
            if (Origin != null) {
                UiManager.StopUiCoroutines(Origin.gameObject); // Cancel any previous pulsations
            }
            var buttonRect = Button.GetComponent<RectTransform>();
            buttonRect.localScale = Vector3.one;
        }
    }
}
