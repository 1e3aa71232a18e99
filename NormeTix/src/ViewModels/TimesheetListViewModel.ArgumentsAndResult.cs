/*
 * Two plain data carriers: a bag of optional filter values and flags for a timesheet list, and an
 * empty result type.
 */
using NormeTix.Models.Composite;
using AutoMapper;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using NormeTix.Extensions;
using System;
using System.Collections.Generic;
using NormeTix.Models;
using MvvmCross.Commands;

namespace NormeTix.ViewModels
{
    public class TimesheetListViewModelArguments
    {
        /// <summary>
        /// The nullable properties stay null unless a caller sets them.
        /// </summary>
        public int? CreatedUserId { get; set; }

        public DateTime? CreatedDateFrom { get; set; }

        public DateTime? CreatedDateTo { get; set; }

        public List<int> ContractIds { get; set; }
        /// <summary>
        /// A single nullable id alongside the ContractIds list; both can be set at once, and
        /// nothing here keeps them consistent.
        /// </summary>
        public int? ContractId { set; get; }
        public int? AssetOwnerCompanyId { get; set; }

        public List<int> AssetIds { get; set; }
        /// <summary>
        /// The only flag that starts as true, so a caller that leaves it unset gets true.
        /// </summary>
        public bool CommitTimesheetChanges { get; set; } = true;

        public int? TimesheetTypeId { get; set; }

        public string SourceTableName { get; set; }

        public List<int> SourceTableIds { get; set; }
        public List<string> SourceTableUniqueIds { get; set; }

        /// <summary>
        /// Explicitly defaults to false, the same as an unset bool.
        /// </summary>
        public bool PlannedResource { get; set; } = false;

        public bool CanCreate { get; set; } = false;

        public List<TimesheetTypeWithCompany> TimesheetTypesForCreation { get; set; }

        public string QuantityUnit { get; set; }

    }

    /// <summary>
    /// Declares no members.
    /// </summary>
    public class TimesheetListViewModelResult
    {
    }
}
