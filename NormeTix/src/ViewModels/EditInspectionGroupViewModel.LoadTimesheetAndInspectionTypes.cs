/*
 * Loads two lookup lists for the inspection group editor: timesheet types filtered by company,
 * contract and inspection category, and inspection types filtered by contract and asset type.
 * LoadTimesheetTypes reads SelectedInspectionType, InspectionHeaders, SelectedContract, JobID and
 * CapitalWorkID. It then hands its result to each item in Inspections and raises
 * TimesheetTypesChanged. LoadInspectionTypes keeps an already loaded list unless asked to reload,
 * can auto-select a sole result, and drops a selected type that is missing from the new list
 * unless it is a Form or Container type.
 */
using static NormeTix.DatabaseValue;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
	{
        public async Task LoadTimesheetTypes()
        {
            int? selectedCompanyID = SelectedInspectionType?.CompanyID;
            var category = SelectedInspectionType?.Category;

            // With no selected inspection type, the company falls back to the first header's
            // inspection type company; if that header has none, the company stays null and the
            // empty-list path below is taken.
            if (!selectedCompanyID.HasValue && InspectionHeaders.Count > 0)
            {
                var id = InspectionHeaders[0].InspectionTypeCompanyId;
                if (id.HasValue)
                {
                    selectedCompanyID = id.Value;
                }
            }
            // Category defaults to 0 only when headers exist; with no headers and no selection it
            // stays null, so the Display choice below falls to the job or asset branches.
            if (!category.HasValue && InspectionHeaders.Count > 0)
            {
                category = 0;
            }

            // Without both a company and a contract no query is made, but each inspection still
            // receives the empty list so it keeps no earlier types.
            if (!selectedCompanyID.HasValue || SelectedContract == null)
            {
                TimesheetTypes = new List<TimesheetTypeWithCompany>();
                Inspections?.ToList().ForEach(i => i.TimesheetTypes = TimesheetTypes);
                return;
            }

            // The query spans the app's own company and the inspection type's company, e.g.
            // App.CompanyID 5 with selected company 9 gives CompanyIds {5, 9}.
            var filter = new TimesheetTypeWithCompanyFilter
            {
                PrimaryCompanyId = App.CompanyID,
                CompanyIds = new List<int>() { App.CompanyID, selectedCompanyID.Value },
                ContractId = SelectedContract?._id
            };

            // Categories 2 and 3 pick form displays; otherwise a job or capital work link picks
            // surveillance displays, and anything else gets asset and route displays.
            if (category == 2 || category == 3)
                filter.Display = new List<TimesheetTypeDisplay> { TimesheetTypeDisplay.FormInspectionPaused, TimesheetTypeDisplay.FormInspectionCompleted };
            else if (JobID != null || CapitalWorkID != null)
                filter.Display = new List<TimesheetTypeDisplay> { TimesheetTypeDisplay.SurveillanceInspectionPaused, TimesheetTypeDisplay.SurveillanceInspectionCompleted };
            else
                filter.Display = new List<TimesheetTypeDisplay> { TimesheetTypeDisplay.AssetInspectionPaused, TimesheetTypeDisplay.AssetInspectionCompleted, TimesheetTypeDisplay.InspectionRouteCompleted };

            var timesheetTypes = await _timesheetTypeService.GetList(filter);

            TimesheetTypes = timesheetTypes;
            // Every inspection is given the same list instance.
            Inspections?.ToList().ForEach(i => i.TimesheetTypes = TimesheetTypes);

            // Raised only after a query, not on the early return above.
            TimesheetTypesChanged?.Invoke(this, new EventArgs());
        }

        public async Task LoadInspectionTypes(bool reload = false, bool autoSelect = false)
        {
            // A non-empty list is kept unless reload is set; an empty result is fetched again on
            // each call.
            if (!reload && InspectionTypes.Count > 0)
                return;

            InspectionTypeLoading = true;

            // Without an asset type, the filter asks for types whose asset type is null instead.
            var filter = new InspectionTypeFilter()
            {
                ContractIDs = SelectedContract != null ? new List<int> { SelectedContract._id } : null,
                AllowNoContracts = false,
                AssetTypeIDs = AssetType != null ? new List<int> { AssetType._id } : null,
                AssetTypeIdIsNull = AssetType != null ? null : (bool?)true,
                Category = 0
            };
            InspectionTypes = await _inspectionTypeService.GetInspectionTypes(filter);

            // Auto-selection runs before the check below, so the type it selects is always in the
            // list.
            if (InspectionTypes.Count == 1 && autoSelect)
            {
                await InspectionTypeSelected(InspectionTypes[0], true);
            }

            if (SelectedInspectionType != null && !InspectionTypes.Any(inspectionType => inspectionType._id == SelectedInspectionType._id))
            {
                // Form and Container types stay selected even when absent from the loaded list.
                if (SelectedInspectionType.Category != (int)DatabaseValue.InspectionTypeCategory.Form && SelectedInspectionType.Category != (int)DatabaseValue.InspectionTypeCategory.Container)
                    SelectedInspectionType = null;
            }

            InspectionTypeLoading = false;
        }

    }
}
