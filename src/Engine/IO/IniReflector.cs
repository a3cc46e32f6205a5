/*
 * Binds the reflector to type T by passing typeof(T) with the path.
 */
namespace PolicingRedefined.Engine.IO;

internal class IniReflector<T> : IniReflector
{
    internal IniReflector(string path) : base(path, typeof(T))
    {
    }
}
