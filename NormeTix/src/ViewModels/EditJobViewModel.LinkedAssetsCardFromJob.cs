/*
 * Builds the linked-assets card for the job being edited. It reads the job's active job-asset
 * links, loads their assets and asset types, and turns each link into a LinkedAssetViewModel.
 * Links to the job's own asset are merged, so one entry can hold both the link on the job's
 * carriageway and the link in the other direction. The results refill LinkedAssets,
 * LinkedContractAssets and DisplayedLinkedAssets, and a change notice for LinkedAssetCountString
 * is raised. Job and SelectedContract are read here, so both must be set before this runs.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

#endregion

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task LoadLinkedAssetsCard()
        {
            var linkedJobAssets = await _jobAssetRepository.WhereAsync(jobAsset => jobAsset.JobID == Job._id && jobAsset.Status == (int)DatabaseValue.Status.Active);
    
            var assetIds = linkedJobAssets.Select(jobAsset => jobAsset.AssetID);
            var assets = await _assetService.Repository.WhereAsync(asset => assetIds.Contains(asset._id));
            var assetTypeIds = assets.Select(asset => asset.AssetTypeID);
            var assetTypes = await _assetTypeService.Repository.WhereAsync(assetType => assetTypeIds.Contains(assetType._id));
    
            var linkedLinkedAssetViewModels = new List<LinkedAssetViewModel>();
            foreach (var jobAsset in linkedJobAssets)
            {
                var asset = assets.FirstOrDefault(uasset => uasset._id == jobAsset.AssetID);
                if (asset == null)
                {
                    // A link whose asset cannot be found is logged as critical and skipped, so it
                    // never appears on the card.
                    await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Couldn't load asset {jobAsset.AssetID} for job asset {jobAsset._id}");
                    continue;
                }
                
                var assetType = assetTypes.FirstOrDefault(ass => ass._id == asset.AssetTypeID);
                // A missing asset type is only logged. The entry is still added, with a green
                // background, white text, and a null prefix and name.
                if (assetType == null)
                {
                    await _logService.AddLog(LogLevel.Important, nameof(EditJobViewModel), $"Couldn't load asset type {asset.AssetTypeID} for asset {asset._id} for job asset {jobAsset._id}");
                }
    
                var newLinkedAssetViewModel = new LinkedAssetViewModel
                {
                    Asset = asset,
                    JobAsset = jobAsset,
                    AssetCode = asset.Code,
                    AssetTypeBackground = (assetType?.BackgroundColour == null) ? Colour.NormeTixGreen : ColorConverters.FromHex(assetType.BackgroundColour),
                    AssetTypeForeground = assetType?.ForegroundColour == null ? Colour.White : ColorConverters.FromHex(assetType.ForegroundColour),
                    AssetTypePrefix = assetType?.Prefix,
                    AssetTypeName = assetType?.Name,
                    LinkedAssetSelectedCommand = LinkedAssetSelectedCommand
                };
                
                // This is the same asset on the job's carriageway, or the job has no carriageway.
                // If an earlier other-direction link already created an entry for this asset, this
                // link is attached to that entry rather than added as a duplicate.
                if (jobAsset.AssetID == Job.AssetID && (jobAsset.Carriageway == Job.Carriageway || Job.Carriageway == null))
                {
                    var existingJobAsset = linkedLinkedAssetViewModels.Find(linked => linked.Asset?._id == jobAsset.AssetID);
                    if (existingJobAsset != null)
                    {
                        existingJobAsset.JobAsset = jobAsset;
                    }
                    else
                    {
                        linkedLinkedAssetViewModels.Add(newLinkedAssetViewModel);
                    }
                }
                else if (jobAsset.AssetID == Job.AssetID && jobAsset.Carriageway != Job.Carriageway)
                {
                    var existingJobAsset = linkedLinkedAssetViewModels.Find(linked => linked.Asset?._id == jobAsset.AssetID);
                    if (existingJobAsset != null)
                    {
                        existingJobAsset.OtherDirectionJobAsset = jobAsset;
                    }
                    else
                    {
                        // JobAsset is cleared so the new entry holds only the other direction
                        // until a same-direction link fills it. For example, for job asset A on
                        // carriageway 1, links A/2 then A/1 give one entry: OtherDirectionJobAsset
                        // is A/2 and JobAsset is A/1.
                        newLinkedAssetViewModel.JobAsset = null;
                        newLinkedAssetViewModel.OtherDirectionJobAsset = jobAsset;
                        linkedLinkedAssetViewModels.Add(newLinkedAssetViewModel);
                    }
                }
                else // Any asset in this job which is not the same as the current asset for this job.
                {
                    // Each link to any other asset gets its own entry with no merging, so two
                    // links to one asset give two entries.
                    linkedLinkedAssetViewModels.Add(newLinkedAssetViewModel);
                }
            }
    
            LinkedAssets.Clear();
            LinkedAssets.AddRange(linkedLinkedAssetViewModels);
    
            LinkedContractAssets.Clear();
            // Only active contract assets under the selected contract whose asset id belongs to
            // one of this job's links are kept.
            var linkedContractAssets = await _contractAssetRepository.WhereAsync(ca => assetIds.Contains(ca.AssetID) && ca.ContractID == SelectedContract._id && ca.Status == (int)DatabaseValue.Status.Active);
            LinkedContractAssets.AddRange(linkedContractAssets);
    
            DisplayedLinkedAssets.Clear();
            // An entry is shown only if its own link or its other-direction link is active.
            DisplayedLinkedAssets.AddRange(LinkedAssets.Where(linked => linked.JobAsset?.Status == (int)DatabaseValue.Status.Active || linked.OtherDirectionJobAsset?.Status == (int)DatabaseValue.Status.Active));
    
            await RaisePropertyChanged(() => LinkedAssetCountString);
        }
    }
}
