/*
 * Event data for an alert: a title, a message, and whether the view should close after reading,
 * which defaults to false.
 */
using System;

namespace NormeTix 
{
    public class AlertEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool CloseViewAfterReading { get; set; }

        public AlertEventArgs(string title, string message, bool closeAfterReading = false)
        {
            Title = title;
            Message = message;
            CloseViewAfterReading = closeAfterReading;
        }
    }
}
