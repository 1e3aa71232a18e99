/*
 * Rebuilds the quick inspection rows for the current inspection. Active child inspections whose
 * QuickInspectionParentID equals the current inspection's _id are read first. They are then kept
 * only if their asset is among the child assets that GetQuickInspectionAssetsAndContractAssets
 * finds for the current contract, asset, type and chainage selection. Each kept inspection is
 * wrapped in an EditQuickInspectionViewModel and initialised, visibility notifications are raised,
 * and asset and inspection locations are added to the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using SQLite;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel :
        MvxViewModel<EditInspectionViewModelArguments>, 
        IInspectionTasksHandler,
        IEditQuickInspectionViewModelParent
    {
        private async Task UpdateQuickInspectionsAndComments()
        {
            // When Inspection or its _id is null nothing runs at all, so QuickInspections keeps
            // whatever it held before.
            if (Inspection?._id != null)
            {
                List<Inspection> allApplicableQuickInspections =
                    await _inspectionService.Repository.WhereAsync(inspection =>
                        inspection.Status == (int)DatabaseValue.Status.Active &&
                        inspection.QuickInspectionParentID == Inspection._id);

                // The list is cleared before the asset lookup, so a null lookup result leaves it
                // empty rather than stale.
                QuickInspections.Clear();

                List<AssetCoreWithContractAsset> assetWithContractAssets = await GetQuickInspectionAssetsAndContractAssets();

                // Null means the form is not ready and only the visibility flags are refreshed. An
                // empty list means no matching assets: it takes the else branch, adds no rows and
                // still runs the map updates.
                if (assetWithContractAssets == null)
                {
                    await RaisePropertyChanged(() => QuickInspectionsVisible);
                    await RaisePropertyChanged(() => CommentsSeparatorVisible);
                }
                else
                {
                    List<int> childAssetIds = assetWithContractAssets.Select(childAsset => childAsset.AssetCore._id).ToList();

                    // Works on a copy so the repository list can be filtered separately below. A
                    // null AssetID is compared as 0, so such an inspection is dropped unless some
                    // child asset has _id 0.
                    List<Inspection> applicableQuickInspections = new List<Inspection>(allApplicableQuickInspections);
                    applicableQuickInspections.RemoveAll(quickInspection => !childAssetIds.Contains(quickInspection.AssetID ?? 0));
                    QuickInspections.AddRange(applicableQuickInspections.Select(quickInspection =>
                        new EditQuickInspectionViewModel(this, _locationTrackingService, quickInspection, CanEditPhotos)));

                    // The same filter is applied to the source list, so every Initialize call
                    // receives exactly the surviving siblings rather than drafts for assets
                    // outside the current selection.
                    allApplicableQuickInspections.RemoveAll(quickInspection => !childAssetIds.Contains(quickInspection.AssetID ?? 0));

                    foreach (EditQuickInspectionViewModel quickInspection in QuickInspections)
                    {
                        // Initialisation is awaited one at a time, in the order of the drafts read
                        // from the repository. A draft that fails to load is left unselected.
                        quickInspection.Selected = await quickInspection.Initialize(allApplicableQuickInspections);
                        quickInspection.Indent = 8;
                    }

                    // Raised after the loop so the bindings see the fully populated and
                    // initialised list.
                    await RaisePropertyChanged(() => QuickInspectionsVisible);
                    await RaisePropertyChanged(() => CommentsSeparatorVisible);

                    await AddQuickAssetLocationsToMap();
                    await AddQuickInspectionLocationsToMap();
                }
            }
        }

        private async Task<List<AssetCoreWithContractAsset>> GetQuickInspectionAssetsAndContractAssets()
        {
            // Returns null when there is no contract from either the selection or the inspection,
            // when no asset is selected, or when the category is not Asset. It also returns null
            // for a linear type that is not inspected over the entire road and lacks a start
            // point, or lacks an end point while the end location is shown. For example, a linear
            // type with EntireRoad false, a start point, ShowEndLocation true and no end point
            // returns null.
            if (
                (SelectedContract == null && Inspection?.ContractID == null) ||
                SelectedAsset == null ||
                (InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Asset) ||
                (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear &&
                !(EntireRoad || (SelectedStartPoint != null && (!ShowEndLocation || SelectedEndPoint != null))))
                )

            {
                return null;
            }

            AssetFilter assetFilter = new AssetFilter
            {
                ParentAssetId = SelectedAsset.AssetID,
                AllowNullChainage = true,
            };

            // ConvertAll with an identity lambda returns a new list, so adding the other-direction
            // range later does not grow ApplicableContractChainageRanges itself.
            if (AssetType?.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear || EntireRoad)
            {
                assetFilter.AssetChainageRanges = ApplicableContractChainageRanges?.ConvertAll(range => range);
            }
            else
            {
                assetFilter.AssetChainageRanges = new List<ChainageRange>
                {
                    new ChainageRange()
                    {
                        MinChainage = ChainageFrom,
                        MaxChainage = ChainageTo,
                        Carriageway = Direction,
                        MinChainageMustOverlapResults = true
                    }
                };
            }

            // The condition reduces to BothDirections being true or the both-directions option
            // being hidden, for a linear type on an inspection with a carriageway.
            if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && !(!BothDirections && BothDirectionsVisible) && Inspection.Carriageway != null)
            {
                PointsAndChainage pointsAndChainage =
                    await _inspectionService.GetPointsAndTdisForOtherDirection(Inspection, ApplicableCouncilChainageRanges,
                        ApplicableContractChainageRanges, AllowedCouncilIds, new List<int>() { (SelectedContract?._id ?? Inspection.ContractID).Value },
                        InspectionStartChainage, InspectionEndChainage);
                // The range is added only when both chainages exist. Min and Max order them, so a
                // start of 500 and an end of 200 give the range 200 to 500 on the carriageway
                // opposite to Direction.
                if (pointsAndChainage != null &&
                    pointsAndChainage.StartPointAndChainage?.Chainage != null &&
                    pointsAndChainage.EndPointAndChainage?.Chainage != null)
                {
                    ChainageRange otherDirectionChainageRange = new ChainageRange()
                    {
                        Carriageway = (Direction == DatabaseValue.Carriageway.Forward) ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward,
                        MinChainage = Math.Min(pointsAndChainage.StartPointAndChainage.Chainage.GetValueOrDefault(),
                            pointsAndChainage.EndPointAndChainage.Chainage.GetValueOrDefault()),
                        MaxChainage = Math.Max(pointsAndChainage.EndPointAndChainage.Chainage.GetValueOrDefault(),
                            pointsAndChainage.StartPointAndChainage.Chainage.GetValueOrDefault())
                    };
                    // Contract ranges can be null, so a list is created here to hold the
                    // other-direction range.
                    if (assetFilter.AssetChainageRanges == null)
                    {
                        assetFilter.AssetChainageRanges = new List<ChainageRange>();
                    }
                    assetFilter.AssetChainageRanges.Add(otherDirectionChainageRange);
                }
            }

            int? contractID = SelectedContract?._id ?? Inspection?.ContractID;

            assetFilter.ContractIds = contractID.HasValue ? new List<int> { contractID.Value } : null;

            assetFilter.AssetTypeQuickInspectionTypeNotNull = true;
            // The second argument is true only when editing an existing inspection.
            List<AssetCore> assets = await _assetService.GetAssetCores(assetFilter, _isNewInspection == false);

            if (assets.Count <= 0)
            {
                // An empty list rather than null tells the caller that the selection was valid but
                // produced no assets.
                return new List<AssetCoreWithContractAsset>();
            }
            else
            {
                if (Direction == DatabaseValue.Carriageway.Forward)
                {
                    // The second OrderBy replaces the first as the primary key. Because LINQ
                    // ordering is stable, the result is sorted by Direction with ChainageFrom
                    // breaking ties. For example, (dir 2, ch 100), (dir 1, ch 300), (dir 1, ch 50)
                    // becomes (1, 50), (1, 300), (2, 100). Any other Direction keeps the service's
                    // order.
                    assets = assets.OrderBy(childAsset => childAsset.ChainageFrom).OrderBy(childAsset => childAsset.Direction).ToList();
                }
                else if (Direction == DatabaseValue.Carriageway.Reverse)
                {
                    assets = assets.OrderBy(childAsset => childAsset.ChainageFrom).OrderByDescending(childAsset => childAsset.Direction).ToList();
                }
            }

            IReadableRepositoryAsync<ContractAsset> contractAssetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAsset>>();

            List<int> childAssetIds = assets.ConvertAll<int>(asset => asset._id);

            // Contract asset records are filtered by status and by the same contract. Each asset
            // is paired with the first matching record, or with null if none matches, and the
            // asset order from the sort above is kept.
            List<ContractAsset> childContractAssets = await contractAssetRepository.WhereAsync(contractAsset =>
                childAssetIds.Contains(contractAsset.AssetID) &&
                contractAsset.Status != 1 &&
                contractAsset.ContractID == contractID);

            //only one contract asset for asset and contract...

            return assets.Select(asset =>
                new AssetCoreWithContractAsset
                {
                    AssetCore = asset,
                    ContractAsset = childContractAssets.FirstOrDefault(contractAsset => contractAsset.AssetID == asset._id &&
                        Convert.ToInt32(contractAsset.ContractID) == contractID)
                }).ToList();
        }
    }
}
