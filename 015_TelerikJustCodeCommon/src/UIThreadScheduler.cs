/*
 * A task scheduler that hands each queued task to UIThreadHelper.Invoke, shared through one lazily
 * created instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telerik.JustCode.Common
{
    public class UIThreadScheduler : TaskScheduler
    {
        private static UIThreadScheduler instance;

        /// <summary>
        /// Private, so Instance is the only way to get a scheduler.
        /// </summary>
        private UIThreadScheduler()
        {
        }

        public static UIThreadScheduler Instance 
        {
            get 
            {
                // Created on first access, then reused.
                if (instance == null)
                {
                    instance = new UIThreadScheduler();
                }

                return instance;
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks() 
        {
            return null;
        }

        protected override void QueueTask(Task task)
        {
            // The task runs only when UIThreadHelper runs this delegate.
            UIThreadHelper.Invoke(() =>
            {
                TryExecuteTask(task);
            });            
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {            
            // Runs inline only when CheckAccess returns true; otherwise false reports the task as
            // not executed here.
            return UIThreadHelper.CheckAccess() && TryExecuteTask(task);
        }
    }
}
