/*
 * Holds the bindable state for the inspection screen's tab bar, the co-pilot and auto-pilot
 * controls and the alert buttons, plus the tab-switch logic. Most properties go through
 * SetProperty, so bindings are notified only when a value actually changes. Setting
 * SelectedTabIndex does most of the work. It updates which list view model is visible, raises
 * TabChangedEvent, clears the map of the tab being left, and then either refreshes a tab shown
 * before or does first-visit loading. TrackingButtonEnabled and ChangingStatus are worked out from
 * the group view model's inspections each time they are read.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace NormeTix.ViewModels
{
	public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
	{
		/// <summary>
		/// Static, so one single-slot semaphore is shared by every instance of this view model,
		/// letting only one holder in at a time.
		/// </summary>
		private static readonly SemaphoreSlim _photoSemaphore = new SemaphoreSlim(1, 1);

		public float VoiceRecordingPercentageRemaining
		{
			get => _voiceRecordingPercentageRemaining;
			set => SetProperty(ref _voiceRecordingPercentageRemaining, value);
		}

		public bool HideTabs
		{
			get => _hideTabs;
			set
			{
				SetProperty(ref _hideTabs, value);
				// ShowTabs depends on HideTabs, so its notification is raised here. It fires even
				// when SetProperty found no change.
				RaisePropertyChanged(() => ShowTabs);
			}
		}
		
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Out-of-range values are ignored without any event. For example, with 3 tabs,
                // setting -1 or 3 leaves the index unchanged.
                if (value < 0 || value >= Tabs.Count)
                    return;
                
                // Captures the tab being left before the index is overwritten. It is null on the
                // first selection, while the index is still negative, and is used below to clear
                // its map and to compare against the new tab.
                TabViewModel tabViewModel = _selectedTabIndex < 0 ? null : Tabs[_selectedTabIndex];
                
                SetProperty(ref _selectedTabIndex, value);

                var selectedTab = Tabs[_selectedTabIndex];

                // Only the list view model that backs the selected tab stays visible, and each of
                // the others is hidden.
                if (ContainerContentListViewModel != null)
                    ContainerContentListViewModel.IsVisible = selectedTab?.ViewModel == ContainerContentListViewModel;

                CustomModuleLists?.ForEach(list => list.IsVisible = selectedTab?.ViewModel == list);
                
                // Raised after the new index is stored, so handlers reading SelectedTabIndex see
                // the new value.
                TabChangedEvent?.Invoke(this, new TabChangedEventArgs
                {
                    SelectedViewModel = selectedTab.ViewModel,
                    Index = _selectedTabIndex
                });

                // The map may keep the device awake only while its tab is the one showing.
                if (InspectionMapViewModel != null)
                    InspectionMapViewModel.AllowKeepAwake = selectedTab.ViewModel == InspectionMapViewModel;

                // Clears the map of the tab being left, not the newly selected one.
                if (tabViewModel?.ViewModel is InspectionMapViewModel)
                {
                    InspectionMapViewModel.MapViewModel.ClearMap(false);    
                }
                else if (tabViewModel?.ViewModel is EditInspectionGroupViewModel)
                {
                    EditInspectionGroupViewModel.Inspections.FirstOrDefault()?.MapViewModel?.ClearMap(false);
                }
                
                // ContentLoaded is set only in the else branch below, so this path runs on second
                // and later visits to a tab.
                if (selectedTab.ContentLoaded)
                {
                    if (selectedTab?.ViewModel is InspectionMapViewModel)
                    {
                        // Waits for ShowingMap to finish before looking up the running inspection,
                        // so the refresh happens on a map that is already shown.
                        async Task UpdateMapItems()
                        {
                            await InspectionMapViewModel.MapViewModel.ShowingMap();
                            
                            // Takes the first inspection whose status is Running. If none is
                            // running, nothing is refreshed.
                            var runningInspection = InspectionMapViewModel.InspectionViewModelList.Find(i => i.InspectionStatus == InspectionStatus.Running);

                            if (runningInspection != null)
                            {
                                Inspection inspectionMapped = null;
                                
                                if (!EditInspectionGroupViewModel.InspectionHeaders.IsNullOrEmpty())
                                {
                                    // Because && binds tighter than ||, a header matches either by
                                    // UniqueID, when the running inspection has one, or by _id in
                                    // any case.
                                    inspectionMapped = EditInspectionGroupViewModel.InspectionHeaders.ToList()
                                            .Find(
                                                    header =>
                                                            runningInspection.InspectionUniqueID != null && 
                                                            header.InspectionWithRouteRoad?.Inspection?.UniqueID == runningInspection.InspectionUniqueID ||
                                                                header.InspectionWithRouteRoad?.Inspection?._id == runningInspection.InspectionID)
                                        ?.InspectionWithRouteRoad?.Inspection;
                                }
                                else if (!EditInspectionGroupViewModel.Inspections.IsNullOrEmpty())
                                {
                                    var parent = EditInspectionGroupViewModel.Inspections.FirstOrDefault().Inspection;
                                    var child = EditInspectionGroupViewModel.Inspections.FirstOrDefault().ChildInspections.Find(i =>
                                        runningInspection.InspectionUniqueID != null && i.UniqueID == runningInspection.InspectionUniqueID ||
                                        i._id == runningInspection.InspectionID);
                                
                                    // The parent wins when its _id matches. Otherwise the matched
                                    // child is used, which may be null if no child matches.
                                    inspectionMapped = parent._id == runningInspection.InspectionID ? parent : child;
                                }

                                // inspectionMapped is still null when neither headers nor
                                // inspections are present, and it is passed on as is.
                                InspectionMapViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus
                                {
                                      Inspection = inspectionMapped
                                });
                            }
                        }

                        // Fire and forget, so the setter returns before the map refresh completes.
                        UpdateMapItems().DoNotAwait();
                    }
                    else if (selectedTab?.ViewModel is EditInspectionGroupViewModel)
                    {
                        // On the group tab, the first inspection's map is re-shown. The early
                        // returns cover a missing inspection or map.
                        var inspectionMapViewModel = EditInspectionGroupViewModel.Inspections.FirstOrDefault();
                        
                        if (inspectionMapViewModel == null) {
	                        return;
                        }

                        var mapViewModel = inspectionMapViewModel.MapViewModel;

                        if (mapViewModel == null) {
	                        return;
                        }

                        mapViewModel.ShowingMap().DoNotAwait();
                    }
                }
                else
                {
                    // Has to be done here due to bug in Xamarin.Forms Tabbed Page with Map unable to be shown until re-switching to Tab.
                    if (selectedTab?.ViewModel is InspectionMapViewModel && ContainerContentListViewModel != null)
                    {
                        // Runs on the first visit to the map tab, and only when a container list
                        // view model exists.
                        ContainerContentListViewModel.LoadContents("Loading contents...", true).DoNotAwait();
                    }

                    // On iOS, a tab's view model is initialised on its first visit, unless it is
                    // the same tab that was already selected.
                    if (_appInfoService.Platform == Platform.iOS && tabViewModel != selectedTab)
                    {
                        selectedTab.ViewModel?.Initialize();
                    }
                   
                    // Marks the tab so the next visit takes the refresh branch above.
                    selectedTab.ContentLoaded = true;
                }
            }
        }

        /// <summary>
        /// Every clause must hold. Co-pilot or auto-pilot must be allowed, and the asset type must
        /// be linear or there must be linear assets. The inspection must be editable. There must be
        /// inspection headers, or else the first inspection must have a selected asset and also
        /// either an end point or EntireRoad set. For example, with no headers, a selected asset
        /// and EntireRoad true satisfy the last two clauses.
        /// </summary>
        public bool TrackingButtonEnabled =>
	        (_allowCoPilot || _allowAutoPilot) &&
            (EditInspectionGroupViewModel?.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear || EditInspectionGroupViewModel?.HasLinearAssets == true) &&
            (EditInspectionGroupViewModel?.CanEditInspection ?? false) &&
            (EditInspectionGroupViewModel?.InspectionHeaders.IsNullOrEmpty() == false ||
                EditInspectionGroupViewModel?.Inspections?.Any() == true && EditInspectionGroupViewModel.Inspections[0].SelectedAsset != null) &&
            (EditInspectionGroupViewModel?.InspectionHeaders.IsNullOrEmpty() == false ||
                EditInspectionGroupViewModel?.Inspections?.Any() == true && (EditInspectionGroupViewModel.Inspections[0].SelectedEndPoint != null || EditInspectionGroupViewModel.Inspections[0].EntireRoad));

        /// <summary>
        /// Auto-pilot availability follows only from whether a camera overlay view model is
        /// present.
        /// </summary>
        public bool AutoPilotEnabled => CameraOverlayViewModel != null;

        public bool AutoPilotStarted
        {
	        get => _autoPilotStarted;
	        set => SetProperty(ref _autoPilotStarted, value);
        }

        public Color AutoPilotStatusColour
        {
            get => _autoPilotStatusColour;
            set => SetProperty(ref _autoPilotStatusColour, value);
        }

        public bool CoPilotButtonVisible
        {
            get => _coPilotButtonVisible;
            set => SetProperty(ref _coPilotButtonVisible, value);
        }
        
        public bool CanSpeechToText
        {
	        get => _canSpeechToText;
	        set => SetProperty(ref _canSpeechToText, value);
        }

        public int CoPilotButtonX
        {
            get => _coPilotButtonX;
            set => SetProperty(ref _coPilotButtonX, value);
        }

        public int CoPilotButtonY
        {
            get => _coPilotButtonY;
            set => SetProperty(ref _coPilotButtonY, value);
        }

        public bool UnreadAlerts
        {
	        get => _unreadAlerts;
	        set => SetProperty(ref _unreadAlerts, value);
        }

        public bool ShowAlertButton
        {
	        get => _showAlertButton;
	        set => SetProperty(ref _showAlertButton, value);
        }
        
        public bool ShowCompleteAllButton
        {
	        get => _showCompleteAllButton;
	        set => SetProperty(ref _showCompleteAllButton, value);
        }
        
        /// <summary>
        /// True when any inspection in the first tab's group view model is starting. The loop stops
        /// at the first one found. It returns false when there are no tabs, when the first tab is
        /// not a group view model, or when the group has no inspections.
        /// </summary>
        public bool ChangingStatus
        {
            get
            {
                bool changingStatus = false;
                if (Tabs != null && Tabs.Count > 0)
                {
                    if (Tabs[0].ViewModel is EditInspectionGroupViewModel editInspectionGroupViewModel)
                    {
                        foreach (EditInspectionViewModel editInspectionViewModel in editInspectionGroupViewModel.Inspections)
                        {
                            changingStatus = editInspectionViewModel.StartingInspection;
                            if (changingStatus)
                                break;
                        }
                    }
                }
                 
                return changingStatus;
            }
           
        }

        /// <summary>
        /// Data holder pairing an AclItem string with its source table name and an optional source
        /// table id.
        /// </summary>
        private class AclInfo
        {
	        public string AclItem { get; set; }
	        public string SourceTableName { get; set; }
	        public int? SourceTableId { get; set; }
        }

        /// <summary>
        /// Pairs a speed range in km/h, whose bounds are nullable and may be absent, with a
        /// distance in kilometres.
        /// </summary>
        private class ImportantDistanceForSpeed
        {
	        public int? MinSpeedKmh { get; set; }
	        public int? MaxSpeedKmh { get; set; }
	        public double DistanceKm { get; set; }
        }
	}
}
