/*
 * Sets up the workflow panel of an inspection being edited, for a given inspection type. It picks
 * how the edit-workflow permission is checked and asks the permissions service. It then prepares
 * and initializes the workflow view model with settings keyed by the type ID and the inspection's
 * identifiers. Finally it sets panel visibility and the close-on-save flag from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Location;
using static NormeTix.DatabaseValue;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Plugin.DownloadManager;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Provides a ViewModel over an existing inspection
    /// </summary>
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        #region General Properties

        #region Presentation-related

        #endregion

        #region Map and Location

        #region Tracking

        #endregion

        #endregion

        #endregion

        #region Methods

        private async Task LoadWorkflowForInspectionType(int? inspectionTypeID)
        {
            // A null type ID returns early, leaving WorkflowVisible and _closeOnSave unchanged.
            if (!inspectionTypeID.HasValue)
                return;

            string aclItem = null;
            string permissionTable = null;
            int? permissionTableId = null;

            // Categories 1 to 3 check permission against this type's InspectionType row; any other
            // category, or a null InspectionType, uses the view model's AclItem instead.
            if (InspectionType?.Category == 2 || InspectionType?.Category == 3 || InspectionType?.Category == 1)
            {
                permissionTable = "InspectionType";
                permissionTableId = InspectionType._id;
            }
            else
            {
                aclItem = AclItem;
            }

            // Company falls back to 0 when no type is loaded, and the inspection's own contract
            // takes priority over the selected one.
            var canEditWorkflow = await _permissionsService.IsCompanyAndUserAllowed(InspectionType?.CompanyID ?? 0, Inspection.ContractID ?? SelectedContract?._id, aclItem, "Device - Edit Workflow", true, false, permissionTable, permissionTableId);

            // Setting keys append the type ID, so type 7 gives keys ending in "_7".
            WorkflowViewModel.Prepare(new WorkflowViewModelArguments
            {
                CanEdit = ((InspectionRunning || InspectionCompleted) && CanEditInspection) || canEditWorkflow,
                ContractId = Inspection.ContractID ?? 0,
                ContractSetting = $"{WorkflowViewModel.WorkflowContractSetting.WorkflowIDForInspectionType}_{inspectionTypeID}",
                DefaultItemSetting = $"{WorkflowViewModel.WorkflowDefaultItemSetting.ForInspectionType}_{inspectionTypeID}",
                SourceTable = "Inspection",
                SourceTableId = Inspection._id,
                SourceTableUniqueId = Inspection.UniqueID
            });
            // Prepare comes before Initialize, the order MvvmCross view models expect.
            await WorkflowViewModel.Initialize();

            // Visibility needs the permission itself, so running-inspection edit rights alone
            // don't show the panel.
            WorkflowVisible = WorkflowViewModel.ContractUsesWorkflows && canEditWorkflow;
            // The |= keeps a flag that is already true set.
            _closeOnSave |= WorkflowVisible && WorkflowViewModel.IsEditable();
        }

        #endregion
    }
}
