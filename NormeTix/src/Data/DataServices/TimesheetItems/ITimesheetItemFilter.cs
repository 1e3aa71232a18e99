/*
 * Describes a timesheet-item filter whose settable criteria come back as strings: Joins gives the
 * join text and Where gives the condition text for a query.
 */
using System;
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.TimesheetItems
{
    public interface ITimesheetItemFilter
    {
        int? TimesheetCreatedUserID { get; set; }
        DateTime? TimesheetCreatedDateFrom { get; set; }
        DateTime? TimesheetCreatedDateTo { get; set; }
        List<int> ContractIds { get; set; }
        string SourceTableName { get; set; }
        int? SourceTableID { get; set; }
        List<int> AssetTypeIds { get; set; }
        /// <summary>
        /// Has no setter, so callers cannot set it; the implementing filter decides whether a
        /// timesheet join is needed.
        /// </summary>
        bool JoiningToTimesheet { get; }
        DatabaseValue.TimesheetTypeType? TimesheetTypeType { get; set; }
        bool PlannedResource { get; set; }
        string Joins();
        string Where();
    }
}
