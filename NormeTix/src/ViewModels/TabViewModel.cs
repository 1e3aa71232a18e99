/*
 * Plain holder pairing a tab's title and view model with two content flags.
 */
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class TabViewModel
    {
        public string Title { get; set; }
        public IMvxViewModel ViewModel { get; set; }
        public bool ContentLoaded { get; set; }
        public bool UseAlternateContentParent { get; set; }
    }
}
