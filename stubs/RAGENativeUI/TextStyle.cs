// Stand-in for RAGENativeUI: text styles and the text commands that would draw them on screen.
using System;
using System.Drawing;

namespace RAGENativeUI;

public enum TextFont
{
    ChaletLondon = 0,
    HouseScript = 1,
    Monospace = 2,
    FontThree = 3,
    ChaletComprimeCologne = 4,
    Pricedown = 7,
}

public enum TextJustification
{
    Center = 0,
    Left = 1,
    Right = 2,
}

public struct TextStyle
{
    public TextStyle(TextFont font, Color color, float scale, TextJustification justification)
    {
        Font = font;
        Color = color;
        Scale = scale;
        Justification = justification;
        Wrap = (0f, 1f);
    }

    public TextFont Font { get; set; }
    public Color Color { get; set; }
    public float Scale { get; set; }
    public TextJustification Justification { get; set; }
    public (float Start, float End) Wrap { get; set; }

    /// <summary>The style as it is set now.</summary>
    public TextStyle Current => this;

    /// <summary>Height of one line of text, in screen units (a full line at scale 1 is 0.0625).</summary>
    public float CharacterHeight => Scale * 0.0625f;

    /// <summary>Makes this the style of the next text command.</summary>
    public void Apply()
    {
        TextCommands.CurrentStyle = this;
    }
}

/// <summary>The text commands of the game; the plug-in's RNUINative finds them by name.</summary>
public static class TextCommands
{
    public static TextStyle CurrentStyle { get; set; }

    /// <summary>Lines the text takes between the style's wrap edges, counting roughly 0.0075 screen units per character at scale 0.35.</summary>
    public static int GetLineCount(string text, in TextStyle style, float x, float y)
    {
        // RAGENativeUI asks the game for this count. This estimate uses only the scale and the
        // wrap width, and ignores the font.
        float lineWidth = Math.Max(0.01f, style.Wrap.End - Math.Max(x, style.Wrap.Start));
        float charWidth = Math.Max(0.001f, style.Scale * 0.0215f);
        int charsPerLine = Math.Max(1, (int)(lineWidth / charWidth));
        int lines = 0;
        foreach (string line in (text ?? string.Empty).Split('\n'))
        {
            lines += Math.Max(1, (line.Length + charsPerLine - 1) / charsPerLine);
        }

        return lines;
    }

    /// <summary>Nothing is drawn: there is no screen.</summary>
    public static void Display(string text, in TextStyle style, float x, float y)
    {
        CurrentStyle = style;
    }
}
