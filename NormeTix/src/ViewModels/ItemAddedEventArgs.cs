/*
 * Event data carrying the timesheet type view model of an added item.
 */
using System;

namespace NormeTix.ViewModels
{
    public class ItemAddedEventArgs : EventArgs
    {
        public TimesheetTypeViewModel ItemViewModel { get; set; }
    }
}
