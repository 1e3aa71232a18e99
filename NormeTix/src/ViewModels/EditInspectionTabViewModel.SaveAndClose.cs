/*
 * Saves or closes the inspection being edited in the tab, choosing a path by the first inspection
 * of the group. Parented modules that have a parent source table, and editable inspections of any
 * other category, go through the same sequence: save the inspection, then new documents,
 * timesheets and planned resources. A parented module without a parent source table is not saved
 * here; a result is built from its in-memory data and the tab is closed through the navigation
 * service. A non-editable inspection whose workflow can still be edited saves only its workflow
 * and the inspection record before being cleared and closed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Pluralize.NET;
using NormeTix.Services;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        private async Task SaveAndClose()
        {
            // This is null when the group has no inspections. The category test below then fails,
            // so control reaches the null check in the other branch and the method returns without
            // doing anything.
            var inspection = this.EditInspectionGroupViewModel.Inspections?.FirstOrDefault();

            // Category is compared as an int with the enum value cast to int, so a missing
            // inspection type counts as not a parented module.
            if (inspection?.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule)
            {
                if (inspection?.ParentSourceTableID!=null)
                {
                    // The inspection is saved before documents, timesheets and planned resources,
                    // which are then keyed by the first inspection's _id and UniqueID. A module not
                    // yet started gets its Started status, which lets the group close it.
                    await inspection.SaveAndClose(inspection.CurrentInspectionStatus == null || inspection.CurrentInspectionStatus == DatabaseValue.InspectionStatus.Planned);
                    await this.SaveNewDocuments();

                    // Inspections[0] is the same item as inspection, so these saves use the key of
                    // the inspection that was just saved.
                    await TimesheetListViewModel.Save(this.EditInspectionGroupViewModel.Inspections[0].Inspection._id, this.EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID);

                    await PlannedResourcesViewModel.Save(this.EditInspectionGroupViewModel.Inspections[0].Inspection._id, this.EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID);
                }
                else
                {
                    if (inspection?.Inspection == null)
                        return;

                    // When the type has no company ID, nothing in this branch runs, and the method
                    // returns without saving or closing. This check also keeps the later
                    // CompanyID.Value from failing.
                    if (inspection?.InspectionType?.CompanyID != null)
                    {
                        EditInspectionTabViewModelResult result = null;
                        string uniqueID = null;
                        int? id = null;

                        if (this.EditInspectionGroupViewModel.Inspections.IsNullOrEmpty() == false)
                        {
                            uniqueID = this.EditInspectionGroupViewModel.Inspections.First().Inspection.UniqueID;
                            id = this.EditInspectionGroupViewModel.Inspections.First().Inspection._id;
                        }

                        // The null-conditional call lets the close go ahead when there is no
                        // document list.
                        this.DocumentListViewModel?.ClearForClosing();

                        var assignedSystemUser = await this._systemUserRepository.FindAsync(inspection.Inspection.AssignedUserID);
                        // A user that is not found gives a null company ID here, and the assigned
                        // company abbreviation then stays null.
                        var assignedCompany = await this._companyRepository.FindAsync(assignedSystemUser?.CompanyID);


                        // Like the assigned user, the creator and its company may be missing;
                        // their list fields then stay null.
                        var createdSystemUser = await this._systemUserRepository.FindAsync(inspection.Inspection.CreatedUserID);
                        var createdCompany = await this._companyRepository.FindAsync(createdSystemUser?.CompanyID);

                        // The list row is filled from the inspection and lookups held in memory.
                        // The branch saves nothing, so the row describes the unsaved state. For
                        // example, a first name "Ana" with an empty last name gives "Ana " before
                        // Trim and "Ana" after.
                        var inspectionListItem = new InspectionListItem
                        {
                            AssignedCompanyAbbreviation = assignedCompany?.Abbreviation,
                            AssignedUserName = assignedSystemUser == null ? null : $"{assignedSystemUser.Firstname} {assignedSystemUser.Lastname}".Trim(),
                            Comments = inspection.Comments,
                            ContractID = inspection.SelectedContract._id,
                            CreatedCompanyAbbreviation = createdCompany?.Abbreviation,
                            CreatedDate = inspection.Inspection.CreatedDate,
                            InspectionCount = 1,
                            InspectionGroupID = inspection.Inspection.InspectionGroupID,
                            InspectionGroupUniqueID = inspection.Inspection.InspectionGroupUniqueID,
                            InspectionID = inspection.Inspection._id,
                            InspectionUniqueID = inspection.Inspection.UniqueID,
                            InspectionTypeCategory = inspection.InspectionType.Category,
                            InspectionTypeCompanyID = inspection.InspectionType.CompanyID.Value,
                            InspectionTypeName = inspection.InspectionType.Name,
                            StatusModifiedDate = TimeUtility.UnixTimeFromDate(DateTime.UtcNow),
                            Name = inspection.Inspection.Name,
                            RegionID = inspection.SelectedContract.RegionID
                        };
                        // ToList copies the task groups into a new list. Changed passes on the
                        // group's change flag.
                        result = new EditInspectionTabViewModelResult
                        {
                            Changed = this.EditInspectionGroupViewModel.Changed,
                            InspectionUniqueID = uniqueID,
                            InspectionID = id,
                            TemporaryInspectionListItem = inspectionListItem,
                            TemporaryInspection = inspection.Inspection,
                            TemporaryInspectionTaskGroups = inspection.TaskGroups.ToList(),
                            TemporaryInspectionGroup = this.EditInspectionGroupViewModel.InspectionGroup
                        };
                        // The result goes back through the navigation service to whoever opened
                        // this view model.
                        await _navigationService.Close<EditInspectionTabViewModelResult>(this, result);
                        uniqueID = null;
                        id = null;
                        assignedSystemUser = null;
                        assignedCompany = null;
                    }
                }
            }
            else
            {

                if (inspection?.Inspection == null)
                    return;

                // Unlike the parented-module path, the flag passed to SaveAndClose is always false
                // here.
                if (inspection.CanEditInspection)
                {
                    await inspection.SaveAndClose(false);
                    await this.SaveNewDocuments();

                    await TimesheetListViewModel.Save(this.EditInspectionGroupViewModel.Inspections[0].Inspection._id, this.EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID);

                    await PlannedResourcesViewModel.Save(this.EditInspectionGroupViewModel.Inspections[0].Inspection._id, this.EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID);
                }
                else if (this.EditInspectionGroupViewModel?.IsWorkflowEditable() ?? false)
                {
                    // The workflow changes are saved first, keyed by the inspection's _id. The
                    // inspection record is then written with InsertOrUpdateAsync, and only after
                    // both writes is the tab cleared and closed.
                    await inspection.WorkflowViewModel.SaveChangesWithDefaults(inspection.Inspection._id, null);
                    await _inspectionService.Repository.InsertOrUpdateAsync(inspection.Inspection, true);
                    await ClearAndCloseInspection();
                }
            }
        }
    }
}
