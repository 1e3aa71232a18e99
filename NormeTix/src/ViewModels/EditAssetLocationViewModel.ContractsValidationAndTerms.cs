/*
 * Holds the asset location editor's bindable state for chainage progress, contract selection,
 * validation messages and edit permissions. Setters notify dependent computed properties so that
 * bound views refresh together. ShowValidation stores the invalid field and message before raising
 * Validated with Valid false, and HideValidation hides the message and raises Valid true. Setting
 * AssetType recomputes whether its spatial type permits editing, which CanEditLocation combines
 * with contract, ownership and per-type permission checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic.Enumerations;
using NetTopologySuite.Geometries;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;

namespace NormeTix.ViewModels
{
    public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
        public bool DeterminingClosestChainageTo
        {
            get => _determiningClosestChainageTo;
            set
            {
                // Both visibility properties are re-notified on every set, even when the value is
                // unchanged.
                SetProperty(ref _determiningClosestChainageTo, value);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
            }
        }

        /// <summary>
        /// Null when ContractAssets is null, and an empty list when no contract is selected.
        /// </summary>
        public List<int> SelectedContractIDs => ContractAssets?.Where(ca => ca.Selected)
            .Select(ca => ca.ContractID)
            .ToList();

        /// <summary>
        /// Contracts can only be changed when no AssetID was passed in.
        /// </summary>
        public bool ContractsEnabled => !_parameter.AssetID.HasValue;

        public string ContractsDescription
        {
            get => _contractsDescription;
            set => SetProperty(ref _contractsDescription, value);
        }

        public void ShowValidation(Field invalidField, string invalidMessage, int delay = 10)
        {
            InvalidField = invalidField;
            InvalidMessage = invalidMessage;
            InvalidDisplayed = true;

            // Raised after the properties are set, so handlers already see the new field and
            // message.
            Validated?.Invoke(this, new ValidationEventArgs{ Delay = delay, Valid = false });
        }

        public void HideValidation()
        {
            InvalidDisplayed = false;

            // InvalidField and InvalidMessage keep their last values; only the displayed flag is
            // cleared.
            Validated?.Invoke(this, new ValidationEventArgs{ Valid = true });
        }

        public Field? InvalidField
        {
            get => _invalidField;
            set => SetProperty(ref _invalidField, value);
        }

        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }

        public bool InvalidDisplayed
        {
            get => _invalidDisplayed;
            set => SetProperty(ref _invalidDisplayed, value);
        }

        /// <summary>
        /// New assets are always editable; existing ones only when their type ID is listed in
        /// AssetTypeIDsToEdit, and a null list counts as not listed.
        /// </summary>
        public bool CanEdit
            => _newAsset || (_parameter.AssetTypeIDsToEdit?.Contains(_parameter.AssetTypeID) ?? false);

        /// <summary>
        /// A new asset skips the ownership and AssetTypeIDsToEditLocation checks but still needs
        /// selected contracts, CanEdit and an editable spatial type.
        /// </summary>
        public bool CanEditLocation
            => ContractsSelected
            && CanEdit
            && _spatialTypeAllowsEditing
            && (_newAsset || _isContractOwner)
            && (_newAsset || (_parameter.AssetTypeIDsToEditLocation?.Contains(_parameter.AssetTypeID) ?? false));

        public AssetType AssetType
        {
            get => _assetType;
            set
            {
                _assetType = value;
                // Only Point, Linear and Polygon spatial types allow editing; any other value
                // makes CanEditLocation false. This setter raises no change notification.
                _spatialTypeAllowsEditing = new List<int>
                {
                    (int) DatabaseValue.AssetTypeSpatialType.Point,
                    (int) DatabaseValue.AssetTypeSpatialType.Linear,
                    (int) DatabaseValue.AssetTypeSpatialType.Polygon
                }.Contains(_assetType.SpatialType);
            }
        }

        public string ChainageTerm
        {
            get => _chainageTerm;
            set
            {
                SetProperty(ref _chainageTerm, value);
                RaisePropertyChanged(() => ChainageFromTitle);
                RaisePropertyChanged(() => ChainageToTitle);
            }
        }

        /// <summary>
        /// For example, a ChainageTerm of "Chainage" gives "Chainage From" and "Chainage To".
        /// </summary>
        public string ChainageFromTitle => ChainageTerm + " From";
        public string ChainageToTitle => ChainageTerm + " To";

        private class OffsetChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Defaults to true when the creator does not set it.
            /// </summary>
            public bool Delay { get; set; } = true;
        }
    }
}
