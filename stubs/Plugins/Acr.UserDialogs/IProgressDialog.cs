// Stand-in for Acr.UserDialogs: a loading or progress dialog.
using System;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
    }
}
