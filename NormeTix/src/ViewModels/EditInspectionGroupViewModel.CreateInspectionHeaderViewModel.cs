/*
 * Builds and initializes a child header view model for one inspection inside the group editor. It
 * first orders the independent inspection types, then gets the asset-type view permission from a
 * per-type cache, asking the permissions service only on a miss. Group state and the passed values
 * go into an arguments object, which is handed to the child before it initializes. A child with no
 * inspection-with-road is returned as null. Otherwise the group subscribes to its events,
 * refreshes its completion properties and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.DataServices;
using NormeTix.Data;
using NormeTix.Models;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross;
using MvvmCross.Navigation;
using NormeTix.Services;
using NormeTix.LocalModels;
using AutoMapper;
using MvvmCross.Logging;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using NormeTix.Models.Composite;
using ExifLib;
using NormeTix.Data.DataServices.Permissions;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        #region Creating the inspection header view models

        // This is the method called to add inspections to the UI after the 'Add Inspection' dialog
        // has been shown.
        //
        // The method will be called on the main thread - it may gather data on a background thread,
        // but it must be back on the main thread when it does.
        public async Task<EditInspectionHeaderViewModel> CreateInspectionHeaderViewModel(Inspection inspection,
                                                                                                  InspectionRouteRoad routeRoad,
                                                                                                  int? assetTypeId,
                                                                                                  string assetUniqueID,
                                                                                                  int? assetID,
                                                                                                  InspectionType primaryInspectionType,
                                                                                                  List<InspectionType> childInspectionTypes,
                                                                                                  List<InspectionRouteRoadInspectionType> allInspectionRouteRoadInspectionTypesForRoute,
                                                                                                  List<InspectionTypeAndContract> surveillanceInspectionTypes,
                                                                                                  bool setIndependentInspectionTypes,
                                                                                                  bool createSurveillanceAllowed,
                                                                                                  bool viewSurveillanceAllowed,
                                                                                                  int? setAssignedUserId)
        {
            // Stays null unless setIndependentInspectionTypes is true and child types were given,
            // in which case the header receives a null list.
            List<InspectionType> independentInspectionTypes = null;

            if (childInspectionTypes != null && setIndependentInspectionTypes)
            {
                // Copied into a new list so that inserting the primary type below does not change
                // the caller's childInspectionTypes.
                independentInspectionTypes = new List<InspectionType>(childInspectionTypes);
            }

            if (primaryInspectionType != null && independentInspectionTypes != null)
            {
                // The primary type goes first, so children [B, C] with primary A give [A, B, C].
                // With no primary type the list holds only the children.
                independentInspectionTypes.Insert(0, primaryInspectionType);
            }

            // Remains null when no asset type id is known, so CanViewAssetDetails falls back to
            // _canViewAssetType.
            bool? viewPermissionsTask = null;

            // An explicit assetTypeId takes precedence over the group's own _assetType.
            int? aType = assetTypeId ?? _assetType?._id;

            if (aType.HasValue)
            {
				// Results are cached per asset type id, so creating several headers for the same
				// type calls the permissions service only once.
				if (_viewAssetTypePermissions.TryGetValue(aType.Value, out var viewPermission))
				{
					viewPermissionsTask = viewPermission;
				}
				else
				{
                    // The company id comes from the primary type, else the selected type, and is 0
                    // when neither is set.
                    viewPermission = await _permissionsService.IsCompanyAndUserAllowed((primaryInspectionType ?? SelectedInspectionType)?.CompanyID ?? 0, null, null, "Device - View", true, false, nameof(AssetType), aType);
                    _viewAssetTypePermissions[aType.Value] = viewPermission;
					viewPermissionsTask = viewPermission;
				}
			}

			// The header is built through the IoC container so its constructor dependencies are
			// injected. Prepare must run before Initialize because Initialize works from the
			// prepared arguments.
			var controller = Mvx.IoCProvider.IoCConstruct<EditInspectionHeaderViewModel>();
			var arguments = new EditInspectionHeaderViewModelArguments
			{
				AllowAddJobs = AllowAddJobs,
				AssetType = _assetType,
				AssetTypeId = assetTypeId,
				AssetId = routeRoad?.AssetID ?? assetID,
				AssetUniqueId = assetUniqueID,
                AssignedUserId = setAssignedUserId,
				CanEditInspection = CanEditInspection,
				CanEditPhotos = _canEditPhotos,
				CanViewAssetDetails = viewPermissionsTask.GetValueOrDefault(_canViewAssetType),
				Contract = SelectedContract,
                EnableTimesheets = CanCreateTimesheets,
				Inspection = inspection,
				InspectionGroup = InspectionGroup,
				InspectionType = primaryInspectionType ?? SelectedInspectionType,
				JobAssetTypes = JobAssetTypes.ToList(),
                JobUniqueId = Arguments.JobUniqueID,
				OtherInspectionTypeIds = childInspectionTypes?.ToList()?.ConvertAll(it => it._id) ?? SelectedChildInspectionTypes?.ToList()?.ConvertAll(it => it.ID),
				NewInspection = (inspection == null),
				RouteContractRoadId = routeRoad?.ContractRoadID,
				InspectionRouteRoad = routeRoad,
				NextNewInspectionGroupID = _nextNewInspectionGroupID,
                NextNewInspectionID = _nextNewInspectionID,
				IndependentInspectionTypes = independentInspectionTypes,
                AllInspectionRouteRoadInspectionTypesForRoute = allInspectionRouteRoadInspectionTypesForRoute,
                SurveillanceInspectionTypes = surveillanceInspectionTypes,
				CanAddSurveillance = createSurveillanceAllowed,
				CanViewSurveillance = viewSurveillanceAllowed,
			};
			controller.Prepare(arguments);
			await controller.Initialize();
            
            // When initialization produced no inspection-with-road, null is returned before any
            // handlers are attached, so the group never listens to a header it discards.
            if (controller.InspectionWithRouteRoad == null)
            {
                return null;
            }

            // These subscriptions route the header's inspection, status and non-primary changes
            // back into the group.
            controller.InspectionChanged += EditInspectionHeaderViewModel_Changed;
            controller.StatusChanged += EditInspectionHeaderViewModel_StatusChanged;
            controller.NonPrimaryInspectionsChanged += EditInspectionHeaderViewModel_NonPrimaryInspectionsChanged;

            //We need to work out whether there are in fact any roads to consider

            await RaisePropertyChanged(() => RouteIsComplete);
            // Adding a header can change whether the route is complete, so both bound properties
            // are refreshed.
            await RaisePropertyChanged(() => ShowCompleteAll);
            // Listeners that use the event rather than the binding are told separately.
            ShowCompleteAllChanged?.Invoke(this, new EventArgs());

            // Any failure while logging is swallowed, so the header is still returned.
            try
            {
                // Logs when an inspection with a positive id is attached to a group with a
                // negative id. A null group or inspection makes the lifted comparison false, so
                // nothing is logged.
                if (
                    arguments?.InspectionGroup?._id < 0 &&
                    arguments?.Inspection?._id > 0                     
                   )
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "DEBUG", $"Inspection header {arguments?.Inspection?._id} is being created with InspectionGroup {arguments?.InspectionGroup?._id}/{arguments?.InspectionGroup?.UniqueID} in EditInspectionGroupViewModel.CreateInspectionHeaderViewModel", _fullSyncService.LastUsedHost);
                }
            }
            catch
            {

            }

			return controller;
        }
        #endregion
    }
}
