// Stand-in for Unity's UI layout components (UnityEngine.UI): they hold their settings; nothing is laid out.
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : EventSystems.UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>src only names this namespace (Unity UI Extensions) in a `using`.</summary>
    internal static class NamespaceAnchor { }
}
