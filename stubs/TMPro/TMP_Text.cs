// Stand-in for TextMeshPro (TMPro): text components, font assets and the input field. Nothing is
// rendered; a text keeps its string, colour, font asset and font material.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }

        /// <summary>
        /// The material the text is drawn with.
        /// </summary>
        public Material fontSharedMaterial { get; set; }

        /// <summary>
        /// Sets the material the text is drawn with (the same slot as fontSharedMaterial here).
        /// </summary>
        public Material fontMaterial
        {
            get => fontSharedMaterial;
            set => fontSharedMaterial = value;
        }
    }

    /// <summary>
    /// Text on a UI canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// Text placed in the 3D world (names and ranks over the runners).
    /// </summary>
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text { get; set; } = "";

        /// <summary>
        /// Raised with the text when editing ends; the host raises it after typing.
        /// </summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    }
}
