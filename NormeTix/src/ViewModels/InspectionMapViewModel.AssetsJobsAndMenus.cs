/*
 * Fills and refreshes the layers of the inspection map. Each layer sits under its own key on
 * MapViewModel: main inspection location, other inspection assets, inspection jobs, non-inspection
 * jobs and container contents. LoadAssetsAndJobs builds the job-type filters and preferred point
 * types once, runs GetDependentViewModelDataAndAddToLists for every inspection at the same time
 * into the shared fields _mapAssetLocations, _inspectionJobs and _nonInspectionJobs, then hands
 * each finished list to its layer. RefreshInspection updates single pins in place after a status
 * change. Taps and item selections lead to action menus or navigation, and edit results that
 * report a change raise ReloadContainerContents.
 */
using System.Collections.Concurrent;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using MvvmCross;
using Plugin.DownloadManager.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using Pluralize.NET;

namespace NormeTix.ViewModels
{
	public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
	{
		/// <summary>
		/// Finds this inspection's pin on the inspections layer, copies its status and IDs onto it,
		/// recolours it and reloads only that item. With refreshOtherDirectionAsWell it also
		/// updates the pin whose other-direction IDs point at this inspection. If the inspections
		/// layer is absent, nothing is changed.
		/// </summary>
		public void RefreshInspection(InspectionWithStatus inspectionWithStatus, bool refreshOtherDirectionAsWell = false)
		{
			// Update item on map
			// The layers change on a worker thread (AddItemsForKey), so a copy of them is searched.
			var jobsMap = MapViewModel.Items.ToArray().FirstOrDefault(i => i?.Key == InspectionsMapKey);
			if (jobsMap == null) return;

			var assetViewModel = jobsMap.ItemViewModels.FirstOrDefault(i =>
			{
				if (i is InspectionMapItemViewModel inspectionViewModel)
				{
					try
					{
						// A pin with a UniqueId matches on UniqueID, and any pin also matches on
						// _id. An exception while comparing counts as no match, so one bad item
						// does not end the search.
						return (inspectionViewModel.MapUniqueId != null && inspectionViewModel.MapUniqueId == inspectionWithStatus.Inspection.UniqueID) || inspectionViewModel.MapId == inspectionWithStatus.Inspection._id;
					}
					catch (Exception)
					{
						return false;
					}
				}
				return false;
			}) as InspectionMapItemViewModel;

			if (assetViewModel != null)
			{
				// A null status leaves the pin's current status in place, while the IDs below are
				// still overwritten.
				if (inspectionWithStatus.InspectionStatus.HasValue)
				{
					assetViewModel.InspectionStatus = GetUIStatus(inspectionWithStatus.InspectionStatus);
				}
				assetViewModel.InspectionID = inspectionWithStatus?.Inspection?._id;
				assetViewModel.OtherDirectionInspectionID = inspectionWithStatus?.Inspection?.OtherDirectionInspectionID;
				SetColourAndStyleForInspectionLocations(assetViewModel);
				// Reloads only this item instead of rebuilding the whole layer.
				MapViewModel.ReloadItem(InspectionsMapKey, assetViewModel);
			}

			if (refreshOtherDirectionAsWell)
			{
				var otherDirectionAssetViewModel = jobsMap.ItemViewModels.FirstOrDefault(i =>
				{
					if (i is InspectionMapItemViewModel inspectionViewModel)
					{
						// Looks for the pin that names this inspection as its other-direction
						// inspection, by unique ID when the pin has one, otherwise by integer ID.
						return (inspectionViewModel.OtherDirectionInspectionUniqueID != null && inspectionViewModel.OtherDirectionInspectionUniqueID == inspectionWithStatus.Inspection.UniqueID) || inspectionViewModel.OtherDirectionInspectionID == inspectionWithStatus.Inspection._id;
					}
					return false;
				}) as InspectionMapItemViewModel;

				if (otherDirectionAssetViewModel != null)
				{
					otherDirectionAssetViewModel.InspectionStatus = GetUIStatus(inspectionWithStatus.InspectionStatus);
					SetColourAndStyleForInspectionLocations(otherDirectionAssetViewModel);
					MapViewModel.ReloadItem(InspectionsMapKey, otherDirectionAssetViewModel);
				}
			}
		}

		/// <summary>
		/// Raises OpenInspection first. Then, if the inspection is one of _assignedOtherInspections
		/// (by unique ID when one is given, else by integer ID), it navigates to the edit tabs with
		/// that entry's group, contract, region and type.
		/// </summary>
		private void InspectionTapped(int inspectionId, string inspectionUniqueId)
		{
			OpenInspection?.Invoke(this, new OpenInspectionEventArgs {InspectionId = inspectionId, InspectionUniqueId = inspectionUniqueId});

			// When an inspection has been tapped on the map, check if the inspection exists in the Assigned Other Inspections list
			// if so, open that inspection
			var unassignedInspection = _assignedOtherInspections.FirstOrDefault(i =>
				(inspectionUniqueId != null && i.InspectionUniqueID == inspectionUniqueId) ||
				i.InspectionID == inspectionId);

			if (unassignedInspection != null)
			{
				var argument = new EditInspectionTabViewModelArguments
				{
					InspectionGroupID = unassignedInspection.InspectionGroupID,
					InspectionGroupUniqueId = unassignedInspection.InspectionGroupUniqueID,
					InspectionID = unassignedInspection.InspectionID,
					InspectionUniqueId = unassignedInspection.InspectionUniqueID,
					ContractID = unassignedInspection.ContractID,
					RegionID = unassignedInspection.RegionID,
					InspectionType = unassignedInspection.InspectionType,
					InspectionTypeCategory = unassignedInspection.InspectionType.Category == null ? (InspectionTypeCategory?)null : (InspectionTypeCategory)unassignedInspection.InspectionType.Category,
				};

				_navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(argument);
			}
		}

		/// <summary>
		/// Returns the first asset location pin whose MapId equals assetID, or null when none
		/// matches.
		/// </summary>
		public BasicMapItemViewModel FindAssetLocation(int? assetID, int? chainage)
		{
			return _mapAssetLocations.Find(al => al.MapId == assetID);
		}

		/// <summary>
		/// Only contents that are map items are drawn, each with its marker turned on; the
		/// container layer is replaced by this list.
		/// </summary>
		public async Task LoadContainerContentsOntoMap(List<IContainerContentViewModel> contents)
		{
			var items = new List<IMapItemViewModel>();
			foreach (var content in contents)
			{
				if (content is IMapItemViewModel mapItem)
				{
					mapItem.ShowMarkerOnMap = true;
					items.Add(mapItem);
				}
			}
			await MapViewModel.SetItemsForKey(ContainerContentsMapKey, items, false, true);
		}

		/// <summary>
		/// Rebuilds only the inspection jobs layer from this inspection's jobs, of every job type,
		/// dropping whatever the layer held before.
		/// </summary>
		public async Task UpdateInspectionJobOnMap(int inspectionID)
		{
			var jobListItems = await GetInspectionJobsList(inspectionID);
			MapViewModel.RemoveItems(InspectionJobsMapKey);
			await MapViewModel.SetItemsForKey(InspectionJobsMapKey, jobListItems);
		}

		/// <summary>
		/// Loads nothing when there are no inspections or when the view shows a container. Asset
		/// types are matched to inspections only when the caller has not supplied them. Each flag
		/// chooses which layers are cleared and rebuilt; layers whose flag is false keep their
		/// current items.
		/// </summary>
		public async Task LoadAssetsAndJobs(Dictionary<string, AssetType> inspectionAssetTypes = null, bool reloadLocations = true, bool reloadInspectionJobs = true, bool reloadNonInspectionJobs = true)
		{
			if (Inspections == null || Inspections.Count == 0 || _isContainer) return;
			if (inspectionAssetTypes == null)
			{
				inspectionAssetTypes = await MatchInspectionsWithAssetTypes(Inspections, i => i.UniqueID, i => i.AssetID ?? 0, null, null);
			}

			// Set filter for jobs
			var jobTypeFilters = await GetJobTypeFilters();
			// Set filter points to show (will need to go until point is found)
			int contractId = ContractId ?? InspectionForJobs?.ContractID ?? 0;
			var preferredPointTypeIds = await GetPreferredPointTypeIds(contractId);

			if (reloadLocations)
			{
				// Remove any existing pins from the map for main inspection
				MapViewModel.RemoveItems(MainInspectionMapKey);
				// Remove any existing pins from the map for inspection assets
				MapViewModel.RemoveItems(InspectionAssetMapKey);

				var mainInspectionLocation = new List<BasicMapItemViewModel>();
				// The main inspection's location is collected into its own list so it stays on a
				// separate layer from the other inspection assets. Without a main inspection (no
				// location to choose one by) every inspection is drawn with the others below.
				if (InspectionForJobs != null)
					await GetDependentViewModelDataAndAddToLists(InspectionForJobs, false, inspectionAssetTypes.TryGetValue(InspectionForJobs.UniqueID, out var assetType) ? assetType : null, true, false, mainInspectionLocation, preferredPointTypeIds, jobTypeFilters);
				await MapViewModel.SetItemsForKey(MainInspectionMapKey, mainInspectionLocation);
			}
			if (reloadInspectionJobs)
			{
				// Remove any existing pins for jobs
				MapViewModel.RemoveItems(InspectionJobsMapKey);
			}

			if(reloadNonInspectionJobs)
			{
				// remove any non inspection jobs
				MapViewModel.RemoveItems(NonInspectionJobsMapKey);
			}

			// Prepare lists
			_mapAssetLocations = new List<BasicMapItemViewModel>();
			// This is a concurrent bag because every GetDependentViewModelDataAndAddToLists task below runs at
			// the same time and may add jobs to it in parallel.
			if (reloadInspectionJobs) _inspectionJobs = new ConcurrentBag<JobListItemViewModel>();
			// The non-inspection list is emptied in place rather than replaced, and only when that
			// layer is being reloaded.
			if (reloadNonInspectionJobs) _nonInspectionJobs.Clear();

			// Set tasks for each inspection
			List<Task> tasks = new List<Task>();
			foreach (var inspection in Inspections)
			{
				// The main inspection still runs here for its jobs, but its location is not added
				// again because its pin is already on the main layer.
				tasks.Add(GetDependentViewModelDataAndAddToLists(inspection, reloadInspectionJobs, inspectionAssetTypes.TryGetValue(inspection.UniqueID, out var assetType) ? assetType : null, reloadLocations && inspection != InspectionForJobs, reloadNonInspectionJobs, _mapAssetLocations, preferredPointTypeIds, jobTypeFilters));
			}

			// Layers are set only once every task has finished, so each layer receives its
			// complete list in a single call.
			await Task.WhenAll(tasks);

			if (reloadLocations)
			{
				await MapViewModel.SetItemsForKey(InspectionAssetMapKey, _mapAssetLocations, false, true);
			}

			if (reloadInspectionJobs)
			{
				await MapViewModel.SetItemsForKey(InspectionJobsMapKey, _inspectionJobs);
			}

			if(reloadNonInspectionJobs)
			{
				await MapViewModel.SetItemsForKey(NonInspectionJobsMapKey, _nonInspectionJobs);
			}
		}

		/// <summary>
		/// Reads each location's WKB into a geometry for a non-tappable pin and skips locations
		/// without WKB. The colour is the asset type's background hex, or NormeTixGreen when there
		/// is no asset type or colour. Empty input gives an empty list.
		/// </summary>
		private static List<BasicMapItemViewModel> GetBasicMapItemViewModels(List<AssetLocationWithWkb> assetLocations, AssetType assetType)
		{
			var result = new List<BasicMapItemViewModel>();

			foreach (var al in assetLocations)
			{
				if (al.LocationWkb == null) continue;
				var geometry = new NetTopologySuite.IO.WKBReader().Read(al.LocationWkb);
				result.Add(new BasicMapItemViewModel
				                                    {
					                                    LocationGeometry = geometry,
					                                    TappableOnMap = false,
					                                    Colour = assetType?.BackgroundColour != null ? ColorConverters.FromHex(assetType.BackgroundColour) : Colour.NormeTixGreen
				                                    });
			}

			return result;
		}

		/// <summary>
		/// Gets the inspection's jobs sorted by modified date, then builds their view models on a
		/// worker thread. Tablet layout is used whenever the device is not small.
		/// </summary>
		private async Task<List<JobListItemViewModel>> GetInspectionJobsList(int inspectionId)
		{
			var filter = new JobAndCapitalWorkFilter { InspectionIdForJobs = inspectionId, ShowAllJobTypes = true };
			var appInfoService = Mvx.IoCProvider.Resolve<IAppInfoService>();
			var isSmallDevice = await appInfoService.IsSmallDevice();
			var isTablet = !isSmallDevice;
			var jobs = await _jobForListService.GetListData(filter, JobForListSortOrder.ModifiedDate);

			return await Task.Run(() => jobs.Select(jobListItem =>
				new JobListItemViewModel(jobListItem, _locationTrackingService,
					!_showPriorityForContract.ContainsKey(jobListItem.ContractID ?? 0) || _showPriorityForContract[jobListItem.ContractID ?? 0],
					isTablet)).ToList());
		}

		/// <summary>
		/// Collects job types tied to active contract job types whose contract is not in the
		/// "Preferred Contracts" ID list, keeps the active ones, and makes one filter per type
		/// whose ShowJobTypeOnInspectionMap_ setting is true (default true). Child types are found
		/// only among those same types. Every filter shows submitted, approved, future and open
		/// jobs.
		/// </summary>
		private async Task<List<JobTypeSubFilter>> GetJobTypeFilters()
		{
			// Filter contract jobs - these are not determined by the preferred contracts setting
			var notContractIds = await _dbSettingsService.GetIDList("Preferred Contracts", "0");
			var jobTypes = await _contractJobTypeRepository.WhereAsync(cjt => !notContractIds.Contains(cjt.ContractID) && cjt.Status == (int) Status.Active);
			var jobTypeIDs = jobTypes.ConvertAll(cjt => cjt.JobTypeID).Distinct().ToList();

			// Get non contract job types
			var temp = await _jobTypeRepository.WhereAsync(cjt => cjt.Status == (int) Status.Active && jobTypeIDs.Contains(cjt._id));

			// Filter based on the settings
			var jobTypeFilters = new List<JobTypeSubFilter>();
			foreach (var jobType in temp)
			{
				var jobIsVisible = await _dbSettingsService.GetBooleanValue($"ShowJobTypeOnInspectionMap_{jobType._id}", true);
				if (!jobIsVisible) continue;

				var jobTypeIds = new List<int> { jobType._id };
				// Check for and add child jobs
				if (jobType.ActivityType == (int) ActivityType.Hazard)
				{
					// A hazard type's filter holds only its hazard child types, not the type
					// itself. For example, hazard type 10 with children 11 and 12 gives [11, 12],
					// and with no children it gets no filter.
					jobTypeIds = temp.Where(jt => jt.HazardJobTypeID == jobType._id).ToList().ConvertAll(jt => jt._id);
					// Only add hazard filter if there are child job types
					if (!jobTypeIds.Any()) continue;
				}
				else
				{
					// Any other type's filter holds the type plus its direct children.
					var childJobTypes = temp.Where(jt => jt.ParentJobTypeID == jobType._id).ToList();
					jobTypeIds.AddRange(childJobTypes.ConvertAll(jt => jt._id));
				}

				jobTypeFilters.Add(new JobTypeSubFilter
				{
					JobTypeIDs = jobTypeIds,
					ActivityType = (ActivityType) jobType.ActivityType,
					ShowSubmitted = true,
					ShowApproved = true,
					ShowFuture = true,
					ShowOpen = true
				});
			}

			return jobTypeFilters;
		}

		/// <summary>
		/// Reads the active Preferred_PointType settings for the contract and keeps their values as
		/// integers. Values that don't parse or are 0 are dropped; for example, "3", "abc" and "0"
		/// give [3].
		/// </summary>
		private async Task<List<int>> GetPreferredPointTypeIds(int contractId)
		{
			var contractSettings = await _contractSettingRepository.WhereAsync(cs => cs.Name == "Preferred_PointType" && cs.Status == (int) Status.Active && cs.ContractID == contractId);
			var preferredPointTypeIds = contractSettings.Select(cs => int.TryParse(cs.Value, out var val) ? val : 0).Where(v => v != 0).ToList();
			return preferredPointTypeIds;
		}

		/// <summary>
		/// Asks the job service for jobs on this asset and contract that match the job type filters
		/// and, when given, the chainage ranges. It wraps them as view models on a worker thread
		/// and appends them to the caller's list without removing anything already there.
		/// </summary>
		private async Task AddNonInspectionJobsToList(List<JobListItemViewModel> jobs, int inspectionId, int? assetId, int? contractId, int? forwardChainageFrom, int? forwardChainageTo, int? reverseChainageFrom, int? reverseChainageTo, List<JobTypeSubFilter> jobTypeFilters)
		{
			// Build filter
			var filter = new JobAndCapitalWorkFilter
			{
				AssetId = assetId,
				ContractId = contractId,
				JobTypeFilters = jobTypeFilters,
			};
			// A range is made when either end is given, so a one-sided range keeps its other end
			// null.
			if (forwardChainageFrom != null || forwardChainageTo != null)
			{
				filter.ForwardChainageRange = new ChainageRange
				{
					MinChainage = forwardChainageFrom,
					MaxChainage = forwardChainageTo,
					Carriageway = Carriageway.Forward
				};
			}

			if (reverseChainageFrom != null || reverseChainageTo != null)
			{
				filter.ReverseChainageRange = new ChainageRange
				{
					MinChainage = reverseChainageFrom,
					MaxChainage = reverseChainageTo,
					Carriageway = Carriageway.Reverse
				};
			}

			if (filter.ForwardChainageRange != null || filter.ReverseChainageRange != null)
			{
				// Whenever a forward or reverse range is present the radius is set to 0; without
				// ranges it keeps its default.
				filter.ChainageRadius = 0;
			}

			// Have to define the filter twice, unfortunately.
			var locationFilter = new AssetLocationFilter()
			{
				AssetID = assetId
			};

			// Get the jobs based on the filter
			var appInfoService = Mvx.IoCProvider.Resolve<IAppInfoService>();
			var isSmallDevice = await appInfoService.IsSmallDevice();
			var isTablet = !isSmallDevice;
			var newJobs = await _jobForListService.GetListData(filter, JobForListSortOrder.ModifiedDate);

			// Filter out jobs already loaded
			IEnumerable<JobListItemViewModel> filteredJobs = await Task.Run(() => newJobs.Select(jobListItem =>
			new JobListItemViewModel(jobListItem, _locationTrackingService,
				!_showPriorityForContract.ContainsKey(jobListItem.ContractID ?? 0) || _showPriorityForContract[jobListItem.ContractID ?? 0],
				isTablet)).ToList());

			foreach (var job in filteredJobs)
			{
				jobs.Add(job);
			}
		}

		private async Task LoadJobAssetTypes()
		{
			var contractID = ContractId ?? InspectionForJobs?.ContractID ?? 0;
			// Asset types allowed for creating jobs from an inspection are grouped by name.
			var listOfAssetTypes = (await _assetTypeService.AssetTypesForCreatingJobs(contractID, "Inspection", "Device - Add Job")).GroupBy(assetType => assetType.Name);
			var listOfAssetViewModels = new List<AssetTypeGroupedByName>();
			foreach (var item in listOfAssetTypes)
			{
				var listOfAssetTypesForAssetView = new AssetTypeGroupedByName();
				var temp = item.ToList();
				// Every group has at least one member, so the first one is safe to read; it
				// supplies the group's name, prefix and colours, while AssetTypes keeps all
				// members.
				listOfAssetTypesForAssetView.AssetTypeName = temp[0].Name;
				listOfAssetTypesForAssetView.AssetTypePrefix = temp[0].Prefix;
				listOfAssetTypesForAssetView.AssetBackgroundColour = temp[0].BackgroundColour;
				listOfAssetTypesForAssetView.AssetForegroundColour = temp[0].ForegroundColour;
				listOfAssetTypesForAssetView.AssetTypes = temp;
				listOfAssetViewModels.Add(listOfAssetTypesForAssetView);
			}
			// The collection's contents are replaced rather than the collection itself.
			AssetTypes.Clear();
			AssetTypes.AddRange(listOfAssetViewModels);
		}

		/// <summary>
		/// Opens the menu that suits the selected item's type and ignores other types. Menus are
		/// started through DoNotAwait, so this handler returns without waiting for them.
		/// </summary>
		private void MapViewModel_MapViewModelItemSelectedCommandAction(object sender, MapViewModelOpenItemCommandEventArgs e)
		{
			if(e.ViewModel is JobListItemViewModel job)
			{
				ShowJobMenu(job).DoNotAwait();
			}
			else if(e.ViewModel is InspectionListItemViewModel inspection)
			{
				ShowInspectionMenu(inspection).DoNotAwait();
			}
			else if (e.ViewModel is CapitalWorkTaskMapItemViewModel capitalWorkTask)
            {
				ShowCapitalWorkTaskMenu(capitalWorkTask).DoNotAwait();
            }
		}

		public async Task ShowJobMenu(JobListItemViewModel job)
		{
			// The create permission is checked at the user's company level before the menu opens.
			// The last callback records that an existing job was opened.
			var createJobPermission = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Create");
			await job.ShowJobMenu(false, createJobPermission, false, false, HandleAddEditJobResult, HandleEditCapitalWorkResult, AddNewJobForAssetType, () => _openedExistingJob = true);
		}

		public async Task ShowInspectionMenu(InspectionListItemViewModel inspection)
		{
			await inspection.ShowContextMenu(HandleEditInspectionResult);
		}

		public async Task ShowCapitalWorkTaskMenu(CapitalWorkTaskMapItemViewModel capitalWorkTask)
        {
			// Casts to the general overload, which shows the menu only for a
			// CapitalWorkTaskListItemViewModel and otherwise returns without showing anything.
			await ShowCapitalWorkTaskMenu((IContainerContentViewModel) capitalWorkTask);
        }

		public async Task ShowCapitalWorkTaskMenu(IContainerContentViewModel item)
        {
			if (!(item is CapitalWorkTaskListItemViewModel task)) return;

			var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
			// Each option passes its own result handler, so a change made in either the task or
			// the capital work reloads the container contents.
			var options = new List<ActionSheetOption>
			{
				new ActionSheetOption("Open Capital Work Task")
				{
					Action = async () =>
                    {
						await task.OpenCapitalWorkTask(HandleEditCapitalWorkTaskResult);
                    }
				},
				new ActionSheetOption("Open Capital Work")
				{
					Action = async () =>
					{
						await task.OpenCapitalWork(HandleEditCapitalWorkResult);
					}
				}
			};

			userDialogs.ActionSheet(new ActionSheetConfig
			{
				Options = options,
				Title = "What would you like to open?",
				Cancel = new ActionSheetOption("Cancel")
			});
		}

		private async Task HandleEditInspectionResult(EditInspectionTabViewModelResult result, EditInspectionTabViewModelArguments arguments)
		{
			// A null result counts as unchanged; only a reported change raises
			// ReloadContainerContents.
			if (!(result?.Changed ?? false)) return;

			ReloadContainerContents?.Invoke(this, new EventArgs());
		}

		private async Task HandleEditCapitalWorkResult(CapitalWorkViewResult result, CapitalWorkViewArguments arguments)
		{
			if (!(result?.Changed ?? false)) return;

			ReloadContainerContents?.Invoke(this, new EventArgs());
		}

		private async Task HandleEditCapitalWorkTaskResult(CapitalWorkTaskTabViewModelResult result, CapitalWorkTaskTabViewModelArguments arguments)
		{
			if (!(result?.Changed ?? false)) return;

			ReloadContainerContents?.Invoke(this, new EventArgs());
		}
	}
}
