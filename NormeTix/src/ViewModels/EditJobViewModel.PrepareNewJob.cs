using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;
using Pluralize.NET;
using Plugin.Media;
using System.IO;
using System.Security.Cryptography;
using static NormeTix.DatabaseValue;
#if __ANDROID__
#endif
using System.Dynamic;
using NormeTix.Data;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region External actions

        private async Task PrepareNewJob(int? jobIdLinkedJob, string jobUniqueIdLinkedJob,
            string copyFromJobUniqueId, int? fromInspectionId, string fromInspectionUniqueId, int? fromInspectionActionId, string fromInspectionActionUniqueId, 
            string assetUniqueId, int? assetID, bool? copyInspectionCarriageway, List<int> inspectionContractRoadIds)
        {
            using (_userDialogService.LoadingWithCatch("Preparing job..."))
            {
                await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(PrepareNewJob)} linked: {jobIdLinkedJob}/{jobUniqueIdLinkedJob}; copy from: {copyFromJobUniqueId}; from inspection (action) {fromInspectionId}/{fromInspectionUniqueId}//{fromInspectionActionId}/{fromInspectionActionUniqueId}; asset {assetUniqueId}/{assetID}; copy carriageway {copyInspectionCarriageway}; contract road ids {string.Join(",",inspectionContractRoadIds ?? new List<int>())}", LogKeyList);
                
                var user = (await _systemUserRepository.WhereAsync(u => u._id == App.UserID))?.FirstOrDefault();

                Job = new Job()
                {
                    CreatedDate = TimeUtility.UnixTimeLocal,
                    CreatedUserID = App.UserID,
                    CreatedFirstName = user?.Firstname ?? "",
                    CreatedLastName = user?.Lastname ?? "",
                    AssignedDate = TimeUtility.UnixTimeLocal,
                    ActualModified = TimeUtility.UnixTime,
                    UniqueID = Guid.NewGuid().ToString(),
                };

                NewJob = true;

                SetupAssetCard();

                PrepareAssetCardForNewJob();

                if (jobIdLinkedJob != null && !_parameter.CreatingLinkedJob && !_parameter.SetLinkedIDWithoutCopy)
                {
                    await LoadValuesFromJobIdOrUniqueIdForLinkedJob(jobIdLinkedJob, jobUniqueIdLinkedJob);
                }
                else if (copyFromJobUniqueId != null)
                {
                    await LoadValuesByCopyingJobWithUniqueId(copyFromJobUniqueId, _parameter.CreatingLinkedJob);
                }
                else if (fromInspectionUniqueId != null || fromInspectionId != null)
                {
                    await LoadValuesFromInspection(fromInspectionUniqueId, fromInspectionId, copyInspectionCarriageway ?? false, inspectionContractRoadIds);
                }
                else if (fromInspectionActionUniqueId != null || fromInspectionActionId != null)
                {
                    await LoadValuesFromInspectionAction(fromInspectionActionUniqueId, fromInspectionActionId, copyInspectionCarriageway ?? false, inspectionContractRoadIds);
                }

                // if no contract has been loaded yet, check the parameters to see if a contract is set
                // if so, use it and look up the contract card
                if (SelectedContract == null && _parameter.ContractID != null)
                {
                    await LoadContractCardFromContractId((int)_parameter.ContractID);
                }

                if (!_parameter.AssetTypes.IsNullOrEmpty() && !UseAllAssetTypes)
                {
                    AssetTypes = _parameter.AssetTypes;
                }
                else
                {
                    var contractId = ContractLocked ? SelectedContract?._id : null;

                    AssetTypes = await GetAssetTypes(contractId);
                }

                if (!_useAllAssetTypes)
                {
                    SelectedAssetTypeGroup = AssetTypes.FirstOrDefault(at => at.AssetTypes.Any(t => _parameter.AssetTypeIDs?.Contains(t._id) == true));
                }

                AssetTypeName = SelectedAssetTypeGroup?.AssetTypeName ?? MapAssetMarkerKey;

                await RaisePropertyChanged(() => ShowAssetTypeOptions);

                _allowAutomaticUseCurrentLocation = assetUniqueId == null;

                // as a fallback if we can't determine the region from the contract or work area just populate it from the current location
                if (SelectedRegion == null)
                {
                    await PopulateRegion(false);
                }

                _allowAutomaticUseCurrentLocation = true;

                // if it's a new job using an existing asset, look it up and use it as the base for the asset card and job
                var asset = await _assetService.Repository.FindAsync(a => assetUniqueId != null && a.UniqueID == assetUniqueId);

                if (asset == null)
                {
                    // if unique ID doesn't match, try raw ID
                    asset = await _assetService.Repository.FindAsync(a => assetID != null && a._id == assetID);
                }

                if (asset?._id != null)
                {
                    // contract id set to the contract of the parent surveillance (if there is one)
                    if (!_parameter.CreatedSurveillanceUniqueIDs.IsNullOrEmpty())
                    {
                        var surveillanceUniqueID = _parameter.CreatedSurveillanceUniqueIDs[0];
                        var inspection = await _inspectionRepository.FindAsync(i => i.UniqueID == surveillanceUniqueID);

                        if (inspection?.ContractID != null)
                        {
                            await LoadContractCardFromContractId((int)inspection.ContractID);

                            RegionLocked = true;
                            ContractLocked = true;
                        }
                    }

                    // look for asset contract
                    var contractAssets = SelectedContract != null
                        ? await _contractAssetRepository.WhereAsync(ca =>
                            ca.AssetID == asset._id &&
                            ca.ContractID == SelectedContract._id &&
                            ca.Status == (int)DatabaseValue.Status.Active)
                        : await _contractAssetRepository.WhereAsync(ca =>
                            ca.AssetID == asset._id && ca.Status == (int)DatabaseValue.Status.Active);

                    if (contractAssets.Count == 1)
                    {
                        await LoadContractCardFromContractId(contractAssets[0].ContractID);

                        await LoadAssetCardFromValues(
                            null, 
                            asset.UniqueID,
                            asset._id);
                        
                        if (_jobLocationNotNearLinearAsset && _locationTrackingService.CurrentLocation == null)
                        {
                            _jobLocationNotNearLinearAsset = false;
                        }

                        PrepareAssetCardForNewJob();

                        await UseCurrentLocationForAssetDetailsAndClassification(true);

                        if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point)
                        {
                            await AddJobMarkerToMap(JobGpsLat, JobGpsLong, false);
                        }
                    }
                    else
                    {
                        _defaultAsset = asset;
                    }
                }
                // otherwise use the contract of the parent surveillance (if there is one)
                else if (!_parameter.CreatedSurveillanceUniqueIDs.IsNullOrEmpty())
                {
                    var surveillanceUniqueID = _parameter.CreatedSurveillanceUniqueIDs[0];
                    var inspection =
                        await _inspectionRepository.FindAsync(i =>
                            i.UniqueID == surveillanceUniqueID);
                    if (inspection?.ContractID != null)
                    {
                        await LoadContractCardFromContractId((int)inspection.ContractID);

                        RegionLocked = true;
                        ContractLocked = true;
                    }
                }

                // if we don't have next action or due date from loading contract, this will definitely load default (and settings).
                // if we do have next action or due date (from loading contract), there will still be settings to load
                if (SelectedContract == null)
                {
                    await LoadContractSettings();
                }
            }

            Validate();

            await LoadParentPhotosPhotoCardFromJob();

            UpdatePhotoCounts();

            await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), "PrepareNewJob finished", LogKeyList);
        }

        #endregion
    }
}
