// Stand-in for RAGENativeUI: a texture drawn at a screen position (kept as state; there is no screen).
using System.Drawing;

namespace RAGENativeUI.Elements;

public class Sprite
{
    public Sprite(string textureDictionary, string textureName, Point position, Size size)
    {
        TextureDictionary = textureDictionary;
        TextureName = textureName;
        Position = position;
        Size = size;
    }

    public string TextureDictionary { get; set; }
    public string TextureName { get; set; }
    public Point Position { get; set; }
    public Size Size { get; set; }
}
