/*
 * Exposes the location, chainage, comment, surveillance-parent, header and status properties that
 * the inspection editing view binds to. Most setters store the value through SetProperty, copy it
 * onto the Inspection model, and then raise change notifications for the computed properties that
 * depend on it. The chainage and direction setters also copy the value onto each child inspection.
 * A chainage can be typed directly, entered through its string wrapper, or built from a selected
 * point plus a distance past it. Unless _cancelUpdateLocationFromChainage is set, chainage setters
 * start unawaited reloads of points, map and contract reference values. Setters that write to
 * Inspection without a null check need Inspection to be assigned before they run.
 */
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.Services.LogService;
using NormeTix.ViewLogic.Enumerations;
using NetTopologySuite.Geometries;
using Plugin.FilePicker.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NormeTix.Data;
using MvvmCross.Logging;
using System.Windows.Input;
using static NormeTix.DatabaseValue;
using SQLite;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;

namespace NormeTix.ViewModels
{  
    public partial class EditInspectionViewModel
        : MvxViewModel<EditInspectionViewModelArguments>,
        IInspectionTasksHandler,
        ITasksHandler,
        IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Copies the flag onto the inspection and onto every child inspection.
        /// BothDirectionsChanged fires only when _cancelBothDirectionsChangedProcessing is false,
        /// so code can set the value without running the handlers.
        /// </summary>
        public bool BothDirections
        {
            get => _bothDirections;
            set
            {
                SetProperty(ref _bothDirections, value);
                Inspection.BothDirections = _bothDirections;
                foreach (var childInspection in ChildInspections)
                    childInspection.BothDirections = Inspection.BothDirections;

                if (!_cancelBothDirectionsChangedProcessing)
                    BothDirectionsChanged?.Invoke(this, new EventArgs());

                RaisePropertyChanged(() => ChainageDescription);
            }
        }

