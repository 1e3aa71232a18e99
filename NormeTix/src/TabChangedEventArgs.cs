/*
 * Event data carrying the selected MvvmCross view model and an integer tab index.
 */
using MvvmCross.ViewModels;
using System;

namespace NormeTix
{
    public class TabChangedEventArgs : EventArgs
    {
        public IMvxViewModel SelectedViewModel { get; set; }
        public int Index { get; set; }
    }
}
