using System;
using System.Threading;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class MenuHelper
    {
        /// <summary>
        /// Creates a new GameFiber to execute actionToExecute, which should ideally result in a task for the suspect.
        /// We visually block any menu selections, and prevent any shortcuts (e.g. turning lights on mid-animation)
        /// while the task is active. The task handling is done on a separate GameFiber so we don't wait Menu.Join().
        /// When the task is complete (EndTask is called), we unblock menu selections, and unblock shortcuts.
        /// </summary>
        internal static void BlockAndExecuteSuspectTask(Ped suspect, Ped officer, string executedBy, Action actionToExecute, Action onSuccessCallback = null, bool disablePlayerCtrls = false)
        {
            // The fiber is created before the task is registered below.
            GameFiber taskExecutionFiber = GameFiber.StartNew(() =>
            {
                bool isSuccessful = false;
                
                try
                {
                    // The flags are plain booleans, not counts, so when tasks overlap, the first
                    // to end lifts the block for the rest.
                    Helper.BlockAllMenusFromOpening = true;
                    Helper.BlockShortcuts = true;
                    actionToExecute();
                    // Reached only if the action returns normally; an abort or exception skips the
                    // success callback.
                    isSuccessful = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Logger.LogException(e, $"{nameof(BlockAndExecuteSuspectTask)}: {executedBy}");
                    BasicUI.DisplayErrorNotification();
                }
                finally
                {
                    Helper.BlockAllMenusFromOpening = false;
                    Helper.BlockShortcuts = false;
                    // Unregisters in finally, so the task slot is freed on success, failure or
                    // abort alike.
                    PRTaskController.UnregisterSuspectTask(suspect);
                    
                    if (isSuccessful)
                    {
                        // Runs after the block is lifted. An exception thrown here is not handled
                        // by the catches above.
                        onSuccessCallback?.Invoke();
                    }
                }
            }, $"{executedBy}.[{nameof(BlockAndExecuteSuspectTask)}]");

            // Registered from the calling fiber with the handle of the fiber just started.
            PRTask prTask = PRTaskController.RegisterSuspectTask(suspect, officer, taskExecutionFiber);

            if (disablePlayerCtrls)
            {
                prTask.DisablePlayerControls();
            }
        }
        
        /// <summary>
        /// Creates a new GameFiber to execute actionToExecute, which should ideally result in a task for the officer.
        /// This will be for tasks such as (examples):
        ///     - Generic tasks for the user (mainly)
        /// 
        /// We visually block any menu selections, and prevent any shortcuts (e.g. turning lights on mid-animation)
        /// while the task is active. The task handling is done on a separate GameFiber so we don't wait Menu.Join().
        /// When the task is complete (EndTask is called), we unblock menu selections, and unblock shortcuts.
        /// </summary>
        /// <param name="officer">The officer performing the task - the player's Main.MainPlayer</param>
        /// <param name="doWork">The action(s) we want the officer to perform</param>
        /// <param name="onSuccessCallback">The function called when the task has ended (called when in the finally block)</param>
        internal static void BlockAndExecuteOfficerTask(Ped officer, string executedBy, Action doWork, Action onSuccessCallback = null, bool disablePlayerCtrls = false)
        {
            GameFiber taskExecutionFiber = GameFiber.StartNew(() =>
            {
                bool isSuccessful = false;
                
                try
                {
                    Helper.BlockAllMenusFromOpening = true;
                    Helper.BlockShortcuts = true;
                    doWork();
                    isSuccessful = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Logger.LogException(e, $"{nameof(BlockAndExecuteOfficerTask)}: {executedBy}");
                    BasicUI.DisplayErrorNotification();
                }
                finally
                {
                    Helper.BlockAllMenusFromOpening = false;
                    Helper.BlockShortcuts = false;
                    PRTaskController.UnregisterOfficerTask(officer);
                    
                    if (isSuccessful)
                    {
                        onSuccessCallback?.Invoke();
                    }
                }
            }, $"{executedBy}.[{nameof(BlockAndExecuteOfficerTask)}]");

            PRTask prTask = PRTaskController.RegisterOfficerTask(officer, taskExecutionFiber);
            
            if (disablePlayerCtrls)
            {
                prTask.DisablePlayerControls();
            }
        }
        
        /// <summary>
        /// Does the actionToExecute, while blocking any menus and then unblocking it.
        /// </summary>
        /// <param name="executedBy">Who executed this</param>
        /// <param name="doWork">The action we want to do</param>
        /// <param name="onSuccessCallback">Called after if successful (and not aborted)</param>
        internal static void BlockAndExecute(string executedBy, Action doWork, Action onSuccessCallback = null)
        {
            // Unlike the two methods above, this registers nothing with PRTaskController and
            // offers no player-control option.
            GameFiber.StartNew(() =>
            {
                bool isSuccessful = false;
                
                try
                {
                    Helper.BlockAllMenusFromOpening = true;
                    Helper.BlockShortcuts = true;
                    doWork();
                    isSuccessful = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Logger.LogException(e, $"{nameof(BlockAndExecute)}: {executedBy}");
                    BasicUI.DisplayErrorNotification();
                }
                finally
                {
                    Helper.BlockAllMenusFromOpening = false;
                    Helper.BlockShortcuts = false;

                    if (isSuccessful)
                    {
                        onSuccessCallback?.Invoke();
                    }
                }
            }, $"{executedBy}.[{nameof(BlockAndExecute)}]");
        }
    }
}
