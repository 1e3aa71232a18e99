using NormeTix.Data.DataServices.Assets;
namespace NormeTix.ViewModels
{
    /// <summary>
    /// Options passed when opening the asset screen; add, filter, sort and search are enabled
    /// unless turned off.
    /// </summary>
    public class AssetViewModelArguments
    {
        public bool AllowAdd { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowSearch { get; set; } = true;

        public bool NavigateBackButton { get; set; }

        public bool MultiSelect { get; set; }

        /// <summary>
        /// Unlike Filter, this one is meant to stay applied whatever the user picks.
        /// </summary>
        public IAssetFilter PersistentFilter { get; set; }

        public string ApplyButtonText { get; set; }
        /// <summary>
        /// If specified, this is the default filter that will be placed on the search
        /// </summary>
        public IAssetFilter Filter { get; set; }

        /// <summary>
        /// If specified, this is the only asset type which can be added to the job 
        /// The parameter given is the AssetID of the parent asset
        /// </summary>
        public int? JobAssetParentJobId { get; set; }

        /// <summary>
        /// If true, the filter will be loaded initially from the previous settings saved value
        /// </summary>
        public bool LoadFilterFromSettings { get; set; }

        /// <summary>
        /// If true, any changes made to the filter will automatically be saved in the settings file
        /// </summary>
        public bool SaveFilterChangesToSettings { get; set; }
    }
}
