/*
 * Wraps one asset type for map display, exposing its colours, prefix and name as flat bindable
 * properties alongside a Selected flag.
 */
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class MapAssetTypeViewModel : MvvmCross.ViewModels.MvxViewModel
    {
        private AssetType _assetType;
        private bool _selected;

        public AssetType AssetType
        {
            get { return _assetType; }
            set { _assetType = value; }
        }

        /// <summary>
        /// Each display property reads through AssetType with the null-conditional operator, so it
        /// yields null while no asset type has been set.
        /// </summary>
        public string AssetBackgroundColour
        {
            get { return AssetType?.BackgroundColour; }
        }

        public string AssetForegroundColour
        {
            get { return AssetType?.ForegroundColour; }
        }

        public string AssetTypePrefix
        {
            get { return AssetType?.Prefix; }
        }

        public string AssetTypeName
        {
            get { return AssetType?.Name; }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value;   }
        }



    }
}
