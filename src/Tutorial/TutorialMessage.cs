/*
 * Holds one tutorial text from the XML file together with its placement; a MaxWidth of -1 means
 * unset and is later replaced by the default width.
 */
namespace Derby.Tutorial {
    using UnityEngine;

    public class TutorialMessage {
        public string Id { get; private set; }
        public string Text { get; private set; }
        public Vector2 Pivot;
        public Vector2 Anchor;
        public Vector2 Position;
        public float MaxWidth = -1f;

        public TutorialMessage(string id, string text) {
            this.Id = id;
            this.Text = text;
        }
    }
}
