// Stand-in for Unity UI's layout groups (UnityEngine.UI): while enabled, each LateUpdate lines the
// active children up from the upper left inside the padding, spacing apart, keeping their sizes
// (child alignment UpperLeft, no force-expand, no size control).
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);

        public float spacing { get; set; }

        protected abstract bool IsVertical { get; }

        private void LateUpdate()
        {
            var parent = (RectTransform)transform;
            float left = -parent.pivot.x * parent.sizeDelta.x + padding.left;
            float top = (1f - parent.pivot.y) * parent.sizeDelta.y - padding.top;
            float offset = 0f;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                var rect = (RectTransform)child;
                Vector2 size = rect.sizeDelta;
                float x = left + rect.pivot.x * size.x;
                float y = top - (1f - rect.pivot.y) * size.y;
                if (IsVertical)
                {
                    rect.anchoredPosition = new Vector2(x, y - offset);
                    offset += size.y + spacing;
                }
                else
                {
                    rect.anchoredPosition = new Vector2(x + offset, y);
                    offset += size.x + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        protected override bool IsVertical => false;
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        protected override bool IsVertical => true;
    }
}
