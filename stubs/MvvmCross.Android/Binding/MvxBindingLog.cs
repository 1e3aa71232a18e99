// Stands in for MvvmCross's Android platform: the binding log, written to standard error.
using System;

namespace MvvmCross.Binding
{
    public static class MvxBindingLog
    {
        public static void Trace(string message) => Console.Error.WriteLine("Binding: " + message);

        public static void Error(string message) => Console.Error.WriteLine("Binding error: " + message);
    }
}
