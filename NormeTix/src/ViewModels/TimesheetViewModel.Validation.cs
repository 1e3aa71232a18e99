/*
 * Walks each timesheet section in turn and builds one TimesheetViewModelValid describing the whole
 * sheet. For each section it first checks that multipliers and times are filled together. It then
 * records whether time, quantity, number and resource rows exist and are blank, and checks that
 * asset selections and row values agree. The first failing check ends the walk with Valid false
 * and a message; otherwise every section is visited, stock shortfalls are gathered into one
 * warning and Valid is set true. The only awaited work is the unit lookup used to name a
 * shortfall's unit.
 */
using NormeTix.Models;
using MvvmCross.Navigation;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Pluralize.NET;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;

namespace NormeTix.ViewModels
{
    public partial class TimesheetViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult>
    {
        /// <summary>
        /// Sections after a failing one are never examined, because the method returns at the first
        /// error with whatever flags were recorded so far.
        /// </summary>
        public async Task<TimesheetViewModelValid> TimesheetViewModelIsValid()
        {
            var result = new TimesheetViewModelValid(this)
            {
                ResourcesExist = new Dictionary<int, bool>(),
                ResourcesBlank = new Dictionary<int, bool>(),
                ResourcesAreValid = new Dictionary<int, bool>(),
                Warnings = new List<string>()
            };

            // Collects one bullet line per stock shortfall across all sections; they are joined
            // into a single warning after the loop.
            List<string> resourceWarningRows = new List<string>();

            foreach (var timesheetSection in _timesheetSections)
            {
                #region Quantity Validation

                // A row with a multiplier name must have both or neither of a multiplier and a
                // time. Example: multiplier 2 with 0 h 0 min gives true != false and fails;
                // multiplier 0 with 1 h also fails; 0 with 0 h 0 min passes.
                if (timesheetSection.DisplayedTimesheetTypes.Any(timesheetType => timesheetType.MultiplierName != null &&
                        ((timesheetType.MultiplierInt > 0) !=
                            (timesheetType.HoursInt > 0 || timesheetType.MinutesInt > 0))))
                {
                    result.Valid = false;
                    result.ValidationError = $"Both {string.Join(", ", new[] { timesheetSection.DisplayedTimesheetTypes[0].MultiplierName })}" +
                        $" and time must have a value if either have a value.";

                    return result;
                }

                // Lets be sure at least 1 Time & Quantity has been added, to help protect against blank entries?
                bool timeExists = timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                        new DatabaseValue.TimesheetTypeType[] { DatabaseValue.TimesheetTypeType.HoursMinutes,
                            DatabaseValue.TimesheetTypeType.TimeSpan }.Contains(timesheetType.Type));
                // Blank means no time-type row has a positive hour or minute count, so rows
                // holding only zeros still count as blank.
                bool timeBlank = !timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                {
                    if (new DatabaseValue.TimesheetTypeType[] { DatabaseValue.TimesheetTypeType.HoursMinutes,
                        DatabaseValue.TimesheetTypeType.TimeSpan }.Contains(timesheetType.Type))
                    {
                        if ((timesheetType.Hours != null && timesheetType.HoursInt > 0) ||
                                (timesheetType.Minutes != null && timesheetType.MinutesInt > 0))
                            return true;
                        else
                            return false;
                    }
                    else return false;
                });

