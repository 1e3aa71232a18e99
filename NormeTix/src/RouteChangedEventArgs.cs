/*
 * Event data carrying a nullable route ID.
 */
using System;

namespace NormeTix
{
    public class RouteChangedEventArgs : EventArgs
    {
        public int? RouteID { get; set; }
    }
}
