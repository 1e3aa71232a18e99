/*
 * Holds what the asset filter screen is given, the asset types to view and a starting filter, and
 * what it gives back: the filter and whether it changed.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using NormeTix.Data;

namespace NormeTix.ViewModels
{
    public class AssetFilterViewModelArguments
    {
        public List<int> AssetTypeIDsToView { get; set; }
        public IAssetFilter Filter { get; set; }
        /// <summary>
        /// Both flags are on unless a caller turns them off.
        /// </summary>
        public bool LoadFilterFromSettings { get; set; } = true;
        public bool SaveChangesToSettings { get; set; } = true;
    }

    public class AssetFilterViewModelResult
    {
        public IAssetFilter Filter { get; set; }
        public bool Changed { get; set; }
    }
}
