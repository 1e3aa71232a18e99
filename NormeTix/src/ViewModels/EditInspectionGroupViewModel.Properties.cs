/*
 * Holds the bindable state behind a screen that edits a group of inspections: the region,
 * contract, route, inspection type and child inspection type pickers, header text, permission
 * flags and validation messages. Most setters store a backing field and then raise change
 * notifications for every derived property that reads it, so the Disabled, Visible and Name values
 * refresh together. Selection setters write the chosen IDs back into InspectionGroup and copy them
 * into each child EditInspectionViewModel. Some setters also raise events such as
 * InspectionTypeChanged or ContractChanged, but only when the ID really changes and the matching
 * suppression flag is clear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        #region Initialize
        /// <summary>
        /// Each read of this property builds a new command wrapping ErrorCommandAction, so bindings
        /// that read it twice get two distinct instances.
        /// </summary>
        public ICommand ErrorCommand => new MvxAsyncCommand<ErrorCommandInfo>(ErrorCommandAction);

        #region Initial Values
        public InspectionGroup InspectionGroup { get; internal set; } = null;
        public EditInspectionGroupViewArguments Arguments { get; internal set; } = null;
        /// <summary>
        /// These delegates wrap the loader methods so that a caller can trigger a reload without a
        /// reference to the view model's methods; a new delegate is created on each read.
        /// </summary>
        public Func<Task> PopulateInspectionTypeFunction => async () => await LoadInspectionTypes();
        public Func<Task> PopulateRegionFunction => async () => await PopulateRegion();
        public Func<Task> PopulateContractFunction => async () => await PopulateContract();
        public Func<Task> PopulateRouteFunction => async () => await PopulateRoute();
        public bool InitializeStarted { get; set; } = false;
        #endregion Initial Values

        /// <summary>
        /// Dirty check for the whole screen. It is true if the group's own flag is set, if any
        /// inspection has changed fields or comments, or if any header changed. Each loop stops at
        /// the first hit, and the header loop is skipped once a change is found.
        /// </summary>
        public bool Changed
        {
            get
            {
                var changed = _changed;
                if (!changed)
                {
                    foreach (var inspection in _inspections)
                    {
                        changed |= inspection.Changed || inspection.CommentsChanged;
                        if (changed)
                        {
                            break;
                        }
                    }
                }
                if (!changed)
                {
                    foreach (var inspectionHeader in InspectionHeaders)
                    {
                        changed |= inspectionHeader.Changed;
                        if (changed)
                        {
                            break;
                        }
                    }
                }
                return changed;
            }
        }

        public Func<Task<bool>> CloseRequested { get; set; } = null;
        public Func<Task> InspectionGroupCreated { get; set; }
        /// <summary>
        /// The header text and asset type name both derive from _assetType, so both are
        /// re-announced on every set.
        /// </summary>
        public AssetType AssetType { 
			get => _assetType; 
			set 
			{
                SetProperty(ref _assetType, value);
                RaisePropertyChanged(() => InspectionHeaderText);
                RaisePropertyChanged(() => AssetTypeName);
            } 
		}
		public string AssetTypeName => _assetType?.Name;
		public bool HasLinearAssets { get; set; } = true;

        /// <summary>
        /// An explicit _title always wins. With no title and no asset type, the surveillance term
        /// from the terminology service is used. Otherwise the text is the asset name plus "
        /// Inspection", pluralised by inspection count: asset "Bridge" with 3 inspections gives
        /// "Bridge Inspections", and with 1 gives "Bridge Inspection".
        /// </summary>
        public string InspectionHeaderText
        {
            get
            {
                var pluralText = _inspections.Count > 1 ? "s" : string.Empty;
                var title = _title ?? ( _assetType == null ? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance) : _assetType.Name + " Inspection" + pluralText);
                // Returns an empty string rather than null if the terminology service returns no
                // text.
                return title ?? "";
            }
        }

        /// <summary>
        /// Requires a non-blank InspectionName and a category that is neither ParentedModule nor
        /// Container. If Arguments is null, both comparisons are true, so only the name decides.
        /// </summary>
        public bool InspectionSubHeaderVisible => ((!string.IsNullOrWhiteSpace(InspectionName)
                                                       && (Arguments?.InspectionTypeCategory != InspectionTypeCategory.ParentedModule) 
                                                       && (Arguments?.InspectionTypeCategory != InspectionTypeCategory.Container)));


        /// <summary>
        /// Module name shows for ParentedModule and Container categories; the created date shows
        /// only for ParentedModule, so a Container shows the name without the date.
        /// </summary>
        public bool ShowModuleName => Arguments?.InspectionTypeCategory == InspectionTypeCategory.ParentedModule
                                          || Arguments?.InspectionTypeCategory == InspectionTypeCategory.Container;
        public bool ShowCreatedDate => Arguments?.InspectionTypeCategory == InspectionTypeCategory.ParentedModule;
        public bool ShowModuleNameOrCreatedDate => ShowModuleName || ShowCreatedDate;

        /// <summary>
        /// Picks the permission key for the current category. Form and Container both use the form
        /// key, named by the selected type with "Form" as fallback. Surveillance uses the
        /// surveillance key, with the surveillance term as fallback. Any other category, or a null
        /// Arguments, yields "Inspection".
        /// </summary>
        private string AclItem
        {
            get
            {
                if (Arguments?.InspectionTypeCategory == InspectionTypeCategory.Form)
                {
                    return _permissionsService.GetInspectionFormAclItem(SelectedInspectionType?.Name ?? "Form");
                }
                else
                {
                    if (Arguments?.InspectionTypeCategory == InspectionTypeCategory.Container)
                    {
                        return _permissionsService.GetInspectionFormAclItem(SelectedInspectionType?.Name ?? "Form");
                    }
                    else
                    {
                        if (Arguments?.InspectionTypeCategory == InspectionTypeCategory.Surveillance)
                        {
                            return _permissionsService.GetSurveillanceInspectionAclItem(SelectedInspectionType?.Name ?? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance));
                        }
                        else
                        {
                            return "Inspection";
                        }
                    }
                }
            }
        }
        public MvxObservableCollection<EditInspectionViewModel> Inspections
        {
            get => _inspections;
            private set => SetProperty(ref _inspections, value);
        }

        public bool ShowingInspectionJobsList
        {
            get => _showingInspectionJobsList;
            set => SetProperty(ref _showingInspectionJobsList, value);
        }

        /// <summary>
        /// ChangingStatusMessage is published on every assignment, even when the value is
        /// unchanged, so subscribers see repeated sets.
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
        #region Region
        public bool RegionLoading
        {
            get => _regionLoading;
            set 
            {
                SetProperty(ref _regionLoading, value);
                RaisePropertyChanged(() => RegionDisabled);
            }
        }
        #endregion Region

        #region Inspection Type
        public bool InspectionTypeLoading
        {
            get => _inspectionTypeLoading;
            set 
            {
                SetProperty(ref _inspectionTypeLoading, value);
                RaisePropertyChanged(() => InspectionTypeDisabled);
            }
        }
        
        public List<InspectionType> InspectionTypes
        {
            get => _inspectionTypes;
            set
            {
                SetProperty(ref _inspectionTypes, value);
                RaisePropertyChanged(() => InspectionTypeArray);
                RaisePropertyChanged(() => InspectionTypeDisabled);
            }
        }

        public InspectionType[] InspectionTypeArray => _inspectionTypes?.ToArray();

        /// <summary>
        /// Setting the type re-announces the dependent flags, mirrors the ID onto InspectionGroup
        /// and may raise InspectionTypeChanged.
        /// </summary>
        public InspectionType SelectedInspectionType
        {
            get => _selectedInspectionType;
            set
            {
                // The change test compares _id before the field is overwritten, so swapping in a
                // different instance with the same ID does not count as a change.
                var changed = _selectedInspectionType?._id != value?._id;
                SetProperty(ref _selectedInspectionType, value);
                RaisePropertyChanged(() => SelectedInspectionTypeName);
                RaisePropertyChanged(() => InspectionTypeDisabled);
                RaisePropertyChanged(() => ShowRoute);
                RaisePropertyChanged(() => ShowInspections);

                // With no selection, the stored ID falls back to _defaultInspectionTypeID_HACK and
                // then to 0, so InspectionTypeID never receives null here.
                if (InspectionGroup != null)
                    InspectionGroup.InspectionTypeID = _selectedInspectionType?._id ?? _defaultInspectionTypeID_HACK ?? 0;

                // InspectionTypeChanged is gated by both the ID comparison and
                // _cancelInspectionTypeChangedEvent. ShowCompleteAllChanged on the next line fires
                // on every set regardless.
                if (changed && !_cancelInspectionTypeChangedEvent)
                    InspectionTypeChanged?.Invoke(this, new EventArgs());
                ShowCompleteAllChanged?.Invoke(this, new EventArgs());
            }
        }

        public string SelectedInspectionTypeName => _selectedInspectionType?.Name;
        /// <summary>
        /// True when a type is selected or any header carries inspection type IDs. The == true
        /// comparison turns a null InspectionHeaders into false.
        /// </summary>
        public bool HasInspectionType => SelectedInspectionType != null || InspectionHeaders?.Any(header=>!header.InspectionTypeIDs.IsNullOrEmpty()) == true;

        #endregion

        #region Child Inspection Type
        public bool ChildInspectionTypeLoading
        {
            get => _childInspectionTypeLoading;
            set
            {
                SetProperty(ref _childInspectionTypeLoading, value);
                RaisePropertyChanged(() => ChildInspectionTypeDisabled);
            }
        }

        public string ChildInspectionTypesTitle
        {
            get => _childInspectionTypesTitle;
            set => SetProperty(ref _childInspectionTypesTitle, value);
        }
        /// <summary>
        /// Route roads having inspection types affects whether inspections are shown, hence the
        /// extra notification.
        /// </summary>
        public bool RouteRoadsHaveInspectionTypes
        {
            get => _routeRoadsHaveInspectionTypes;
            set
            {
                SetProperty(ref _routeRoadsHaveInspectionTypes, value);
                RaisePropertyChanged(() => ShowInspections);
            }
        }

		/// <summary>
		/// Replacing the list refreshes the array view and the visibility flag, which depends on
		/// the list's count.
		/// </summary>
		public List<ICheckableViewModel> ChildInspectionTypes
		{
			get => _childInspectionTypes;
			set
			{
				SetProperty(ref _childInspectionTypes, value);
				RaisePropertyChanged(() => ChildInspectionTypeArray);
				RaisePropertyChanged(() => ChildInspectionTypeVisible);
			}
		}

		public ICheckableViewModel[] ChildInspectionTypeArray => _childInspectionTypes?.ToArray();

		/// <summary>
		/// The names text and the checked array both derive from this list, so both are
		/// re-announced.
		/// </summary>
		public List<ICheckableViewModel> SelectedChildInspectionTypes
		{
			get => _selectedChildInspectionTypes;
			set
			{
				SetProperty(ref _selectedChildInspectionTypes, value);
				RaisePropertyChanged(() => SelectedChildInspectionTypeNames);
				RaisePropertyChanged(() => ChildInspectionTypesChecked);
			}
		}

		/// <summary>
		/// Returns the selected items ordered by their position in ChildInspectionTypes, matched by
		/// ID, and reads both lists, so both must be set. For example, children [A(1), B(2), C(3)]
		/// and selection [C, A] give [A, C]. A selected item whose ID is not among the children is
		/// dropped, and the returned objects are the selected instances.
		/// </summary>
		public ICheckableViewModel[] ChildInspectionTypesChecked
		{
			get
			{
				var checkedItems = new List<ICheckableViewModel>();
				var inspectionTypes = ChildInspectionTypes.ToList();
				for (var i = 0; i < inspectionTypes.Count; i++)
				{
					var checkedItem = SelectedChildInspectionTypes.FirstOrDefault(ri => ri.ID == inspectionTypes[i].ID);
					if (checkedItem != null)
						checkedItems.Add(checkedItem);
				}
				return checkedItems.ToArray();
			}
		}
		/// <summary>
		/// Built from the configured contract term, lowercased: a term of "Contract" gives "Please
		/// select a contract".
		/// </summary>
		public string ContractPlaceholder => "Please select a " + ContractTerm.ToLower();
		/// <summary>
		/// Joins the selected names with ", ", so a selection of A and C gives "A, C"; an empty
		/// selection gives an empty string.
		/// </summary>
		public string SelectedChildInspectionTypeNames => 
													_selectedChildInspectionTypes.Count() != 0 
													? string.Join(", ", _selectedChildInspectionTypes?.Select(inspectionType => inspectionType.Name).ToArray()) ?? "" 
													: string.Empty;
		#endregion Child Inspection Type
		#region Region

        /// <summary>
        /// Setting the region list refreshes the names array and the disabled flag, which depends
        /// on the region count.
        /// </summary>
        public List<Region> Regions
        {
            get => _regions;
            set
            {
                SetProperty(ref _regions, value);
                RaisePropertyChanged(() => RegionNames);
                RaisePropertyChanged(() => RegionDisabled);
            }
        }

        public string[] RegionNames => _regions?.Select(region => region.Name).ToArray();

        /// <summary>
        /// Region selection only updates the display name and disabled state; unlike contract or
        /// route, it writes nothing back to InspectionGroup here.
        /// </summary>
        public Region SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                SetProperty(ref _selectedRegion, value);
                RaisePropertyChanged(() => SelectedRegionName);
                RaisePropertyChanged(() => RegionDisabled);
            }
        }

        public string SelectedRegionName => _selectedRegion?.Name ?? "";
        #endregion Region

        #region Contract
        public bool ContractLoading
        {
            get => _contractLoading;
            set
            {
                SetProperty(ref _contractLoading, value);
                RaisePropertyChanged(() => ContractDisabled);
            }
        }

        public List<Contract> Contracts
        {
            get => _contracts;
            set
            {
                SetProperty(ref _contracts, value);
                RaisePropertyChanged(() => ContractNames);
                RaisePropertyChanged(() => ContractDisabled);
            }
        }

        public string[] ContractNames => _contracts?.Select(contract => contract.Name).ToArray();

        /// <summary>
        /// Contract selection drives route visibility and inspection type availability, so those
        /// flags are re-announced along with the name.
        /// </summary>
        public Contract SelectedContract
        {
            get => _selectedContract;
            set
            {
                // The change test uses _id before the overwrite, so reassigning the same contract
                // does not raise ContractChanged.
                bool changed = _selectedContract?._id != value?._id;
                SetProperty(ref _selectedContract, value);
                RaisePropertyChanged(() => SelectedContractName);
                RaisePropertyChanged(() => ContractDisabled);
                RaisePropertyChanged(() => ContractVisible);
                RaisePropertyChanged(() => ShowRoute);
                RaisePropertyChanged(() => InspectionTypeDisabled);

                // InspectionGroup is dereferenced without a null check here, so the group must
                // exist before a contract is set.
                InspectionGroup.ContractID = _selectedContract?._id;

                // Each child inspection receives both the ID and the contract object, keeping the
                // children in step with the group.
                foreach (var i in _inspections)
                {
                    i.ContractID = InspectionGroup.ContractID;
                    i.SelectedContract = value;
                }

                if (changed && !_cancelContractChangedEvent)
                {
                    ContractChanged?.Invoke(this, new EventArgs());
                }
            }
        }

		public string SelectedContractName => _selectedContract?.Name ?? "";
        #endregion Contract

        #region Route
        public bool RouteLoading
        {
            get => _routeLoading;
            set
            {
                SetProperty(ref _routeLoading, value);
                RaisePropertyChanged(() => RouteDisabled);
            }
        }

        /// <summary>
        /// The route picker is locked when any inspection already has a status, while routes load,
        /// or when an existing inspection already has a route. Otherwise it is locked only if there
        /// are fewer than two routes.
        /// </summary>
        public bool RouteDisabled
        {
            get
            {
                var hasStatus = false;
                foreach (var inspection in Inspections)
                {
                    if (inspection.CurrentInspectionStatus != null)
                    {
                        hasStatus = true;
                        break;
                    }
                }

                // For example, a new inspection with no statuses and 1 route is disabled because
                // there is nothing to choose; with 3 routes it is enabled.
                return hasStatus ? true : RouteLoading ? true : SelectedRoute != null && !NewInspection ? true : Routes.Count < 2;
            }
        }

        /// <summary>
        /// Route names and route visibility both derive from this collection, so replacing it
        /// re-announces both.
        /// </summary>
        public MvxObservableCollection<InspectionRoute> Routes
        {
            get => _routes;
            set
            {
                SetProperty(ref _routes, value);
                RaisePropertyChanged(() => RouteNames);
                RaisePropertyChanged(() => ShowRoute);
            }
        }

        /// <summary>
        /// Assumes _routes is set, since no null guard is applied before Select.
        /// </summary>
        public string[] RouteNames => _routes.Select(route => route.Name).ToArray();

        /// <summary>
        /// Notifications are raised before the InspectionGroup check, so the UI updates even when
        /// there is no group yet.
        /// </summary>
        public InspectionRoute SelectedRoute
        {
            get => _selectedRoute;
            set
            {
                SetProperty(ref _selectedRoute, value);
                RaisePropertyChanged(() => SelectedRouteName);
                RaisePropertyChanged(() => RouteDisabled);
                if (InspectionGroup is null)
                    return;
				// Only a positive route ID is stored; a null selection or one with ID 0 clears the
				// group's route to null.
				InspectionGroup.InspectionRouteID = _selectedRoute?._id > 0 ? _selectedRoute?._id : null;
				// Inspection type visibility is recomputed in the background after a route change;
				// the setter returns without waiting for it.
				TaskExtensions.DoNotAwait(DetermineInspectionTypeVisibility());
            }
        }

        #endregion

        #region Timesheet Types
        public List<TimesheetTypeWithCompany> TimesheetTypes { get; private set; }
        #endregion

        #region Save
        /// <summary>
        /// Every disabled or visible flag that tests NewInspection is re-announced, since toggling
        /// it can lock or unlock all pickers.
        /// </summary>
        public bool NewInspection
        {
            get => _newInspection;
            set
            {
                SetProperty(ref _newInspection, value);
                RaisePropertyChanged(() => ContractVisible);
                RaisePropertyChanged(() => InspectionTypeDisabled);
                RaisePropertyChanged(() => ChildInspectionTypeDisabled);
                RaisePropertyChanged(() => RegionDisabled);
                RaisePropertyChanged(() => ContractDisabled);
                RaisePropertyChanged(() => RouteDisabled);
            }
        }

        public bool ContractAndInspectionTypeHidden
        {
            get => _contractAndInspectionTypeHidden;
            set => SetProperty(ref _contractAndInspectionTypeHidden, value);
        }
        #endregion Save

        public string SelectedRouteName => SelectedRoute?.Name ?? "";

        /// <summary>
        /// The route is shown only when routes exist, a contract is chosen and the inspection is
        /// not inside a container. This reads Arguments directly, so it needs Arguments to be set.
        /// </summary>
        public bool ShowRoute => Routes.Count > 0 && SelectedContract != null && !Arguments.ContainerInspectionID.HasValue;

        /// <summary>
        /// The contract row stays visible on a new inspection even before a contract is picked.
        /// </summary>
        public bool ContractVisible => SelectedContract != null || _newInspection;

        public bool InspectionTypeVisible
        {
            get => _inspectionTypeVisible;
            set => SetProperty(ref _inspectionTypeVisible, value);
        }

        /// <summary>
        /// Checks run in order and the first match locks the picker. The rules are: a single type
        /// that is already selected, no types, loading, an existing inspection, no contract, or a
        /// link to a job, capital work or surveillance parent. InspectionTypes must be non-null for
        /// the Count checks.
        /// </summary>
        public bool InspectionTypeDisabled
        {
            get
            {
                if (SelectedInspectionType != null && InspectionTypes.Count == 1)
                    return true;
                if (InspectionTypes.Count == 0)
                    return true;
                if (InspectionTypeLoading)
                    return true;
                if (!NewInspection)
                    return true;
				if (SelectedContract == null)
					return true;
                if (JobID != null || CapitalWorkID != null || SurveillanceParentInspectionID != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Visible as soon as the child type list has any entries, which requires the list to be
        /// set.
        /// </summary>
        public bool ChildInspectionTypeVisible => ChildInspectionTypes.Count() > 0;

        /// <summary>
        /// Child types stay editable only on a new inspection that is not loading.
        /// </summary>
        public bool ChildInspectionTypeDisabled => ChildInspectionTypeLoading || !NewInspection;

        /// <summary>
        /// Same ordered lock rules as the contract picker: a lone selected region, loading, an
        /// existing inspection, or a linked job, capital work or surveillance parent. It also locks
        /// when copying a group or creating inside a container or from a container item source.
        /// </summary>
        public bool RegionDisabled
        {
            get
            {
                if (SelectedRegion != null && Regions.Count == 1)
                    return true;
                if (RegionLoading)
                    return true;
                if (!NewInspection)
                    return true;
                if (JobID != null || CapitalWorkID != null || SurveillanceParentInspectionID != null)
                    return true;
                if (Arguments.InspectionGroupIdToCopy != null || Arguments.ContainerInspectionID != null || Arguments.ContainerItemSourceTableID != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Mirrors RegionDisabled over the contract list, so a copied or container-sourced
        /// inspection keeps its contract fixed.
        /// </summary>
        public bool ContractDisabled
        {
            get
            {
                if (SelectedContract != null && Contracts.Count == 1)
                    return true;
                if (ContractLoading)
                    return true;
                if (!NewInspection)
                    return true;
                if (JobID != null || CapitalWorkID != null || SurveillanceParentInspectionID != null)
                    return true;
                if (Arguments.InspectionGroupIdToCopy != null || Arguments.ContainerInspectionID != null || Arguments.ContainerItemSourceTableID != null)
					return true;
                return false;
            }
        }
        
        /// <summary>
        /// The value is pushed into every inspection and then CanEditChanged is raised, so
        /// listeners see the children already updated.
        /// </summary>
        public bool CanEditInspection
        {
            get => _canEditInspection;
            set 
            {
                SetProperty(ref _canEditInspection, value);
                SetPropertyInInspections(inspection => inspection.CanEditInspection = value);
                CanEditChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Assigns the field directly without SetProperty, so no change notification is raised for
        /// this property itself; only the inspections are updated.
        /// </summary>
        public bool CanCreateTimesheets
        {
            get => _canCreateTimesheets;
            set 
            {
                _canCreateTimesheets = value;
                SetPropertyInInspections(inspection => inspection.CanCreateTimesheets = value);
            }
        }

        public bool AllowAddJobs
        {
            get => _allowAddJobs;
            set
            {
                SetProperty(ref _allowAddJobs, value);
                SetPropertyInInspections(inspection => inspection.AllowAddJobs = value);
            }
        }

        /// <summary>
        /// Like CanCreateTimesheets, the field is stored without notification and the value is
        /// forwarded to each inspection.
        /// </summary>
        private bool CanEditPhotos
        {
            get => _canEditPhotos;
            set 
            {
                _canEditPhotos = value;
                SetPropertyInInspections(inspection => inspection.CanEditPhotos = value);
            }
        }

        /// <summary>
        /// The terminology service is resolved from the container on each read.
        /// </summary>
        public string ContractTerm => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Contract);

        public MvxObservableCollection<AssetTypeGroupedByName> JobAssetTypes
        {
            get => _jobAssetTypes;
            set => SetProperty(ref _jobAssetTypes, value);
        }

        /// <summary>
        /// The setter also re-announces ShowingOverlay, which is the only overlay source here.
        /// </summary>
        public bool ShowingAssetList
        {
            get => _showingAssetList;
            set
            {
                SetProperty(ref _showingAssetList, value);
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        public bool ShowingOverlay => ShowingAssetList;
        #endregion Initialize
        #region Field Validation
        /// <summary>
        /// A plain auto-property, so setting it raises no change notification, unlike
        /// InvalidMessage and InvalidDisplayed.
        /// </summary>
        public Field? InvalidField { get; set; } = null;

        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }

        public bool InvalidDisplayed
        {
            get => _invalidDisplayed;
            set => SetProperty(ref _invalidDisplayed, value);
        }

        #endregion Field Validation
    }
}
