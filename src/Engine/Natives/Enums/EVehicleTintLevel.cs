/*
 * Tint levels where Invalid is -1, so None is 0 and PureBlack is 1.
 */
namespace PolicingRedefined.Engine.Natives.Enums
{
    internal enum EVehicleTintLevel
    {
        Invalid = -1,
        
        None,
        
        PureBlack,

        DarkSmoke,

        LightSmoke,

        Stock,

        Limo,

        Green
    }
}
