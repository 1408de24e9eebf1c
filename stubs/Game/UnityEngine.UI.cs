// Stand-in for Unity's UnityEngine.UI: the Text, Image and RawImage members the plugin calls.
// Setters that the plugin patches are real methods that are never inlined.
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        private string m_Text = "";
        private Font m_Font;

        public string text { get => m_Text; [MethodImpl(MethodImplOptions.NoInlining)] set => m_Text = value; }
        public Font font { get => m_Font; [MethodImpl(MethodImplOptions.NoInlining)] set => m_Font = value; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public int fontSize { get; set; }
        public float pixelsPerUnit { get; set; } = 1;
        public RectTransform rectTransform { get; } = new RectTransform();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { fontSize = fontSize };
    }

    public class Image : Component
    {
        /// <summary>Set directly, as serialized data does, without the setter.</summary>
        internal Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; [MethodImpl(MethodImplOptions.NoInlining)] set => m_Sprite = value; }

        /// <summary>Unity calls this when the Image is enabled.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnEnable() { }
    }

    public class RawImage : Component
    {
        private Texture m_Texture;

        public Texture texture { get => m_Texture; [MethodImpl(MethodImplOptions.NoInlining)] set => m_Texture = value; }
    }
}
