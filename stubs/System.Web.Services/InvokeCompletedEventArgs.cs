// Stand-in for System.Web.Services.Protocols.InvokeCompletedEventArgs (.NET Framework ASMX client), which net10 lacks.
using System.ComponentModel;

namespace System.Web.Services.Protocols
{
    public class InvokeCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal InvokeCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Results = results;
        }

        public object[] Results { get; }
    }
}
