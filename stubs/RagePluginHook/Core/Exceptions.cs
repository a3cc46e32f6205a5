// Stand-in for RagePluginHook's Rage API: the exception thrown on use of a game object that no longer exists.
using System;

namespace Rage.Exceptions;

public class InvalidHandleableException : Exception
{
    public InvalidHandleableException()
        : base("The handleable is not valid.")
    {
    }

    public InvalidHandleableException(string message)
        : base(message)
    {
    }
}
