/*
 * Prepares the inspection group editor from its navigation arguments, then works out what the
 * current user may do. PrepareLoadInspectionGroup loads the region and contract first. It fills
 * the route list when the group has a route or more than one top-level inspection. Last, it loads
 * either the whole group or a single inspection and adjusts visibility flags by inspection type
 * category. SetPermissions uses the selected inspection type, the contract and the arguments to
 * ask the permissions service for four rights, then hands three of them to
 * SetPropertyInInspections.
 */
using static NormeTix.Constants;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        /// <summary>
        /// The explicit values start at 1, so a default Field of 0 matches neither member.
        /// </summary>
        public enum Field
        {
            Inspection = 1,
            Name = 2
        }

        /// <summary>
        /// InspectionGroup is dereferenced without a null check, so it must be set before this
        /// runs.
        /// </summary>
        private async Task PrepareLoadInspectionGroup(EditInspectionGroupViewArguments parameter)
        {
            if (InspectionGroup.ContractID != null)
            {
                // Region and contract are awaited one after the other, and both are keyed by the
                // same contract ID.
                await LoadRegion(InspectionGroup.ContractID.Value);
                await LoadContract(InspectionGroup.ContractID.Value);
            }
            else
            {
                // Without a contract, both selections are cleared.
                SelectedContract = null;
                SelectedRegion = null;
            }

            var showRoutes = InspectionGroup.InspectionRouteID != null;
            if (!showRoutes)
            {
                // Counts only the group's top-level inspections. An inspection matches by unique
                // ID when it has one, or else by local ID. Other-direction, child and
                // quick-inspection records are left out, so a group holding one inspection and its
                // other-direction twin counts 1.
                var inspectionsCount = await _inspectionService.Repository.CountAsync(i =>
                    ((i.InspectionGroupUniqueID != null && i.InspectionGroupUniqueID == InspectionGroup.UniqueID) ||
                        i.InspectionGroupID == InspectionGroup._id) &&
                    i.OtherDirectionInspectionID == null &&
                    i.ParentInspectionID == null &&
                    i.QuickInspectionParentID == null);
                // For example, two top-level inspections give a count of 2, which makes the route
                // list visible.
                showRoutes = inspectionsCount > 1;
            }

            if (showRoutes)
            {
                // Only routes whose ID equals the group's own route ID are fetched.
                var routes = await _inspectionRouteService.WhereAsync(ir => ir._id == InspectionGroup.InspectionRouteID);
                Routes = new MvxObservableCollection<InspectionRoute>(routes);

                // A route is selected and InspectionsLoaded raised only when one was found, but
                // the three notifications below fire either way.
                if (Routes.Count > 0)
                {
                    SelectedRoute = Routes[0];
                    InspectionsLoaded?.Invoke(this, new EventArgs());
                }

                await RaisePropertyChanged(() => RouteNames);
                await RaisePropertyChanged(() => ShowRoute);
                await RaisePropertyChanged(() => RouteDisabled);
            }

            // A group ID loads the whole group (a custom module is its one inspection, loaded
            // below); failing that, a single inspection loads from a temporary copy first, else
            // by unique ID or ID.
            if (parameter.InspectionGroupID != null && (parameter.InspectionID == null || parameter.InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Container))
            {
                // When both IDs are present, only the Container category skips this branch. For
                // example, group 5 and inspection 9 with category Form still load the whole group.
                await UpdateViewModelFromExternalBackgroundUpdate(parameter.InspectionGroupID.Value, parameter.InspectionGroupUniqueId);
            }
            else if (parameter.InspectionID != null || parameter.TemporaryInspection != null)
            {
                // showLabel is true only for Asset, and LoadInspection receives its negation.
                bool showLabel = parameter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset;
                EditInspectionViewModel inspectionViewModel = null;
                // A temporary copy takes precedence over any IDs in the arguments.
                if (parameter.TemporaryInspection != null)
                {
                    inspectionViewModel = await LoadInspection(parameter.TemporaryInspection, !showLabel);
                }
                else if (parameter.InspectionUniqueId != null || parameter.InspectionID != null)
                {
                    inspectionViewModel = await LoadInspection(parameter.InspectionUniqueId, parameter.InspectionID,
                        !showLabel);
                }

                // Nothing below runs unless a view model came back.
                if (inspectionViewModel != null)
                {
                    CreatedDate = TimeUtility.DateFromUnixTime(inspectionViewModel?.Inspection?.CreatedDate);

                    // The category from the arguments wins. The selected type's numeric Category
                    // is cast to the enum only as a fallback, and if both are null nothing is
                    // changed.
                    var inspectionCategory = parameter.InspectionTypeCategory ??
                        (DatabaseValue.InspectionTypeCategory?)SelectedInspectionType?.Category;
                    if (inspectionCategory.HasValue)
                    {
                        switch (inspectionCategory.Value)
                        {
                            // Surveillance copies the job, capital work and surveillance parent
                            // links from the loaded inspection up to the group.
                            case DatabaseValue.InspectionTypeCategory.Surveillance:
                                inspectionViewModel.InspectionTypeCategory =
                                    DatabaseValue.InspectionTypeCategory.Surveillance;
                                ContractAndInspectionTypeHidden = true;
                                JobID = inspectionViewModel.JobID;
                                JobUniqueId = inspectionViewModel.JobUniqueId;
                                CapitalWorkID = inspectionViewModel.CapitalWorkID;
                                SurveillanceParentInspectionID = inspectionViewModel.SurveillanceParentInspectionID;
                                SurveillanceParentInspectionUniqueID =
                                    inspectionViewModel.SurveillanceParentInspectionUniqueID;
                                break;

                            case DatabaseValue.InspectionTypeCategory.Form:
                            case DatabaseValue.InspectionTypeCategory.Container:
                            case DatabaseValue.InspectionTypeCategory.ParentedModule:
                                InspectionTypeVisible = false;
                                inspectionViewModel.InspectionTypeCategory = inspectionCategory;
                                inspectionViewModel.ModifiedVisible = false;
                                inspectionViewModel.StartEndTimeVisible = false;
                                // The field is hidden only for ParentedModule; Form and Container
                                // set it to false. Categories not listed, such as Asset, pass
                                // through the switch unchanged.
                                ContractAndInspectionTypeHidden =
                                    inspectionCategory == DatabaseValue.InspectionTypeCategory.ParentedModule;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads Arguments without a null check, so it must run after the arguments are set.
        /// </summary>
        private async Task SetPermissions()
        {
            string aclItem = null;
            string entityType = null;
            int? entityId = null;
            // Form, Container and Surveillance types are checked against the inspection type
            // entity. Any other type, or no selected type, uses AclItem instead, so exactly one of
            // the two ways is passed on.
            if (SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form ||
                SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container ||
                SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance)
            {
                entityType = "InspectionType";
                entityId = SelectedInspectionType._id;
            }
            else
            {
                aclItem = AclItem;
            }

            var permissionClass = "Device - Edit";
            // With neither a group ID nor an inspection ID, the record is new, so the create right
            // is checked instead of edit.
            if (Arguments.InspectionGroupID == null && Arguments.InspectionID == null)
            {
                permissionClass = "Device - Create";
            }

            // The company ID falls back to 0 when no type is selected. Editing prefers the
            // selected contract over the group's contract, while the next two checks use only the
            // group's contract.
            CanEditInspection = await _permissionsService.IsCompanyAndUserAllowed(SelectedInspectionType?.CompanyID ?? 0,
                SelectedContract?._id ?? InspectionGroup?.ContractID, aclItem, permissionClass, true, false,
                entityType, entityId);
            CanCreateTimesheets = await _permissionsService.IsCompanyAndUserAllowed(
                SelectedInspectionType?.CompanyID ?? 0,
                InspectionGroup?.ContractID, aclItem, "Device - Create Timesheets", true, false, entityType, entityId);
            AllowAddJobs = await _permissionsService.IsCompanyAndUserAllowed(
                SelectedInspectionType?.CompanyID ?? 0, InspectionGroup?.ContractID,
                aclItem, "Device - Add Job", true, false, entityType, entityId);
            // Photo editing is checked against the user's company alone, with no contract.
            CanEditPhotos = await _permissionsService.IsUserAllowedByUsersCompany(aclItem, "Device - Edit Photos", false,
                entityType, entityId);

            // CanEditPhotos is not handed on here.
            SetPropertyInInspections(inspection =>
            {
                inspection.CanEditInspection = CanEditInspection;
                inspection.CanCreateTimesheets = CanCreateTimesheets;
                inspection.AllowAddJobs = AllowAddJobs;
            });
        }
    }
}
