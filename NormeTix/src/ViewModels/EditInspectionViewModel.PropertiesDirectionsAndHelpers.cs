/*
 * This part of the inspection editor's view model holds bindable state for editing: permission
 * flags, location and chainage labels, quick-inspection state, validation pointers and a
 * directions command. Setters that other UI state depends on store their value with SetProperty
 * and then raise change notifications for each computed property that reads it, so bindings
 * re-evaluate those properties. Labels are built from the terminology service each time they are
 * read. GetDirections reduces the first inspection location's geometry to a single coordinate and
 * passes it to IMapService for navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NormeTix.LocalModels;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        #region Result

        /// <summary>
        /// Event payload whose category and status are nullable, so a receiver can tell "not
        /// supplied" apart from an actual value; Close is an independent flag.
        /// </summary>
        public class CloseInspectionEventArgs : EventArgs
        {
            public InspectionTypeCategory? InspectionTypeCategory { get; set; }
            public InspectionStatus? InspectionStatus { get; set; }
            public Boolean Close { get; set; }
        }

        /// <summary>
        /// Event payload carrying a single Calculating flag; the code that raises the event decides
        /// when the flag is true.
        /// </summary>
        public class EditInspectionLocationCalculatingEventArgs : EventArgs
        {
            public Boolean Calculating { get; set; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Static, so every instance shows the same title and message for load failures.
        /// </summary>
        private static readonly string StandardErrorTitle = "An error occurred";
        private static readonly string StandardErrorMessage = "We were unable to load some necessary data. Please contact support if this error persists.";

        #endregion

        #region Public Properties

        public bool CanEditInspection
        {
            get
            {
                return _canEditInspection;
            }
            set
            {
                // SetProperty notifies only this property, so each computed property that reads
                // editability is re-notified below; a new property that depends on this flag needs
                // its own RaisePropertyChanged here or bound views will keep showing a stale
                // value.
                SetProperty(ref _canEditInspection, value);
                RaisePropertyChanged(() => CanAddJobs);
                RaisePropertyChanged(() => CanAddPhotos);
                RaisePropertyChanged(() => CommentsEnabled);
                RaisePropertyChanged(() => StatusButtonsVisible);
                RaisePropertyChanged(() => MapButtonApplies);
                RaisePropertyChanged(() => PhotosVisible);
                RaisePropertyChanged(() => PointDisabled);
                RaisePropertyChanged(() => CanEditLocation);
                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
                // Map button visibility is pushed through an event instead of a property
                // notification; the null-conditional skips it when there are no subscribers.
                UpdateMapButtonVisibility?.Invoke(this, new EventArgs());
                // ToList takes a snapshot before ForEach runs; when _taskGroups is null nothing
                // happens, so groups created later do not receive the value from this setter.
                _taskGroups?.ToList().ForEach(group => group.CanEdit = value);
            }
        }

        public bool CanCreateTimesheets { get; set; }

        public bool AllowAddJobs
        {
            get
            {
                return _allowAddJobs;
            }
            set
            {
                SetProperty(ref _allowAddJobs, value);
                // CanAddJobs reads this flag, so it is re-notified after each change.
                RaisePropertyChanged(() => CanAddJobs);
            }
        }

        public String NoPointSelected
        {
            get
            {
                return _noPointSelected;
            }
            set
            {
                SetProperty(ref _noPointSelected, value);
            }
        }

        public bool ContractChanged
        {
            get
            {
                return _contractChanged;
            }
            set
            {
                SetProperty(ref _contractChanged, value);
            }
        }

        /// <summary>
        /// Each read calls the terminology service; nothing is cached.
        /// </summary>
        public String ForwardTerm => _termService.GetTerminology(TerminologyKey.Forward);
        public String ReverseTerm => _termService.GetTerminology(TerminologyKey.Reverse);
        public String ForwardAbbreviationTerm => _termService.GetTerminology(TerminologyKey.ForwardAbbreviation);
        public String ReverseAbbreviationTerm => _termService.GetTerminology(TerminologyKey.ReverseAbbreviation);

        public String StartPointTitle => $"Start {_termService.GetTerminology(TerminologyKey.Point)}";
        public String EndPointTitle => $"End {_termService.GetTerminology(TerminologyKey.Point)}";

        public String ChainageDescription
        {
            get
            {
                // Example: terminology "Chainage", ChainageFrom 100, ChainageTo 250,
                // BothDirections false, Direction Forward gives "Chainage from 100 to 250 "
                // followed by ForwardTerm.
                String terminology = _termService.GetTerminology(TerminologyKey.Chainage);
                String direction = "";
                // BothDirections takes precedence over Direction; when neither applies, the suffix
                // stays empty.
                if (BothDirections)
                {
                    direction = " in Both Directions";
                }
                else if (Direction != null)
                {
                    // Any non-null direction other than Carriageway.Forward shows the reverse
                    // term.
                    direction = $" {(Direction == DatabaseValue.Carriageway.Forward ? ForwardTerm : ReverseTerm)}";
                }
                return $"{terminology} from {ChainageFrom} to {ChainageTo}{direction}";
            }
        }

        public bool IsRouteRoad
        {
            get
            {
                return _isRouteRoad;
            }
            set
            {
                // Many location and chainage visibility properties read this flag, so all of them
                // are re-notified together to keep the location section consistent.
                SetProperty(ref _isRouteRoad, value);
                RaisePropertyChanged(() => CanEditLocation);
                RaisePropertyChanged(() => PointDisabled);
                RaisePropertyChanged(() => MapVisible);
                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
                RaisePropertyChanged(() => DirectionVisible);
                RaisePropertyChanged(() => EntireRoadVisible);
                RaisePropertyChanged(() => PointsVisible);
                RaisePropertyChanged(() => ChainagesVisible);
                RaisePropertyChanged(() => ChainageDescriptionVisible);
            }
        }

        public List<ReferenceItem> AllReferenceItems
        {
            get
            {
                return _allReferenceItems;
            }
            set
            {
                SetProperty(ref _allReferenceItems, value);
            }
        }

        public MapViewModel MapViewModel
        {
            get
            {
                // Created the first time it is read and reused afterwards; the follow-me option is
                // hidden and not remembered, and navigation is enabled.
                if (_mapViewModel == null)
                {
                    _mapViewModel = new MapViewModel
                    {
                        ShowFollowMeOption = false,
                        RememberFollowMe = false,
                        NavigateEnabled = true
                    };
                }
                return _mapViewModel;
            }
        }

        public MvxObservableCollection<EditQuickInspectionViewModel> QuickInspections
        {
            get
            {
                return _quickInspections;
            }
            set
            {
                SetProperty(ref _quickInspections, value);
                // Both visibility properties are computed from the collection, so replacing it
                // re-notifies them.
                RaisePropertyChanged(() => QuickInspectionsVisible);
                RaisePropertyChanged(() => SelectAllQuickInspectionsVisible);
            }
        }

        /// <summary>
        /// True when the collection contains at least one item.
        /// </summary>
        public bool QuickInspectionsVisible => _quickInspections.Any();

        /// <summary>
        /// Also hidden whenever InspectionDisabled is true.
        /// </summary>
        public bool SelectAllQuickInspectionsVisible => !InspectionDisabled && QuickInspectionsVisible;

        public String SelectAllQuickInspectionsText
        {
            get
            {
                // Shows "Unselect All" only for a non-empty list in which every item is selected;
                // for example, 3 items with 2 selected give "Select All", and an empty list also
                // gives "Select All".
                if (!_quickInspections.IsNullOrEmpty() && !_quickInspections.Any(i => !i.Selected))
                {
                    return "Unselect All";
                }
                return "Select All";
            }
        }

        public String ChainageRangeTitle => _termService.GetTerminology(TerminologyKey.Chainage) + " Range";
        public String ChainageFromTitle => _termService.GetTerminology(TerminologyKey.Chainage) + " From";
        public String ChainageToTitle => _termService.GetTerminology(TerminologyKey.Chainage) + " To";
        public String PointRangeTitle => _termService.GetTerminology(TerminologyKey.Point) + " Range";

        public bool WorkflowVisible
        {
            get
            {
                return _workflowVisible;
            }
            set
            {
                SetProperty(ref _workflowVisible, value);
            }
        }

        public String CurrentInspectionStatusDeviceID
        {
            get
            {
                return _currentInspectionStatusDeviceID;
            }
            set
            {
                SetProperty(ref _currentInspectionStatusDeviceID, value);
            }
        }
        public bool Completed => InspectionCompleted;

        public bool TrackingEnabled { get; set; }

        private string AclItem
        {
            get
            {
                // The Form and Container categories share the form ACL lookup; a null name falls
                // back to "Form".
                if (InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form || InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container)
                    return _permissionsService.GetInspectionFormAclItem(InspectionType?.Name ?? "Form");
                // Surveillance has its own lookup; a null name falls back to the terminology for
                // Surveillance, resolved through the IoC container.
                if (InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance)
                    return _permissionsService.GetSurveillanceInspectionAclItem(InspectionType?.Name ?? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance));
                // Used for any other category, and also when InspectionType is null.
                return "Inspection";
            }
        }


        public List<ChainageRange> ApplicableCouncilChainageRanges { get; set; }
        public List<ChainageRange> ApplicableContractChainageRanges { get; set; }

        public List<int> AllowedCouncilIds { get; set; }

        public NextID NextNewInspectionGroupID { get; set; }
        public NextID NextNewInspectionID { get; set; }

        public Field? InvalidField
        {
            get
            {
                return _invalidField;
            }
            set
            {
                SetProperty(ref _invalidField, value);
            }
        }

        /// <summary>
        /// These three pointers are plain auto-properties and raise no change notification, unlike
        /// InvalidField, InvalidMessage and InvalidDisplayed.
        /// </summary>
        public EditQuickInspectionViewModel InvalidQuickInspection { get; set; }
        public int? InvalidTaskGroupIndex { get; set; }
        public int? InvalidTaskIndex { get; set; }
        public string InvalidMessage
        {
            get
            {
                return _invalidMessage;
            }
            set
            {
                SetProperty(ref _invalidMessage, value);
            }
        }

        public bool InvalidDisplayed
        {
            get
            {
                return _invalidDisplayed;
            }
            set
            {
                SetProperty(ref _invalidDisplayed, value);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// A new MvxAsyncCommand instance is created each time the property is read.
        /// </summary>
        public ICommand GetDirectionsCommand => new MvxAsyncCommand(GetDirections);

        #endregion

        #region Methods

        private async System.Threading.Tasks.Task GetDirections()
        {
            Coordinate destCoordinate = null;
            Geometry destGeometry = null;
            // The first location's own LocationGeometry is preferred, and the geometry of its
            // first sub-location is the fallback; only index 0 is ever considered.
            if (_inspectionLocations != null && !_inspectionLocations.IsNullOrEmpty() && _inspectionLocations[0].LocationGeometry != null)
                destGeometry = _inspectionLocations[0].LocationGeometry;
            else if (_inspectionLocations != null && !_inspectionLocations.IsNullOrEmpty() && !_inspectionLocations[0].Locations.IsNullOrEmpty())
                destGeometry = _inspectionLocations[0].Locations[0].Geometry;

            // When there is no geometry, the method returns without navigating and without telling
            // the user.
            if(destGeometry == null)
                return;

            // A Point gives its own coordinate, a LineString its first vertex, a MultiLineString
            // the first vertex of its first line, and a Polygon its centroid; any other geometry
            // type leaves destCoordinate null, so no navigation happens.
            switch (destGeometry)
            {
                case NetTopologySuite.Geometries.Point point:
                    destCoordinate = point.Coordinate;
                    break;
                case LineString line:
                    destCoordinate = line.Coordinates[0];
                    break;
                case MultiLineString multiLine:
                    destCoordinate = multiLine.Geometries[0].Coordinates[0];
                    break;
                case Polygon polygon:
                    destCoordinate = polygon.Centroid.Coordinate;
                    break;
            }

            if (destCoordinate != null)
            {
                var mapService = Mvx.IoCProvider.Resolve<IMapService>();
                // Y is passed before X; for geographic data, NetTopologySuite stores longitude in
                // X and latitude in Y.
                await mapService.NavigateToCoordinate(destCoordinate.Y, destCoordinate.X);
            }
        }

        private Task<EditInspectionTabViewModelResult> presentEditInspectionTabViewModel(EditInspectionTabViewModelArguments arguments)
        {
            // Navigates to the tab view model with the flag set to true; the returned task
            // completes with that view model's result.
            return NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true);
        }

        private Task<EditInspectionTabViewModelResult> presentEditInspectionTabViewModelForSurveillance(EditInspectionTabViewModelArguments arguments)
        {
            // Makes exactly the same navigation call as presentEditInspectionTabViewModel.
            return NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true);
        }

        private async System.Threading.Tasks.Task didBothDirectionsChange()
        {
            // Quick inspections are regenerated first, so AfterBothDirectionsChanged works with
            // the new set.
            await GenerateQuickInspections();
            await AfterBothDirectionsChanged();
        }

        private void subscribeToTaskGroup(TaskGroupViewModel tg)
        {
            // No matching unsubscribe happens here; calling this twice for the same group attaches
            // each handler twice.
            tg.ValueChanged += TaskGroupViewModel_ValueChanged;
            tg.ExpandedToggled += TaskGroupViewModel_TaskGroupViewModel_ExpandedToggled;
            tg.OverlayTappedToResume += TaskGroupViewModel_OverlayTappedToResume;
            // A new group starts with its tasks disabled or enabled according to the current pause
            // state.
            tg.TasksDisabled = InspectionPaused;
        }

        private bool matchesStartPoint(NormeTix.Models.Point point)
        {
            // Compares _id only; SelectedStartPoint must be non-null or a NullReferenceException
            // is thrown, and the same precondition applies to SelectedEndPoint below.
            return point._id == SelectedStartPoint._id;
        }

        private bool matchesEndPoint(NormeTix.Models.Point point)
        {
            return point._id == SelectedEndPoint._id;
        }

        /// <summary>
        /// When the task is cancelled, marks the cancellation as handled and returns true so the
        /// caller can stop; otherwise leaves the task unchanged and returns false.
        /// </summary>
        internal static bool completeIfCancelled(TaskCancel task)
        {
            if (task.Cancelled)
            {
                task.CancelCompleted = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pairs an AssetCore with a ContractAsset so both can be carried together as one object.
        /// </summary>
        private class AssetCoreWithContractAsset
        {
            public AssetCore AssetCore { get; set; }
            public ContractAsset ContractAsset { get; set; }
        }

        #endregion
    }
}
