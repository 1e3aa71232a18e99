/*
 * Event data raised after extraction; a handler sets Continue false to stop the build from
 * finishing.
 */
using System;

namespace NormeTix.Services
{
    public class DatabaseBuildDatabaseExtractedEventArgs : EventArgs
    {
        public string HostUrl { get; set; }
        public bool Continue { get; set; } = true;
    }
}
