/*
 * Event data pairing the job edit tab's arguments with the result it produced.
 */
using System;

namespace NormeTix.ViewModels
{
    public class JobAddedEventArgs : System.EventArgs
    {
        public EditJobTabViewModelArguments EditJobTabViewModelArguments { get; set; }
        public EditJobTabViewModelResult EditJobTabViewModelResult { get; set; }
    }
}
