/*
 * Node i is an empty RectTransform under Content at x = 400·i. Selecting index i sets Content's
 * target x to −400·i, and Update lerps toward it each frame by deltaTime × 10. Capacity adds or
 * destroys nodes at the end and, with AutoSelectFirstNode, selects node 0. The buttons step the
 * selection by one, and SetSelectedNode clamps it and refreshes which buttons can be pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Components
{
    /// <summary>
    /// A row of nodes with one selected; the next/previous buttons move the selection, the content
    /// slides to it.
    /// </summary>
    public class Carousel : MonoBehaviour
    {
        public Button NextButton;
        public Button PreviousButton;
        public RectTransform Content;
        public bool AutoSelectFirstNode = true;

        private readonly List<RectTransform> nodes = new List<RectTransform>();

        public event Action<int> OnSelectionChanged;

        private const float NodeSpacing = 400f;
        private int selected;

        public int Capacity
        {
            get { return nodes.Count; }
            set
            {
                while (nodes.Count > value)
                {
                    Destroy(nodes[nodes.Count - 1].gameObject);
                    nodes.RemoveAt(nodes.Count - 1);
                }
                while (nodes.Count < value)
                {
                    var node = new GameObject("Node" + nodes.Count).AddComponent<RectTransform>();
                    node.SetParent(Content, false);
                    // The position is computed before Add, so nodes.Count is this node's index;
                    // the third node sits at x 800.
                    node.anchoredPosition = new Vector2(nodes.Count * NodeSpacing, 0f);
                    nodes.Add(node);
                }
                // Any resize resets the selection to node 0, even if another node was selected.
                if (AutoSelectFirstNode && value > 0)
                    SetSelectedNode(0);
            }
        }

        protected virtual void Awake()
        {
            // The lambdas read selected at click time. An index past either end is clamped by
            // SetSelectedNode.
            NextButton.onClick.AddListener(() => SetSelectedNode(selected + 1));
            PreviousButton.onClick.AddListener(() => SetSelectedNode(selected - 1));
        }

        /// <summary>
        /// Selects a node (clamped to the nodes there are) and raises OnSelectionChanged.
        /// </summary>
        public void SetSelectedNode(int index)
        {
            if (nodes.Count == 0)
                return;
            selected = Mathf.Clamp(index, 0, nodes.Count - 1);
            // Example with three nodes and index 5: selected becomes 2, Next is disabled and
            // Previous stays enabled.
            NextButton.interactable = selected < nodes.Count - 1;
            PreviousButton.interactable = selected > 0;
            if (OnSelectionChanged != null)
                OnSelectionChanged(selected);
        }

        public void SkipLerping()
        {
            Content.anchoredPosition = TargetPosition;
        }

        private Vector2 TargetPosition
        {
            get { return new Vector2(-selected * NodeSpacing, Content.anchoredPosition.y); }
        }

        protected virtual void Update()
        {
            // The fraction grows with frame time, so the slide slows as it nears the target; y is
            // kept unchanged.
            Content.anchoredPosition = Vector2.Lerp(Content.anchoredPosition, TargetPosition, Time.deltaTime * 10f);
        }
    }
}
