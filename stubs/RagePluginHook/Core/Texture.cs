// Stand-in for RagePluginHook's Rage API: a texture, as menus take it for their banner.
namespace Rage;

public sealed class Texture
{
    public Texture(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
