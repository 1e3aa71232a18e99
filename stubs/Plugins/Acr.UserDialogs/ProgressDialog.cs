// Stand-in for Acr.UserDialogs: a loading or progress dialog, printed when shown and as its
// percentage moves.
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

        /// <summary>How many loading or progress dialogs are up: the device waits while there are any.</summary>
        public static int Showing;

        public void Show()
        {
            if (!IsShowing)
                System.Threading.Interlocked.Increment(ref Showing);
            IsShowing = true;
            Device.Tell("[loading] " + Title);
        }

        public void Hide()
        {
            if (IsShowing)
                System.Threading.Interlocked.Decrement(ref Showing);
            IsShowing = false;
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
