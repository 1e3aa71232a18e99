/*
 * Replaces a running cancellable task with a new one, then waits for the old one to finish
 * cancelling. WaitToFinishThenSet reads the current task through GetRunningTask, cancels it and
 * installs NewTask through SetRunningTask in a single locked step, then polls the old task every
 * 300 ms. It returns true once the old task reports CancelCompleted, or at once when there was no
 * old task. It returns false, after invoking the matching callback, if NewTask is cancelled in the
 * meantime or the wait exceeds MaximumTimeToWait.
 */
using System;
using System.Threading.Tasks;

namespace NormeTix.Extras
{
    public class TaskCancelUtility
    {
        public class WaitToFinishThenSetParameters
        {
            public TaskCancel NewTask { get; set; }
            public Action<TaskCancel> NewTaskCancelled { get; set; }
            public Func<TaskCancel> GetRunningTask { get; set; }
            /// <summary>
            /// Every caller that replaces the same running task must pass the same lock object, or
            /// the swap is not atomic.
            /// </summary>
            public object RunningTaskLock { get; set; }
            public Action<TaskCancel> SetRunningTask { get; set; }
            public Func<Task> WaitTimeElapsed { get; set; }
            /// <summary>
            /// Measured in milliseconds, against the counted polling steps.
            /// </summary>
            public int MaximumTimeToWait { get; set; } = 30000;
        }

        public static async Task<bool> WaitToFinishThenSet(WaitToFinishThenSetParameters parameters)
        {
            if (parameters == null)
            {
                return false;
            }

            if (parameters.GetRunningTask != null)
            {
                TaskCancel runningTask = null;

                // Don't want any other task starting when we're checking it's status until we set it again
                lock (parameters.RunningTaskLock)
                {
                    // Reading, cancelling and replacing happen together under the lock, so a
                    // concurrent caller sees NewTask and cancels it, rather than the old task that
                    // is already being replaced.
                    runningTask = parameters.GetRunningTask?.Invoke();
                    runningTask?.Cancel();

                    parameters.SetRunningTask?.Invoke(parameters.NewTask);
                }

                var timeWaited = 0;
                var waitStep = 300;
                var maxWaitTime = parameters.MaximumTimeToWait;
                

                // A null runningTask makes this test false, so with no previous task there is no
                // waiting.
                while (runningTask?.CancelCompleted == false)
                {
                    // Stop waiting if the new task has been cancelled
                    if (parameters.NewTask?.Cancelled == true)
                    {
                        parameters.NewTaskCancelled?.Invoke(parameters.NewTask);
                        return false;
                    }
                    else
                    {
                        // Waiting time is counted in steps, not measured. With the default of
                        // 30000 the limit is first exceeded after 101 steps, about 30.3 seconds.
                        timeWaited += waitStep;
                        await Task.Delay(waitStep);
                    }

                    // Give up if we're waiting too long
                    if (timeWaited > maxWaitTime)
                    {
                        if (parameters.WaitTimeElapsed != null)
                        {
                            await parameters.WaitTimeElapsed.Invoke();
                        }

                        // NewTask stays installed as the running task even when false is returned.
                        return false;
                    }
                }

                runningTask = null;
            }
            else    // No way to get the running task, just set the new task
            {
                // Don't want any other task starting when we're checking it's status until we set it again
                lock (parameters.RunningTaskLock)
                {
                    var runningTask = parameters.GetRunningTask?.Invoke();

                    runningTask?.Cancel();
                    // With no way to read the previous task there is nothing to wait for, so the
                    // new task is installed and true is returned right away.
                    parameters.SetRunningTask?.Invoke(parameters.NewTask);
                }
            }

            return true;
        }
    }
}
