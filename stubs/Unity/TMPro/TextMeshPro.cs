// Stand-in for TextMesh Pro's TMPro.TMP_Text and TextMeshPro (3D text): a component holding text and colour.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        private string _text = string.Empty;
        private Color _color = Color.white;

        public virtual string text
        {
            get { return _text; }
            set { _text = value; }
        }

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
