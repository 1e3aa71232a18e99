/*
 * Event data that hands an updated IAssetFilter to its subscribers.
 */
using System;
using NormeTix.Data.DataServices.Assets;

namespace NormeTix.ViewModels
{
    public class AssetFilterUpdatedEventArgs : System.EventArgs
    {
        public IAssetFilter Filter { get; set; }
    }
}
