using System;
using System.Threading.Tasks;

namespace NormeTix.Extensions
{
    public static class FuncExtensions
    {
        /// <summary>
        /// Waits until the condition holds, checking every 100 ms for at most the given number of
        /// seconds; returns whether it came true.
        /// </summary>
        public static async Task<bool> WaitUntilTrue(this Func<bool> condition, int seconds)
        {
            for (var waited = 0; !condition(); waited += 100)
            {
                if (waited >= seconds * 1000)
                    return false;
                await Task.Delay(100);
            }
            return true;
        }
    }
}
