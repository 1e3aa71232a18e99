/*
 * Turns a contract's timesheet types, and any saved timesheets and items, into the timesheet's
 * editable rows and sections. It first loads the asset types, asset groups and group definitions
 * for the timesheet types that carry an asset type, plus the types GetParentAssetTypesIDs adds. It
 * then builds one or more TimesheetTypeViewModel rows per timesheet type, either from saved
 * settings for a new sheet or from stored items for an existing one. Work-effort rows get a shared
 * section and a company rate. Resource rows are split by timesheet type into sections that pass a
 * permission check.
 */
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.ViewModels;
using NormeTix.Models;
using Acr.UserDialogs;
using System;
using static System.String;
using NormeTix.Models.Composite;
using System.Linq;
using System.Collections.Generic;
using Plugin.FirebasePushNotification;
using Plugin.SecureStorage;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Services;
using NormeTix.Data.DataServices.AssetTypes;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.TimesheetItems;
using AutoMapper;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using MvvmCross.Navigation;
using NormeTix.Data.DataServices.Settings;

// ReSharper disable FunctionComplexityOverflow

namespace NormeTix.ViewModels
{
    public partial class TimesheetViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult>
    {
        /// <summary>
        /// Builds every timesheet row and section for the contract, then swaps them into
        /// TimesheetSections in one step. A row without an asset type goes to the single "Work
        /// Effort" section. All other rows are grouped by timesheet type into sections of their own.
        /// </summary>
        public async Task BuildAssetTypes(List<TimesheetTypeWithCompany> timesheetTypes, List<Timesheet> timesheets,
            List<TimesheetItem> timesheetItems, bool isNewTimesheet, decimal? prefillQuantity, string quantityUnit)
        {
            List<int> assetTypeIDsInContract = (await _contractAssetTypeRepository
                .WhereAsync(cat =>
                    cat.ContractID == _parameter.ContractID
                    && cat.Status == (int)DatabaseValue.Status.Active)).ConvertAll(cat => cat.AssetTypeID).Distinct().ToList();

            // Only timesheet types with an asset type count here, so the `?? 0` never applies. Two
            // types with the same asset type give duplicate IDs, which only affect the Contains
            // checks below.
            List<int> resourceAssetTypeIDsInContract = timesheetTypes
                .Where(tst => tst.AssetTypeID != null)
                .Select(tst => tst.AssetTypeID ?? 0)
                .ToList();

            // The IDs returned for these types are appended, so the type, group and definition
            // lookups below also cover them.
            resourceAssetTypeIDsInContract.AddRange(await GetParentAssetTypesIDs(resourceAssetTypeIDsInContract));

            // The returned IDs are passed as NotAssetIds in every asset filter below. When no type
            // has an asset type, the setting is not read and an empty list is used.
            List<int> preferredAssetsIDString = resourceAssetTypeIDsInContract.Any()
                ? await _dbSettingService.GetIDList("Preferred Assets", "0")
                : new List<int>();

            // Each of the three lookups skips the database when there are no resource asset type
            // IDs and yields an empty list instead.
            List<AssetType> resourceAssetTypes = resourceAssetTypeIDsInContract.Any()
                ? await _assetTypeService.Repository.WhereAsync(at =>
                    resourceAssetTypeIDsInContract.Contains(at._id) && at.Status == (int)DatabaseValue.Status.Active)
                : new List<AssetType>();

            // The null check comes first so the `(int)` cast never runs on a group without an
            // asset type.
            List<AssetGroup> assetGroups = resourceAssetTypeIDsInContract.Any()
                ? await _assetGroupRepository.WhereAsync(ag =>
                    ag.AssetTypeID != null && resourceAssetTypeIDsInContract.Contains((int) ag.AssetTypeID)
                                           && ag.Status == (int)DatabaseValue.Status.Active)
                : new List<AssetGroup>();

            // Only definitions for the "AssetGroupID" field are kept, and they are handed to every
            // row and hierarchy built below.
            List<AssetDefinition> assetDefinitions =
                resourceAssetTypeIDsInContract.Any()
                    ? await _assetDefinitionRepository.WhereAsync(ad =>
                        resourceAssetTypeIDsInContract.Contains(ad.AssetTypeID)
                        && ad.FieldName == "AssetGroupID" && ad.Status == (int)DatabaseValue.Status.Active)
                    : new List<AssetDefinition>();

            // Collects every row from both branches. Rows with a null AssetTypeId later become
            // work effort and the rest become resource rows.
            var umList = new List<TimesheetTypeViewModel>();
            // With no saved timesheets, rows are built from defaults and saved settings. Otherwise
            // they are rebuilt from the timesheet items.
            if (timesheets.IsNullOrEmpty())
            {
                // Serves as the start for every TimeSpan row. A null value here also triggers the
                // shift-start alert below.
                TimeSpan? previousEndTimeSpan = await GetDefaultStartTime();

                // A saved asset is preselected only if its asset type is in this list.
                List<int> saveResourceAssetTypeIDs = await _dbSettingService.GetIDList("Save Resource Asset Types", "-1");

                foreach (TimesheetTypeWithCompany timesheetType in timesheetTypes)
                {
                    // Holds the asset IDs saved for this timesheet type, with the type's ID as the
                    // key. An empty result means this type has no preselection.
                    List<int> timesheetTypeIDs = await _dbSettingService.GetIDList("Save Resource Asset IDs", timesheetType._id.ToString(), DatabaseValue.FalseString);
                    string timesheetTypeIDString = timesheetType._id.ToString();
                    // The setting matches only when its Value is this timesheet type's ID as a
                    // string.
                    ContractSetting excludeZeroQuantityResource = await _contractSettingRepository.FindAsync(
                        cs => cs.ContractID == _parameter.ContractID && cs.Name == "ExcludeZeroQuantityResource" &&
                              cs.Value == timesheetTypeIDString && cs.Status == (int)DatabaseValue.Status.Active);
                    // Applies only to Quantity and Number types. For example, a matching setting
                    // on a TimeSpan type still gives false.
                    bool excludeZeroQuantity = excludeZeroQuantityResource != null &&
                                               (timesheetType.Type == (int) DatabaseValue.TimesheetTypeType.Quantity ||
                                                timesheetType.Type ==
                                                (int) DatabaseValue.TimesheetTypeType.Number);
                    // A type without an asset type passes asset type 0 in this filter.
                    List<AssetCore> resourceAssetCoresInContract = await _assetService.GetAssetCores(new AssetFilter
                    {
                        AssetTypeIds = new List<int>
                        {
                            timesheetType.AssetTypeID ?? 0
                        },
                        ContractIds = new List<int>
                        {
                            _parameter.ContractID ?? 0
                        },
                        NotStages = new List<int>
                        {
                            (int) DatabaseValue.AssetStage.Inactive
                        },
                        NotAssetIds = preferredAssetsIDString,
                        ExcludeZeroQuantity = excludeZeroQuantity
                    });

                    // Work-effort types always get a row. A resource type with no matching assets
                    // gets no row at all.
                    if (timesheetType.AssetTypeID == null || !resourceAssetCoresInContract.IsNullOrEmpty())
                    {
                        // This is null for work-effort types and for types whose asset type is
                        // missing from the active resource types.
                        AssetType assetType = resourceAssetTypes.Find(at => at._id == timesheetType.AssetTypeID);
                        // With no saved assets, or no asset type to match them against, the type
                        // gets one unselected row.
                        if (timesheetTypeIDs.IsNullOrEmpty() || assetType == null)
                        {
                            TimesheetTypeViewModel timesheetTypeViewModel =
                                new TimesheetTypeViewModel(_assetService, _unitRepository,
                                    _contractAssetRepository, _contractSettingRepository,
                                    _assetTypeService, _dbSettingService, _crashReportingService, _navigationService,
                                    _logService, _userDialogService, timesheetType, assetType, null, resourceAssetTypes,
                                    assetGroups, assetDefinitions, _parameter.ContractID ?? 0, _allowedViewAssetTypeIds);

                            await timesheetTypeViewModel.BuildHierarchy(_assetService, _assetGroupRepository,
                                resourceAssetCoresInContract, assetGroups, assetDefinitions, assetType, _parameter.ContractID ?? 0);
                            timesheetTypeViewModel.TimesheetDate = TimesheetDate;
                            // Only TimeSpan rows are prefilled, from the default start up to the
                            // current time of day.
                            if (timesheetTypeViewModel.Type == DatabaseValue.TimesheetTypeType.TimeSpan)
                                timesheetTypeViewModel.SetStartAndEndTimes(previousEndTimeSpan, DateTime.Now.TimeOfDay);

                            umList.Add(timesheetTypeViewModel);
                        }
                        else
                        {
                            // Records whether any saved asset produced a row. If none did, one
                            // blank row is added after the loop.
                            bool selected = false;
                            List<AssetCore> assetCoresInContract = await _assetService.GetAssetCores(
                                new AssetFilter { AssetIds = timesheetTypeIDs }, true);
                            // Each saved ID that passes the check gets its own row, so an ID
                            // listed twice gives two rows.
                            foreach (int assetID in timesheetTypeIDs)
                            {
                                AssetCore assetCoreInContract =
                                    assetCoresInContract.Find(a => a._id == assetID);
                                // Skips IDs whose asset was not loaded (the null-conditional gives
                                // null, which differs from the type ID), assets of another type,
                                // and assets whose type is not in saveResourceAssetTypeIDs. For
                                // example, with saved IDs [12, 40], asset 12 of type 5, asset 40
                                // of type 7, a row type of 5 and a list of [5], only asset 12 gets
                                // a row.
                                if (assetCoreInContract?.AssetTypeID != assetType._id ||
                                    !saveResourceAssetTypeIDs.Contains(assetCoreInContract.AssetTypeID))
                                    continue;

                                selected = true;

                                TimesheetTypeViewModel timesheetTypeViewModel =
                                    new TimesheetTypeViewModel(_assetService, _unitRepository,
                                        _contractAssetRepository, _contractSettingRepository,
                                        _assetTypeService, _dbSettingService, _crashReportingService, _navigationService,
                                        _logService, _userDialogService, timesheetType, assetType, null, resourceAssetTypes,
                                        assetGroups, assetDefinitions, _parameter.ContractID ?? 0, _allowedViewAssetTypeIds);

                                await timesheetTypeViewModel.BuildHierarchy(_assetService, _assetGroupRepository,
                                    resourceAssetCoresInContract, assetGroups, assetDefinitions, assetType, _parameter.ContractID ?? 0);
                                // The selection is made on the row whose hierarchy was built just
                                // above.
                                await timesheetTypeViewModel.SetSelectedAssetAndParents(assetID);
                                timesheetTypeViewModel.TimesheetDate = TimesheetDate;
                                if (timesheetTypeViewModel.Type == DatabaseValue.TimesheetTypeType.TimeSpan)
                                    timesheetTypeViewModel.SetStartAndEndTimes(previousEndTimeSpan,
                                        DateTime.Now.TimeOfDay);

                                umList.Add(timesheetTypeViewModel);
                            }

                            if (!selected)
                            {
                                // Unlike the rows above, this fallback row gets neither
                                // TimesheetDate nor start and end times.
                                TimesheetTypeViewModel timesheetTypeViewModel =
                                    new TimesheetTypeViewModel(_assetService, _unitRepository,
                                        _contractAssetRepository, _contractSettingRepository,
                                        _assetTypeService, _dbSettingService, _crashReportingService, _navigationService,
                                        _logService, _userDialogService, timesheetType, assetType, null, resourceAssetTypes,
                                        assetGroups, assetDefinitions, _parameter.ContractID ?? 0, _allowedViewAssetTypeIds);

                                await timesheetTypeViewModel.BuildHierarchy(_assetService, _assetGroupRepository,
                                    resourceAssetCoresInContract, assetGroups, assetDefinitions, assetType, _parameter.ContractID ?? 0);
                                umList.Add(timesheetTypeViewModel);
                            }
                        }
                    }
                }

                // The alert is shown only when no shift start is set and at least one row is
                // work effort (no asset type). Resource rows do not prompt it.
                if (previousEndTimeSpan == null && umList.Any(umNew => umNew.AssetTypeId == null))
                {
                    // The prompt is awaited, so building continues only after the user dismisses
                    // it.
                    await _userDialogService.AlertAsync(
                        "Please set a shift start time in the user preferences section to help pre-fill your timesheets.",
                        "NormeTix");
                }
            }
            else
            {
                // Items are loaded from the store only when the caller passed null. An empty list
                // is used as given.
                List<int> timesheetIds = timesheets.ConvertAll(t => t._id);
                if (timesheetItems == null)
                    timesheetItems = await _timesheetItemService.Repository.WhereAsync(item =>
                        timesheetIds.Contains(item.TimesheetID) &&
                        item.Status == (int)DatabaseValue.Status.Active);

                foreach (TimesheetTypeWithCompany timesheetType in timesheetTypes)
                {
                    string timesheetTypeIDString = timesheetType._id.ToString();

                    ContractSetting excludeZeroQuantityResource = await _contractSettingRepository.FindAsync(
                        cs => cs.ContractID == _parameter.ContractID && cs.Name == "ExcludeZeroQuantityResource" &&
                              cs.Value == timesheetTypeIDString && cs.Status == (int)DatabaseValue.Status.Active);
                    bool excludeZeroQuantity = excludeZeroQuantityResource != null &&
                                               (timesheetType.Type == (int) DatabaseValue.TimesheetTypeType.Quantity ||
                                                timesheetType.Type ==
                                                (int) DatabaseValue.TimesheetTypeType.Number);

                    // Only items recorded against this timesheet type are kept, and each becomes
                    // its own row below.
                    List<TimesheetItem> itemsForTimesheetType = timesheetItems
                        .Where(ti => ti.TimesheetTypeID == timesheetType._id).ToList();
                    // Items without an asset add 0 to the list. The list is given to the filter as
                    // AlwaysIncludeAssetIDs, alongside the assets already recorded on this type's
                    // items.
                    List<int> typeItemAssetIDs = itemsForTimesheetType.Where(ti => ti.TimesheetTypeID != null)
                        .Select(ti => ti.AssetID ?? 0).Distinct().ToList();

                    List<AssetCore> resourceAssetCoresInContract = await _assetService.GetAssetCores(new AssetFilter
                    {
                        AssetTypeIds = new List<int>
                        {
                            timesheetType.AssetTypeID ?? 0
                        },
                        ContractIds = new List<int>
                        {
                            _parameter.ContractID ?? 0
                        },
                        NotStages = new List<int>
                        {
                            (int) DatabaseValue.AssetStage.Inactive
                        },
                        NotAssetIds = preferredAssetsIDString,
                        ExcludeZeroQuantity = excludeZeroQuantity,
                        AlwaysIncludeAssetIDs = typeItemAssetIDs
                    });
                    // The same rule as for a new sheet applies: a resource type with no assets
                    // returned by the filter yields no rows, even if it has saved items.
                    if (timesheetType.AssetTypeID == null || !resourceAssetCoresInContract.IsNullOrEmpty())
                    {
                        AssetType assetType =
                            resourceAssetTypes.Find(at => at._id == timesheetType.AssetTypeID);

                        // Each saved item gets its own row. A type with no items gets one blank
                        // row.
                        if (itemsForTimesheetType.Count > 0)
                            foreach (TimesheetItem item in itemsForTimesheetType)
                            {
                                TimesheetTypeViewModel timesheetTypeViewModel = CreateTypeViewModelFromTypeAndItem(
                                    timesheetType,
                                    item, assetType, resourceAssetTypes, assetGroups,
                                    assetDefinitions);

                                await timesheetTypeViewModel.BuildHierarchy(_assetService, _assetGroupRepository,
                                    resourceAssetCoresInContract, assetGroups, assetDefinitions, assetType, _parameter.ContractID ?? 0);

                                // Only items that carry an asset get a preselected asset and
                                // parents.
                                if (item.AssetID != null)
                                    await timesheetTypeViewModel.SetSelectedAssetAndParents((int) item.AssetID);
                                umList.Add(timesheetTypeViewModel);
                            }
                        else
                        {
                            TimesheetTypeViewModel timesheetTypeViewModel =
                                new TimesheetTypeViewModel(_assetService, _unitRepository,
                                    _contractAssetRepository, _contractSettingRepository,
                                    _assetTypeService, _dbSettingService, _crashReportingService, _navigationService,
                                    _logService, _userDialogService, timesheetType, assetType, null, resourceAssetTypes,
                                    assetGroups, assetDefinitions, _parameter.ContractID ?? 0, _allowedViewAssetTypeIds);

                            await timesheetTypeViewModel.BuildHierarchy(_assetService, _assetGroupRepository,
                                resourceAssetCoresInContract, assetGroups, assetDefinitions, assetType, _parameter.ContractID ?? 0);
                            umList.Add(timesheetTypeViewModel);
                        }
                    }
                }
            }

            // Every resource row gets the caller's quantity unit, and work-effort rows are left
            // unchanged.
            List<TimesheetTypeViewModel> usedTimesheetTypes = umList.Where(um => um.AssetTypeId != null).ToList();
            usedTimesheetTypes?.AsParallel().ForAll(mm => mm.Unit = quantityUnit);
            // The prefill goes only to the first resource row in build order, as a string. For
            // example, 2.5 becomes "2.5".
            if (prefillQuantity != null)
            {
                TimesheetTypeViewModel firstTypeViewModel = usedTimesheetTypes.FirstOrDefault();
                if (firstTypeViewModel != null) firstTypeViewModel.Quantity = prefillQuantity.Value.ToString();
            }

            // Gathers the rows without an asset type, which feed the work-effort section.
            List<TimesheetTypeViewModel> updatedTypes =
                umList.Where(mm => mm.AssetTypeId == null).ToList();

            List<TimesheetSectionViewModel> timesheetSections = new List<TimesheetSectionViewModel>();

            // The work-effort section is built only when work-effort rows exist and this is not a
            // planned-resource timesheet.
            if (updatedTypes.Count > 0 && !_isPlannedResource)
            {
                // The work-effort section has no timesheet type ID or asset type, and it takes its
                // name from the literal "Work Effort".
                TimesheetSectionViewModel workEffortSection = new TimesheetSectionViewModel(_companyRateRepository, _companyContractRepository, _unitRepository,
                    _contractAssetRepository, _contractSettingRepository, _timesheetItemService, updatedTypes, _assetService, _assetGroupRepository, _companyRepository,
                    _assetTypeService, _dbSettingService, _crashReportingService, _navigationService, _logService, _userDialogService, null, "Work Effort",
                    null, isNewTimesheet, true, TimesheetDate, _timesheets, _parameter?.ContractID, _ownerCompanyId, _allowedViewAssetTypeIds);

                // One entry row is added per work-effort row, so two rows of the same type give
                // two entry rows.
                List<int> timesheetTypeIDsInContract = updatedTypes.ConvertAll(t => t.TimesheetTypeID);
                // Company rates are loaded before the displayed types are updated and rows are
                // added, and the visibility check below reads both.
                await workEffortSection.PopulateCompanyRates();
                workEffortSection.UpdateDisplayedTimesheetTypes();
                foreach (int t in timesheetTypeIDsInContract)
                {
                    await workEffortSection.AddNewItemRow(t);
                }

                // The section is shown only when it has both rates and displayed types. Otherwise
                // its first rate, or null, becomes _defaultCompanyRate, and
                // _workEffortSectionIsShowing is not changed.
                if (workEffortSection.CompanyRates.Count > 0 && workEffortSection.DisplayedTimesheetTypes.Count > 0)
                {
                    timesheetSections.Add(workEffortSection);
                    _workEffortSectionIsShowing = true;
                }
                else
                    _defaultCompanyRate = !workEffortSection.CompanyRates.IsNullOrEmpty()
                        ? workEffortSection.CompanyRates[0]
                        : null;
            }
            else
            {
                // With no work-effort section, the first active rate of App.CompanyID becomes the
                // default. With no rates, _defaultCompanyRate keeps its current value.
                List<CompanyRate> companyRates = await _companyRateRepository.WhereAsync(cr =>
                    cr.CompanyID == App.CompanyID && cr.Status == (int)DatabaseValue.Status.Active);
                if (!companyRates.IsNullOrEmpty())
                    _defaultCompanyRate = new TimesheetCompanyRateViewModel(_companyRateRepository, _companyRepository)
                    {
                        CompanyID = App.CompanyID,
                        CompanyRates = companyRates,
                        Editable = Editable,
                        SelectedCompanyRate = companyRates[0]
                    };
            }

            // Resource rows are grouped by timesheet type, one section per type.
            List<IGrouping<int, TimesheetTypeViewModel>> groupedTypes =
                umList.Where(item => item.AssetTypeId != null).GroupBy(item => item.TimesheetTypeID).ToList();
            // All rows in a group share a TimesheetTypeID. Company, name and asset type are taken
            // from the first row.
            foreach (IGrouping<int, TimesheetTypeViewModel> group in groupedTypes)
            {
                List<TimesheetTypeViewModel> typesList = group.ToList();
                // A failed check drops the whole group, so none of its rows appear in any section.
                if (!await _permissionsService.IsCompanyAndUserAllowed(typesList[0].CompanyId,
                    null, null, "Device - Add to Timesheet", true, false, "AssetType", typesList[0].AssetTypeId))
                    continue;

                TimesheetSectionViewModel timesheetSectionViewModel = new TimesheetSectionViewModel(_companyRateRepository,
                    _companyContractRepository, _unitRepository, _contractAssetRepository,
                    _contractSettingRepository, _timesheetItemService, typesList, _assetService, _assetGroupRepository, _companyRepository,
                    _assetTypeService, _dbSettingService, _crashReportingService, _navigationService, _logService,
                    _userDialogService, typesList[0].TimesheetTypeID, typesList[0].TimesheetTypeName, typesList[0].AssetTypeId, isNewTimesheet, false, TimesheetDate, _timesheets, _parameter?.ContractID,
                    _ownerCompanyId, _allowedViewAssetTypeIds);

                // A blank entry row is added keyed by the group's timesheet type. The work-effort
                // section instead adds one row per timesheet type ID.
                await timesheetSectionViewModel.AddNewItemRow(group.Key);
                // Resource sections follow the work-effort section, in the order their timesheet
                // types first appeared in the rows.
                timesheetSections.Add(timesheetSectionViewModel);
            }

            // TimesheetSections is untouched until here, so an exception earlier in the method
            // leaves the previous sections in place.
            TimesheetSections.ReplaceWith(timesheetSections);
        }
    }
}
