// Stand-in for RagePluginHook's Rage API: map blips, printing one [blip] line when made and when deleted.
namespace Rage;

using System;
using System.Drawing;

public class Blip : IHandleable, IDeletable
{
    private static uint _nextHandle = 1;
    private readonly Vector3 _position;
    private bool _deleted;

    public Blip(Entity entity)
    {
        Entity = entity;
        Handle = new PoolHandle(_nextHandle++);
        World.Register(this);
        Console.WriteLine($"[blip] created #{Handle} on {entity}");
    }

    public Blip(Vector3 position)
    {
        _position = position;
        Handle = new PoolHandle(_nextHandle++);
        World.Register(this);
        Console.WriteLine($"[blip] created #{Handle} at {position}");
    }

    public Blip(Vector3 position, float radius) : this(position) => Scale = radius;

    public PoolHandle Handle { get; }
    public Entity Entity { get; }
    public Vector3 Position => Entity != null && Entity.IsValid() ? Entity.Position : _position;
    public BlipSprite Sprite { get; set; }
    public Color Color { get; set; } = Color.White;
    public float Scale { get; set; } = 1f;
    public float Alpha { get; set; } = 1f;
    public int Order { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Real RagePluginHook shows a GPS route to the blip in this colour, but this stub only prints
    /// a line.
    /// </summary>
    public void EnableRoute(Color color)
    {
        Console.WriteLine($"[blip] route to #{Handle} ({color.Name})");
    }

    public bool IsValid() => !_deleted && (Entity == null || Entity.IsValid());

    public void Delete()
    {
        if (_deleted) return;
        _deleted = true;
        World.Unregister(this);
        Console.WriteLine($"[blip] deleted #{Handle}");
    }
}
