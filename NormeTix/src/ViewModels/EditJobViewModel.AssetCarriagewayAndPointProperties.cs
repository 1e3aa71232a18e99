/*
 * Keeps a job's asset, carriageway, start and end points and chainage range in step with each
 * other and with the edit form, mirroring each choice into Job. Choosing an asset stores its IDs,
 * raises AssetChanged when the asset ID changes and, for linear asset types, picks the only
 * carriageway that has chainage. Clearing the asset clears the carriageway, which in turn clears
 * both points and their distance-past values. The Update and Set methods clamp chainage to the
 * road's ends, look up a usable point through _pointService, and derive each distance past from
 * that point's chainage. _cancelUpdateLocationFromChainage is raised around these writes so the
 * StartDistancePast setter passes false to SetChainageFromOrRevertDistancePast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.ViewModels.DropDown;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    using Carriageway = NormeTix.DatabaseValue.Carriageway;

    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region Asset

        /// <summary>
        /// The asset is stored first, then the Job fields are updated, and the carriageway is
        /// adjusted last. Clearing the asset also clears the carriageway and so both points.
        /// </summary>
        public AssetWithContractRoad SelectedAsset
        {
            get => _selectedAsset;
            set
            {
                // Captured before SetProperty overwrites the field, so the old and new asset IDs
                // can still be compared below.
                AssetWithContractRoad previousAsset = _selectedAsset;
                SetProperty(ref _selectedAsset, value);
                RaisePropertyChanged(nameof(SelectedAssetName));
                RaisePropertyChanged(nameof(CarriagewayEnabled));
                RaisePropertyChanged(nameof(AssetDetailsVisible));
                if (value == null)
                {
                    SelectedCarriageway = null;
                }

                Job.AssetID = value?.AssetID;
                Job.AssetUniqueID = value?.AssetUniqueID;
                Job.ContractRoadID = value?.ContractRoadID;
                Job.ContractRoadUniqueID = value?.ContractRoadUniqueID;
                // Only AssetID is compared, so picking the same asset again with a different
                // contract road writes the new road IDs but raises no AssetChanged.
                if (previousAsset?.AssetID != value?.AssetID)
                {
                    AssetChanged?.Invoke(this, new AssetChangedEventArgs());
                }
                // Both directions exist only when the asset has a forward and a reverse start
                // chainage; this controls whether the carriageway picker is shown.
                _contractRoadHasBothDirections = _selectedAsset?.ChainageFromForward != null && _selectedAsset?.ChainageFromReverse != null;
                RaisePropertyChanged(nameof(CarriagewayDisplayed));
                // With exactly one direction the carriageway is forced to that direction, e.g.
                // ChainageFromForward 0 with ChainageFromReverse null gives Forward. If both or
                // neither are set, the current carriageway is left for the user to choose.
                if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                {
                    if (_selectedAsset?.ChainageFromForward != null && _selectedAsset?.ChainageFromReverse == null && SelectedCarriageway != Carriageway.Forward)
                    {
                        SelectedCarriageway = Carriageway.Forward;
                    }

                    if (_selectedAsset?.ChainageFromReverse != null && _selectedAsset?.ChainageFromForward == null && SelectedCarriageway != Carriageway.Reverse)
                    {
                        SelectedCarriageway = Carriageway.Reverse;
                    }
                }
            }
        }

        public string SelectedAssetName => _selectedAsset?.ToString();

        public bool AssetLocked
        {
            get => _assetLocked;
            set
            {
                SetProperty(ref _assetLocked, value);
                RaisePropertyChanged(nameof(AssetEnabled));
                RaisePropertyChanged(nameof(ScanBarcodeEnabled));
            }
        }

        /// <summary>
        /// The asset can be picked only once a contract is chosen and while the asset is neither
        /// loading nor locked.
        /// </summary>
        public bool AssetEnabled => !AssetLoading && !AssetLocked && SelectedContract != null;

        public AssetWithContractRoadProximityDropDownFilterViewModel AssetProximityFilterViewModel { get; private set; }
        public AssetWithContractRoadProximityDropDownFilterViewModel ParentAssetProximityFilterViewModel { get; private set; }
        public string StartPointTitle => $"Start {_termService.GetTerminology(TerminologyKey.Point)}";
        public string EndPointTitle => $"End {_termService.GetTerminology(TerminologyKey.Point)}";

        public bool ScanBarcodeEnabled => AssetEnabled && _scanAssetEnabled;
        #endregion

        #region Carriageway

        public bool CarriagewayLoading
        {
            get => _carriagewayLoading;
            set
            {
                SetProperty(ref _carriagewayLoading, value);
                RaisePropertyChanged(nameof(CarriagewayEnabled));
            }
        }

        public bool CarriagewayLocked
        {
            get => _carriagewayLocked;
            set
            {
                SetProperty(ref _carriagewayLocked, value);
                RaisePropertyChanged(nameof(CarriagewayEnabled));
            }
        }
        /// <summary>
        /// A carriageway can be chosen only once an asset is selected.
        /// </summary>
        public bool CarriagewayEnabled => !_carriagewayLoading && !_carriagewayLocked && SelectedAsset != null;
        public string[] CarriagewayNames => Carriageways.Select(carriageway => carriageway.Description).ToArray();

        public Carriageway? SelectedCarriageway
        {
            get => _selectedCarriageway;
            set
            {
                // Every dependent Enabled and DisabledOrBlank flag is re-raised, because the point
                // pickers are usable only while a carriageway is set.
                SetProperty(ref _selectedCarriageway, value);
                RaisePropertyChanged(nameof(SelectedCarriagewayName));
                RaisePropertyChanged(nameof(SelectedCarriagewayEnumerationModel));
                RaisePropertyChanged(nameof(StartPointEnabled));
                RaisePropertyChanged(nameof(EndPointEnabled));
                RaisePropertyChanged(nameof(StartPointDisabledOrBlank));
                RaisePropertyChanged(nameof(EndPointDisabledOrBlank));
                if (!value.HasValue)
                {
                    // When the carriageway is cleared, _delayBeforeSettingChainage is held false
                    // while both points are cleared and is left true afterwards, whatever it was
                    // before.
                    _delayBeforeSettingChainage = false;
                    SelectedStartPoint = null;
                    SelectedEndPoint = null;
                    _delayBeforeSettingChainage = true;
                }
                // Stores the enum's underlying integer, or null when no carriageway is chosen.
                Job.Carriageway = (int?)value;
            }
        }

        public string SelectedCarriagewayName
        {
            get
            {
                // Resolves the terminology service from the IoC container on each read; a null
                // carriageway gives an empty name.
                switch (_selectedCarriageway)
                {
                    case Carriageway.Forward:
                        return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Forward);
                    case Carriageway.Reverse:
                        return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Reverse);
                    default:
                        return "";
                }
            }
        }

        public EnumerationModel SelectedCarriagewayEnumerationModel
        {
            // Matches on the underlying integer value; returns null when Carriageways is null or
            // has no matching entry.
            get => Carriageways?.Find(c => c.Value == (int?)SelectedCarriageway);
            set => SelectedCarriageway = (Carriageway?)value.Value;
        }

        /// <summary>
        /// Shown only for linear assets that have both directions and where the job location is
        /// near the asset; with one direction the asset setter chooses it instead.
        /// </summary>
        public bool CarriagewayDisplayed => AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && _contractRoadHasBothDirections && !_jobLocationNotNearLinearAsset;

        #endregion

        #region Points

        public bool PointsLocked
        {
            get => _pointsLocked;
            set
            {
                SetProperty(ref _pointsLocked, value);
                RaisePropertyChanged(nameof(StartPointEnabled));
                RaisePropertyChanged(nameof(EndPointEnabled));
                RaisePropertyChanged(nameof(StartPointDisabledOrBlank));
                RaisePropertyChanged(nameof(EndPointDisabledOrBlank));
            }
        }

        /// <summary>
        /// True when the start point cannot be edited or nothing is chosen yet.
        /// </summary>
        public bool StartPointDisabledOrBlank => !StartPointEnabled || SelectedStartPoint == null;
        public bool EndPointDisabledOrBlank => !EndPointEnabled || SelectedEndPoint == null;

        public bool StartPointLoading
        {
            get => _startPointLoading;
            set => SetProperty(ref _startPointLoading, value);
        }

        public bool EndPointLoading
        {
            get => _endPointLoading;
            set => SetProperty(ref _endPointLoading, value);
        }

        /// <summary>
        /// Points need a carriageway, because a point's chainage depends on direction.
        /// </summary>
        public bool StartPointEnabled => !_startPointLoading && !_pointsLocked && SelectedCarriageway != null;
        public bool EndPointEnabled => !_endPointLoading && !_pointsLocked && SelectedCarriageway != null;

        public List<Point> StartPoints
        {
            get => _startPoints;
            set
            {
                SetProperty(ref _startPoints, value);
                RaisePropertyChanged(nameof(StartPointsArray));
            }
        }

        /// <summary>
        /// Builds a new array on each read, so binders get a snapshot of the list.
        /// </summary>
        public Point[] StartPointsArray => StartPoints.ToArray();

        public List<Point> EndPoints
        {
            get => _endPoints;
            set
            {
                SetProperty(ref _endPoints, value);
                RaisePropertyChanged(nameof(EndPointsArray));
            }
        }

        public Point[] EndPointsArray => EndPoints.ToArray();

        public Point SelectedStartPoint
        {
            get => _selectedStartPoint;
            set
            {
                SetProperty(ref _selectedStartPoint, value);
                // Mirrors the point's _id and UniqueID into the job; both become null when the
                // point is cleared.
                Job.PointID = value?._id;
                Job.PointUniqueID = value?.UniqueID;
                RaisePropertyChanged(nameof(SelectedStartPointName));
                RaisePropertyChanged(nameof(SelectedStartPointNameOrPlaceholder));
                RaisePropertyChanged(nameof(DistancePastPoint));
                RaisePropertyChanged(nameof(ChainageFrom));
                RaisePropertyChanged(nameof(StartDistancePastEnabled));
                RaisePropertyChanged(nameof(StartPointDisabledOrBlank));
                
                // cause DataBinder to update the Start Distance Past field to blank
                // if no point is selected
                if (value == null)
                {
                    // The flag makes the StartDistancePast setter pass false to
                    // SetChainageFromOrRevertDistancePast, so blanking the field does not move the
                    // chainage.
                    _cancelUpdateLocationFromChainage = true;
                    StartDistancePast = null;
                    _cancelUpdateLocationFromChainage = false;
                }
            }
        }

        public Point SelectedEndPoint
        {
            get => _selectedEndPoint;
            set
            {
                SetProperty(ref _selectedEndPoint, value);
                Job.EndPointID = value?._id;
                Job.EndPointUniqueID = value?.UniqueID;
                RaisePropertyChanged(nameof(SelectedEndPointName));
                RaisePropertyChanged(nameof(SelectedEndPointNameOrPlaceholder));
                RaisePropertyChanged(nameof(DistancePastPoint));
                RaisePropertyChanged(nameof(ChainageTo));
                RaisePropertyChanged(nameof(EndDistancePastEnabled));
                RaisePropertyChanged(nameof(EndPointDisabledOrBlank));

                // cause DataBinder to update the End Distance Past field to blank
                // if no point is selected
                if (value == null)
                {
                    // Same guard as for the start point, applied to EndDistancePast.
                    _cancelUpdateLocationFromChainage = true;
                    EndDistancePast = null;
                    _cancelUpdateLocationFromChainage = false;
                }
            }
        }

        public string SelectedStartPointName => _selectedStartPoint?.Name ?? "";
        public string SelectedEndPointName => _selectedEndPoint?.Name ?? "";
        /// <summary>
        /// Falls back to PointPlaceholder so an empty picker shows a prompt instead of blank text.
        /// </summary>
        public string SelectedStartPointNameOrPlaceholder => _selectedStartPoint?.Name ?? PointPlaceholder;
        public string SelectedEndPointNameOrPlaceholder => _selectedEndPoint?.Name ?? PointPlaceholder;

        /// <summary>
        /// Unlike CarriagewayDisplayed this does not need both directions, so points show for
        /// one-way linear assets too.
        /// </summary>
        public bool PointDisplayed => AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && !_jobLocationNotNearLinearAsset;

        /// <summary>
        /// Clamps ChainageFrom to the road's start, then finds the start point and distance past
        /// for it. The guard flag is always reset in finally.
        /// </summary>
        private async Task UpdateStartPointAndDistancePast(bool determineLocationAndJobAssets = true, bool promptForExcessiveJobAssets = true)
        {
            try
            {
                _cancelUpdateLocationFromChainage = true;
                // On the reverse carriageway the road starts at ChainageToReverse, otherwise at
                // ChainageFromForward; a missing value counts as 0. E.g. a null ChainageFrom with
                // ChainageToReverse 120 becomes 120.
                int roadStartChainage = SelectedCarriageway == Carriageway.Reverse ? SelectedAsset.ChainageToReverse ?? default : SelectedAsset.ChainageFromForward ?? default;
                // Only raises the start: a ChainageFrom of 300 on a road starting at 120 stays
                // 300.
                ChainageFrom = Math.Max(ChainageFrom ?? default, roadStartChainage);
                await SetStartSelectedPointAndDistancePast(ChainageFrom ?? default, determineLocationAndJobAssets, promptForExcessiveJobAssets);
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                _cancelUpdateLocationFromChainage = false;
            }
        }

        private async Task UpdateEndPointAndDistancePast(bool determineLocationAndJobAssets = true, bool promptForExcessiveJobAssets = true)
        {
            try
            {
                _cancelUpdateLocationFromChainage = true;
                // Any carriageway other than Reverse, including null, uses ChainageToForward; a
                // missing end counts as Int32.MaxValue so it never narrows the range.
                int contractRoadEndChainage = SelectedCarriageway != Carriageway.Reverse ? SelectedAsset.ChainageToForward ?? Int32.MaxValue : SelectedAsset.ChainageFromReverse ?? Int32.MaxValue;
                // E.g. ChainageTo 900 with ChainageToForward 750 becomes 750; a null ChainageTo
                // with no road end becomes Int32.MaxValue.
                ChainageTo = Math.Min(ChainageTo ?? Int32.MaxValue, contractRoadEndChainage);
                await SetEndSelectedPointAndDistancePast(ChainageTo ?? Int32.MaxValue, determineLocationAndJobAssets, promptForExcessiveJobAssets);
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                _cancelUpdateLocationFromChainage = false;
            }
        }

        private async Task SetStartSelectedPointAndDistancePast(int chainageFrom, bool determineLocationAndJobAssets, bool promptForExcessiveJobAssets)
        {
            // Without a carriageway there is no direction to look points up in, so nothing
            // changes.
            if(!SelectedCarriageway.HasValue)
            {
                return;
            }
            // The lookup uses the asset's road, the given chainage, the chosen direction and the
            // contract ID, if any.
            Point pointAtChainage = await _pointService.GetUsablePoint((int)_selectedAsset.RoadID, chainageFrom, SelectedCarriageway.Value, true, true, null, true, SelectedContract?._id);
            await StartPointSelected(pointAtChainage, false, determineLocationAndJobAssets, promptForExcessiveJobAssets);
            if (SelectedStartPoint != null)
            {
                // Distance past is the chainage minus the point's own chainage for the job's
                // direction, e.g. chainage 340 and point Forward 300 give 40. A point with no
                // chainage in that direction counts as 0, so the distance equals the chainage.
                StartDistancePast = chainageFrom - (Job.Carriageway != (int)Carriageway.Reverse ? SelectedStartPoint.Forward ?? default : SelectedStartPoint.Reverse ?? default);
            }
        }

        private async Task SetEndSelectedPointAndDistancePast(int chainageTo, bool determineLocationAndJobAssets, bool promptForExcessiveJobAssets)
        {
            if(!SelectedCarriageway.HasValue)
            {
                return;
            }
            Point pointAtChainage = await _pointService.GetUsablePoint((int)_selectedAsset.RoadID, chainageTo, SelectedCarriageway.Value, true, true, null, true, SelectedContract?._id);
            await EndPointSelected(pointAtChainage, false, determineLocationAndJobAssets, promptForExcessiveJobAssets);
            if (SelectedEndPoint != null)
            {
                // Same derivation for the end: chainage 760 with point Reverse 700 gives an end
                // distance past of 60.
                EndDistancePast = chainageTo - (Job.Carriageway != (int)Carriageway.Reverse ? SelectedEndPoint.Forward ?? default : SelectedEndPoint.Reverse ?? default);
            }
        }
        #endregion

        /// <summary>
        /// A new command is built on every read of this property.
        /// </summary>
        public ICommand FillJobToExtentsCommand => new MvxAsyncCommand(FillJobToExtents);
        public async Task FillJobToExtents()
        {
            // Does nothing until an asset is chosen and the council chainage ranges are loaded.
            if (SelectedAsset == null || _applicableCouncilChainageRanges == null)
            {
                return;
            }

            // When no range matches the carriageway, FirstOrDefault on int? gives null for both
            // bounds and only the road's ends decide.
            var applicableChainageRanges = _applicableCouncilChainageRanges.Where(range => range.Carriageway == SelectedCarriageway);
            int? minChainageAcrossRanges = applicableChainageRanges.OrderBy(range => range.MinChainage).Select(range => range.MinChainage).FirstOrDefault();
            int? maxChainageAcrossRanges = applicableChainageRanges.OrderByDescending(range => range.MaxChainage).Select(range => range.MaxChainage).FirstOrDefault();
            
            // The start is the later of the road start and the lowest range minimum, e.g. road
            // start 0 and range minimums 100 and 250 give 100.
            int? chainageFrom = Math.Max(
                (SelectedCarriageway == Carriageway.Reverse ? SelectedAsset.ChainageToReverse : SelectedAsset.ChainageFromForward) ?? default,
                minChainageAcrossRanges ?? default);

            // The end is the earlier of the road's end and the highest range maximum. A missing
            // road end falls back to Int32.MaxValue, as in UpdateEndPointAndDistancePast.
            int? chainageTo = Math.Min(
                (SelectedCarriageway == Carriageway.Reverse ? SelectedAsset.ChainageFromReverse : SelectedAsset.ChainageToForward) ?? Int32.MaxValue,
                maxChainageAcrossRanges ?? Int32.MaxValue);
            
            // Checks the proposed extent before anything is changed; a false result leaves the job
            // as it was.
            if (!await ValidateExcessiveTaggedAssets(SelectedCarriageway, chainageFrom, chainageTo, BothDirections))
            {
                return;
            }

            // The loading indicator stays up for the whole update and is disposed when the using
            // block ends.
            using (_userDialogService.LoadingWithCatch("Expanding extents of job..."))
            {
                // Skipped when the extents already match, so filling twice does no extra work.
                // Points are looked up with the flag raised and both bool arguments false; job
                // assets, map lines and classification are refreshed only afterwards.
                if (ChainageFrom != chainageFrom || ChainageTo != chainageTo)
                {
                    _cancelUpdateLocationFromChainage = true;
                    ChainageFrom = chainageFrom;
                    ChainageTo = chainageTo;
                    await SetStartSelectedPointAndDistancePast(ChainageFrom ?? default, false, false);
                    await SetEndSelectedPointAndDistancePast(ChainageTo ?? default, false, false);
                    _cancelUpdateLocationFromChainage = false;
                    await CreateAutomaticJobAssets(SelectedAsset.AssetID, true, 2000);
                    await LoadJobLinesOnMap(false);
                    await SetClassificationResponseAndDueDate(null, null, null, null);
                }
            }
        }
        /// <summary>
        /// Every change re-runs validation and is mirrored into Job.ChainageFrom.
        /// </summary>
        public int? ChainageFrom
        {
            get => _chainageFrom;
            set
            {
                SetProperty(ref _chainageFrom, value);
                Validate();
                RaisePropertyChanged(nameof(ChainageFromToDisplay));
                Job.ChainageFrom = value;
            }
        }
        /// <summary>
        /// Besides validating and mirroring into Job, this refreshes BothDirectionsVisible, which
        /// depends on the end chainage.
        /// </summary>
        public int? ChainageTo
        {
            get => _chainageTo;
            set
            {
                SetProperty(ref _chainageTo, value);
                Validate();
                RaisePropertyChanged(nameof(ChainageFromToDisplay));
                RaisePropertyChanged(nameof(BothDirectionsVisible));
                Job.ChainageTo = value;
            }
        }
        /// <summary>
        /// Text wrapper for binding: "12" sets 12, while empty or non-numeric text sets null. A
        /// null value reads back as an empty string.
        /// </summary>
        public string StartDistancePastString
        {
            get => _startDistancePast.ToString();
            set
            {
                if (Int32.TryParse(value, out int result))
                {
                    StartDistancePast = result;
                }
                else
                {
                    StartDistancePast = null;
                }
            }
        }
        /// <summary>
        /// Same parsing rules as StartDistancePastString, applied to the end distance.
        /// </summary>
        public string EndDistancePastString
        {
            get => _endDistancePast.ToString();
            set
            {
                if (Int32.TryParse(value, out int result))
                {
                    EndDistancePast = result;
                }
                else
                {
                    EndDistancePast = null;
                }
            }
        }
        public int? StartDistancePast
        {
            get => _startDistancePast;
            set
            {
                // Records the value from before the first change; it is overwritten only while it
                // is null, so later edits keep the first recorded value.
                _startDistancePastBeforeChange ??= _startDistancePast;
                SetProperty(ref _startDistancePast, value);                
                RaisePropertyChanged(nameof(DistancePastPoint));
                RaisePropertyChanged(nameof(StartDistancePastString));
                Validate();
                // The setter does not wait for the returned task. The flags chosen by the caller
                // decide whether a location update from chainage, automatic job asset creation and
                // a bounds reset are requested.
                SetChainageFromOrRevertDistancePast(value, !_cancelUpdateLocationFromChainage, _distancePastTriggersCreateAutomaticJobAssets, _resetBoundsForLinearJob).DoNotAwait();
            }
        }
    }
}
