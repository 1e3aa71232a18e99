/*
 * Two property bags pass data into a timesheet view and back: TimesheetViewArguments carries
 * identifiers, items, lookup lists, callbacks and flags, while TimesheetViewResult returns a
 * Confirm flag and a save result. Neither class holds logic or checks its values.
 */
using System.Collections.Generic;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
	public class TimesheetViewArguments
	{
		/// <summary>
		/// A linked record can be given by a nullable int ID, a string unique ID, or both, and
		/// nothing here checks that a pair agrees.
		/// </summary>
		public int? TimesheetID { get; set; }
		public string TimesheetUniqueID { get; set; }
		public string TimesheetRelatedTimesheetUniqueID { get; set; }

		public List<Timesheet> RelatedTimesheets { get; set; }
		public List<TimesheetItem> TimesheetItems { get; set; }

		public int? OwnerCompanyID { get; set; }
		public string QuantityUnit { get; set; }
		public decimal? PrefillQuantity { get; set; }

		public int? JobID { get; set; }
		public string JobUniqueID { get; set; }

		public int? CapitalWorkID { get; set; }
		public string CapitalWorkUniqueID { get; set; }
		public int? CapitalWorkTaskID { get; set; }
		public string CapitalWorkTaskUniqueID { get; set; }
		public int? InspectionID { get; set; }
		public string InspectionUniqueID { get; set; }
		/// <summary>
		/// Inspections and TimesheetTypes default to null rather than empty lists, so readers must
		/// handle null.
		/// </summary>
		public List<Inspection> Inspections { get; set; } = null;
		public int? ContractID { get; set; }
		public bool PlannedResource { get; set; } = false;

		public List<TimesheetTypeWithCompany> TimesheetTypes { get; set; } = null;

		public TimesheetPreSaveCallback PreSaveCallback { get; set; }
		public TimesheetPostSaveCallback PostSaveCallback { get; set; }
		public TimesheetCloseCallback CloseCallback { get; set; }

		/// <summary>
		/// CommitChanges defaults to true, and the other flags default to false.
		/// </summary>
		public bool CommitChanges { get; set; } = true;

		public bool DivideItemsProportionally { get; set; } = false;
	}

	public class TimesheetViewResult
	{
		/// <summary>
		/// Confirm stays false unless set, and SaveResult stays null until assigned.
		/// </summary>
		public bool Confirm { get; set; } = false;
		public TimesheetSaveResult SaveResult { get; set; }
	}
}
