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

        public void Show()
        {
            IsShowing = true;
            Device.Tell("[loading] " + Title);
        }

        public void Hide()
        {
            IsShowing = false;
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
