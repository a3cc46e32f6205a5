/*
 * Two indication kinds: Sit is 0 and the default, Bark is 1.
 */
namespace PolicingRedefined.Engine.Tasks.Animations
{
    internal enum EIndicationType
    {
        Sit,

        Bark
    }
}
