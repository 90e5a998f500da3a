// Stand-in for Unity's UnityEngine.UI.Graphic, Text and Image: what they show (colour, text, sprite, fill); no drawing.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        /// <summary>
        /// Values are only stored: unlike Unity's Graphic, setting color marks nothing dirty and
        /// nothing is drawn.
        /// </summary>
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool supportRichText { get; set; } = true;
    }

    public class Image : Graphic
    {
        private float m_FillAmount = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }
}
