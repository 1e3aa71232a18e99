/*
 * Fills in derived state for the asset on the job being edited. It looks up assets on the selected
 * contract from a scanned barcode, resolves an inherited spatial type by walking up the asset's
 * parent chain, checks whether photos may be edited, and works out the response, hazard response
 * and due date. Each method reads the current selections, such as the asset, contract,
 * intervention and classification, and writes fields or properties that the rest of the view model
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Media;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{    
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Does nothing when the scan is blank, no contract is selected or no asset matches. One
        /// match runs the callback at once. Several matches let the user pick one.
        /// </summary>
        private async Task ScanBarcode(Func<AssetWithContractRoad, Task> actionWhenFound)
        {
            var barcode = await _barcodeScannerService.ScanBarcode();
            if (!string.IsNullOrWhiteSpace(barcode) && SelectedContract?._id != null)
            {
                var matchingAssetsOnContract = await _assetWithContractRoadService.WithBarcode(barcode, SelectedContract._id);
                if (!matchingAssetsOnContract.IsNullOrEmpty())
                {
                    if (matchingAssetsOnContract.Count == 1)
                    {
                        await actionWhenFound(matchingAssetsOnContract[0]);
                    }
                    else
                    {
                        var options = new List<ActionSheetOption>();
                        foreach (var foundAsset in matchingAssetsOnContract)
                        {
                            // Each lambda captures its own loop variable, so every option runs the
                            // callback for the asset it is labelled with.
                            options.Add(new ActionSheetOption(foundAsset.ToString()) { Action = async () => await actionWhenFound(foundAsset) });
                        }

                        // The action sheet is not awaited, so this method returns before the user
                        // picks. The chosen callback runs later from the option's Action.
                        _userDialogService.ActionSheet(new ActionSheetConfig
                                                       {
                                                           Title = "Found multiple assets for that barcode.  Pick one:",
                                                           Options = options
                                                       });
                    }
                }
            }
        }
        /// <summary>
        /// Only changes _inheritedSpatialType when the asset's type is Inherited and the asset has
        /// a parent. Otherwise the previous value stays.
        /// </summary>
        private async Task SetInheritedSpatialType()
        {
            if ((AssetType?.SpatialType == (int)AssetTypeSpatialType.Inherited) && SelectedAsset?.AssetParentAssetID != null)
            {
                var parentAssetId = SelectedAsset.AssetParentAssetID;

                AssetType parentAssetType = null;

                // Climbs the ancestors until one has a type that is not Inherited. For example,
                // with asset, then parent A (Inherited), then grandparent B (not Inherited), the
                // first pass loads A's type and goes on, and the second pass loads B's type and
                // stops. If the chain ends first, the last Inherited type is kept.
                while (parentAssetId != null && ((parentAssetType == null) || (parentAssetType.SpatialType == (int)AssetTypeSpatialType.Inherited)))
                {
                    var parentAsset = await _assetService.Repository.FindAsync(asset => asset._id == parentAssetId);
                    parentAssetId = parentAsset?.ParentAssetID;

                    // If no asset has parentAssetId, the walk stops and the last type found is kept.
                    if (parentAsset == null)
                    {
                        break;
                    }
                    parentAssetType = await _assetTypeService.Repository.FindAsync(assetType => assetType._id == parentAsset.AssetTypeID);
                }

                // Null when not even the first parent asset was found.
                _inheritedSpatialType = (AssetTypeSpatialType?)parentAssetType?.SpatialType;
            }
        }
        private async Task SetPhotoPermissions()
        {
            // The user's company must allow photo editing at this location before any other check.
            _canEditPhotos = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Edit Photos");
            // For an asset owned by another company, that company must also allow it for the
            // selected contract. A null company ID is passed as 0.
            if (_canEditPhotos && (SelectedAsset?.AssetCompanyID != App.CompanyID))
            {
                _canEditPhotos = await _permissionsService.IsUsersCompanyAllowedByCompany((SelectedAsset?.AssetCompanyID).GetValueOrDefault(), SelectedContract?._id, JobLocationKey, "Device - Edit Photos");
            }
        }
        private async Task SetResponseAndDueDate()
        {
            if ((SelectedAsset != null) && DeterminedClassification?.RoadClass != null && SelectedIntervention != null && DeterminedClassification != null)
            {
                var roadClass = DeterminedClassification.RoadClass;

                DeterminedResponse = await GetResponse(roadClass, SelectedIntervention._id, (int?)SelectedPriority);
                if (DeterminedResponse != null)
                {
                    // A hazard response that is not active counts as none.
                    DeterminedHazardResponse = DeterminedResponse.HazardResponseID == null
                                                   ? null
                                                   : (await _hazardResponseRepository.WhereAsync(hazardResponse => hazardResponse.Status == (int)DatabaseValue.Status.Active && hazardResponse._id == DeterminedResponse.HazardResponseID))?.FirstOrDefault();
                    // A due date copied from a parent job is never overwritten or cleared here.
                    if (!_dueDateSetFromParentJob)
                    {
                        var (valueGiven, value) = GetDueDate(DeterminedResponse, JobType?.ActivityType, _originalIntervention?._id, SelectedIntervention?._id, Job.AssignedDate,
                                                                                   _originalApprovedNumber, ApprovalNumber, Job.ApprovedDate);
                        // GetDueDate can decline to give a date, and then the existing due date is
                        // kept.
                        if (valueGiven)
                        {
                            Job.DueDate = value;
                        }
                    }
                }
                else
                {
                    DeterminedHazardResponse = null;
                    if (!_dueDateSetFromParentJob)
                    {
                        Job.DueDate = null;
                    }
                }

                // Only this branch refreshes the due date text.
                await RaisePropertyChanged(() => DueDateDescription);
            }
            else
            {
                // Missing inputs clear both responses but leave Job.DueDate as it was.
                DeterminedResponse = null;
                DeterminedHazardResponse = null;
            }
        }
    }
}
