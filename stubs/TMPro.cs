// Stand-in for TextMesh Pro (TMPro): the label component that the plug-in fills, font assets and
// the default font setting; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum FontStyles
    {
        Bold
    }

    public enum TextAlignmentOptions
    {
        BottomRight
    }

    public class TMP_FontAsset : Object
    {
        public Material material;
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
        public Color color = Color.white;
        public float fontSize, outlineWidth;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool raycastTarget = true;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public Color32 outlineColor;

        // A UI object carries a RectTransform in place of its plain Transform.
        private void Awake()
        {
            Transform plain = transform;
            Destroy(plain);
            gameObject.AddComponent<RectTransform>().SetParent(plain.parent, false);
        }
    }
}
