/*
 * Build progress: a percentage, null while the size is unknown, plus an optional message.
 */
using System;

namespace NormeTix.Services
{
    public class DatabaseBuildProgressEventArgs : EventArgs
    {
        public int? Percentage { get; set; }
        public string Message { get; set; }
    }
}
