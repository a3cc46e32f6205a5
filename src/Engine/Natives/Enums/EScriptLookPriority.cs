/*
 * Five look priorities ordered from VeryLow (0) to VeryHigh (4).
 */
namespace PolicingRedefined.Engine.Natives.Enums
{
    internal enum EScriptLookPriority
    {
        VeryLow,
        
        Low,
        
        Medium,
        
        High,
        
        VeryHigh
    }
}
