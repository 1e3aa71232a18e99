/*
 * Final outcome of a database build, with error text and a flag for a required app update.
 */
using System;

namespace NormeTix.Services
{
    public class DatabaseBuildCompleteEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public bool DatabaseComplete { get; set; }
        public string ErrorMessage { get; set; }
        public bool NewVersionAvailable { get; set; }
    }
}
