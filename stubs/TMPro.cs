// Stand-in for TextMeshPro (TMPro), the engine's text package: text components that hold what is set on them.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

/// <summary>
/// Holds text settings as plain fields that only store what is set on them, with no rendering or
/// layout.
/// </summary>
public enum FontStyles { Normal, Bold }

public enum FontWeight { Regular = 400, Bold = 700 }

public enum TextAlignmentOptions { Left, Center }

public enum TextWrappingModes { Normal, NoWrap }

public enum TextOverflowModes { Overflow, Ellipsis }

public class TMP_FontAsset : Object { }

public class TMP_Text : Graphic
{
    public string text = "";
    public TMP_FontAsset font;
    public Material fontSharedMaterial;
    public FontStyles fontStyle;
    public FontWeight fontWeight = FontWeight.Regular;
    public float fontSize = 36, fontSizeMin = 18, fontSizeMax = 72;
    public bool enableAutoSizing;
    public TextAlignmentOptions alignment;
    public TextWrappingModes textWrappingMode;
    public TextOverflowModes overflowMode;
}

public class TextMeshProUGUI : TMP_Text { }
