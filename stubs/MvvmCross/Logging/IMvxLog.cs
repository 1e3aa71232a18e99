// Stand-in for MvvmCross's log, with the call the app makes.
using System;

namespace MvvmCross.Logging
{
    public interface IMvxLog
    {
        void Error(Exception exception, string message);
    }
}
