/*
 * Short label of the current build stage, such as registering or downloading.
 */
using System;

namespace NormeTix.Services
{
    public class DatabaseBuildStatusEventArgs : EventArgs
    {
        public string CurrentStatus { get; set; }
    }
}
