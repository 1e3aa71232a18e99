/*
 * Polls every 50 ms, for at most maxWait milliseconds, until the activity tracked by
 * CrossCurrentActivity becomes, or stops being, the given activity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Plugin.CurrentActivity;

namespace NormeTix.Droid.Extensions
{
    public static class ActivityExtensions
    {
        /// <summary>
        /// Returns true only if the activity is current when the wait ends. With maxWait of 0 or
        /// less the loop is skipped and the state is checked once.
        /// </summary>
        public static async Task<bool> WaitUntilTopmost(this Activity activity, int maxWait = 1000)
        {
            var start = DateTime.Now;

            while ((DateTime.Now - start).TotalMilliseconds < maxWait)
            {
                if (CrossCurrentActivity.Current?.Activity == activity) break;

                await Task.Delay(50);
            }

            return (CrossCurrentActivity.Current?.Activity == activity);
        }

        public static async Task<bool> WaitUntilNotTopmost(this Activity activity, int maxWait = 1000)
        {
            var start = DateTime.Now;

            while ((DateTime.Now - start).TotalMilliseconds < maxWait)
            {
                if (CrossCurrentActivity.Current?.Activity != activity) break;

                await Task.Delay(50);
            }

            return (CrossCurrentActivity.Current?.Activity == activity);
        }
    }
}
