/*
 * Saves the timesheet screen: for each company in play it finds or creates one timesheet, turns
 * every non-blank displayed row into a new or updated timesheet item, and returns the touched
 * entities in a TimesheetSaveResult. Each company pass runs in a fixed order: pick the timesheet,
 * fill it through SetValuesInTimesheet, build the items, persist the timesheet and then its items,
 * and then flag stored items no longer on screen. All timesheets saved in one call share one
 * RelatedTimesheetUniqueID. With commitChanges false, the entities are still changed in memory and
 * returned, but only the asset-ID setting is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class TimesheetViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult>
	{
		/// <summary>
		/// divideValuesBy splits the time and quantity of newly created items only, and
		/// addMinutesRemainder keeps the leftover minutes of that split. commitChanges decides
		/// whether timesheets and items are written to the repositories.
		/// </summary>
		public async Task<TimesheetSaveResult> SaveAsync(string sourceTableName, int? sourceTableId, string sourceTableUniqueId, int divideValuesBy, bool addMinutesRemainder, bool newGuidsForNewTimesheetItems, bool commitChanges)
        {
			// Without the work-effort section, only the app's own company is saved. With it, one
			// pass runs per company rate row of the first section, so that section must exist.
			var companyIdsUsingResourceSectionCompanies = !_workEffortSectionIsShowing ? new List<int> { App.CompanyID } : _timesheetSections[0].CompanyRates.ToList().ConvertAll(cr => cr.CompanyID);

			// Despite its name, this collects SettingModel pairs of a section's timesheet type ID
			// and an asset ID, gathered across all company passes and written once at the end.
			var companyRateIdsToSaveSettingIdsFor = new List<SettingModel>();
            // Taken from the first loaded timesheet. If that is null, the first timesheet saved
            // below supplies its own UniqueID, so every timesheet saved in this call gets the same
            // value.
            var relatedTimesheetUniqueId = _timesheets?.FirstOrDefault()?.RelatedTimesheetUniqueID;
			var saveResult = new TimesheetSaveResult();
            foreach (var companyId in companyIdsUsingResourceSectionCompanies)
            {
                // A null rate, meaning nothing is selected, skips the lookup below and leads to a
                // new timesheet.
                var selectedCompanyRateId = !_workEffortSectionIsShowing ? _defaultCompanyRate?.SelectedCompanyRate?._id : _timesheetSections[0].CompanyRates.FirstOrDefault(cr => cr.CompanyID == companyId)?.SelectedCompanyRate?._id;
                Timesheet timesheet = null;
                var isNew = false;
                if (selectedCompanyRateId is int companyRateId)
                {
					timesheet = _timesheets?.FirstOrDefault(t => t.CompanyRateID == companyRateId);

					// For purposes of multisaving, see if timesheets exist that contain a company rate that has the same
					// company ID as the current company rate selected
                    var otherRatesForThisCompany =
                        _timesheetSections[0].CompanyRates.Where(cr => cr.CompanyID == companyId).ToList()
                            .SelectMany(c => c.CompanyRates.Select(r => r._id));

                    if (otherRatesForThisCompany != null)
                    {
						var timesheets = _timesheets?.Where(t => otherRatesForThisCompany.Contains(t.CompanyRateID));
						if (!timesheets.IsNullOrEmpty())
						{
							// The first stored timesheet of this company is reused and moved onto
							// the selected rate, so changing the rate keeps one timesheet per
							// company instead of creating another.
							timesheet = timesheets.ElementAt(0);
							timesheet.CompanyRateID = companyRateId;
							// Starts at 1 so that only the extra timesheets of the same company
							// get Status 1; the reused one keeps its status.
							for (int i = 1; i < timesheets.Count(); i++)
							{
								var ts = timesheets.ElementAt(i);
								ts.Status = 1;
							}
						}
					}
				}

                if (timesheet == null) // create new if
                {
                    // SourceTableID falls back to 0 when no ID was passed.
                    timesheet = new Timesheet
                    {
                        CreatedUserID = App.UserID,
                        SourceTableName = sourceTableName,
                        SourceTableID = sourceTableId.GetValueOrDefault(),
                        SourceTableUniqueID = sourceTableUniqueId,
                        Planned = _parameter.PlannedResource,
                        Modified = TimeUtility.UnixTime,
                        ModifiedUserID = App.UserID,
                        UniqueID = Guid.NewGuid().ToString()
                    };
                    isNew = true;
                }

                SetValuesInTimesheet(timesheet, companyId);

                // The asset type list is read only for new timesheets. On updates it stays empty,
                // so no asset IDs are collected for the setting.
                var resourceAssetTypes = isNew
                    ? await _dbSettingService.GetIDList("Save Resource Asset Types", "-1")
                    : new List<int>();
                // An unsaved timesheet (_id 0) has no stored items to load. This list then also
                // gathers every item handled in this pass and is what gets saved below.
                var existingItemIds = timesheet._id != 0 ? await _timesheetItemService.Repository.WhereAsync(item => item.TimesheetID == timesheet._id && item.Status == (int)DatabaseValue.Status.Active) : new List<TimesheetItem>();
                var newItems = new List<TimesheetItem>();
                foreach (var timesheetSectionViewModel in _timesheetSections)
                {
                    var assetIds = new List<int>();

                    foreach (var timesheetType in timesheetSectionViewModel.DisplayedTimesheetTypes.Where(tt =>
                                 !tt.IsBlank))
                    {
                        var assetID = timesheetType.ChildLevel?.SelectedAsset?._id;
                        decimal? cost = null;
                        if (assetID != null)
                        {
                            // Cost is taken from this asset's active contract asset on the current
                            // contract; if there is none, the asset's ConstructionCost is used.
                            var contractAsset = await _contractAssetRepository.FindAsync(ca =>
                                ca.AssetID == assetID && ca.ContractID == _parameter.ContractID && ca.Status == (int)DatabaseValue.Status.Active);
                            if (contractAsset != null)
                                cost = contractAsset.Cost;
                            if (resourceAssetTypes.Contains(timesheetType.ChildLevel.SelectedAsset.AssetTypeID))
                                assetIds.Add(assetID.Value);
                        }

                        // A saved row edits its own item; a row of another company's timesheet is
                        // matched on timesheet type and asset. A row added on screen is a new item.
                        var timsheetItem = existingItemIds.FirstOrDefault(ti => ti._id == timesheetType.TimesheetItemID)
                            ?? existingItemIds.FirstOrDefault(ti => timesheetType.TimesheetItemID != null && ti.TimesheetTypeID == timesheetType.TimesheetTypeID && ti.AssetID == assetID);

                        // This timesheet type is new, so add it as a new timesheet item
                        if (timsheetItem == null)
                        {
                            // If only one of hours and minutes is set, the other becomes 0. If
                            // both are null, they stay null, and the lifted arithmetic below keeps
                            // the item without time.
                            var hours = timesheetType.HoursInt ?? (timesheetType.MinutesInt != null ? 0 : (int?)null);
                            var minutes = timesheetType.MinutesInt ?? (timesheetType.HoursInt != null ? 0 : (int?)null);

                            // Split the total time evenly, optionally keeping the remainder minutes on this item
                            var totalMinutes = (hours * 60 + minutes) / divideValuesBy;
                            // Example with 2 h 5 min and divideValuesBy 3: 125 / 3 gives 41 by
                            // integer division. With addMinutesRemainder, 125 % 3 = 2 minutes are
                            // added, giving 43, so hours is 0 and minutes is 43. A zero divisor
                            // throws as soon as any time or quantity is set.
                            if (addMinutesRemainder && totalMinutes != null)
                                totalMinutes = totalMinutes + (hours * 60 + minutes) % divideValuesBy;
                            hours = totalMinutes / 60;
                            minutes = totalMinutes % 60;

                            // Quantity is divided as a decimal with no remainder handling.
                            // UniqueID is either a fresh GUID or the row's own UniqueID, depending
                            // on newGuidsForNewTimesheetItems.
                            timsheetItem = new TimesheetItem
                            {
                                TimesheetID = timesheet._id,
                                TimesheetUniqueID = timesheet.UniqueID,
                                Multiplier = timesheetType.MultiplierInt,
                                Hours = hours,
                                Minutes = minutes,
                                Quantity = timesheetType.QuantityDecimal / divideValuesBy,
                                StartDate = timesheetType.StartDate?.ToLong(),
                                EndDate = timesheetType.EndDate?.ToLong(),
                                TimesheetTypeID = timesheetType.TimesheetTypeID,
                                AssetID = assetID,
                                Cost = cost != null ? cost : timesheetType.ChildLevel?.SelectedAsset?.ConstructionCost,
								Modified = TimeUtility.UnixTime,
                                ModifiedUserID = App.UserID,
                                Status = 0,
                                UniqueID = newGuidsForNewTimesheetItems
                                    ? Guid.NewGuid().ToString()
                                    : timesheetType.UniqueID
                            };
                            newItems.Add(timsheetItem);//creates timesheet item on mobile with values on mobile resource Labor
                        }
                        // It already exists, so just update it to pending, and update any hours/minutes/quantity values
                        else
                        {
                            // Updates copy the row's values as entered, with no division by
                            // divideValuesBy, and leave the item's Status unchanged.
                            timsheetItem.Multiplier = timesheetType.MultiplierInt;
                            timsheetItem.Hours = timesheetType.HoursInt ?? (timesheetType.MinutesInt != null ? 0 : (int?)null);
                            timsheetItem.Minutes = timesheetType.MinutesInt ?? (timesheetType.HoursInt != null ? 0 : (int?)null);
                            timsheetItem.Quantity = timesheetType.QuantityDecimal;
                            timsheetItem.StartDate = timesheetType.StartDate?.ToLong();
                            timsheetItem.EndDate = timesheetType.EndDate?.ToLong();
                            timsheetItem.AssetID = assetID;
                            timsheetItem.Cost = cost != null ? cost : timesheetType.ChildLevel?.SelectedAsset?.ConstructionCost;
                        }
                        // New items are added here too, so the list holds every item to save.
                        existingItemIds.Add(timsheetItem);
                    }

                    // Asset IDs are recorded only for sections that carry a timesheet type ID,
                    // which becomes the setting's Text.
                    if (timesheetSectionViewModel.TimesheetTypeId != null)
                        companyRateIdsToSaveSettingIdsFor.AddRange(
                            assetIds.ConvertAll(aId => new SettingModel { Text = timesheetSectionViewModel.TimesheetTypeId.ToString(), RecordId = aId })
                        );
                }
                
                // Now we have that Timesheet timesheet, we can use it to save the TimesheetItem items
                if (existingItemIds.Count > 0)
                {
                    // Only the first timesheet with items sets the shared value when none was
                    // loaded.
                    if (relatedTimesheetUniqueId == null)
                    {
                        relatedTimesheetUniqueId = timesheet.UniqueID;
                    }
                    
                    timesheet.RelatedTimesheetUniqueID = relatedTimesheetUniqueId;

                    // The timesheet is saved before its items, and each item takes timesheet._id
                    // only afterwards, so an ID the insert assigns to a new timesheet can reach
                    // its items.
                    saveResult.Timesheets.Add(timesheet);
                    if (commitChanges)
                        await _timesheetRepository.InsertOrUpdateAsync(timesheet);
                    
                    // Items enter the result before their TimesheetID is set; because these are
                    // the same objects, the result sees the updated ID.
                    saveResult.TimesheetItems.AddRange(existingItemIds);
                    foreach (var item in existingItemIds)
                    {
                        item.TimesheetID = timesheet._id;
                        if (commitChanges)
                            await _timesheetItemService.Repository.InsertOrUpdateAsync(item);
                    }
                }

                // Only timesheets loaded from storage can hold items the user has dropped, so new
                // ones skip this step.
                if (!isNew) // If we're updating an existing timesheet
                {
                    // Since we can't delete items anymore in POCO, we move items we don't want anymore to the pending section
                    // to remove them all at some point
                    var existingIds = new List<int>();
                    // A saved row still on screen with values is one the user keeps; a cleared or
                    // removed one is not.
                    _timesheetSections.ToList().ForEach(ts => existingIds.AddRange(ts.DisplayedTimesheetTypes
                        .Where(tt => !tt.IsBlank && tt.TimesheetItemID != null).Select(tt => tt.TimesheetItemID.Value)));
                    // An item is flagged when its ID is on no displayed non-blank row, it was not
                    // created in this call, and it is still active.
                    var pendingDeleteItems = existingItemIds.Where(i => !existingIds.Contains(i._id) && !newItems.Contains(i) && i.Status == (int)DatabaseValue.Status.Active).ToList();
					saveResult.TimesheetItems.AddRange(pendingDeleteItems);
					foreach (var item in pendingDeleteItems)
                    {
						// This is the same status value given above to the extra timesheets of a
						// company.
						item.Status = 1;
						if (commitChanges)
							await _timesheetItemService.Repository.InsertOrUpdateAsync(item);
                    }
                }
            }

            // Runs regardless of commitChanges and after all company passes, with the pairs from
            // every pass together.
            await _dbSettingService.SaveSettingListAndDeleteNotIncluded("Save Resource Asset IDs", companyRateIdsToSaveSettingIdsFor, true);

			// The result also lists every displayed row, blank ones included, and all company
			// rates of all sections.
			saveResult.TimesheetTypes.AddRange(_timesheetSections.SelectMany(ts => ts.DisplayedTimesheetTypes));
			saveResult.CompanyRates.AddRange(_timesheetSections.SelectMany(ts => ts.CompanyRates).SelectMany(crvm => crvm.CompanyRates));

            return saveResult;
        }
	}
}
