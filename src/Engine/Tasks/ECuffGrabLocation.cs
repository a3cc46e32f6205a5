/*
 * Where a cuff grab is made; Back is 0 and the default.
 */
namespace PolicingRedefined.Engine.Tasks
{
    internal enum ECuffGrabLocation
    {
        Back,

        Front
    }
}
