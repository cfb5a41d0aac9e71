// Stand-in for the TextMeshPro library (namespace TMPro): texts and font assets that keep their
// settings; no text is shaped, sized or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }

    public static class TMP_Settings
    {
        static TMP_FontAsset s_defaultFontAsset;

        // Made on first use, and again if it has been destroyed.
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                // This stub makes an empty font asset named Default SDF when it holds none. Real
                // TextMeshPro instead returns the default font asset set in its TMP Settings
                // resource.
                if (s_defaultFontAsset == null)
                    s_defaultFontAsset = new TMP_FontAsset { name = "Default SDF" };
                return s_defaultFontAsset;
            }
        }
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104, TopJustified = 0x108,
        Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404, BottomJustified = 0x408,
        BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804, BaselineJustified = 0x808,
        MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004, MidlineJustified = 0x1008,
        CaplineLeft = 0x2001, Capline = 0x2002, CaplineRight = 0x2004, CaplineJustified = 0x2008,
        Converted = 0xFFFF,
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
        PreserveWhitespace = 2,
        PreserveWhitespaceNoWrap = 3,
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6,
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200,
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        Material m_fontMaterial;

        // Rich text tags are kept as they are.
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public Color outlineColor { get; set; } = Color.black;
        public float outlineWidth { get; set; }

        // This text's own material, made on first read.
        public virtual Material fontMaterial
        {
            get
            {
                // Here the instance is a blank material named after the font. Real TextMeshPro
                // makes it as a copy of the font's shared material.
                if (m_fontMaterial == null)
                    m_fontMaterial = new Material { name = (font != null ? font.name : "TMP") + " Material (Instance)" };
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
