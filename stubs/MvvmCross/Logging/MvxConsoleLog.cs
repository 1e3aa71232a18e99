// Stands in for MvvmCross's log: writes to standard error.
using System;

namespace MvvmCross.Logging
{
    public class MvxConsoleLog : IMvxLog
    {
        public void Error(Exception exception, string message) => Console.Error.WriteLine($"ERROR {message}{Environment.NewLine}{exception}");
    }
}
