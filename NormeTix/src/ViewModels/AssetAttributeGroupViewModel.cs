/*
 * Holds a titled group of attribute editors for binding. The constructor sets the list and the
 * heading text, and the heading is hidden when it is blank.
 */
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class AssetAttributeGroupViewModel : MvxViewModel
    {
        private IList<AssetAttributeViewModel> _assetAttributes;
        private string _displayName;
        
        public AssetAttributeGroupViewModel(IList<AssetAttributeViewModel> assetAttributes, string displayName)
        {
            AssetAttributes = assetAttributes;
            DisplayName = displayName;
        }

        public IList<AssetAttributeViewModel> AssetAttributes
        {
            get => _assetAttributes;
            set => SetProperty(ref _assetAttributes, value);
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                SetProperty(ref _displayName, value);
                // ShowDisplayName is computed from DisplayName, so its notice has to be raised
                // here. For example, setting "  " makes it false.
                RaisePropertyChanged(() => ShowDisplayName);
            }
        }

        public bool ShowDisplayName => !string.IsNullOrWhiteSpace(DisplayName);
    }
}
