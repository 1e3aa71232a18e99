/*
 * Event arguments that name the requested navigation destination, either Job or Inspection.
 */
using System;

namespace NormeTix.ViewModels
{
    public class HomeViewModelNavigationRequestEventArgs : EventArgs
    {
        public enum Destination
        {
            Job,
            Inspection
        }

        /// <summary>
        /// Defaults to Job, the enum's zero value, unless it is assigned.
        /// </summary>
        public Destination DestinationViewModel { get; set; }

        public HomeViewModelNavigationRequestEventArgs()
        {

        }
    }
}
