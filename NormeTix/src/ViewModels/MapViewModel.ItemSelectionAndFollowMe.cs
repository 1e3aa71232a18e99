/*
 * Extends a partial map view model with bounds tracking, map item updates, item taps, follow-me
 * and asset visibility. A tap on an asset marker checks four cached job and inspection permissions
 * and then shows an action sheet of actions; other tapped items are passed on through
 * ItemSelected. Each action opens another page with ClearMap called before the navigation and
 * ShowingMap awaited after it; job results may chain into further job pages through
 * HandleAddEditJobResult. Follow-me state is saved to one of two settings and then applied by
 * RefreshFollowMeAndNearby, which defers itself until view handlers are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Union;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SQLite;
using Point = NetTopologySuite.Geometries.Point;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        /// <summary>
        /// Widens the item bounding box to take in the given corners, where a null bound means
        /// nothing has been recorded yet. Each bound has its own lock and only moves outward, so
        /// MinItemLat goes null to 10 on the first call, then 10 to 5 on a call with 5, and stays 5
        /// on a later call with 8.
        /// </summary>
        private void AdjustMinMaxLatLong(double minLat, double minLong, double maxLat, double maxLong)
        {
            lock (_minLatLocker) if (MinItemLat == null || MinItemLat > minLat) MinItemLat = minLat;
            lock (_minLongLocker) if (MinItemLong == null || MinItemLong > minLong) MinItemLong = minLong;
            lock (_maxLatLocker) if (MaxItemLat == null || MaxItemLat < maxLat) MaxItemLat = maxLat;
            lock (_maxLongLocker) if (MaxItemLong == null || MaxItemLong < maxLong) MaxItemLong = maxLong;
        }
        /// <summary>
        /// A single point is passed as both corners, so the box only grows where the point lies
        /// outside it.
        /// </summary>
        public void AdjustMinMaxLatLong(double lat, double lng)
        {
            AdjustMinMaxLatLong(lat, lng, lat, lng);
        }

        /// <summary>
        /// Called if an item has been inserted or updated on the map. If no handler is attached yet, the update is run after the view has appeared.
        /// </summary>
        public void ReloadItem(string key, IMapItemViewModel item)
        {
            // An item with neither a location list nor a geometry has nothing to place, so no
            // update event is raised for it.
            if (item.Locations.IsNullOrEmpty() && item.LocationGeometry == null) return;

            // The queued closure reads MapItemUpdated when it runs rather than now, so it uses
            // whatever handler is attached by then; the null-conditional call makes it do nothing
            // if there is still none.
            if (MapItemUpdated == null) _runOnViewAppearingFinished.Add(() => MapItemUpdated?.Invoke(this, new MapItemUpdatedEventArgs { ListKey = key, ViewModel = item }));
            else MapItemUpdated?.Invoke(this, new MapItemUpdatedEventArgs { ListKey = key, ViewModel = item });
        }
        /// <summary>
        /// Only the first layer whose key matches is removed, and null entries are skipped by
        /// i?.Key. A key with no layer changes nothing.
        /// </summary>
        public void RemoveItems(string key)
        {
            // The layers change on a worker thread (AddItemsForKey), so a copy of them is searched.
            var items = Items.ToArray().FirstOrDefault(i => i?.Key == key);
            if (items != null) Items.Remove(items);
        }

        /// <summary>
        /// Decides whether the user may perform an action on an asset type. It loads the active
        /// asset types with this ID, optionally narrowed by their job or inspection flags, then
        /// finds the active contract links for them. It requires the user-group permission, drops
        /// links whose contract the inter-company permissions disallow, and returns true only if a
        /// link for the asset type remains. Both permission lookups are cached per "item-action"
        /// key, such as "Job-Device - Create".
        /// </summary>
        private async Task<bool> HasPermissionForAssetType(string aclItemName, string aclItemActionName, int assetTypeID, bool? assetTypeAllowJobs, bool? assetTypeAllowInspections)
        {
            string permissionKey = $"{aclItemName}-{aclItemActionName}";
            bool userGroupPermission = false;

            // A null flag means that flag is not tested. If the type does not match, for example
            // because true is asked for AllowJobs and the type does not allow jobs, the ID list is
            // empty, no contract links are found and the result is false.
            var assetTypes = (await _assetTypeService.WhereAsync(at =>
                                                   at._id == assetTypeID
                                                   && (assetTypeAllowJobs == null || at.AllowJobs == assetTypeAllowJobs)
                                                   && (assetTypeAllowInspections == null || at.AllowInspections == assetTypeAllowInspections)
                                                   && at.Status == (int)DatabaseValue.Status.Active))?.OrderBy(assetType => assetType.Name).ToList();
            var assetTypeIds = assetTypes.ConvertAll(at => at._id);

            var contractAssetTypes = await _contractAssetTypeRepository.WhereAsync(cat => assetTypeIds.Contains(cat.AssetTypeID)  && cat.Status == (int)DatabaseValue.Status.Active);
            // Check Permissions
            // 1) Check if Usergroup permissions have been added to Job Activity yet or if there already exists a calculation done for these permissions
            // 2) Check if Inter Company permissions have been added to Job Activity yet or if there already exists a calculation done for these permissions
            if (_userGroupPermissions == null) _userGroupPermissions = new Dictionary<string, bool> { };
            // The cache key ignores the asset type, so one lookup serves every asset type for the
            // life of this view model.
            if (_userGroupPermissions.ContainsKey(permissionKey))
            {
                userGroupPermission = _userGroupPermissions[permissionKey];
            }
            else
            {
                // Gives permission for UserGroup Permission
                userGroupPermission = await _permissionsService.IsUserAllowedByUsersCompany(aclItemName, aclItemActionName);
                _userGroupPermissions[permissionKey] = userGroupPermission;
            }
            // Returning here skips the inter-company lookup entirely when the user group is not
            // allowed.
            if (!userGroupPermission) return false;

            if (_interCompanyPermissions == null) _interCompanyPermissions = new Dictionary<string, List<IInterCompanyPermission>> { };
            List<IInterCompanyPermission> interCompanyPermissions;
            if (!_interCompanyPermissions.ContainsKey(permissionKey))
            {
                // The lookup uses the app's current company and passes null for its second
                // argument.
                interCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, aclItemName, aclItemActionName);
                _interCompanyPermissions[permissionKey] = interCompanyPermissions;
            }
            else
            {
                interCompanyPermissions = _interCompanyPermissions[permissionKey];
            }
            // Convert inter company permission objects into
            var disallowedContracts = interCompanyPermissions.Where(branch => !branch.Allowed).ToList().ConvertAll(branch => branch.ContractId);
            // For example, links for contracts 5 and 7 with contract 5 disallowed leave only the
            // link for contract 7, so the method still returns true.
            contractAssetTypes.RemoveAll(cat => disallowedContracts.Contains(cat.ContractID));
            return contractAssetTypes.ConvertAll(cat => cat.AssetTypeID).Contains(assetTypeID);
        }

        /// <summary>
        /// Asset markers get an action sheet. Every other selected view model is raised unchanged
        /// through ItemSelected for the view to handle.
        /// </summary>
        private async Task ItemSelectedCommandAction(ItemSelectedCommandArguments arguments)
        {
            _crashReportingService.RecordAction("MapViewModel - ItemSelectedCommandAction", nameof(MapViewModel));

            if (arguments.OpenViewModel is AssetLocationListItemViewModel assetItem)
            {
                // "Open" is the first option in both single-select and multi-select modes.
                var options = new List<ActionSheetOption> { new ActionSheetOption("Open", async () => await OpenAsset(assetItem)) };
                if (!MultiSelect)
                {
                    bool canAddJob, canViewJob, canAddInspection, canViewInspection;
                    // The four checks are awaited one after another inside this using block, so
                    // the disposable from LoadingWithCatch spans all of them and is disposed
                    // before the sheet is built.
                    using (_userDialogService.LoadingWithCatch())
                    {
                         // Job checks require the type to allow jobs and leave the inspection flag
                         // untested; the inspection checks below do the reverse.
                         canAddJob = await HasPermissionForAssetType("Job", "Device - Create", assetItem.AssetTypeId, true, null);
                         canViewJob = await HasPermissionForAssetType("Job", "Device - View", assetItem.AssetTypeId, true, null);
                         canAddInspection = await HasPermissionForAssetType("Inspection", "Device - Create", assetItem.AssetTypeId, null, true);
                         canViewInspection = await HasPermissionForAssetType("Inspection", "Device - View", assetItem.AssetTypeId, null, true);
                    }

                    // The preferred-contract list is fetched lazily and at most once per tap, then
                    // shared by the job and inspection view options.
                    List<int> notContractIds = null;
                    if (assetItem.AssetTypeAllowJobs)
                    {
                        if (canAddJob) options.Add(new ActionSheetOption($"Add Job to {assetItem.AssetTypeName}", async () => await AddJobToAsset(assetItem.AssetUniqueId, assetItem.Id.GetValueOrDefault(), assetItem.AssetTypeId)));
                        if (canViewJob)
                        {
                            // The list is fetched here, before the closure is created, so choosing
                            // the option later needs no further database call.
                            if (notContractIds == null) notContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
                            options.Add(new ActionSheetOption($"View Jobs for {assetItem.AssetTypeName}", async () =>
                                                              {
                                                                  // The job list is locked to this asset and type but
                                                                  // shows every job type and all three capital-works
                                                                  // states.
                                                                  var jobFilter = new JobAndCapitalWorkFilter
                                                                  {
                                                                      AssetId = assetItem.Id,
                                                                      AssetTypeId = assetItem.AssetTypeId,
                                                                      ShowAllJobTypes = true,
                                                                      ShowCapitalWorksOpen = true,
                                                                      ShowCapitalWorksInProgress = true,
                                                                      ShowCapitalWorksCompleted = true,
                                                                      NotContractIds = notContractIds
                                                                  };
                                                                  // Filtering and adding are disabled, so the job page
                                                                  // only lists jobs for this asset.
                                                                  var arguments = new JobViewModelArguments
                                                                  {
                                                                      Filter = jobFilter,
                                                                      AllowFilter = false,
                                                                      NavigateBackButton = true,
                                                                      AllowAdd = false
                                                                  };
                                                                  // Passing true makes NavigateTo call ClearMap before
                                                                  // the job page and await ShowingMap after it.
                                                                  await NavigateTo<JobActivityViewModel, JobViewModelArguments, JobViewModelResult>(arguments, true);
                                                              }));

                        }
                    }

                    if (assetItem.AssetTypeAllowInspections)
                    {
                        // The add option calls AddInspectionToAsset with the asset's ID, using 0
                        // when the ID is null.
                        if (canAddInspection) options.Add(new ActionSheetOption($"Add Inspection to {assetItem.AssetTypeName}", async () => await AddInspectionToAsset(assetItem.AssetUniqueId, assetItem.Id.GetValueOrDefault(), assetItem.AssetTypeId)));
                        if (canViewInspection)
                        {
                            if (notContractIds == null) notContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
                            options.Add(new ActionSheetOption($"View Inspections for {assetItem.AssetTypeName}", async () =>
                                                              {
                                                                  // The single asset-type filter turns on all four
                                                                  // inspection states, so no inspection is hidden by
                                                                  // its status.
                                                                  var inspectionFilter = new InspectionFilter
                                                                  {
                                                                      AssetID = assetItem.Id,
                                                                      AssetTypeFilters = new List<InspectionAssetTypeFilter>
                                                                      {
                                                                          new InspectionAssetTypeFilter
                                                                          {
                                                                              AssetTypeID = assetItem.AssetTypeId,
                                                                              Running = true,
                                                                              Paused = true,
                                                                              Scheduled = true,
                                                                              Complete = true
                                                                          }
                                                                      },
                                                                      NotContractIds = notContractIds
                                                                  };
                                                                  // As with jobs, filtering and adding are turned off
                                                                  // on the inspection list page.
                                                                  var arguments = new InspectionViewModelArguments
                                                                  {
                                                                      Filter = inspectionFilter,
                                                                      AllowFilter = false,
                                                                      ShowBackButton = true,
                                                                      AllowAdd = false
                                                                  };
                                                                  await NavigateTo<InspectionActivityViewModel, InspectionViewModelArguments, InspectionViewModelResult>(arguments, true);
                                                              }));

                        }
                    }
                }
                else
                {
                    // MultiSelect
                    var listKey = $"{AssetsKey}-{assetItem.AssetTypeId}";

                    // The option offered is the opposite of the current selection. The layer key
                    // joins AssetsKey and the type ID, so asset type 12 maps to "<AssetsKey>-12".
                    if (assetItem.Selected)
                    {
                        options.Add(new ActionSheetOption("Unselect", () =>
                                                          {
                                                              SelectAssetItem(listKey, assetItem, false);
                                                              // The event reads assetItem.Selected after
                                                              // SelectAssetItem has run, not the value that was
                                                              // passed in.
                                                              MultiSelectionSelected?.Invoke(this, new MultiSelectionEventArgs {SelectedMapItem = assetItem, Selected = assetItem.Selected});
                                                          }));
                    }
                    else
                    {
                        options.Add(new ActionSheetOption("Select", () =>
                                                          {
                                                              SelectAssetItem(listKey, assetItem, true);
                                                              MultiSelectionSelected?.Invoke(this, new MultiSelectionEventArgs {SelectedMapItem = assetItem, Selected = assetItem.Selected});
                                                          }));
                    }
                }

                // A blank or whitespace asset code adds no separating space, so code "A12" with
                // name "Pump" gives "A12 Pump", while an empty code gives "Pump".
                _userDialogService.ActionSheet(new ActionSheetConfig
                {
                    Title = assetItem.AssetCode + (string.IsNullOrWhiteSpace(assetItem.AssetCode) ? "" : " ") + assetItem.AssetName,
                    Cancel = new ActionSheetOption("Cancel"),
                    Options = options
                });
            }
            else
            {
                ItemSelected?.Invoke(this, new MapViewModelOpenItemCommandEventArgs { ViewModel = arguments.OpenViewModel });
            }
        }

        /// <summary>
        /// Temporarily clears the map, navigates to a page, then populates the map
        /// </summary>
        private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            // With clearMap false this is a plain navigation. With true, ShowingMap is awaited
            // only after the target page returns its result.
            if (clearMap) ClearMap();
            var result = await _navigationService.Navigate<TViewModel, TParameter, TResult>(arguments);
            if (clearMap) await ShowingMap();
            return result;
        }

        /// <summary>
        /// Items are matched by layer key and MapId. If the layer is missing or has no item list,
        /// the choice is kept in _selectedItemsNotOnMap instead. A layer that exists but has no
        /// item with this ID gives an empty sequence rather than null, so nothing is recorded for
        /// it.
        /// </summary>
        private void SetAllLocationsSelected(string key, int? id, bool selected)
        {
            var itemsToSelect = Items.FirstOrDefault(i => i.Key == key)?.ItemViewModels?.Where(i => i.MapId == id);
            if (itemsToSelect == null)
            {
                if (selected) _selectedItemsNotOnMap.Add(new Tuple<string, int>(key, id.GetValueOrDefault()));
                else _selectedItemsNotOnMap.RemoveAll(keyAndId => keyAndId.Item1 == key && keyAndId.Item2 == id);
            }
            else 
            foreach (var i in itemsToSelect)
            {
                // Only asset list items carry a selection flag; other item types in the layer are
                // left alone.
                if (i is AssetListItemViewModel assetToSelect) assetToSelect.Selected = selected;
            }
        }

        private async Task OpenAsset(AssetListItemViewModel listItem)
        {
            // Every permission list is null when _assetTypePermissions is null, and the asset
            // filter's excluded IDs are passed through unchanged.
            var arguments = new EditAssetViewArguments
            {
                AssetID = listItem.Id,
                AssetUniqueID = listItem.AssetUniqueId,
                AssetTypeID = listItem.AssetTypeId,
                CompanyID = listItem.AssetTypeCompanyID,
                NotAssetIDs = _assetFilter.NotAssetIds,
                ParentAssetTypeID = listItem.ParentAssetTypeID,            
                AssetTypeIDsToView = _assetTypePermissions?.AllowedViewAssetTypeIds,
                AssetTypeIDsToCreate = _assetTypePermissions?.AllowedCreateAssetTypeIds,
                AssetTypeIDsToEdit = _assetTypePermissions?.AllowedEditAssetTypeIds,
                AssetTypeIDsToEditLocation = _assetTypePermissions?.AllowedEditLocationAssetTypeIds,
                AssetTypeIDsToDelete = _assetTypePermissions?.AllowedDeleteAssetTypeIds,
                AssetTypeIDsToEditStage = _assetTypePermissions?.AllowedEditStageAssetTypeIds
            };
            // Unlike the other navigations in this class, this one passes true to ClearMap.
            ClearMap(true);
            var result = await _navigationService.Navigate<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(arguments);
            await ShowingMap();
            // Assets are reloaded only when the edit page reports a change, since an edit can move
            // or remove markers; a page left without a result reloads nothing.
            if (result?.Changed == true)
            {
                await ShowAssets();
            }
        }

        /// <summary>
        /// Follows the chain of pages a job edit can ask for. A result that asks for a linked job
        /// opens a new linked job copied from the saved one and handles that result in turn. A
        /// result naming a job to open opens that job and recurses only if it reports a change.
        /// Recursion stops at the first result that asks for neither, and the method returns the
        /// latest result in the chain that is handled.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result?.CreateLinkedJob ?? false)
            {
                // The saved job's unique ID serves both as the job to link to and as the job to
                // copy from. The asset type list has one entry, which is 0 when the result has no
                // asset type.
                return await HandleAddEditJobResult(await AddLinkedJob(new List<int>{result?.AssetTypeID ?? 0}, true, result?.JobID, result?.JobUniqueID, copyFromJobUniqueId: result?.JobUniqueID, makingSafe: result?.MadeSafe ?? false));
            }

            var openJobUniqueId = result?.OpenJobUniqueID;
            if (openJobUniqueId != null)
            {
                var editArguments = new EditJobTabViewModelArguments
                {
                    JobUniqueID = openJobUniqueId,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };
                var editResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(editArguments);
                // If the opened job is left unchanged, the method falls through and returns the
                // earlier result, not editResult.
                if (editResult?.Changed == true)
                {
                    return await HandleAddEditJobResult(editResult);
                }
            }
            return result;
        }

        /// <summary>
        /// Only CreatingLinkedJob is fixed; the other arguments are passed through as given, with
        /// hazard allowed and making-safe off unless stated.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true, int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            var editArguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe
            };
            return await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(editArguments);
        }

        private async Task AddJobToAsset(string assetUniqueId, int assetId, int assetTypeId)
        {
            var arguments = new EditJobTabViewModelArguments
            {
                AssetUniqueID = assetUniqueId,
                AssetID = assetId,
                AssetTypeIDs = new List<int> { assetTypeId }
            };

            // Any subscriber to SetEditJobViewArguments may change the arguments before the page
            // opens, and JobAdded later reports this same object.
            SetEditJobViewArguments?.Invoke(arguments);
            ClearMap();
            var editResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
            // ShowingMap waits until the whole linked-job chain has finished, not just the first
            // page.
            var result = await HandleAddEditJobResult(editResult);
            await ShowingMap();
            // JobAdded is raised only when the last result in the chain reports a change.
            if (result?.Changed == true)
            {
                JobAdded?.Invoke(this, new JobAddedEventArgs {EditJobTabViewModelArguments = arguments, EditJobTabViewModelResult = result });
            }
        }

        private async Task AddInspectionToAsset(string assetUniqueId, int assetId, int assetTypeID)
        {

            var arguments = new EditInspectionTabViewModelArguments
            {
                AssetUniqueID = assetUniqueId,
                AssetTypeIDs = new List<int> { assetTypeID },
                AssetID = assetId,
                InspectionTypeCategory = InspectionTypeCategory.Asset
            };
            ClearMap();
            // The inspection page's result is discarded; nothing is reloaded or raised after it.
            await _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);
            await ShowingMap();
        }

        private void ItemDraggedCommandAction(MarkerDraggedCommandArguments arguments)
        {
            _crashReportingService.RecordAction("MapViewModel - ItemDraggedCommandAction", nameof(MapViewModel));

            // Drags are only forwarded; the new coordinate is not applied to any item here.
            ItemDragged?.Invoke(this, new MapViewModelMarkerDraggedCommandEventArgs{ ViewModel = arguments.ViewModel, Coordinate = arguments.Coordinate});
        }

        private async Task ToggleFollowMeCommandAction()
        {
            _crashReportingService.RecordAction("MapViewModel - ToggleFollowMeCommandAction", nameof(MapViewModel));

            await SetFollowMeActive(!FollowMeActive);
        }

        public async Task SetFollowMeActive(bool followMe)
        {
            FollowMeActive = followMe;
            // Only one setting is saved: the general follow-me flag takes precedence, and with
            // neither flag set the choice is not kept at all.
            if (_rememberFollowMe)
            {
                _settingService.FollowMeActive = FollowMeActive;
            }
            else if (_rememberInspectionFollowMe)
            {
                _settingService.InspectionFollowMeActive = FollowMeActive;
            }

            await RefreshFollowMeAndNearby();
        }

        public async Task RefreshFollowMeAndNearby()
        {
            // FollowMeRefreshed is set even when the work below is deferred.
            FollowMeRefreshed = true;
            if (!ViewHandlersAttached)
            {
                // DelaySetFollowMe marks a pending refresh while the view handlers are not yet
                // attached; the method returns before any follow-me state is applied.
                DelaySetFollowMe = true;
                return;
            }

            DelaySetFollowMe = false;

            if (SearchForNearbyLocationsEnabled)
            {
                MapSettingsLoading = true;
                // The closest-asset setting is read only once and then cached, with true as its
                // default.
                if (!_showClosestAssetSetting.HasValue) _showClosestAssetSetting = await _dbSettingService.GetBooleanValue("Map Show Closest Asset", true);
                // SetLocationInfoVisible is started without being awaited, so MapSettingsLoading
                // is cleared as soon as the call returns, whether or not that task has finished.
                TaskExtensions.DoNotAwait(SetLocationInfoVisible());
                MapSettingsLoading = false;
            }

            if (FollowMeActive)
            {
                // The cloud message subscription is created once and kept in _cloudListener;
                // turning follow-me off does not clear it here.
                if (_cloudListener == null) _cloudListener = _messenger.Subscribe<CloudServiceMessage>(OnCloudServiceMessage);
                // Without a known current location the map centre is left as it was.
                if (_locationTrackingService.CurrentLocation?.Coordinates != null)
                {
                    CentreLat = _locationTrackingService.CurrentLocation.Coordinates.Latitude;
                    CentreLong = _locationTrackingService.CurrentLocation.Coordinates.Longitude;
                }
            }
            else
            {
                // Turning follow-me off clears the matching features and leaves the centre unset.
                MatchingFeaturesObservable.Clear();
                CentreLat = null;
                CentreLong = null;
            }
        }

        private async Task FollowMeSettingsCommandAction()
        {
            _crashReportingService.RecordAction("MapViewModel - FollowMeSettingsCommandAction", nameof(MapViewModel));

            ClearMap();
            // The settings page receives this map's contract IDs.
            var result = await _navigationService.Navigate<MapFollowMeSettingsViewModel, MapFollowMeSettingsViewArguments, MapFollowMeSettingsViewModelResult>(new MapFollowMeSettingsViewArguments{ContractIDs = ContractIDs});
            await ShowingMap();

            // After a change the closest-asset setting is read again even if it was cached.
            // MapSettingsLoading is cleared by the callback passed to LoadCustomLayers rather than
            // right after the call; with no change, LayersLoaded is raised directly.
            if (result.Changed)
            {
                MapSettingsLoading = true;
                _showClosestAssetSetting = await _dbSettingService.GetBooleanValue("Map Show Closest Asset", true);
                TaskExtensions.DoNotAwait(SetLocationInfoVisible());
                TaskExtensions.DoNotAwait(LoadCustomLayers(true, () => MapSettingsLoading = false));
            }
            else
            {
                LayersLoaded?.Invoke(this, new EventArgs());
            }
        }

        private async Task ToggleAssetsCommandAction()
        {
            _crashReportingService.RecordAction("MapViewModel - ToggleAssetsCommandAction", nameof(MapViewModel));

            // The value from before the toggle decides the branch, so a map that was hiding assets
            // now loads them.
            var showingAssets = ShowingAssets;
            ShowingAssets = !ShowingAssets;
            if (!showingAssets)
            {
                await ShowAssets();
            }
            else
            {
                // The recorded load bounds are cleared along with hiding the assets.
                _assetsLoadedForBounds = null;
                HideAssets();
            }
        }

        /// <summary>
        /// Returns false when the WKB does not parse to a point or there is no multipoint.
        /// Otherwise the point is wrapped in a BufferedPoint of the given range and tested for
        /// intersection, so a range of 50 is true when any member point intersects that buffer's
        /// geometry.
        /// </summary>
        private bool IsPointNearPointInMultipoint(MultiPoint multiPoint, byte[] pointWkb, int rangeInMeters)
        {
            if ((new WKBReader().Read(pointWkb) is Point point) && multiPoint != null)
            {
                var bufferedPoint = new BufferedPoint(point, rangeInMeters);
                return multiPoint.Intersects(bufferedPoint.Geometry);
            }
            return false;
        }

        private async Task ShowTooManyAssetsAlertIfNotAlreadyShown()
        {
            // The alert is shown once, until the ShownTooManyAssetsAlert setting is set.
            if (!_settingService.ShownTooManyAssetsAlert) await ShowTooManyAssetsAlert();
        }

        private async Task ShowTooManyAssetsAlert()
        {
            await _userDialogService.AlertAsync("There are too many assets to show on the map in this location. \u00A0Please pan or zoom on the map to reduce the number of assets that would be shown.");
            // The flag is set only after AlertAsync completes, so an alert that is never dismissed
            // is shown again next time.
            _settingService.ShownTooManyAssetsAlert = true;
        }
    }
}
