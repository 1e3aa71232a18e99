/*
 * Decides which interventions apply to the selected asset, builds the alert text for it and its
 * linked assets, and keeps the start and end points in step with the chosen carriageway.
 * LoadAllowedInterventions keeps intervention asset types with no asset definition, plus those
 * whose custom value equals the asset's value for that field. It clears the dependent lists and
 * selections when the resulting intervention IDs change. CarriagewaySelected reloads the cached
 * _points through GetAllPoints, rebuilds both point lists, and moves ChainageFrom and ChainageTo
 * to the opposite carriageway. _cancelUpdateLocationFromChainage is held true while those
 * chainages and points are rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using MvvmCross.ViewModels;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Services;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Rebuilds _applicableInterventionAssetTypes for the selected contract and asset type, and
        /// compares it with the previous set to decide whether dependent lists must be cleared.
        /// </summary>
        private async Task LoadAllowedInterventions() {
            // A missing contract or asset type is queried with id 0.
            var allPossibleInterventionAssetTypes = await _interventionAssetTypeWithActivityService.GetForContractAndAssetType(SelectedContract?._id ?? 0, AssetType?._id ?? 0);

            var applicable = new List<InterventionAssetTypeWithActivity>();
            if (!allPossibleInterventionAssetTypes.IsNullOrEmpty()) {
                // Entries with no asset definition are not tied to any asset field, so they are
                // kept without further checks.
                applicable.AddRange(allPossibleInterventionAssetTypes.Where(iat => !iat.AssetDefinitionID.HasValue));

                if (allPossibleInterventionAssetTypes.Any(iat => iat.AssetDefinitionID.HasValue)) {
                    // We have to do this to handle when the intervention asset types relate to the asset definitions on a per-asset basis.
                    var assetId = SelectedAsset?.AssetID ?? 0;
                    // The asset is loaded only when at least one entry depends on an asset
                    // definition field.
                    var asset = await _assetService.Repository.FindAsync(assetId);
                    // Caches each field's value by field name, so several entries on the same
                    // field read the asset only once.
                    var assetValues = new Dictionary<string, object>();
                    // Caches the active reference item IDs for multi-select fields by field name,
                    // so the repository is queried once per field.
                    var multiSelectValues = new Dictionary<string, List<int>>();

                    foreach (var interventionAssetType in allPossibleInterventionAssetTypes.Where(iat => iat.AssetDefinitionID.HasValue)) {
                        // Field types not listed in this switch have no case, so entries of those
                        // types are never added.
                        switch ((DatabaseValue.DefinitionFieldType?) interventionAssetType.AssetDefinitionFieldType) {
                            case DatabaseValue.DefinitionFieldType.String:
                                // A string field matches only on exact equality with
                                // AssetCustomText. For example, a field value of "Concrete"
                                // matches an entry whose custom text is "Concrete", but not one
                                // whose custom text is "concrete".
                                var textValue = assetValues.ContainsKey(interventionAssetType.AssetDefinitionFieldName) ? assetValues[interventionAssetType.AssetDefinitionFieldName] as string : asset.GetValueForField<string>(interventionAssetType.AssetDefinitionFieldName);
                                if (textValue == interventionAssetType.AssetCustomText) {
                                    applicable.Add(interventionAssetType);
                                }

                                // Stores the value read, even when it did not match, so later
                                // entries for the same field reuse it.
                                assetValues[interventionAssetType.AssetDefinitionFieldName] = textValue;
                                break;
                            case DatabaseValue.DefinitionFieldType.Number:
                                var numberValue = assetValues.ContainsKey(interventionAssetType.AssetDefinitionFieldName) ? assetValues[interventionAssetType.AssetDefinitionFieldName] as decimal? : asset.GetValueForField<decimal?>(interventionAssetType.AssetDefinitionFieldName);
                                // This is lifted nullable equality: an asset with no value for the
                                // field matches an entry whose AssetCustomNumber is also null.
                                if (numberValue == interventionAssetType.AssetCustomNumber) {
                                    applicable.Add(interventionAssetType);
                                }

                                assetValues[interventionAssetType.AssetDefinitionFieldName] = numberValue;
                                break;
                            case DatabaseValue.DefinitionFieldType.Bit:
                                var bitValue = assetValues.ContainsKey(interventionAssetType.AssetDefinitionFieldName) ? assetValues[interventionAssetType.AssetDefinitionFieldName] as bool? : asset.GetValueForField<bool?>(interventionAssetType.AssetDefinitionFieldName);
                                if (bitValue == interventionAssetType.AssetCustomBit) {
                                    applicable.Add(interventionAssetType);
                                }

                                assetValues[interventionAssetType.AssetDefinitionFieldName] = bitValue;
                                break;
                            case DatabaseValue.DefinitionFieldType.Datetime:
                                // Date fields are compared as long values, so only an identical
                                // stored value matches.
                                var longDateValue = assetValues.ContainsKey(interventionAssetType.AssetDefinitionFieldName) ? assetValues[interventionAssetType.AssetDefinitionFieldName] as long? : asset.GetValueForField<long?>(interventionAssetType.AssetDefinitionFieldName);
                                if (longDateValue == interventionAssetType.AssetCustomDate) {
                                    applicable.Add(interventionAssetType);
                                }

                                assetValues[interventionAssetType.AssetDefinitionFieldName] = longDateValue;
                                break;
                            case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:
                                // A single-select field holds one reference item ID, which is
                                // compared with AssetCustomReferenceItemID.
                                var integerValue = assetValues.ContainsKey(interventionAssetType.AssetDefinitionFieldName) ? assetValues[interventionAssetType.AssetDefinitionFieldName] as int? : asset.GetValueForField<int?>(interventionAssetType.AssetDefinitionFieldName);
                                if (integerValue == interventionAssetType.AssetCustomReferenceItemID) {
                                    applicable.Add(interventionAssetType);
                                }

                                assetValues[interventionAssetType.AssetDefinitionFieldName] = integerValue;
                                break;
                            case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:
                                // For a multi-select field, the asset's active reference items for
                                // this definition are read and reduced to their ReferenceItemID
                                // values.
                                var referenceItemIds = multiSelectValues.ContainsKey(interventionAssetType.AssetDefinitionFieldName) ? multiSelectValues[interventionAssetType.AssetDefinitionFieldName] : (await _assetReferenceItemRepository.WhereAsync(ari => ari.AssetID == assetId && ari.Status == (int)DatabaseValue.Status.Active && ari.AssetDefinitionID == interventionAssetType.AssetDefinitionID)).ConvertAll(ari => ari.ReferenceItemID);
                                // A null result is replaced with an empty list, so the cached
                                // value and the Contains check below never see null.
                                if (referenceItemIds == null) {
                                    referenceItemIds = new List<int>();
                                }

                                multiSelectValues[interventionAssetType.AssetDefinitionFieldName] = referenceItemIds;

                                // A missing AssetCustomReferenceItemID is looked up as 0. The
                                // entry applies when the asset holds that reference item among its
                                // selections.
                                if (referenceItemIds.Contains(interventionAssetType.AssetCustomReferenceItemID ?? 0)) {
                                    applicable.Add(interventionAssetType);
                                }

                                break;
                        }
                    }
                }
            }

            // The intervention ID lists of the new and previous sets are compared with
            // AllElementsMatch. Only when they differ are the category, activity and intervention
            // lists cleared and stale selections dropped.
            if (!applicable.ConvertAll(iat => iat.InterventionID).AllElementsMatch(_applicableInterventionAssetTypes.ConvertAll(iat => iat.InterventionID))) {
                ActivityCategories.Clear();
                Activities.Clear();
                Interventions.Clear();

                var currentIntervention = SelectedIntervention;
                // The current intervention, and with it JobType, is cleared only when no
                // applicable entry still refers to it.
                if (currentIntervention != null && !applicable.Any(iat => iat.InterventionID == currentIntervention._id)) {
                    SelectedIntervention = null;
                    JobType = null;
                }

                var currentActivity = SelectedActivity;
                // The selected activity survives only if some applicable entry still carries its
                // id.
                if (currentActivity != null && !applicable.Any(iat => iat.ActivityID == currentActivity._id)) {
                    SelectedActivity = null;
                }

                var currentActivityCategory = SelectedActivityCategory;
                // The same rule applies to the selected activity category.
                if (currentActivityCategory != null && !applicable.Any(iat => iat.ActivityCategoryID == currentActivityCategory._id)) {
                    SelectedActivityCategory = null;
                }
            }

            // Stored even when unchanged, so the next call compares against this set.
            _applicableInterventionAssetTypes = applicable;
        }

        /// <summary>
        /// Returns an empty string when the selected asset has no alert notes and there are no
        /// linked assets. Otherwise the notes are gathered per asset and blocks are separated by a
        /// blank line.
        /// </summary>
        private string GetCombinedAlertNotes() {
            var combined = "";

            if (!string.IsNullOrWhiteSpace(SelectedAsset?.AlertNotes) || !LinkedAssets.IsNullOrEmpty()) {
                var combinedList = new List<string>();
                // This flag is true when the selected asset's id is not in
                // _alertJustShownForJobAsset.
                var wasAlertAlreadyShownForJobAsset = !_alertJustShownForJobAsset.Contains(SelectedAsset?.AssetID ?? default);
                // With no linked assets, only the selected asset's notes are used, and only when
                // its id is not in the just-shown set.
                if (LinkedAssets.IsNullOrEmpty() && !string.IsNullOrWhiteSpace(SelectedAsset?.AlertNotes) && wasAlertAlreadyShownForJobAsset) {
                    combinedList.AddRange(GetAlertNotesForLinkedAsset(SelectedAsset.AssetID, SelectedAsset.AlertNotes));
                } else if (LinkedAssets.Count == 1 && (wasAlertAlreadyShownForJobAsset || LinkedAssets[0].Asset._id != SelectedAsset?.AssetID)) {
                    combinedList.AddRange(GetAlertNotesForLinkedAsset(LinkedAssets[0].Asset._id, LinkedAssets[0].Asset.AlertNotes));
                } else {
                    // Otherwise each linked asset not in the just-shown set gets its own block.
                    // Assets that produce no notes are left out.
                    foreach (var linkedAsset in LinkedAssets) {
                        if (!_alertJustShownForJobAsset.Contains(linkedAsset?.Asset?._id ?? default)) {
                            // The selected asset gets no type heading, while other assets are
                            // prefixed with their type name. For example, a linked asset of type
                            // "Sign" yields "Sign - " followed by the asset text, then each note
                            // on its own paragraph indented by three spaces.
                            var headingText = linkedAsset?.Asset._id == SelectedAsset.AssetID ? string.Empty : $"{linkedAsset.AssetTypeName} - ";
                            var alertNotes = GetAlertNotesForLinkedAsset(linkedAsset.Asset._id, linkedAsset.Asset.AlertNotes);
                            if (!alertNotes.IsNullOrEmpty()) {
                                combinedList.Add($"{headingText}{linkedAsset.Asset}\n\n   {string.Join("\n\n   ", alertNotes)}");
                            }
                        }
                    }
                }

                combined += string.Join("\n\n", combinedList);
            }

            return combined;
        }

        /// <summary>
        /// Builds the notes for one asset in a fixed order: the contract-asset notes first, then
        /// the asset's own notes, then a stage warning for the selected asset.
        /// </summary>
        private List<string> GetAlertNotesForLinkedAsset(int assetId, string assetAlertNotes) {
            // Returns null when no contract asset matches, and the null-conditional check below
            // then skips it.
            var linkedContractAsset = LinkedContractAssets.Find(ca => ca.AssetID == assetId);
            var alertNotes = new List<string>();
            if (!string.IsNullOrWhiteSpace(linkedContractAsset?.AlertNotes)) {
                alertNotes.Add(linkedContractAsset?.AlertNotes);
            }

            if (!string.IsNullOrWhiteSpace(assetAlertNotes)) {
                alertNotes.Add(assetAlertNotes);
            }

            // The stage warning applies only to the selected asset, and only while the job is
            // unsaved (Job._id <= 0).
            if (assetId == SelectedAsset.AssetID) {
                var assetStage = SelectedAsset.Stage;
                if (Job._id <= 0 && assetStage == AssetStage.Inactive) {
                    // The asset type name is lower-cased inside the sentence. For example, a type
                    // named "Bridge" gives "This bridge is Inactive, you may want to choose a
                    // different bridge."
                    alertNotes.Add($"This {AssetType.Name.ToLower()} is Inactive, you may want to choose a different {AssetType.Name.ToLower()}.");
                } else if (Job._id <= 0 && assetStage == AssetStage.Planned) {
                    alertNotes.Add($"This {AssetType.Name.ToLower()} is Planned, you may want to choose a different {AssetType.Name.ToLower()}.");
                }
            }

            return alertNotes;
        }

        /// <summary>
        /// Maps a list index to its carriageway. A null index passes null, which clears the
        /// selected carriageway.
        /// </summary>
        public async Task CarriagewaySelected(int? index) {
            await CarriagewaySelected(index.HasValue ? Carriageways[index.Value] : null);
        }

        public async Task CarriagewaySelected(EnumerationModel carriageway) {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(CarriagewaySelected)} - {carriageway}", nameof(EditJobViewModel));

            // Compared before assigning. Changed is OR-ed, so once a change is recorded it stays
            // true.
            var carriagewayChanged = SelectedCarriageway != (Carriageway?) carriageway?.Value;
            Changed |= carriagewayChanged;

            // The previous carriageway is needed to convert the existing chainages to the opposite
            // direction.
            var originalCarriageway = SelectedCarriageway;
            SelectedCarriageway = (Carriageway?) carriageway?.Value;

            if (carriagewayChanged) {
                using (_userDialogService.Loading("Updating location...")) {
                    await PopulateCouncilChainageRanges();
                    await LoadAssetLocationsOntoMap(true);

                    // Captured before the point lists are rebuilt, because PopulateStartPoint and
                    // PopulateEndPoint can null ChainageFrom and ChainageTo when their point is no
                    // longer in the reloaded list.
                    var chainageFrom = ChainageFrom;
                    var chainageTo = ChainageTo;

                    await PopulateStartPoint(true, true);
                    await PopulateEndPoint(true, true);

                    var pointAndChainageService = MvvmCross.Mvx.IoCProvider.Resolve<IPointAndChainageService>();
                    // Raised while chainages and points are rewritten below, and lowered only
                    // after both points have been set.
                    _cancelUpdateLocationFromChainage = true;
                    int? chainageFromOtherDirection = null;
                    int? chainageToOtherDirection = null;
                    // A conversion is attempted only when there was both a chainage and a previous
                    // carriageway. The road id defaults to 0 when the asset has none.
                    if (chainageFrom.HasValue && originalCarriageway.HasValue) {
                        chainageFromOtherDirection = await pointAndChainageService.GetOppositeCarriagewayChainage(SelectedAsset.RoadID.GetValueOrDefault(), originalCarriageway.Value, chainageFrom.Value);
                    }

                    if (chainageTo.HasValue && originalCarriageway.HasValue) {
                        chainageToOtherDirection = await pointAndChainageService.GetOppositeCarriagewayChainage(SelectedAsset.RoadID.GetValueOrDefault(), originalCarriageway.Value, chainageTo.Value);
                    }

                    // Reversing the direction can swap the order of the two chainages, so the
                    // smaller converted value becomes ChainageFrom. For example, forward 100 and
                    // 300 converting to 900 and 700 take the second branch, giving ChainageFrom
                    // 700 and ChainageTo 900. A lone converted value always goes to ChainageFrom.
                    // If neither converts, both are left as they are.
                    if (chainageFromOtherDirection.HasValue && (!chainageToOtherDirection.HasValue || chainageFromOtherDirection <= chainageToOtherDirection)) {
                        ChainageFrom = chainageFromOtherDirection.Value;
                        if (chainageToOtherDirection.HasValue) {
                            ChainageTo = chainageToOtherDirection.Value;
                        }
                    } else if (chainageToOtherDirection.HasValue && (!chainageFromOtherDirection.HasValue || chainageToOtherDirection <= chainageFromOtherDirection)) {
                        ChainageFrom = chainageToOtherDirection.Value;
                        if (chainageFromOtherDirection.HasValue) {
                            ChainageTo = chainageFromOtherDirection.Value;
                        }
                    }

                    // Start and end points are re-selected only where a chainage existed before
                    // the change.
                    if (chainageFrom.HasValue) {
                        await SetStartSelectedPointAndDistancePast(ChainageFrom.GetValueOrDefault(), false, false);
                    }

                    if (chainageTo.HasValue) {
                        await SetEndSelectedPointAndDistancePast(ChainageTo.GetValueOrDefault(), false, false);
                    }

                    _cancelUpdateLocationFromChainage = false;

                    // Once the location is settled, the automatic job assets are created for the
                    // selected asset.
                    await CreateAutomaticJobAssets(SelectedAsset.AssetID, true, 2000);

                    // Without an end chainage the job is shown as a single marker; otherwise it is
                    // drawn as lines.
                    if (ChainageTo == null) {
                        await AddJobMarkerToMap(JobGpsLat, JobGpsLong, false);
                    } else {
                        await LoadJobLinesOnMap(false);
                    }    
                }
            }

            // Validation, the device GPS update and the property notification run even when the
            // carriageway did not change.
            Validate();
            SetJobDeviceGpsToCurrentLocation();

            await RaisePropertyChanged(() => BothDirectionsVisible);
        }

        public async Task PopulateStartPoint() {
            await PopulateStartPoint(false, true);
        }

        /// <summary>
        /// When an end point is selected, only points at or before it on the current carriageway
        /// are offered. If no carriageway is set, that filter yields an empty list.
        /// </summary>
        public async Task PopulateStartPoint(bool reload, bool clearSelectedPoint) {
            var points = await GetAllPoints(reload);
            StartPoints = points.Where(p => {
                if (SelectedEndPoint != null) {
                    return _selectedCarriageway == Carriageway.Forward && p.Forward.HasValue && p.Forward <= SelectedEndPoint.Forward || 
                           _selectedCarriageway == Carriageway.Reverse && p.Reverse.HasValue && p.Reverse <= SelectedEndPoint.Reverse;
                }

                return true;
            }).ToList();

            // Only a reload that is allowed to clear checks the selection. The check is against
            // the full cached _points, not the filtered list, so a start point past the end point
            // is kept.
            if (reload && clearSelectedPoint) {
                _delayBeforeSettingChainage = false;
                if (SelectedStartPoint != null && !_points.Any(point => point._id == SelectedStartPoint._id)) {
                    SelectedStartPoint = null;
                    ChainageFrom = null;
                }

                // Set back to true afterwards regardless of its value before the call.
                _delayBeforeSettingChainage = true;
            }
        }

        public async Task PopulateEndPoint() {
            await PopulateEndPoint(false, true);
        }

        /// <summary>
        /// Mirrors PopulateStartPoint: with a start point selected, only points at or after it on
        /// the current carriageway are kept.
        /// </summary>
        public async Task PopulateEndPoint(bool reload, bool clearSelectedPoint) {
            var points = await GetAllPoints(reload);
            EndPoints = points.Where(p => {
                if (SelectedStartPoint != null) {
                     return _selectedCarriageway == Carriageway.Forward && p.Forward.HasValue && p.Forward >= SelectedStartPoint.Forward || 
                            _selectedCarriageway == Carriageway.Reverse && p.Reverse.HasValue && p.Reverse >= SelectedStartPoint.Reverse;
                }

                return true;
            }).ToList();

            if (reload && clearSelectedPoint) {
                _delayBeforeSettingChainage = false;
                // An end point missing from the reloaded points is cleared together with
                // ChainageTo.
                if (SelectedEndPoint != null && !_points.Any(point => point._id == SelectedEndPoint._id)) {
                    SelectedEndPoint = null;
                    ChainageTo = null;
                }

                _delayBeforeSettingChainage = true;
            }
        }

        /// <summary>
        /// Exposes the no-argument overload as a delegate, which filters the cached points without
        /// reloading them.
        /// </summary>
        public Func<Task> PopulateStartPointFunction {
            get {
                return async () => { await PopulateStartPoint(); };
            }
        }

        public Func<Task> PopulateEndPointFunction {
            get {
                return async () => { await PopulateEndPoint(); };
            }
        }

        /// <summary>
        /// Returns the cached _points and fetches new ones only on reload or when the cache is
        /// empty. Without a selected carriageway nothing is fetched, so the previous or empty list
        /// is returned.
        /// </summary>
        private async Task<List<Point>> GetAllPoints(bool reload) {
            if (_points == null) {
                _points = new List<Point>();
            }

            if (reload || _points.Count == 0) {
                if (SelectedCarriageway.HasValue) {
                    // The contract range is built from the selected asset's forward and reverse
                    // chainages for the chosen carriageway.
                    var contractRange = ChainageRange.CreateFromChainage(SelectedCarriageway, SelectedAsset.ChainageFromForward,
                        SelectedAsset.ChainageToForward, SelectedAsset.ChainageFromReverse, SelectedAsset.ChainageToReverse);
                    var filter = new PointFilter {
                        RoadId = SelectedAsset?.RoadID,
                        Carriageway = SelectedCarriageway,
                        CouncilRanges = _applicableCouncilChainageRanges.IsNullOrEmpty() ? null : _applicableCouncilChainageRanges,
                        ContractRanges = new List<ChainageRange> { contractRange },
                        PreferredPointTypeSettingContractID = SelectedContract?._id
                    };

                    _points = await _pointService.GetPoints(filter);
                }
            }

            return _points;
        }

        /// <summary>
        /// Flips the end location. When it is switched on with a start point, the end point starts
        /// at the start point and 100 past it. For example, a start distance past of 50 gives an
        /// end distance past of 150.
        /// </summary>
        private async Task ToggleShowEndLocation() {
            using (var loading = _userDialogService.Loading("Updating...")) {
                ShowEndLocation = !ShowEndLocation;
                _delayBeforeSettingChainage = false;

                if (!ShowEndLocation) {
                    SelectedEndPoint = null;
                } else if (SelectedStartPoint != null) {
                    SelectedEndPoint = SelectedStartPoint;
                    // _resetBoundsForLinearJob is raised only around the EndDistancePast
                    // assignment.
                    _resetBoundsForLinearJob = true;
                    EndDistancePast = StartDistancePast + 100;
                    _resetBoundsForLinearJob = false;
                }

                _delayBeforeSettingChainage = true;

                // Classification, response and due date are recomputed after the toggle, inside
                // the loading dialog.
                await SetClassificationResponseAndDueDate();
            }
        }

        public bool DeterminingClosestChainageFrom {
            get { return _determiningClosestChainageFrom; }
            set {
                // Also notifies the button and progress properties derived from this flag, so the
                // view swaps between them.
                SetProperty(ref _determiningClosestChainageFrom, value);
                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
            }
        }

        public bool DeterminingClosestChainageTo {
            get { return _determiningClosestChainageTo; }
            set {
                SetProperty(ref _determiningClosestChainageTo, value);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
            }
        }

        public string ShowEndLocationTitle {
            get { return "Use End Location"; }
        }

        public string EntireLengthTitle {
            get {
                // Falls back to MapAssetMarkerKey when no asset type is selected.
                var assetType = AssetType?.Name ?? MapAssetMarkerKey;
                return $"Entire Length of {assetType}";
            }
        }

        public bool ShowEndLocation {
            get { return _showEndLocation; }
            set {
                SetProperty(ref _showEndLocation, value);
                // Validation reruns on every set. Switching off also clears the end point and
                // re-adds the single job marker without awaiting it.
                Validate();
                if (!value) {
                    SelectedEndPoint = null;
                    TaskExtensions.DoNotAwait(AddJobMarkerToMap(JobGpsLat, JobGpsLong, true));
                }
            }
        }

        public bool ShowChainageFromButton {
            // The button and its progress indicator below show only when location details are
            // editable or the job is new. They are never visible at the same time, since they
            // depend on opposite values of the flag.
            get { return (CanEditLocationDetails || NewJob) && !DeterminingClosestChainageFrom; }
        }

        public bool ShowChainageFromProgress {
            get { return (CanEditLocationDetails || NewJob) && DeterminingClosestChainageFrom; }
        }

        public bool ShowChainageToButton {
            get { return (CanEditLocationDetails || NewJob) && !DeterminingClosestChainageTo; }
        }

        public bool ShowChainageToProgress {
            get { return (CanEditLocationDetails || NewJob) && DeterminingClosestChainageTo; }
        }

        private async Task DetermineClosestChainageFromOnSelectedAsset() {
            try {
                _crashReportingService.RecordAction("EditAssetLocationViewModel - DetermineClosestChainageFromOnSelectedAsset", nameof(EditAssetLocationViewModel));
                // The finally block resets this flag even on the early return when no location is
                // available.
                DeterminingClosestChainageFrom = true;
                var coordinates = _locationTrackingService?.CurrentLocation?.Coordinates;
                if (coordinates == null) {
                    return;
                }

                // The location is always used with the AssetStart marker type, whether or not an
                // end chainage already exists.
                var mapMarkerType = MapMarkerType.AssetStart;
                // The asset id list holds only the selected asset, or 0 when none is selected.
                await UseLocationToFillAssetDetails(coordinates.Latitude, coordinates.Longitude, false, true, null, null, new List<int> {SelectedAsset?.AssetID ?? 0}, mapMarkerType, true);
            } finally {
                DeterminingClosestChainageFrom = false;
            }
        }
    }
}
