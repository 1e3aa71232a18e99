/*
 * Two event argument types carry a validation outcome: one adds a failure message, the other a
 * delay.
 */
using System;

namespace NormeTix
{
    public class ValidatedEventArgs : EventArgs
    {
        public bool Valid { get; set; }
        public string InvalidMessage { get; set; }
    }

    public class ValidationEventArgs : EventArgs
    {
        public int Delay { get; set; }
        public bool Valid { get; set; }
    }
}