        /// <summary>
        /// Not copied onto Inspection here. The start and end chainages are re-raised because they
        /// switch to the asset's own extent while this flag is true.
        /// </summary>
        public bool EntireRoad
        {
            get => _entireRoad;
            set
            {
                SetProperty(ref _entireRoad, value);

                RaisePropertyChanged(() => PointsVisible);
                RaisePropertyChanged(() => ChainagesVisible);
                RaisePropertyChanged(() => StatusButtonsVisible);
                RaisePropertyChanged(() => MapButtonApplies);
                RaisePropertyChanged(() => InspectionStartChainage);
                RaisePropertyChanged(() => InspectionEndChainage);

                // Map button visibility is pushed through an event as well as through the
                // MapButtonApplies notification.
                UpdateMapButtonVisibility?.Invoke(this, new EventArgs());
                
                // _cancelEntireRoadChangedProcessing lets code set the flag without raising
                // EntireRoadChanged.
                if (!_cancelEntireRoadChangedProcessing)
                    EntireRoadChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Every visibility rule below needs AssetType. Route roads hide the asset, direction and
        /// point controls and show only the chainage description. Example: with a linear asset
        /// selected on a non-route road and EntireRoad false, PointsVisible and ChainagesVisible
        /// are true; ticking EntireRoad turns both off.
        /// </summary>
        public bool AssetVisible => AssetType != null && !IsRouteRoad;
        public bool CanViewAssetDetails
        {
            get => _canViewAssetDetails;
            set { SetProperty(ref _canViewAssetDetails, value); }
        }
        /// <summary>
        /// True only when the asset has both a forward and a reverse start chainage.
        /// DirectionVisible depends on this.
        /// </summary>
        public bool AssetHasBothDirections => SelectedAsset?.ChainageFromForward != null && SelectedAsset?.ChainageFromReverse != null;
        public bool AssetDetailsVisible => AssetType != null && IsAssetSelected && CanViewAssetDetails;
        public bool EntireRoadVisible => AssetType != null && IsAssetSelected && IsAssetTypeLinear && !IsRouteRoad;
        public bool DirectionVisible => AssetType != null && IsAssetSelected && IsAssetTypeLinear && AssetHasBothDirections && !IsRouteRoad;
        public bool PointsVisible => AssetType != null && IsAssetSelected && !_entireRoad && IsAssetTypeLinear && !IsRouteRoad;
        public bool ChainageDescriptionVisible => AssetType != null && IsAssetSelected && IsAssetTypeLinear && IsRouteRoad;
        public bool ChainagesVisible => PointsVisible;
        /// <summary>
        /// When AssetType is null, AssetType?.SpatialType is null, and null != -1 is true, so
        /// HasLocation is then true. MapVisible checks for a null AssetType explicitly.
        /// </summary>
        public bool HasLocation => AssetType?.SpatialType != -1;
        public bool MapVisible => AssetType != null && IsAssetSelected && AssetType?.SpatialType != -1;

        /// <summary>
        /// True when any one of the three parent IDs is set. SurveillanceParentID and
        /// SurveillanceParentLabel choose which one to show.
        /// </summary>
        public bool ShowSurveillanceParent => JobID != null || CapitalWorkID != null || SurveillanceParentInspectionID != null;

		/// <summary>
		/// Raises PointDisabled because point pickers stay disabled while points load.
		/// </summary>
		public bool PointLoading
		{
			get => _pointsLoading;
			set
			{
				SetProperty(ref _pointsLoading, value);
				RaisePropertyChanged(() => PointDisabled);
			}
		}
		public List<Models.Point> StartPoints
		{
			get => _startPoints;
			set
			{
				SetProperty(ref _startPoints, value);
				RaisePropertyChanged(() => StartPointsArray);
			}
		}
		/// <summary>
		/// Builds a new array from the list on every read, so the StartPoints setter re-raises it
		/// whenever the list is replaced.
		/// </summary>
		public Models.Point[] StartPointsArray => _startPoints.ToArray();
		public List<Models.Point> EndPoints
		{
			get => _endPoints;
			set
			{
				SetProperty(ref _endPoints, value);
				RaisePropertyChanged(() => EndPointsArray);
			}
		}
		public Models.Point[] EndPointsArray => _endPoints.ToArray();
		public Models.Point SelectedStartPoint
		{
			get => _selectedStartPoint;
			set
			{
				SetProperty(ref _selectedStartPoint, value);

                RaisePropertyChanged(() => SelectedStartPointName);
                RaisePropertyChanged(() => StatusButtonsVisible);
                RaisePropertyChanged(() => MapButtonApplies);

                UpdateMapButtonVisibility?.Invoke(this, new EventArgs());


            }
		}
        public string SelectedStartPointName => _selectedStartPoint?.Name ?? NoPointSelected;
		/// <summary>
		/// Writes both the local ID and the unique ID onto the inspection. Clearing the selection
		/// sets both to null.
		/// </summary>
		public Models.Point SelectedEndPoint
		{
			get => _selectedEndPoint;
			set
			{
				SetProperty(ref _selectedEndPoint, value);
                Inspection.EndPointID = value?._id;                
                Inspection.EndPointUniqueID = value?.UniqueID;

                RaisePropertyChanged(() => SelectedEndPointName);
                RaisePropertyChanged(() => StatusButtonsVisible);
                RaisePropertyChanged(() => MapButtonApplies);

                UpdateMapButtonVisibility?.Invoke(this, new EventArgs());
            }
		}
        public string SelectedEndPointName => _selectedEndPoint?.Name ?? NoPointSelected;
        /// <summary>
        /// Any text that int.TryParse rejects, such as "12a" or an empty box, clears ChainageFrom
        /// to null. The getter returns an empty string when the value is null, because that is what
        /// Nullable ToString gives.
        /// </summary>
        public string ChainageFromString
        {
            get => _chainageFrom.ToString();               
            set
            {
                if (int.TryParse(value, out int result))
                    ChainageFrom = result;
                else
                    ChainageFrom = null;
            }
        }
		/// <summary>
		/// Pushes the value onto the inspection and each child, then refreshes every property
		/// derived from it, including the string wrapper, so both bindings stay in step.
		/// </summary>
		public int? ChainageFrom
		{
			get => _chainageFrom;
			set
			{
                SetProperty(ref _chainageFrom, value);
                Inspection.ChainageFrom = value;
                foreach (var childInspection in ChildInspections)
                    childInspection.ChainageFrom = value;
                RaisePropertyChanged(() => BothDirectionsVisible);
                RaisePropertyChanged(() => InspectionStartChainage);
                RaisePropertyChanged(() => ChainageDescription);
                RaisePropertyChanged(() => ChainageFromString);

                // The reloads run without being awaited, so the setter returns before points, map
                // markers (LineStart) and contract reference values are updated. Setting
                // _cancelUpdateLocationFromChainage skips them during bulk assignment.
                if (!_cancelUpdateLocationFromChainage)
                {
                    TaskExtensions.DoNotAwait(ReloadPointsAndMapAfterChainageChange(MapMarkerType.LineStart));
                    TaskExtensions.DoNotAwait(ApplyContractReferenceValues());
                }
            }
		}
        /// <summary>
        /// Falls back to the selected asset's own extent when no from-chainage is set or the whole
        /// road is covered. Forward uses the asset's forward start; reverse starts at
        /// ChainageToReverse, because a reverse run begins at the far end. Null if no asset is
        /// selected while the fallback is taken.
        /// </summary>
        public int? InspectionStartChainage => (ChainageFrom == null || EntireRoad) ? (Direction == Carriageway.Forward) ? _selectedAsset?.ChainageFromForward : _selectedAsset?.ChainageToReverse : ChainageFrom;
        /// <summary>
        /// Mirrors InspectionStartChainage. Forward ends at ChainageToForward; reverse ends at
        /// ChainageFromReverse. Example: an asset whose reverse run goes from 20 to 480, with
        /// EntireRoad set and Direction reverse, gives a start of 480 and an end of 20.
        /// </summary>
        public int? InspectionEndChainage => (ChainageTo == null || EntireRoad) ? (Direction == Carriageway.Forward) ? _selectedAsset?.ChainageToForward : _selectedAsset?.ChainageFromReverse : ChainageTo;
        
        public string StartDistancePastString
        {
            get => _startDistancePast.ToString();
            set
            {
                if (int.TryParse(value, out int result))
                    StartDistancePast = result;
                else
                    StartDistancePast = null;
            }
        }
        /// <summary>
        /// Turns a distance past the selected start point into ChainageFrom, using the point's
        /// Reverse or Forward position to match Direction. Example: a Forward position of 1200 plus
        /// 50 gives 1250, which then starts the reloads. If the point or the distance is null, the
        /// lifted addition gives null and ChainageFrom is cleared.
        /// </summary>
        public int? StartDistancePast
		{
			get => _startDistancePast;
			set
			{
				SetProperty(ref _startDistancePast, value);

                int? pointPosition = Direction == Carriageway.Reverse ? SelectedStartPoint?.Reverse : SelectedStartPoint?.Forward;
                ChainageFrom = pointPosition + _startDistancePast;

                RaisePropertyChanged(() => SelectedEndPointName);

                RaisePropertyChanged(() => StatusButtonsVisible);
                RaisePropertyChanged(() => MapButtonApplies);
                RaisePropertyChanged(() => StartDistancePastString);

                UpdateMapButtonVisibility?.Invoke(this, new EventArgs());

            }
		}
        public string ChainageToString
        {
            get => _chainageTo.ToString();
            set
            {
                if (int.TryParse(value, out int result))
                    ChainageTo = result;
                else
                    ChainageTo = null;
            }
        }
        public int? ChainageTo
		{
			get => _chainageTo;
			set
			{
				SetProperty(ref _chainageTo, value);

                Inspection.ChainageTo = value;
                foreach (var childInspection in ChildInspections)
                    childInspection.ChainageTo = value;

                RaisePropertyChanged(() => BothDirectionsVisible);
                RaisePropertyChanged(() => InspectionEndChainage);
                RaisePropertyChanged(() => ChainageDescription);
                RaisePropertyChanged(() => ChainageToString);

                if (!_cancelUpdateLocationFromChainage)
                {
                    TaskExtensions.DoNotAwait(ReloadPointsAndMapAfterChainageChange(MapMarkerType.LineEnd));
                    TaskExtensions.DoNotAwait(ApplyContractReferenceValues());
                }
            }
		}
        /// <summary>
        /// Parses the same way as ChainageFromString: text that does not parse gives null, and a
        /// null distance clears ChainageTo.
        /// </summary>
        public string EndDistancePastString
        {
            get => _endDistancePast.ToString();
            set
            {
                if (int.TryParse(value, out int result))
                    EndDistancePast = result;
                else
                    EndDistancePast = null;
            }
        }
        /// <summary>
        /// Same derivation as StartDistancePast, but for ChainageTo, using SelectedEndPoint. With
        /// no end point selected, pointPosition is null, so ChainageTo becomes null whatever the
        /// distance is.
        /// </summary>
        public int? EndDistancePast
        {
            get => _endDistancePast;
            set
            {
                SetProperty(ref _endDistancePast, value);

                    int? pointPosition = SelectedEndPoint != null ? (Direction == Carriageway.Reverse ? SelectedEndPoint?.Reverse : SelectedEndPoint?.Forward) : null;
                    ChainageTo = pointPosition + _endDistancePast;

                    RaisePropertyChanged(() => StatusButtonsVisible);
                
                RaisePropertyChanged(() => MapButtonApplies);
                RaisePropertyChanged(() => EndDistancePastString);

                UpdateMapButtonVisibility?.Invoke(this, new EventArgs());


            }
		}

		/// <summary>
		/// Once set, this flag stays true. Typing a change and then restoring the original text
		/// still leaves it true.
		/// </summary>
		public bool CommentsChanged => _commentsChanged;
		public string Comments
		{
			get => _comments;
			set
			{
                // Compared before SetProperty, because after that call _comments already equals
                // value and the difference would be lost.
                _commentsChanged |= value != _comments;
                SetProperty(ref _comments, value);
				// Comments can be assigned before Inspection exists, so the copy onto the model is
				// guarded here, unlike the other setters.
				if (Inspection != null)
					Inspection.Comments = value;
			}
		}
		public string DistancePastTitle
		{
			get => _distancePastTitle;
			set { SetProperty(ref _distancePastTitle, value); }
		}
        public bool CommentsVisible => true;
        public bool CommentsSeparatorVisible => CommentsVisible && (QuickInspectionsVisible || TasksVisible);
        /// <summary>
        /// Editing needs CanEditInspection and a status other than Completed. Asset-category
        /// inspections must also be Running, while other categories can be edited before they
        /// start.
        /// </summary>
        public bool CommentsEnabled => CanEditInspection
            && (UIInspectionStatus == InspectionStatus.Running
            || InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Asset)
            && UIInspectionStatus != InspectionStatus.Completed;

        /// <summary>
        /// Changing the job can change which parent ID is shown and whether the parent row is
        /// visible.
        /// </summary>
        public int? JobID
		{
			get => _jobID;
			set
			{
				SetProperty(ref _jobID, value);
                RaisePropertyChanged(() => ShowSurveillanceParent);
                RaisePropertyChanged(() => SurveillanceParentID);
            }
		}
		public int? CapitalWorkID
		{
			get => _capitalWorkID;
			set
			{
				SetProperty(ref _capitalWorkID, value);
                RaisePropertyChanged(() => ShowSurveillanceParent);
                RaisePropertyChanged(() => SurveillanceParentID);
            }
		}
		/// <summary>
		/// Precedence is parent inspection, then job, then capital work. A negative ID shows "ID
		/// not set" and no ID at all gives null. Example: no parent inspection and JobID -3 shows
		/// "ID not set".
		/// </summary>
		public string SurveillanceParentID
		{
            get
            {
                int? id = SurveillanceParentInspectionID ?? JobID ?? CapitalWorkID;
                return id < 0 ? "ID not set" : id?.ToString();
            }
        }

		public string SurveillanceParentLabel
		{
            get
            {
                // Uses the parent inspection type's name only when that name is not blank and its
                // Category is not 0; otherwise it shows the generic "Inspection".
                if (SurveillanceParentInspectionID != null)
                    return $"Linked to {(!string.IsNullOrWhiteSpace(SurveillanceParentInspectionType?.Name) && SurveillanceParentInspectionType?.Category != 0 ? SurveillanceParentInspectionType.Name : "Inspection")}:";

                if (JobID != null)
                    return "Linked to Job:";
                
                // Also reached when none of the three IDs is set, but ShowSurveillanceParent then
                // hides the row.
                return "Linked to Capital Work:";
            }        
        }

		public string JobUniqueId { get; set; }

		public InspectionType SurveillanceParentInspectionType
		{
			get => _surveillanceParentInspectionType;
			set
			{
				SetProperty(ref _surveillanceParentInspectionType, value);
                RaisePropertyChanged(() => ShowSurveillanceParent);
                RaisePropertyChanged(() => SurveillanceParentLabel);
            }
		}
		public int? SurveillanceParentInspectionID => _surveillanceParentInspectionID;

		/// <summary>
		/// The field's change is reported under this method's name, so the dependent properties are
		/// raised explicitly afterwards. The parent's type is then looked up through the parent
		/// inspection. Assigning SurveillanceParentInspectionType raises the label again, because
		/// the first raise ran with the old type.
		/// </summary>
		public async Task SetSurveillanceParentInspection(int? inspectionID)
		{
			SetProperty(ref _surveillanceParentInspectionID, inspectionID, nameof(SetSurveillanceParentInspection));
			await RaisePropertyChanged(() => ShowSurveillanceParent);
			await RaisePropertyChanged(() => SurveillanceParentLabel);
			await RaisePropertyChanged(() => SurveillanceParentID);

			var surveillanceParentInspection = await _inspectionService.Repository.FindAsync(inspectionID);
			var surveillanceParentInspectionTypeID = surveillanceParentInspection?.InspectionTypeID;
			var inspectionType = await _inspectionTypeService.Repository.FindAsync(surveillanceParentInspectionTypeID);
			SurveillanceParentInspectionType = inspectionType;
		}

		public string SurveillanceParentInspectionUniqueID
		{ 
			get => _surveillanceParentInspectionUniqueID;
			set => SetProperty(ref _surveillanceParentInspectionUniqueID, value);
		}

		public bool HideHeader
		{
			get => _hideHeader;
			set
			{
				SetProperty(ref _hideHeader, value);
			}
		}

		public bool ShowingInspectionJobsList
		{
			get => _showingInspectionJobsList;
			set
			{
				SetProperty(ref _showingInspectionJobsList, value);
			}
		}
		/// <summary>
		/// Shows the asset name and the inspection ID. A missing inspection or an ID of 0 or less
		/// shows the placeholder instead. Example: asset "A1" with ID 0 gives "A1 - ID not set".
		/// </summary>
		public string InspectionHeaderText => $"{SelectedAssetName} - {((Inspection?._id ?? 0) > 0 ? Inspection._id.ToString() : "ID not set")}";

		/// <summary>
		/// Besides refreshing every control that depends on it, this setter sets SelectionEnabled
		/// on each quick inspection to the opposite of this flag.
		/// </summary>
		public bool InspectionDisabled
		{
			get => _inspectionDisabled;
			set
			{
				SetProperty(ref _inspectionDisabled, value);
				RaisePropertyChanged(() => AssetDisabled);
				RaisePropertyChanged(() => PointDisabled);
                RaisePropertyChanged(() => ScanAssetEnabled);
                RaisePropertyChanged(() => SelectAllQuickInspectionsVisible);
                RaisePropertyChanged(() => CanEditLocation);
                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);

                foreach (var quickInspection in QuickInspections)
				{
					quickInspection.SelectionEnabled = ! InspectionDisabled;
				}
			}
		}
		/// <summary>
		/// _mustSaveActions is OR-ed, so a new inspection forces a save, and setting this back to
		/// false does not clear that flag.
		/// </summary>
		public bool IsNewInspection
		{
			get => _isNewInspection;
			set
			{
				SetProperty(ref _isNewInspection, value);

				_mustSaveActions |= value;

                RaisePropertyChanged(() => PointDisabled);
                RaisePropertyChanged(() => CanEditLocation);

                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
            }
		}
        /// <summary>
        /// Location can be edited in three cases: a new inspection that is not on a route road; a
        /// Form or Container inspection that is not Completed; or any inspection with a selected
        /// asset that is not disabled.
        /// </summary>
        public bool CanEditLocation => (IsNewInspection && !IsRouteRoad)
                                        || ((InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
                                        || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
                                        && CurrentInspectionStatus != DatabaseValue.InspectionStatus.Completed)
                                        || (SelectedAsset != null
                                        && !InspectionDisabled);
        public bool AssetDisabled => InspectionDisabled || AssetLoading;
		/// <summary>
		/// Point pickers are locked while the location cannot be edited and while points are
		/// loading.
		/// </summary>
		public bool PointDisabled => !CanEditLocation || PointLoading;
        public string ShowEndLocationTitle => "Use End Location";
        /// <summary>
        /// Turning this off clears the end point and end distance. The EndDistancePast setter then
        /// sets ChainageTo to null through the lifted addition.
        /// </summary>
        public bool ShowEndLocation
		{
			get => _showEndLocation;
			set
			{
				SetProperty(ref _showEndLocation, value);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);

                if (!value)
				{
					SelectedEndPoint = null;
					EndDistancePast = null;
                }
			}
		}

		/// <summary>
		/// Each read builds a new command instance around ToggleShowEndLocation.
		/// </summary>
		public ICommand ShowEndLocationToggleCommand
		{
			get => new MvxAsyncCommand(ToggleShowEndLocation);
		}
        /// <summary>
        /// Does nothing until a start chainage exists. Turning the end location off removes the end
        /// points, the map items and ChainageTo. Turning it on with a start point seeds the end at
        /// the same point, 100 past the start. Example: a start distance of 50 gives an end
        /// distance of 150. The geometry and the point selections are then reloaded from the
        /// chainages.
        /// </summary>
        private async Task ToggleShowEndLocation()
        {
            try
            {
                if (ChainageFrom == null)
                    return;

                // The loading indicator is disposed when the using block ends, including when an
                // exception leaves it.
                using (_userDialogService.Loading("Updating..."))
                {
                    ShowEndLocation = !ShowEndLocation;

                    if (!ShowEndLocation)
                    {
                        await RemoveLineEndPoints();
                        MapViewModel.RemoveItems(InspectionLocationsMapKey);
                        ChainageTo = null;
                    }
                    else if (SelectedStartPoint != null)
                    {
                        SelectedEndPoint = SelectedStartPoint;
                        EndDistancePast = StartDistancePast + 100;
                    }

                    ShowEndLocationChanged?.Invoke(this, new EventArgs());
                    await RaisePropertyChanged(() => BothDirectionsVisible);
                    await LoadInspectionGeometryOntoMap(false);
                    // The cast relies on the null check of ChainageFrom at the top of this method.
                    await SetSelectedPointsAndDistancePast((int)ChainageFrom, ChainageTo);
                }
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel), $"Failed to toggle end location {SelectedAsset?.AssetID}", ex, fullSyncService.LastUsedHost);                
                await _userDialogService.AlertAsync($"Failed to toggle end location for asset: {SelectedAsset.AssetName}, please report this issue.");
            }
        }


        /// <summary>
        /// Copied straight onto the inspection, so Inspection must be assigned first.
        /// </summary>
        public int? AssignedUserId
        {
            get => _assignedUserId;
            set
            {
                SetProperty(ref _assignedUserId, value);
                Inspection.AssignedUserID = _assignedUserId;
            }
        }

		public string UserCreatedOrModified
        {
            // The label depends only on whether the inspection has a Modified value.
            get => Inspection == null || !Inspection.Modified.HasValue ? "Will be conducted by" : "Last modified by";
        }

		public string ModifiedUserName
		{
			get => _modifiedUserName;
			set
			{
				SetProperty(ref _modifiedUserName, value);
			}
		}
		public bool ModifiedVisible
		{
			get => _modifiedVisible;
			set
			{
				SetProperty(ref _modifiedVisible, value);
			}
		}

		/// <summary>
		/// Publishes ChangingStatusMessage on every assignment, even when the value does not
		/// change.
		/// </summary>
		public bool StartingInspection
		{
			get => _startingInspection;
			set
			{
				SetProperty(ref _startingInspection, value);
				_messenger.Publish(new ChangingStatusMessage(this));
			}
		}
		/// <summary>
		/// Only this class can set the status. Each assignment starts
		/// CurrentInspectionStatusChanged without awaiting it.
		/// </summary>
		public DatabaseValue.InspectionStatus? CurrentInspectionStatus
		{
			get => _currentInspectionStatus;
			private set
			{
				SetProperty(ref _currentInspectionStatus, value);
				TaskExtensions.DoNotAwait(CurrentInspectionStatusChanged(true));
			}
		}
		public InspectionStatus UIInspectionStatus => GetUIStatus(_currentInspectionStatus);
		/// <summary>
		/// Raises StartTimeString so the formatted start time shown in the view follows the date.
		/// </summary>
		public DateTime? StartedStatusDate
		{
			get => _startedStatusDate;
			set
			{
				SetProperty(ref _startedStatusDate, value);
				RaisePropertyChanged(() => StartTimeString);
			}
		}
		/// <summary>
		/// Raises EndTimeString so the formatted end time shown in the view follows the latest
		/// status date.
		/// </summary>
		public DateTime? LatestStatusDate
		{
			get => _latestStatusDate;
			set
			{
				SetProperty(ref _latestStatusDate, value);
				RaisePropertyChanged(() => EndTimeString);
			}
		}
		/// <summary>
		/// Reads the UI status that GetUIStatus maps from the stored database status.
		/// </summary>
		public bool InspectionRunning => UIInspectionStatus == InspectionStatus.Running;
	}
}
