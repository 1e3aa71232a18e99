/*
 * Event arguments that carry a selected asset to event subscribers.
 */
using System;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class AssetSelectedEventArgs : EventArgs
    {
        public AssetCore Asset { get; set; }
    }
}
