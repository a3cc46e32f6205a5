using System;
using PolicingRedefined.Engine.Utility;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
/// An internally used ID for when people, entities are created/spawned in.
/// </summary>
public sealed class PRHandle : IEquatable<PRHandle>
{
    private readonly int _value;

    internal PRHandle()
    {
        _value = Helper.GlobalIdIndex++;
    }

    /// <summary>
    /// query the unique ID
    /// </summary>
    /// <returns>Returns the unique ID of its instance.</returns>
    public override string ToString()
    {
        return _value.ToString();
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as PRHandle);
    }

    public bool Equals(PRHandle handle)
    {
        if (handle is null)
        {
            return false;
        }

        if (ReferenceEquals(this, handle))
        {
            return true;
        }

        return GetType() == handle.GetType() && _value == handle._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }

    public static bool operator ==(PRHandle left, PRHandle right)
    {
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(PRHandle left, PRHandle right)
    {
        return !(left == right);
    }
}
