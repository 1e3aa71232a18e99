/*
 * Builds the inspection map for the edit-inspection screen and, for a group not yet saved, creates
 * opposite-direction inspections to show alongside the others. Each call cancels the previous
 * call's token source under a lock and then checks its own token between steps, so an older run
 * stops at its next check instead of finishing. A new group gets an in-memory list built from its
 * inspection headers, their other-direction inspections and the first quick inspection; an
 * existing group is loaded by group id. Afterwards follow-me and nearby data are refreshed, and
 * the first inspection's map shows its location info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Points;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Point = NormeTix.Models.Point;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments,
        EditInspectionTabViewModelResult>, IClosableViewModel
    {
        #region Methods

        /// <summary>
        /// disableLocationLoadingOverlay is passed through to both PopulateMap overloads. The
        /// method returns early, leaving the map as it is, whenever a newer call has cancelled its
        /// token.
        /// </summary>
        private async Task PopulateMapAndCreateOtherDirectionInspections(bool disableLocationLoadingOverlay = false)
        {
            try
            {
                var inspectionGroupViewModel = EditInspectionGroupViewModel;

                // Nothing happens until the group view model exists and is initialised. It also
                // needs either a map tab or a first inspection with MapVisible set to true; with
                // neither there is no map to fill.
                if (inspectionGroupViewModel == null || !_inspectionGroupViewModelInitialised ||
                    (!Tabs.Any(t => t.ViewModel is InspectionMapViewModel) &&
                     EditInspectionGroupViewModel.Inspections?.FirstOrDefault()?.MapVisible != true)) return;

                // Cancel any population that is still running before starting a new one:
                CancellationToken cancellationToken;
                lock (_populateMapLocker)
                {
                    // Cancelling the previous source makes any earlier run, which checks the
                    // token it took, stop at its next check. The lock keeps two calls from
                    // each cancelling and replacing the source at once.
                    _populateMapTokenSource?.Cancel();
                    _populateMapTokenSource = new CancellationTokenSource();
                    // The token is copied to a local inside the lock, so this run keeps checking
                    // its own token even after a later call replaces _populateMapTokenSource.
                    cancellationToken = _populateMapTokenSource.Token;
                }

                // A new group's inspections are handed to the map as a list built here, while an
                // existing group is handed over by its id in the else branch.
                if (inspectionGroupViewModel.NewInspection)
                {
                    // need to include the new inspections
                    var inspectionsWithStatus = new List<InspectionMapViewModel.InspectionWithStatus>();

                    if (inspectionGroupViewModel.InspectionHeaders.Count > 0)
                    {
                        foreach (var header in inspectionGroupViewModel.InspectionHeaders)
                        {
                            // Checked for each header because a BothDirections header awaits two
                            // service calls, and a newer call may cancel this one during them.
                            if (cancellationToken.IsCancellationRequested)
                                return;

                            var inspection = header.InspectionWithRouteRoad.Inspection;
                            var asset = header.SelectedAsset;

                            // A header with no status is shown as Planned, and its other-direction
                            // inspection below takes the same status.
                            inspectionsWithStatus.Add(new InspectionMapViewModel.InspectionWithStatus()
                            {
                                Inspection = inspection, InspectionStatus = header.InspectionStatus ?? DatabaseValue.InspectionStatus.Planned
                            });

                            // For a two-direction inspection, the road's points are first fetched
                            // by road id, where a null RoadID becomes 0 through GetValueOrDefault.
                            // The opposite-direction inspection is then created from one chainage
                            // range built from the inspection's carriageway and the asset's
                            // forward and reverse chainages.
                            if (inspection.BothDirections)
                            { 
                                // need to include the other direction
                                await _pointService.GetPoints(new PointFilter()
                                {
                                    RoadIds = new List<int>() {inspection.RoadID.GetValueOrDefault()},
                                });

                                var otherDirectionResult = await _inspectionService.CreateInspectionForOtherDirection(
                                    inspection, asset, new List<ChainageRange>()
                                    {
                                        ChainageRange.CreateFromChainage(
                                            (DatabaseValue.Carriageway?)inspection.Carriageway,
                                            asset.ChainageFromForward,
                                            asset.ChainageToForward,
                                            asset.ChainageFromReverse,
                                            asset.ChainageToReverse
                                        )
                                    }, null, null
                                );

                                inspectionsWithStatus.Add(new InspectionMapViewModel.InspectionWithStatus()
                                {
                                    Inspection = otherDirectionResult.Inspection, InspectionStatus = header.InspectionStatus ?? DatabaseValue.InspectionStatus.Planned
                                });

                                // The match is the first header whose inspection has the same
                                // InspectionGroupID, which may be the current header itself. That
                                // header then holds the created inspection as its
                                // OtherDirectionInspection.
                                var otherDirection = inspectionGroupViewModel.InspectionHeaders.FirstOrDefault(x => x.InspectionWithRouteRoad.Inspection.InspectionGroupID == inspection.InspectionGroupID);

                                if (otherDirection != null)
                                    otherDirection.OtherDirectionInspection = otherDirectionResult.Inspection;
                            }
                        }
                    }

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // needed as quick inspections are not headers
                    if (inspectionGroupViewModel.Inspections.Count > 0)
                    {
                        var childInspectionViewModels = new List<InspectionMapViewModel.InspectionWithStatus>();
                        var quickInspectionViewModels = new List<InspectionMapViewModel.InspectionWithStatus>();

                        // Only the first quick inspection sets default chainages and can produce
                        // an other-direction inspection; the rest are only mapped further down.
                        var inspectionViewModel = inspectionGroupViewModel.Inspections[0];

                        if (inspectionViewModel.SelectedAsset != null)
                        {
                            // When ChainageFrom is already set, the view model's own inspection is
                            // used, so the ChainageTo changes below apply to it directly.
                            // Otherwise the Clone() result receives the defaults.
                            var inspection = inspectionViewModel.Inspection.ChainageFrom.HasValue
                                ? inspectionViewModel.Inspection
                                : (inspectionViewModel.Inspection.Clone() as Inspection);

                            if (inspectionViewModel.Direction == DatabaseValue.Carriageway.Forward)
                            {
                                inspection!.ChainageFrom ??= inspectionViewModel.SelectedAsset.ChainageFromForward;

                                if (inspectionViewModel.ShowEndLocation)
                                    inspection.ChainageTo ??= inspectionViewModel.SelectedAsset.ChainageToForward;
                                else
                                    inspection.ChainageTo = null;
                            }
                            else if (inspectionViewModel.Direction == DatabaseValue.Carriageway.Reverse)

                            {
                                // Reverse swaps the asset's ends. With ChainageFromReverse 100 and
                                // ChainageToReverse 250, the inspection starts at 250 and, when
                                // the end location is shown, ends at 100. Without ShowEndLocation,
                                // ChainageTo is cleared in either direction, leaving one chainage.
                                // Any direction other than Forward or Reverse leaves both values
                                // unchanged.
                                inspection!.ChainageFrom ??= inspectionViewModel.SelectedAsset.ChainageToReverse;

                                if (inspectionViewModel.ShowEndLocation)
                                    inspection.ChainageTo ??= inspectionViewModel.SelectedAsset.ChainageFromReverse;
                                else
                                    inspection.ChainageTo = null;
                            }

                            IInspectionService.IInspectionResult otherDirectionResult = null;

                            // Only point assets get an other-direction inspection here. For any
                            // other spatial type otherDirectionResult stays null, and no child
                            // entry is added.
                            if (inspectionViewModel.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point)
                            {
                                otherDirectionResult = await _inspectionService.CreateInspectionForOtherDirection(
                                    inspection, inspectionViewModel.SelectedAsset, new List<ChainageRange>()
                                    {
                                        ChainageRange.CreateFromChainage(
                                            inspectionViewModel.Direction,
                                            inspectionViewModel.SelectedAsset.ChainageFromForward,
                                            inspectionViewModel.SelectedAsset.ChainageToForward,
                                            inspectionViewModel.SelectedAsset.ChainageFromReverse,
                                            inspectionViewModel.SelectedAsset.ChainageToReverse
                                        )
                                    }, null, null
                                );
                            }

                            if (cancellationToken.IsCancellationRequested)
                                return;

                            if (otherDirectionResult != null)
                            {
                                childInspectionViewModels.Add(new()
                                {
                                    Inspection = otherDirectionResult.Inspection, InspectionStatus = DatabaseValue.InspectionStatus.Planned
                                });
                            }

                            // Each quick inspection with a non-null Inspection is converted. Point
                            // and linear assets become Planned entries, while any other spatial
                            // type, or a missing asset type, adds a null entry to the list. This
                            // whole block runs only when the first quick inspection has a selected
                            // asset.
                            inspectionsWithStatus.AddRange(inspectionGroupViewModel.Inspections
                                .Where(i => i.Inspection != null).ToList().ConvertAll<InspectionMapViewModel.InspectionWithStatus>(i =>

                                {
                                    if (i.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point)
                                    {
                                        return new InspectionMapViewModel.InspectionWithStatus()
                                        {
                                            Inspection = i.Inspection,
                                            InspectionStatus = DatabaseValue.InspectionStatus.Planned
                                        };
                                    }
                                    else if (i.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                                    {
                                        return new InspectionMapViewModel.InspectionWithStatus()
                                        {
                                            Inspection = i.Inspection,
                                            InspectionStatus = DatabaseValue.InspectionStatus.Planned
                                        };
                                    }

                                    return null; // this one cannot be 'Quick' at all
                                }));

                            // The final order is header inspections with their other directions,
                            // then quick inspections, then the created child inspection.
                            inspectionsWithStatus.AddRange(childInspectionViewModels);
                            inspectionsWithStatus.AddRange(quickInspectionViewModels);
                        }
                    }

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // Read once into a local so the null check and the calls below all use the
                    // same instance.
                    var mapViewModel = InspectionMapViewModel;
                    
                    if (mapViewModel != null)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        // Initialize is awaited before PopulateMap, with a cancellation check on
                        // each side, so a run that is superseded during initialisation never
                        // populates the map.
                        await mapViewModel.Initialize();

                        if (cancellationToken.IsCancellationRequested)
                            return;

                        // The token also goes into PopulateMap, so a newer call can stop it while
                        // it runs.
                        await mapViewModel.PopulateMap(inspectionsWithStatus, cancellationToken, 
                            disableLocationLoadingOverlay);
                    }
                }
                else
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    var mapViewModel = InspectionMapViewModel;

                    if (mapViewModel != null)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        await mapViewModel.Initialize();

                        if (cancellationToken.IsCancellationRequested)
                            return;

                        // The group is loaded by its _id rather than from the in-memory view
                        // models.
                        await mapViewModel.PopulateMap(inspectionGroupViewModel.InspectionGroup._id, cancellationToken,
                            disableLocationLoadingOverlay);
                    }
                }

                // Runs only when nearby-location search is enabled. The follow-me state is updated
                // first, and then follow-me and nearby data are refreshed.
                if (InspectionMapViewModel?.MapViewModel?.SearchForNearbyLocationsEnabled == true)
                {
                    InspectionMapViewModel.MapViewModel.UpdateFollowMeActive();
                    await InspectionMapViewModel.MapViewModel.RefreshFollowMeAndNearby();
                }

                // This is the first inspection's own map view model, separate from the tab's
                // InspectionMapViewModel. The whole chain is null-checked, so an empty or null
                // Inspections list skips this step.
                var mapToRedraw = EditInspectionGroupViewModel.Inspections?.FirstOrDefault()?.MapViewModel;

                if (mapToRedraw != null)
                    await mapToRedraw.SetLocationInfoVisible();
            }
            catch (Exception e)
            {
                // Failures are logged locally and to the server at Critical level. The log
                // includes the group and inspection ids from _parameter and the full sync
                // service's last used host. The exception is not rethrown, so the awaiting caller
                // sees normal completion.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionTabViewModel),
                    $"Failed PopulateMap; InspectionGroupID {_parameter?.InspectionGroupID} / {_parameter?.InspectionGroupUniqueId}; InspectionID {_parameter?.InspectionID} / {_parameter?.InspectionUniqueId}",
                    e, fullSyncService.LastUsedHost);
            }
        }

        #endregion
    }
}
