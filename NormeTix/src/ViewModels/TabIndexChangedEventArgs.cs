/*
 * Event data for a tab switch: the old and new index, plus an option to skip animation.
 */
using System;

namespace NormeTix.ViewModels
{
    public class TabIndexChangedEventArgs : EventArgs
    {
        public int PreviousIndex { get; set; }
        public int TabIndex { get; set; }
        public bool DoNotAnimate { get; set; }
    }
}
