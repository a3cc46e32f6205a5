/*
 * Contract for returning to idle and tracking task-interruption state.
 */
namespace PolicingRedefined.Backup.Entities
{
    internal interface IInterruptible
    {
        void ResetToIdle();
        void InterruptByTask(bool interrupted);
        bool IsInterruptedByTask();
    }
}
