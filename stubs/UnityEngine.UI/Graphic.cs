// Stand-in for Unity UI (UnityEngine.UI) graphics: Graphic, MaskableGraphic, Image and Text.
// Nothing is drawn; they hold the values the game sets and reads.
namespace UnityEngine.UI
{
    /// <summary>
    /// Base of every UI graphic: a tint colour (white by default) on a rect transform.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public enum OriginHorizontal { Left, Right }

        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; } = Type.Simple;

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        /// <summary>
        /// Share of a Filled image that is shown, kept within 0..1.
        /// </summary>
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp(value, 0f, 1f);
        }

        /// <summary>
        /// Sizes the rect to the sprite's pixel size; without a sprite nothing changes.
        /// </summary>
        public void SetNativeSize()
        {
            if (sprite == null) return;
            rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    /// <summary>
    /// A type only: TimerTalbelix holds one and nothing reads it.
    /// </summary>
    public class Text : MaskableGraphic
    {
    }
}
