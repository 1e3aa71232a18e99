/*
 * Works out which child assets are tagged to a job automatically along with a parent asset. It
 * also removes them again when they fall out of range or lose their link to the selected asset.
 * GetChildAssetsForTagging turns a carriageway and chainage span into chainage ranges and queries
 * child assets of the auto-add child types. ValidateExcessiveTaggedAssets uses that query to ask
 * before tagging many children, and AddChildJobAssets uses it to feed SelectLinkedAssets, which
 * reuses or creates a LinkedAssetViewModel per asset through CreateJobAsset. These keep
 * LinkedAssets, DisplayedLinkedAssets and LinkedContractAssets in step. CleanAutomaticJobAssets
 * trims generated children outside the current chainage and then prunes groups no longer attached
 * to the selected asset.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
#pragma warning disable CA1416 // Platform isn't supported on all platform versions
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
#pragma warning restore CA1416
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.SecureStorage;
using Statements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using MvvmCross;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;
using DatabaseValue = NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Returns the child assets of assetID whose types are auto-added under assetTypeID and
        /// whose locations fall in any of the built chainage ranges. Disposed and Inactive stages
        /// are left out, and results are limited to the selected contract when one is set. The
        /// requested span always forms one range. A linear parent with no active location on the
        /// given carriageway adds a mirrored range on the other carriageway, and bothDirections
        /// adds the span converted to the opposite carriageway.
        /// </summary>
        private async Task<List<AssetCore>> GetChildAssetsForTagging(int? assetID, int? assetTypeID, DatabaseValue.AssetTypeSpatialType spatialType,
            DatabaseValue.Carriageway? carriageway, int? chainageFrom, int? chainageTo, bool bothDirections, List<AssetTypeParent> assetTypeParents = null)
        {
            var chainageRanges = new List<ChainageRange>();
            int? maxChainage = null;
            if (spatialType == DatabaseValue.AssetTypeSpatialType.Linear)
            {
                var assetLocations = await _assetLocationService.Repository.WhereAsync(al =>
                    al.Status == (int)DatabaseValue.Status.Active &&
                    al.AssetID == assetID);

                // No active location on the requested carriageway is taken as a single-direction
                // asset, so the span is mirrored from its far end onto the other carriageway.
                if (assetLocations.Count(al => al.Carriageway == (int?)carriageway) == 0)
                {
                    maxChainage = assetLocations.Max(al => al.ChainageTo);
                    // Example: with a max ChainageTo of 1000 and a span of 100 to 300, this adds
                    // 700 to 900. Any carriageway other than Forward, null included, maps to
                    // Forward here.
                    chainageRanges.Add(new ChainageRange
                    {
                        MinChainage = maxChainage - (chainageTo ?? chainageFrom),
                        MaxChainage = maxChainage - chainageFrom,
                        Carriageway = carriageway == DatabaseValue.Carriageway.Forward
                            ? DatabaseValue.Carriageway.Reverse
                            : DatabaseValue.Carriageway.Forward
                    });
                }
            }
            // The requested span itself; a missing chainageTo makes it the single point
            // chainageFrom.
            chainageRanges.Add(new ChainageRange
            {
                MinChainage = chainageFrom,
                MaxChainage = chainageTo ?? chainageFrom,
                Carriageway = carriageway
            });

            // bi-directional children take from the other direction on the selected asset
            if (bothDirections && chainageFrom.HasValue && chainageTo.HasValue)
            {
                var otherCarriageway = carriageway == DatabaseValue.Carriageway.Forward
                    ? DatabaseValue.Carriageway.Reverse
                    : DatabaseValue.Carriageway.Forward;
                var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();
                var roadService = Mvx.IoCProvider.Resolve<IRoadService>();
                // When no road is found for the asset, road id 0 is passed to the chainage
                // conversion.
                var foundRoad = await roadService.Repository.FindAsync(road => road.AssetID == assetID);
                var otherDirectionChainageFrom =
                    await pointAndChainageService.GetOppositeCarriagewayChainage(foundRoad?._id ?? 0,
                        otherCarriageway, chainageFrom.Value);

                var otherDirectionChainageTo =
                    await pointAndChainageService.GetOppositeCarriagewayChainage(foundRoad?._id ?? 0,
                        otherCarriageway, chainageTo.Value);

                // The range is added only when both ends convert. Min and Max put the converted
                // ends in order whichever way they come back.
                if (otherDirectionChainageFrom.HasValue && otherDirectionChainageTo.HasValue)
                {
                    chainageRanges.Add(new ChainageRange
                    {
                        MinChainage = Math.Min(otherDirectionChainageFrom.Value, otherDirectionChainageTo.Value),
                        MaxChainage = Math.Max(otherDirectionChainageFrom.Value, otherDirectionChainageTo.Value),
                        Carriageway = otherCarriageway
                    });
                }
            }

            // Callers that already loaded the active auto-add parent links pass them in to avoid a
            // second query; otherwise they are loaded here for assetTypeID.
            assetTypeParents ??= await _assetTypeParentRepository.WhereAsync(parent =>
                parent.ParentAssetTypeID == assetTypeID && parent.AutoAddChildToJob && parent.Status == (int)DatabaseValue.Status.Active);
            var assetFilter = new AssetFilter
            {
                ParentAssetId = assetID,
                AssetTypeIds = assetTypeParents.Select(parents => parents.ChildAssetTypeID).ToList(),
                ContractIds = SelectedContract != null ? new List<int>{SelectedContract._id} : null,
                AssetChainageRanges = chainageRanges,
                NotStages = new List<int>{(int)DatabaseValue.AssetStage.Disposed, (int)DatabaseValue.AssetStage.Inactive},
            };

            return await _assetService.GetAssetCores(assetFilter);
        }

        /// <summary>
        /// Returns true when tagging may go ahead. Without a start chainage, a selected asset or
        /// any auto-add child types there is nothing to check. Up to ten children pass silently,
        /// and more need the user's confirmation. The loaded parent links are handed on so
        /// GetChildAssetsForTagging does not query them again.
        /// </summary>
        private async Task<bool> ValidateExcessiveTaggedAssets(DatabaseValue.Carriageway? carriageway, int? chainageFrom, int? chainageTo, bool bothDirections)
        {
            if (chainageFrom == null || SelectedAsset == null)
            {
                return true;
            }
            var assetTypeParents = await _assetTypeParentRepository.WhereAsync(parent =>
                parent.ParentAssetTypeID == SelectedAsset.AssetTypeID && parent.AutoAddChildToJob && parent.Status == (int)DatabaseValue.Status.Active);
            if (assetTypeParents == null || assetTypeParents.Count == 0)
            {
                return true;
            }
            // The loading dialog is disposed only when the block exits, after the count check and
            // any prompt.
            using (var loading = _userDialogService.Loading("Checking child assets"))
            {
                var autoChildren = 
                    await GetChildAssetsForTagging(SelectedAsset?.AssetID, SelectedAsset?.AssetTypeID, (DatabaseValue.AssetTypeSpatialType)AssetType.SpatialType, carriageway, chainageFrom, chainageTo, bothDirections, assetTypeParents);
                // Example: 10 children pass without asking; 11 bring up the prompt.
                var confirmed = autoChildren.Count <= 10;
                if (!confirmed)
                {
                    confirmed = await _userDialogService.ConfirmAsync(
                        $"This will tag {autoChildren.Count} child assets to this job and could take a while. Are you sure?");
                }
                return confirmed;
            }
        }

        /// <summary>
        /// Tags the auto-add children of a linked asset. Children on the job asset's carriageway
        /// are attached normally. For a linear asset with no location on that carriageway, the
        /// others are attached separately with its maximum chainage. The token is checked between
        /// the awaits, and the method stops quietly when it is set.
        /// </summary>
        private async Task AddChildJobAssets(LinkedAssetViewModel linkedAsset, CancellationToken cancellationToken)
        {
            var assetType = await _assetTypeService.Repository.FindAsync(linkedAsset.Asset.AssetTypeID);
            // && binds tighter than ||, so this returns when the asset type is missing, or when a
            // linear asset has no start chainage or carriageway to place children by.
            if (assetType == null || assetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear &&
                (linkedAsset.JobAsset.ChainageFrom == null || linkedAsset.JobAsset.Carriageway == null))
            {
                return;
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            var assetTypeParents = await _assetTypeParentRepository.WhereAsync(parent =>
                    parent.ParentAssetTypeID == linkedAsset.Asset.AssetTypeID && parent.AutoAddChildToJob && parent.Status == (int)DatabaseValue.Status.Active);
            if (assetTypeParents == null || assetTypeParents.Count == 0)
            {
                return;
            }
            var singleDirection = false;
            int? maxChainage = null;
            if (assetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                var assetLocations = await _assetLocationService.Repository.WhereAsync(al =>
                    al.Status == (int)DatabaseValue.Status.Active &&
                    al.AssetID == linkedAsset.JobAsset.AssetID);
                if (assetLocations.Count(al => al.Carriageway == linkedAsset.JobAsset.Carriageway) == 0)
                {
                    // If the asset is single direction only, then place the child assets in the
                    // opposite direction from its max chainage.
                    singleDirection = true;
                    maxChainage = assetLocations.Max(al => al.ChainageTo);
                }
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            // BothDirections is the view model's property here, so the current setting decides
            // whether the converted opposite range is queried.
            var autoChildren = await GetChildAssetsForTagging(linkedAsset.Asset._id, linkedAsset.Asset.AssetTypeID,
                (DatabaseValue.AssetTypeSpatialType)assetType.SpatialType,
                (DatabaseValue.Carriageway?)linkedAsset.JobAsset.Carriageway, linkedAsset.JobAsset.ChainageFrom,
                linkedAsset.JobAsset.ChainageTo, BothDirections, assetTypeParents);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            var childrenInOppositeDirection = new List<AssetCore>();
            // Children whose Direction differs from the job asset's carriageway are moved out of
            // autoChildren into their own list, so they can be attached with maxChainage.
            if (singleDirection && maxChainage != null)
            {
                childrenInOppositeDirection.AddRange(autoChildren.Where(ac => ac.Direction != linkedAsset.JobAsset.Carriageway));
                autoChildren.RemoveAll(ac => childrenInOppositeDirection.Contains(ac));
            }
            // Both lists are attached as generated, with no child job asset.
            await SelectLinkedAssets(autoChildren, true, linkedAsset.JobAsset, linkedAsset.OtherDirectionJobAsset,
                null, cancellationToken);
            // The split-off children go through the same path with the parent's max chainage and
            // useAssetDirectionNotParent set; both are handed on to CreateJobAsset or
            // SetChainages.
            await SelectLinkedAssets(childrenInOppositeDirection, true,
                linkedAsset.JobAsset, linkedAsset.OtherDirectionJobAsset, null, cancellationToken,
                parentJobAssetLocationMaxChainage: maxChainage, useAssetDirectionNotParent: true);
        }

        /// <summary>
        /// Single-asset wrapper over SelectLinkedAssets.
        /// </summary>
        private async Task SelectLinkedAsset(AssetCore asset, bool generated, JobAsset parentJobAsset, 
            JobAsset parentOtherDirectionJobAsset, JobAsset childJobAsset, CancellationToken cancellationToken, bool addChildrenAndParents = true)
        {
            await SelectLinkedAssets(new List<AssetCore> { asset }, generated, parentJobAsset, parentOtherDirectionJobAsset, childJobAsset, cancellationToken, addChildrenAndParents);
        }

        /// <summary>
        /// For each asset, reuses the LinkedAssetViewModel already held for that asset id or
        /// creates one. Then, unless addChildrenAndParents is false, it tags the related job
        /// assets. A null list does nothing, and cancellation returns at once, skipping the count
        /// refresh at the end.
        /// </summary>
        private async Task SelectLinkedAssets(List<AssetCore> assets, bool generated, JobAsset parentJobAsset,
            JobAsset parentOtherDirectionJobAsset, JobAsset childJobAsset, CancellationToken cancellationToken, bool addChildrenAndParents = true, int? parentJobAssetLocationMaxChainage = null, bool useAssetDirectionNotParent = false)
        {
            if (assets == null) return;

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            foreach (var asset in assets)
            {
                var linkedAsset = LinkedAssets.FirstOrDefault(linked => linked.Asset._id == asset._id);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                if (linkedAsset == null)
                {
                    // CreateJobAsset always gets bothDirections false here. It returns null on
                    // cancellation or failure, which skips the parent and child step below.
                    linkedAsset = await CreateJobAsset(asset, false, generated, parentJobAsset, parentOtherDirectionJobAsset, 
                        childJobAsset, cancellationToken, parentJobAssetLocationMaxChainage, useAssetDirectionNotParent);
                }
                else
                {
                    // An existing entry may be inactive or hidden, so it is reactivated and shown
                    // again if missing from the display list. Its chainages are then recomputed
                    // against the parent passed in.
                    linkedAsset.JobAsset.Status = (int)DatabaseValue.Status.Active;
                    if (!DisplayedLinkedAssets.Contains(linkedAsset))
                    {
                        DisplayedLinkedAssets.Add(linkedAsset);
                    }
                    await linkedAsset.SetChainages(Job, parentJobAsset, parentOtherDirectionJobAsset, 
                        childJobAsset, _assetService.Repository, BothDirections,
                        parentJobAssetLocationMaxChainage, useAssetDirectionNotParent);
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // A null entry here means creation failed or was cancelled; the loop still goes on
                // to the next asset.
                if (linkedAsset != null && addChildrenAndParents)
                {
                    await CreateParentAndChildJobAssets(linkedAsset, cancellationToken);
                }
            }
            await RaisePropertyChanged(() => LinkedAssetCountString);
        }

        /// <summary>
        /// Builds the view model and registers it in LinkedAssets and DisplayedLinkedAssets. When a
        /// contract is selected, it also appends that asset's active contract links to
        /// LinkedContractAssets. It returns null without registering anything when cancelled or
        /// when Create yields null.
        /// </summary>
        private async Task<LinkedAssetViewModel> CreateJobAsset(AssetCore asset, bool bothDirections,
            bool generated, JobAsset parentJobAsset, JobAsset parentOtherDirectionJobAsset, JobAsset childJobAsset, CancellationToken cancellationToken,
            int? parentJobAsseLocationMaxChainage = null, bool useAssetDirectionNotParent = false)
        {
            try
            {
                var linkedAsset = await LinkedAssetViewModel.Create(Job, asset, bothDirections, generated, parentJobAsset,
                    parentOtherDirectionJobAsset, childJobAsset, _assetService, _assetLocationService,
                    _assetTypeService.Repository, _assetTypeParentRepository, cancellationToken,
                    parentJobAsseLocationMaxChainage, useAssetDirectionNotParent);
                if (cancellationToken.IsCancellationRequested || linkedAsset == null)
                {
                    return null;
                }
                // Selection from the row is routed to this view model's own command.
                linkedAsset.LinkedAssetSelectedCommand = LinkedAssetSelectedCommand;
                if (cancellationToken.IsCancellationRequested || linkedAsset == null)
                {
                    return null;
                }
                LinkedAssets.Add(linkedAsset);
                DisplayedLinkedAssets.Add(linkedAsset);
                await RaisePropertyChanged(() => LinkedAssetCountString);

                if (SelectedContract != null)
                {
                    var linkedContractAsset = await _contractAssetRepository.WhereAsync(ca =>
                        ca.AssetID == asset._id && ca.ContractID == SelectedContract._id && ca.Status == (int)DatabaseValue.Status.Active);
                    LinkedContractAssets.AddRange(linkedContractAsset);
                }
                return linkedAsset;

            }
            catch (Exception ex)
            {
                // Any failure is logged as critical, locally and to the server, with the job,
                // asset and parent/child ids and the last sync host. The user is told, and null is
                // returned so the caller carries on.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel),
                    $"Failed in {nameof(CreateJobAsset)} for job {Job?._id} / {Job?.UniqueID}, asset {asset}, generated { generated}, parentJobAsset { parentJobAsset?.AssetID}, childJobAsset { childJobAsset?.AssetID}",
                    ex, fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync(
                    "We were unable to add a linked asset, please check the linked assets for the job, and report this issue if it persists.");
                return null;
            }
        }

        /// <summary>
        /// Removes generated children that no longer cover the current ChainageFrom (0 when unset),
        /// together with their contract links. It then prunes each linked asset left without a path
        /// to the selected asset. SelectedAsset must be set, as it is read without a null check.
        /// </summary>
        private void CleanAutomaticJobAssets()
        {
            var mainLinkedAsset = LinkedAssets.FirstOrDefault(linked => linked.Asset._id == SelectedAsset.AssetID);
            if (mainLinkedAsset != null)
            {
                var outOfRange = GetOutOfRangeAssetsAndChildren(mainLinkedAsset, ChainageFrom ?? 0);
                
                LinkedAssets.RemoveAll(linked => outOfRange.Contains(linked));
                DisplayedLinkedAssets.RemoveItems(outOfRange);
                var outOfRangeAssetIDs = outOfRange.ConvertAll(a => a.Asset._id);
                // Contract links are matched by asset id, since they hold ids rather than view
                // models.
                LinkedContractAssets.RemoveAll(linked => outOfRangeAssetIDs.Contains(linked.AssetID));
            }
            // The decrement re-reads index i after a prune shifts the later entries down.
            for (var i = 0; i < LinkedAssets.Count; i++)
            {
                if (PruneAssetIfNotConnectedToMainAsset(LinkedAssets[i], null))
                {
                    i--;
                }
            }
        }

        /// <summary>
        /// Finds the direct children of linkedAsset whose own span excludes chainageFrom, with a
        /// missing bound counting as inside. It returns the generated ones, plus whatever is out of
        /// range below each of them. The descent also passes through out-of-range children that
        /// were not generated.
        /// </summary>
        private List<LinkedAssetViewModel> GetOutOfRangeAssetsAndChildren(LinkedAssetViewModel linkedAsset, int chainageFrom)
        {
            var directChildren = LinkedAssets.Where(linked => linked.Asset.ParentAssetID == linkedAsset.Asset._id
                                                              && ((linked.Asset.ChainageFrom ?? chainageFrom) > chainageFrom
                                                                  || (linked.Asset.ChainageTo ?? chainageFrom) < chainageFrom));
            var outOfRangeChildrenIds = directChildren.Select(linked => linked.Asset._id);
            var outOfRange = new List<LinkedAssetViewModel>();
            outOfRange.AddRange(LinkedAssets.Where(linked => linked.JobAsset.Generated && outOfRangeChildrenIds.Contains(linked.Asset._id)));
            // The chainage is shifted into each child's frame. Example: at 500, a child spanning
            // 100 to 300 is out (300 < 500), and its own children are tested at 500 - 100 = 400.
            foreach (var child in directChildren)
            {
                outOfRange.AddRange(
                    GetOutOfRangeAssetsAndChildren(child, chainageFrom - (child.Asset.ChainageFrom ?? chainageFrom)));
            }
            return outOfRange;
        }

        /// <summary>
        /// Walks the parent and child links among LinkedAssets from linkedAsset, recording each
        /// visit in checkedLinkedAssets. It returns false as soon as it reaches the selected asset,
        /// one of its direct children or its parent, meaning the group is connected. Nested calls
        /// return true without removing anything.
        /// </summary>
        private bool PruneAssetIfNotConnectedToMainAsset(LinkedAssetViewModel linkedAsset, List<LinkedAssetViewModel> checkedLinkedAssets)
        {
            var root = LinkedAssets.FirstOrDefault(linked => linked.Asset._id == SelectedAsset.AssetID);
            // Don't try and prune the selected asset, its direct children or its parent
            if (ReferenceEquals(root, linkedAsset) || linkedAsset.Asset.ParentAssetID == SelectedAsset?.AssetID ||
                root?.Asset?.ParentAssetID == linkedAsset.Asset._id)
            {
                return false;
            }

            // Only the outermost call, made with a null list, does the removal.
            var isTopLevel = checkedLinkedAssets == null;
            checkedLinkedAssets ??= new List<LinkedAssetViewModel>();
            checkedLinkedAssets.Add(linkedAsset);
            if (linkedAsset.Asset.ParentAssetID != null)
            {
                var parentAsset = LinkedAssets.FirstOrDefault(linked => linked.Asset._id == linkedAsset.Asset.ParentAssetID);
                // A parent not yet visited that leads to the main asset makes this one connected;
                // a parent absent from LinkedAssets is ignored.
                if (!checkedLinkedAssets.Contains(parentAsset) && parentAsset != null && !PruneAssetIfNotConnectedToMainAsset(parentAsset, checkedLinkedAssets))
                {
                    return false;
                }
            }

            // The children are copied to a list before recursing, so later membership is checked
            // against LinkedAssets.
            var children = LinkedAssets.Where(linked => linked.Asset.ParentAssetID == linkedAsset.Asset._id).ToList();
            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];
                // The Contains check skips children no longer in the linked assets.
                if (LinkedAssets.Contains(child) && !checkedLinkedAssets.Contains(child) && !PruneAssetIfNotConnectedToMainAsset(child, checkedLinkedAssets))
                {
                    return false;
                }
            }
            // Every visited asset was found unconnected, so the whole group is removed once at the top.
            if (isTopLevel)
            {
                LinkedAssets.RemoveAll(linked => checkedLinkedAssets.Contains(linked));
                DisplayedLinkedAssets.RemoveItems(checkedLinkedAssets);
            }
            return true;
        }
    }
}
