/*
 * Part of the inspection editing view model: bindable properties that decide which status buttons,
 * labels, task, job and photo controls the screen shows, based mostly on the inspection type
 * category, the UI inspection status and the selected asset and location. Most members are
 * read-only expressions with no stored value, so the setters of the few stored properties raise
 * change notifications for every derived property that reads them. Setting InspectionType
 * cascades: it writes the type id into Inspection, then sets InspectionTypeCategory, whose setter
 * refreshes about twenty derived properties, each quick inspection and each task group.
 */
using NormeTix.Converters;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels.DropDown;
using NormeTix.ViewLogic;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ProjNet.IO.CoordinateSystems;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using Plugin.Permissions.Abstractions;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.SecureStorage;
using DatabaseValue = NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as (Asset category and Planned) or
        /// Paused, so any Paused inspection counts, while a Planned one counts only for the Asset
        /// category.
        /// </summary>
        public bool InspectionPaused => InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset && UIInspectionStatus == InspectionStatus.Planned || UIInspectionStatus == InspectionStatus.Paused;
        /// <summary>
        /// StartTimeString and EndTimeString both read CurrentTime, so the setter raises
        /// notifications for them; this lets a running clock refresh the displayed times.
        /// </summary>
        public DateTime CurrentTime
        {
            get => _currentTime;
            set
            {
                SetProperty(ref _currentTime, value);
                RaisePropertyChanged(() => StartTimeString);
                RaisePropertyChanged(() => EndTimeString);
            }
        }
        /// <summary>
        /// Before a start status date exists, the start shows the current clock time.
        /// </summary>
        public DateTime StartTime => StartedStatusDate ?? CurrentTime;
        /// <summary>
        /// While running, the end tracks the live clock; otherwise it is the latest status date,
        /// which may be null.
        /// </summary>
        public DateTime? EndTime => InspectionRunning ? (DateTime?)CurrentTime : LatestStatusDate;

        public string StartTimeString => StartTime.ToString("d MMM yyyy HH:mmm:ss");
        /// <summary>
        /// A null EndTime, meaning not running and no latest status date, shows EndTimeDefault
        /// instead of a formatted date.
        /// </summary>
        public string EndTimeString => EndTime != null ? ((DateTime)EndTime).ToString("d MMM yyyy HH:mmm:ss") : EndTimeDefault;


        /// <summary>
        /// The setter also notifies HasIndependentInspectionTypes and
        /// IndependentInspectionTypeNames, which are computed from this list.
        /// </summary>
        public List<InspectionType> IndependentInspectionTypes
        {
            get => _independentInspectionType;
            set
            {
                SetProperty(ref _independentInspectionType, value);
                RaisePropertyChanged(() => HasIndependentInspectionTypes);
                RaisePropertyChanged(() => IndependentInspectionTypeNames);
            }
        }
        public bool HasIndependentInspectionTypes => !IndependentInspectionTypes.IsNullOrEmpty();
        /// <summary>
        /// Null or empty lists give an empty string; for types named A and B the result is "A, B".
        /// </summary>
        public string IndependentInspectionTypeNames => IndependentInspectionTypes?.Any() == true ? string.Join(", ", IndependentInspectionTypes.ConvertAll(it => it.Name).ToList()) : "";
        public bool StartEndTimeVisible
        {
            get => _startEndTimeVisible;
            set
            {
                SetProperty(ref _startEndTimeVisible, value);
            }
        }
        /// <summary>
        /// While the closest start chainage is being worked out, the view swaps the chainage button
        /// for a progress indicator, so both dependants are notified here.
        /// </summary>
        public bool DeterminingClosestChainageFrom
        {
            get => _determiningClosestChainageFrom;
            set
            {
                SetProperty(ref _determiningClosestChainageFrom, value);
                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
            }
        }
        public bool DeterminingClosestChainageTo
        {
            get => _determiningClosestChainageTo;
            set
            {
                SetProperty(ref _determiningClosestChainageTo, value);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
            }
        }
        /// <summary>
        /// These four flags are false whenever CanEditLocation is false. Otherwise each button and
        /// its progress indicator are mutually exclusive, and the end location pair also needs
        /// ShowEndLocation.
        /// </summary>
        public bool ShowChainageFromButton => CanEditLocation && !DeterminingClosestChainageFrom;
        public bool ShowChainageFromProgress => CanEditLocation && DeterminingClosestChainageFrom;
        public bool ShowChainageToButton => CanEditLocation && !DeterminingClosestChainageTo && ShowEndLocation;
        public bool ShowChainageToProgress => CanEditLocation && DeterminingClosestChainageTo && ShowEndLocation;

        /// <summary>
        /// Hidden for Form, Surveillance, Container and ParentedModule categories; for the rest it
        /// shows only while the status is NewInspection, Planned or Paused.
        /// </summary>
        public bool StartButtonVisible => !(InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule)
            && (UIInspectionStatus == InspectionStatus.NewInspection || UIInspectionStatus == InspectionStatus.Planned || UIInspectionStatus == InspectionStatus.Paused);

        public bool CompleteButtonVisible => InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.ParentedModule && UIInspectionStatus != InspectionStatus.Completed;

        /// <summary>
        /// Form, Surveillance and Container get an empty text. Otherwise Planned or NewInspection
        /// gives the start text, Paused gives the resume text and any other status gives "".
        /// ParentedModule can get text here, but StartButtonVisible hides the button for that
        /// category.
        /// </summary>
        public string StartButtonText => !(InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container) ? UIInspectionStatus == InspectionStatus.Planned || UIInspectionStatus == InspectionStatus.NewInspection ? StatusButtonStart
            : UIInspectionStatus == InspectionStatus.Paused ? StatusButtonResume : "" : "";
        public string CompleteButtonText => StatusButtonComplete;

        /// <summary>
        /// Visibility is driven by the text, so every branch below that returns "" hides the stop
        /// button.
        /// </summary>
        public bool StopButtonVisible => !string.IsNullOrWhiteSpace(StopButtonText);
        public string StopButtonText
        {
            get
            {
                // Form, Surveillance, Container and ParentedModule are grouped here. They get a
                // save button in every listed status, while the other categories only get pause,
                // and only while running.
                var mobile = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
                    || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule;

                switch (UIInspectionStatus)
                {
                    case InspectionStatus.Planned:
                    case InspectionStatus.NewInspection:
                    case InspectionStatus.Paused:
                    case InspectionStatus.Unknown:
                        return mobile ? StatusButtonSave : "";
                    case InspectionStatus.Running:
                        return mobile ? StatusButtonSave : StatusButtonPause;
                    // Completed and any other unlisted status show no stop button.
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Needs a whole road or an end location, plus a dual carriageway record on the current
        /// Direction whose chainage range overlaps the inspection range. The overlap test is
        /// strict: an inspection from 100 to 300 overlaps a carriageway from 250 to 500 but not one
        /// starting at 300.
        /// </summary>
        public bool BothDirectionsVisible => (EntireRoad || ShowEndLocation) && _roadCarriageways.Any(rc => rc.Carriageway == (int?)Direction && rc.StartTDI < InspectionEndChainage && InspectionStartChainage < rc.EndTDI && rc.DualCarriageway);


        //Tasks
        public ThreadSafeObservableCollection<TaskGroupViewModel> TaskGroups
        {
            get => _taskGroups;
            set
            {
                SetProperty(ref _taskGroups, value);
            }
        }
        /// <summary>
        /// The clear, photo and notify-expert controls share one rule: a running inspection, or a
        /// Form, Surveillance or Container one in any status. The job button below also allows
        /// Completed.
        /// </summary>
        public bool TasksShowClearButton => UIInspectionStatus == InspectionStatus.Running || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container;
        public bool TasksShowPhotoButton => UIInspectionStatus == InspectionStatus.Running || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container;
        public bool TasksShowJobButton => UIInspectionStatus == InspectionStatus.Running || UIInspectionStatus == InspectionStatus.Completed || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container;
        public bool TasksEnableNotifyExpert => UIInspectionStatus == InspectionStatus.Running || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container;
        public bool TasksAllExpanded
        {
            get => _tasksAllExpanded;
            set
            {
                // Each group is given the new value before SetProperty runs, so the groups are
                // updated even when the stored flag is already equal to the value.
                foreach (var group in TaskGroups)
                    group.Expanded = value;
                SetProperty(ref _tasksAllExpanded, value);
                RaisePropertyChanged(() => ExpandCollapseAllLabel);
            }
        }
        public string ExpandCollapseAllLabel => TasksAllExpanded ? "Collapse All" : "Expand All";
        /// <summary>
        /// A new command object is built on each read; executing it flips the expanded state, which
        /// also relabels the button.
        /// </summary>
        public ICommand ExpandCollapseAllTaskGroupsCommand => new MvxCommand(() => TasksAllExpanded = !TasksAllExpanded);

        //Jobs
        public MvxObservableCollection<Job> Jobs
        {
            get => _jobs;
            set
            {
                SetProperty(ref _jobs, value);
                RaisePropertyChanged(() => ViewJobLabelText);
                RaisePropertyChanged(() => JobCount);
            }
        }

        /// <summary>
        /// With 0 jobs the label is "View Jobs", with 1 "View 1 Job", with 3 "View 3 Jobs".
        /// </summary>
        public string ViewJobLabelText => _jobs.Count != 0 ? $"View {_jobs.Count} Job" + (_jobs.Count == 1 ? string.Empty : "s") : "View Jobs";
        public string JobCount => _jobs.Count.ToString();
        public bool CanViewJobs => InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Container;
        /// <summary>
        /// Three conditions must all hold. The status or category must allow adding. The category
        /// must be Form or Surveillance, or the asset type must allow inspection jobs, where a null
        /// asset type counts as not allowed. The inspection must be editable with adding jobs
        /// permitted.
        /// </summary>
        public bool CanAddJobs =>
            (UIInspectionStatus == InspectionStatus.Running || UIInspectionStatus == InspectionStatus.Completed ||
             InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
             InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance) &&
            (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
             InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance ||
             (AssetType?.AllowInspectionJobs ?? false)) && CanEditInspection && AllowAddJobs;

        public MvxObservableCollection<Photo> Photos
        {
            get => _photos;
            set
            {
                SetProperty(ref _photos, value);
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
            }
        }

        /// <summary>
        /// The setter stores the flag and copies it to each task group. A null group collection is
        /// skipped, and ToList iterates a snapshot of the groups.
        /// </summary>
        public bool CanEditPhotos
        {
            get => _canEditPhotos;
            set
            {
                _canEditPhotos = value;
                _taskGroups?.ToList().ForEach(group => group.CanEditPhotos = value);
            }
        }

        public List<TimesheetTypeWithCompany> TimesheetTypes { get; set; }

        /// <summary>
        /// Unlike the job label there is no zero case, so 0 photos reads "View 0 Photos".
        /// </summary>
        public string ViewPhotoLabelText => $"View {_photos.Count} Photo" + (_photos.Count == 1 ? string.Empty : "s");
        public bool HasPhotos => _photos.Count > 0;
        /// <summary>
        /// Per operator precedence, the whole &amp;&amp; chain is the ternary condition: an Asset
        /// inspection that is not running can never add photos, and everything else follows
        /// CanEditInspection.
        /// </summary>
        public bool CanAddPhotos => UIInspectionStatus != InspectionStatus.Running && InspectionTypeCategory.HasValue && InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset ? false : CanEditInspection;
        /// <summary>
        /// The photo area stays visible for existing photos even when no more can be added.
        /// </summary>
        public bool PhotosVisible => CanAddPhotos || HasPhotos;

        public string AssetTypeName => AssetType?.Name;
        /// <summary>
        /// False when AssetType is null, because a null spatial type never equals the linear value.
        /// </summary>
        public bool IsAssetTypeLinear => AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear;
        public string AssetDetailsButtonText => "OPEN DETAILS IN ASSET REGISTER";
        public bool TasksVisible => TaskGroups.Any();
        public bool ShowExpandCollapseAll => TaskGroups.Count() > 1;
        public Action<Action<AssetTypeGroupedByName>> SelectAssetTypeForJob { get; set; }
        /// <summary>
        /// Every listed property reads the category, so they are notified here. Quick inspections
        /// and task groups are then asked to recompute their own state, since they cannot observe
        /// this property directly.
        /// </summary>
        public DatabaseValue.InspectionTypeCategory? InspectionTypeCategory
        {
            get => _inspectionTypeCategory;
            set
            {
                SetProperty(ref _inspectionTypeCategory, value);
                RaisePropertyChanged(() => StatusButtonsVisible);
                RaisePropertyChanged(() => StartButtonText);
                RaisePropertyChanged(() => StopButtonText);
                RaisePropertyChanged(() => StartButtonVisible);
                RaisePropertyChanged(() => StopButtonVisible);
                RaisePropertyChanged(() => CompleteButtonVisible);
                RaisePropertyChanged(() => CanViewJobs);
                RaisePropertyChanged(() => CanAddJobs);
                RaisePropertyChanged(() => CanAddPhotos);
                RaisePropertyChanged(() => PhotosVisible);
                RaisePropertyChanged(() => InspectionPaused);
                RaisePropertyChanged(() => TasksVisible);
                RaisePropertyChanged(() => CommentsVisible);
                RaisePropertyChanged(() => CommentsEnabled);
                RaisePropertyChanged(() => CanEditLocation);
                RaisePropertyChanged(() => PointDisabled);
                RaisePropertyChanged(() => ShowChainageFromButton);
                RaisePropertyChanged(() => ShowChainageFromProgress);
                RaisePropertyChanged(() => ShowChainageToButton);
                RaisePropertyChanged(() => ShowChainageToProgress);
                foreach (var qi in _quickInspections)
                {
                    qi.UpdateTasksVisible();
                }
                foreach (var group in _taskGroups)
                {
                    group.RefreshCanEdit();
                }
            }
        }
        public InspectionType InspectionType
        {
            get => _inspectionType;
            set
            {
                // The type id is copied into Inspection, using 0 when the type is null, so
                // Inspection must already be set. The category is then derived last, which
                // triggers the notification cascade in the InspectionTypeCategory setter.
                SetProperty(ref _inspectionType, value);

                RaisePropertyChanged(() => InspectionTypeName);
                Inspection.InspectionTypeID = _inspectionType?._id ?? 0;
                InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory?)_inspectionType?.Category;
            }
        }
        public string InspectionTypeName => _inspectionType?.Name ?? "";
        /// <summary>
        /// If an asset type is set, an asset must be selected, and the category must be unset or
        /// Asset. Then either the location is complete, or the spatial type is Point or Polygon. A
        /// linear type needs the whole road, or a start point and distance plus an end point and
        /// distance when an end location is shown. The spatial type must not be None.
        /// </summary>
        public bool MapButtonApplies => (AssetType == null || SelectedAsset != null) &&
            (InspectionTypeCategory == null || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset) &&
            (!IsAssetTypeLinear || EntireRoad || SelectedStartPoint != null && StartDistancePast != null && (!ShowEndLocation || (SelectedEndPoint != null && EndDistancePast != null)) ||
            new List<int>() { (int)DatabaseValue.AssetTypeSpatialType.Point, (int)DatabaseValue.AssetTypeSpatialType.Polygon }.Contains(AssetType?.SpatialType ?? 0)) && AssetType?.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.None;
        /// <summary>
        /// Form without an asset type, Surveillance and Container always pass the first group.
        /// Other categories need a selected asset when an asset type is set, a status other than
        /// Completed and, for linear types, a complete location. All categories also need
        /// CanEditInspection and must not be ParentedModule.
        /// </summary>
        public bool StatusButtonsVisible => ((InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form && AssetType == null) || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
            || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container || !((AssetType != null && SelectedAsset == null) || UIInspectionStatus == InspectionStatus.Completed || (IsAssetTypeLinear && !EntireRoad && (SelectedStartPoint == null || StartDistancePast == null
            || (ShowEndLocation && (SelectedEndPoint == null || EndDistancePast == null)))))) && CanEditInspection && (InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.ParentedModule);
        public bool InspectionCompleted => UIInspectionStatus == InspectionStatus.Completed;
        public bool StatusAndMapButtonsVisible => IsRouteRoad;
        public bool IsAssetSelected => _selectedAsset != null;
        public bool Visible
        {
            get => _visible;
            set
            {
                SetProperty(ref _visible, value);
            }
        }
        public string ParentSourceTableName
        {
            get => _parentSourceTableName;
            set
            {
                SetProperty(ref _parentSourceTableName, value);
            }
        }
        public string ParentSourceTableUniqueID
        {
            get => _parentSourceTableUniqueID;
            set
            {
                SetProperty(ref _parentSourceTableUniqueID, value);
            }
        }
        public int? ParentSourceTableID
        {
            get => _parentSourceTableID;
            set
            {
                SetProperty(ref _parentSourceTableID, value);
            }
        }
        /// <summary>
        /// The new contract is mirrored into Inspection when one is loaded; with no inspection only
        /// the view model field changes.
        /// </summary>
        public int? ContractID
        {
            get => _contractID;
            set
            {
                SetProperty(ref _contractID, value);

                if (Inspection != null)
                    Inspection.ContractID = _contractID;
            }
        }
        public AssetWithContractRoadProximityDropDownFilterViewModel AssetProximityFilterViewModel { get; private set; }
    }
}
