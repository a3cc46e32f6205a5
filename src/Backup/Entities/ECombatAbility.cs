/*
 * Three combat skill grades, Bad lowest, Professional highest.
 */
namespace PolicingRedefined.Backup.Entities
{
    internal enum ECombatAbility
    {
        Bad,
        Average,
        Professional
    }
}
