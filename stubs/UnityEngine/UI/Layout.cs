// Stand-in for the Unity engine (UnityEngine.UI): layout groups and the content size fitter, as value holders (no layout is run).
namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public bool childForceExpandWidth = true;

        public bool childForceExpandHeight = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode verticalFit;
    }
}
