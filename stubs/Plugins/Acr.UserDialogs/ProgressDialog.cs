// Stand-in for Acr.UserDialogs: a loading or progress dialog, printed when shown and as its
// percentage moves.
using System.Collections.Generic;
using Plugins;

namespace Acr.UserDialogs
{
    public class ProgressDialog : IProgressDialog
    {
        private int _percentComplete;

        public ProgressDialog(string title, bool show)
        {
            Title = title;
            if (show)
                Show();
        }

        public string Title { get; set; }

        public int PercentComplete
        {
            get => _percentComplete;
            set
            {
                if (value != _percentComplete && IsShowing)
                    Device.Tell($"[progress] {Title} {value}%");
                _percentComplete = value;
            }
        }

        public bool IsShowing { get; private set; }

        static readonly HashSet<ProgressDialog> Up = new HashSet<ProgressDialog>();

        /// <summary>How many loading or progress dialogs are up: the device waits while there are any.</summary>
        public static int Showing
        {
            get
            {
                lock (Up)
                    return Up.Count;
            }
        }

        /// <summary>A device starting the app again has none up.</summary>
        public static void Forget()
        {
            lock (Up)
                Up.Clear();
        }

        public void Show()
        {
            lock (Up)
                Up.Add(this);
            IsShowing = true;
            Device.Tell("[loading] " + Title);
        }

        public void Hide()
        {
            lock (Up)
                Up.Remove(this);
            IsShowing = false;
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
