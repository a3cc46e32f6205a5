/*
 * Two combat AI styles for backup: patrol or SWAT.
 */
namespace PolicingRedefined.Backup.Entities
{
    internal enum ECombatAIType
    {
        Patrol,
        Swat
    }
}
