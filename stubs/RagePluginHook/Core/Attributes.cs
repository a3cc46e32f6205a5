// Stand-in for RagePluginHook's Rage API: attributes that mark console commands.
using System;

namespace Rage.Attributes;

[AttributeUsage(AttributeTargets.Method)]
public sealed class ConsoleCommandAttribute : Attribute
{
    public ConsoleCommandAttribute()
    {
    }

    public ConsoleCommandAttribute(string description)
    {
        Description = description;
    }

    public string Name { get; set; }

    public string Description { get; set; }
}

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ConsoleCommandParameterAttribute : Attribute
{
    public ConsoleCommandParameterAttribute()
    {
    }

    public ConsoleCommandParameterAttribute(string description)
    {
        Description = description;
    }

    public string Description { get; set; }
}