                bool quantityExists = timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                        timesheetType.Type == DatabaseValue.TimesheetTypeType.Quantity);
                // A quantity row counts as filled when its text is set and its decimal value is
                // zero or more, so an entered 0 is not blank, while a null decimal does not count.
                bool quantityBlank = !timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                {
                    if (timesheetType.Type == DatabaseValue.TimesheetTypeType.Quantity)
                    {
                        if (timesheetType.Quantity != null && timesheetType.QuantityDecimal >= 0)
                            return true;
                        else
                            return false;
                    }
                    else return false;
                });

                bool numberExists = timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                        timesheetType.Type == DatabaseValue.TimesheetTypeType.Number);
                // Number rows are tested on the same Quantity fields as quantity rows.
                bool numberBlank = !timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                {
                    if (timesheetType.Type == DatabaseValue.TimesheetTypeType.Number)
                    {
                        if (timesheetType.Quantity != null && timesheetType.QuantityDecimal >= 0)
                            return true;
                        else
                            return false;
                    }
                    else return false;
                });

                // Resource rows are the section's own timesheet type rows that carry an asset
                // type.
                bool timesheetTypeResourceExist = timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                    timesheetType.TimesheetTypeID == timesheetSection.TimesheetTypeId &&
                        timesheetType.AssetTypeId != null);
                // A resource row is filled only when it has a selected asset and either a positive
                // time or a number value of zero or more; a quantity-type row cannot make it
                // filled.
                bool timesheetTypeResourceBlank = !timesheetSection.DisplayedTimesheetTypes.Any(timesheetType =>
                    timesheetType.TimesheetTypeID == timesheetSection.TimesheetTypeId &&
                        timesheetType.AssetTypeId != null &&
                            timesheetType.ChildLevel?.SelectedAsset != null &&
                                ((new DatabaseValue.TimesheetTypeType[] { DatabaseValue.TimesheetTypeType.HoursMinutes,
                                    DatabaseValue.TimesheetTypeType.TimeSpan }.Contains(timesheetType.Type) &&
                                        ((timesheetType.Hours != null && timesheetType.HoursInt > 0) ||
                                            (timesheetType.Minutes != null && timesheetType.MinutesInt > 0))) ||
                                (timesheetType.Type == DatabaseValue.TimesheetTypeType.Number &&
                                    timesheetType.Quantity != null && timesheetType.QuantityDecimal >= 0)));

                // Sections tied to a timesheet type record their resource flags under that type's
                // id, and a later section with the same id overwrites the earlier entry.
                if (timesheetSection.TimesheetTypeId != null)
                {
                    result.ResourcesExist[(int)timesheetSection.TimesheetTypeId] = timesheetTypeResourceExist;
                    result.ResourcesBlank[(int)timesheetSection.TimesheetTypeId] = timesheetTypeResourceBlank;
                    // Invalid only when resource rows exist but none is filled; a section with no
                    // resource rows counts as valid.
                    result.ResourcesAreValid[(int)timesheetSection.TimesheetTypeId] = !(timesheetTypeResourceBlank &&
                        timesheetTypeResourceExist);
                }
                else
                {
                    // These single flags are overwritten by each section without a timesheet type
                    // id, so the values returned come from the last such section.
                    result.TimeBlank = timeBlank;
                    result.TimeExists = timeExists;
                    result.QuantityBlank = quantityBlank;
                    result.QuantityExists = quantityExists;
                    result.NumberBlank = numberBlank;
                    result.NumberExists = numberExists;
                }

                #endregion

                #region Resource Validation

                foreach (TimesheetTypeViewModel timesheetType in timesheetSection.DisplayedTimesheetTypes)
                {
                    // Asset rows must agree: values without a selected asset fail here, and a
                    // selected asset without values fails in the next check.
                    if ((timesheetType.AssetTypeId != null) && (timesheetType.ChildLevel?.SelectedAsset == null && !timesheetType.IsBlank))
                    {
                        result.Valid = false;
                        result.ValidationError = $"There is a {timesheetType.TimesheetTypeName}" +
                            $" row with values but no {timesheetType.AssetTypeName} selected.";

                        return result;
                    }

                    if ((timesheetType.AssetTypeId != null) && (timesheetType.ChildLevel?.SelectedAsset != null && timesheetType.IsBlank))
                    {
                        result.Valid = false;
                        result.ValidationError = $"There is a {timesheetType.TimesheetTypeName}" +
                            $" row with a {timesheetType.AssetTypeName} selected but no values.";

                        return result;
                    }

                    // Stock is compared only for number rows whose selected asset has a quantity.
                    // Example: asset quantity 5 and entered 8 adds a line reading "5 of 8" with
                    // the unit name; entered 5 adds nothing.
                    if (timesheetType.Type == DatabaseValue.TimesheetTypeType.Number &&
                        timesheetType.ChildLevel?.SelectedAsset?.Quantity != null &&
                        (timesheetType.QuantityDecimal ?? 0) > (timesheetType.ChildLevel?.SelectedAsset?.Quantity ?? 0))
                    {
                        // With no unit id on the asset, 0 is looked up; when no unit matches, the
                        // unit name in the warning line is empty.
                        int unitID = timesheetType.ChildLevel?.SelectedAsset?.UnitID ?? 0;
                        var unit = (await _unitRepository.WhereAsync(u => u._id == unitID)).FirstOrDefault();

                        resourceWarningRows.Add(
                            $"• {timesheetType.ChildLevel?.SelectedAsset?.Name} - {timesheetType.ChildLevel?.SelectedAsset?.Quantity ?? 0}" +
                            $" of {timesheetType.QuantityDecimal ?? 0} {unit?.Name} available."
                        );
                    }
                }

                #endregion
            }

            // Shortfalls are only warnings and do not change Valid.
            if (resourceWarningRows.Count > 0)
            {
                result.Warnings.Add("The following resources may not have enough stock:" +
                    "\n\n" + string.Join("\n", resourceWarningRows));
            }

            // Reaching this point means no check failed; the Exists, Blank and ResourcesAreValid
            // values gathered above do not affect Valid in this method.
            result.Valid = true;

            return result;
        }
    }
}
