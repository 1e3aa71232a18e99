/*
 * Holds one contract row for an asset as bindable properties, each setter going through
 * SetProperty so that bound views get change notifications. Its two commands report the row's
 * contract ID and selection state to whoever subscribes to ContractSelected, passing an
 * AssetContractSelectedEventArgs. CheckedCommand flips the selection before reporting, while
 * SelectedCommand only reports the current state.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class ContractAssetViewModel : MvxViewModel
    {
        public event EventHandler<AssetContractSelectedEventArgs> ContractSelected;
        private int _assetID;
        public int AssetID
        {
            get => _assetID;
            set => SetProperty(ref _assetID , value); 
        }

        private int _contractID;
        public int ContractID
        {
            get => _contractID;
            set => SetProperty(ref _contractID , value); 
        }

        private string _contractName;
        public string ContractName
        {
             get => _contractName;
            set => SetProperty(ref _contractName , value); 
        }

        private bool _selected;
        public bool Selected 
        {
            get => _selected;
            set => SetProperty(ref _selected , value); 
        }

        private bool _canEdit;
        public bool CanEdit
        {
            get => _canEdit;
            set => SetProperty(ref _canEdit , value); 
        }

        /// <summary>
        /// Toggles Selected before building the event arguments, so they carry the new value: false
        /// becomes true, and the event reports Selected = true.
        /// </summary>
        public ICommand CheckedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Selected = !Selected;
                    ContractSelected(this, new AssetContractSelectedEventArgs { ContractID = this.ContractID, Selected = this.Selected });
                });
            }
        }

        /// <summary>
        /// Reports the current Selected value without changing it. Each read of this or
        /// CheckedCommand builds a new MvxCommand.
        /// </summary>
        public ICommand SelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    ContractSelected(this, new AssetContractSelectedEventArgs { ContractID = this.ContractID , Selected = this.Selected});
                });
            }
        }
    }
}
