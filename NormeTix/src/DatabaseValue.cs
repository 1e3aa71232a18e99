/*
 * Holds shared constants and enums whose members have explicit integer values, several of them
 * gapped, negative or powers of two, plus two helpers that turn enum values into display text.
 * PriorityName gets its text from the terminology service resolved from the MvvmCross IoC
 * container. ToHumanString uses fixed English labels instead. The enums are nested, so other code
 * names them through this class, as StatusChangedEventArgs does with
 * DatabaseValue.InspectionStatus.
 */
using NormeTix.Services;
using MvvmCross;
using System;
using System.ComponentModel;
using System.Drawing;

namespace NormeTix
{
    public static class DatabaseValue 
    {
		public static readonly int Version = 128;
		/// <summary>
		/// Spatial reference identifier 4326 is the standard WGS 84 latitude/longitude system.
		/// </summary>
		public static readonly int SRID = 4326;
		/// <summary>
		/// Text forms of true and false. Unlike the readonly fields around them, these two are
		/// writable static fields.
		/// </summary>
		public static string TrueString = "-1";
		public static string FalseString = "0";
		public static readonly string PointTypeKm = "KM";
		/// <summary>
		/// Returns the translated label for a priority, or an empty string when there is none to
		/// give.
		/// </summary>
		public static string PriorityName(Priority? priority)
		{
			// A null priority returns before the service lookup, so it needs no IoC container. Any
			// other call needs ITerminologyService to be registered already.
			if (priority == null) return "";
			// translate
			var terminologyService = Mvx.IoCProvider.Resolve<ITerminologyService>();

			// Only the four named values have cases. A cast value such as (Priority)0 or
			// (Priority)9 falls through to the empty string below.
			switch (priority)
			{
				case Priority.Low:
					return terminologyService.GetTerminology(TerminologyKey.PriorityLow);
				case Priority.Medium:
					return terminologyService.GetTerminology(TerminologyKey.PriorityMedium);
				case Priority.High:
					return terminologyService.GetTerminology(TerminologyKey.PriorityHigh);
				case Priority.Urgent:
					return terminologyService.GetTerminology(TerminologyKey.PriorityUrgent);
			}
			return "";
		}
		/// <summary>
		/// Extension method with fixed English labels. Editing has no case, so the default returns
		/// "Editing". An undefined value such as (DocumentFileStatus)9 returns its number, "9".
		/// </summary>
		public static string ToHumanString(this DocumentFileStatus uploadStatus)
		{
			switch (uploadStatus)
			{
				case DocumentFileStatus.PendingUpload: return "Pending upload";
				case DocumentFileStatus.Uploading: return "Uploading";
				case DocumentFileStatus.UpToDate: return "Up to date";
				case DocumentFileStatus.ErrorUploading: return "Error uploading";
				default: return uploadStatus.ToString();
			}
		}
		public enum ActionType
		{
			SqlCommand = 1,
			SendDiagnostics = 2,
			Message = 3,
			SendBackupDatabase = 4,
			SqlQuery = 5,
			StartUploadSync = 6,
			StartDownloadSync = 7
		}
		/// <summary>
		/// Values 3, 4 and 6 are unused here. NotificationActivityType shares 0, 1, 2 and 5 with
		/// these names and fills 3, 4 and 6 with other members.
		/// </summary>
		public enum ActivityType
		{
			Routine = 0,
			Provisional = 1,
			Programmed = 2,
			PreApproved = 5,
			Hazard = 7,
		}
		public enum AssetFilterMode
		{
			AssetTypes = 0,
			AssetHierarchies = 1
		}
		/// <summary>
		/// The Description attributes hold display text for code that reads DescriptionAttribute.
		/// </summary>
		public enum AssetStage
		{
			[Description("Planned")]
			Planned = 1,
			[Description("Active")]
			Active = 2,
			[Description("Disposed")]
			Disposed = 3,
			[Description("Inactive")]
			Inactive = 4
		}
		public enum AssetTypeCategory
		{
			Asset = 0,
			Component = 1,
			Resource = 2
		}
		/// <summary>
		/// None is -1, so default(AssetTypeSpatialType), which is 0, is Point rather than None.
		/// </summary>
		public enum AssetTypeSpatialType
		{
			None = -1,
			Point = 0,
			Linear = 1,
			Polygon = 2,
			MultiLineString = 3,
			Inherited = 4
		}
		public enum AutoPilotPhoto
		{
			NotEnabled = 0,
			RoadMode = 1,
			FootpathMode = 2
		}
		public enum CapitalWorkTaskHoldPointStatus
		{
			Passed = 1,
			Failed = 2
		}
		public enum Carriageway
		{
			Forward = 0,
			Reverse = 1
		}
		public enum CoPilotKeywordDetectionMode
		{
			Off = 0,
			ActivityCodeAndInterventionCode = 1,
			ActivityCodeAndInterventionKeyword = 2,
			InterventionKeyword = 3
		}
		public enum CustomLayerImportFromType
		{
			File = 1,
			Url = 2,
			UrlViaServer = 3,
			WMTSLayer = 4
		}
		/// <summary>
		/// The values are distinct powers of two (1, 2, 4, 8), so they can be OR-ed into one
		/// integer. The enum has no Flags attribute.
		/// </summary>
		public enum CustomLayerStylingAttributeType
		{
			Number = 1,
			Text = 2,
			Bit = 4,
			Date = 8
		}
		public enum DateJobFilterType
		{
			Created = 1,
			Due = 2,
			Completed = 3,
			Scheduled = 4,
			Approved = 5
		}
		/// <summary>
		/// EnumCount equals the number of members before it (0 through 6), so it can bound a loop
		/// over them.
		/// </summary>
		public enum DefinitionFieldType
		{
			String = 0,
			Bit = 1,
			Number = 2,
			Datetime = 3,
			SingleSelectDropDown = 4,
			MultiSelectDropDown = 5,
			GroupHeader = 6,
			EnumCount = 7
		}
		/// <summary>
		/// Editing (5) is the one member that ToHumanString does not label itself.
		/// </summary>
		public enum DocumentFileStatus
		{
			PendingUpload = 1,
			Uploading = 2,
			UpToDate = 3,
			ErrorUploading = 4,
			Editing = 5
		}
		public enum DocumentType
		{
			Photo = 1,
			Video = 2,
			Document = 3
		}
		public enum DueDateReassignmentMode
		{
			OnFirstAssignment = 0,
			AssignedByAssetOwner = 1,
			Never = 2
		}
		public enum ExpressionLogic
		{
			OrLogic = 0,
			AndLogic = 1
		}
		public enum ExpressionOperator
		{
			Equals = 0,
			NotEquals = 1,
			GreaterThan = 2,
			LessThan = 3,
			GreaterThanOrEqual = 4,
			LessThanOrEqual = 5,
			IsNull = 6,
			IsNotNull = 7,
			StartsWith = 8,
			DoesNotStartWith = 9,
			EndsWith = 10,
			DoesNotEndWith = 11,
			Contains = 12,
			DoesNotContain = 13,
			IsEmpty = 14,
			IsNotEmpty = 15
		}
		public enum FilterConjunction
		{
			OrConjunction = 0,
			AndConjunction = 1
		}
		public enum FilterOperator
		{
			Equals = 0,
			NotEquals = 1,
			GreaterThan = 2,
			LessThan = 3,
			GreaterThanOrEqual = 4,
			LessThanOrEqual = 5,
			IsNull = 6,
			IsNotNull = 7
		}
		/// <summary>
		/// Inside this class, HttpMethod refers to this two-value enum. Outside it, the name is
		/// DatabaseValue.HttpMethod.
		/// </summary>
		public enum HttpMethod
		{
			Get = 0,
			Post = 1
		}
		public enum InspectionNotificationActivityType
		{
			RoutineMaintenance = 3,
			ExpertRequired = 4,
			InspectionFormAssigned = 6,
			AssetInspectionAssigned = 8
		}
		public enum InspectionStatus
		{
			Started = 1,
			Paused = 2,
			Recommenced = 3,
			Cancelled = 4,
			Completed = 5,
			Planned = 6,
			LocationUpdated = 7,
			Missed = 8
		}
		public enum InspectionTypeCategory
		{
			Asset = 0,
			Surveillance = 1,
			Form = 2,
			Container = 3,
			ParentedModule = 4
		}
		public enum InterventionCreateChildJob
		{
			Create = 1,
			Complete = 2,
		}
		public enum InterventionEnforceQuantityRules
		{
			Required = 1,
			Warn = 2,
		}
		public enum InterventionQuantityRounding
		{
			Nearest = 1,
			Up = 2,
			Down = 3,
		}
		public enum InterventionUsage
		{
			All = 0,
			OnlyForChildJobs = 1,
			NotForChildJobs = 2,
		}
		public enum JobCompleteStatus
		{
			Open = 0,
			Completed = 1,
			NoActionRequired = 2
		}
		public enum JobDefaultAssignment
		{
			CurrentUser = -1,
			CurrentOrganisation = -2
		}
		public enum JobLrsValidated
		{
			Yes = 1,
			No = 2,
			YesUserModified = 3,
			Failed = 4,
			NotApplicable = 5,
			MovedFarFromLinearAsset = 6
		}
		public enum JobOnTimeStatus
		{
			ShowAll = 0,
			Incomplete = 1,
			Overdue = 2,
			Submitted = 3,
			Approved = 4,
			Completed = 5,
			Scheduled = 6
		}
		public enum JobSource
		{
			ETS = 1,
			Other = 2,
			Any = 3
		}
		public enum JobStatus
		{
			Incomplete = 0,
			Complete = 1,
			NoActionRequired = 2
		}
		public enum JobType
		{
			Hazard = 0,
			Routine = 1,
			Provisional = 2,
			Programmed = 3
		}
		/// <summary>
		/// Each value is a single bit, from 1 up to 256, and then NotificationDisplayed at 32768
		/// (bit 15). So several actions can share one integer. For example, Created|Assigned is 9.
		/// </summary>
		public enum NotificationAction
		{
			Created = 1,
			Updated = 2,
			Approved = 4,
			Assigned = 8,
			Closed = 16,
			Flagged = 32,
			Overdue = 64,
			CreatedByUser = 128,
			ExpressionNotification = 256,
			NotificationDisplayed = 32768
		}
		/// <summary>
		/// The members are not written in numeric order. The values 0 through 6 are all used,
		/// including 3, 4 and 6, which ActivityType leaves out.
		/// </summary>
		public enum NotificationActivityType
		{
			Routine = 0,
			Provisional = 1,
			Programmed = 2,
			PreApproved = 5,
			BeyondRoutineMaintenance = 3,
			ExpertInspection = 4,
			InspectionFormAssigned = 6
		}
		/// <summary>
		/// Three-state answer: the third value, 2, covers the case that is neither yes nor no.
		/// </summary>
		public enum NullableBitValue
		{
			No = 0,
			Yes = 1,
			NA = 2
		}
		public enum ParentAssetPosition
		{
			Locked = 0,
			Offset = 1,
			Unlocked = 2
		}
		/// <summary>
		/// Powers of two, so the parents can be combined bitwise. For example, Job|CapitalWork is
		/// 5.
		/// </summary>
		public enum ParentedModuleParent
		{
			Job = 1,
			Inspection = 2,
			CapitalWork = 4
		}
		public enum PhotoType
		{
			Before = 0,
			During = 1,
			After = 2
		}
		/// <summary>
		/// There is no zero member, so default(Priority) is not a named value, and PriorityName
		/// returns an empty string for it.
		/// </summary>
		public enum Priority
		{
			Low = 1,
			Medium = 2,
			High = 3,
			Urgent = 4
		}
		public enum QuickJobPreviewPosition
		{
			TopLeft = 0,
			TopMiddle = 1,
			TopRight = 2,
			BottomLeft = 3,
			BottomMiddle = 4,
			BottomRight = 5
		}
		/// <summary>
		/// Both values are negative.
		/// </summary>
		public enum ReferenceTable
		{
			AssetCondition = -1,
			AssetCriticality = -2
		}
		/// <summary>
		/// From 6 onward, the values come in Day/Week/Month triples. Each triple excludes weekends,
		/// public holidays, or both.
		/// </summary>
		public enum ResponseUnit
		{
			Hour = 0,
			Day = 1,
			Week = 2,
			FixedDate = 3,
			RelativeDate = 4,
			Month = 5,
			Day_ExWeekend = 6,
			Week_ExWeekend = 7,
			Month_ExWeekend = 8,
			Day_ExPublicHoliday = 9,
			Week_ExPublicHoliday = 10,
			Month_ExPublicHoliday = 11,
			Day_ExWeekendExPublicHoliday = 12,
			Week_ExWeekendExPublicHoliday = 13,
			Month_ExWeekendExPublicHoliday = 14
		}
		public enum Status
		{
			Active = 0,
			Deleted = 1,
			Archived = 2
		}
		/// <summary>
		/// The descriptions are longer display text than the member names, for example BeforeJob
		/// shows as "Before Job is Created".
		/// </summary>
		public enum SurveillanceOption
		{
			[Description("Never")]
			Never = 0,
			[Description("Before Job is Created")]
			BeforeJob = 1,
			[Description("After Job is Updated")]
			AfterJob = 2,
		}
		public enum SyncDuringInspections
		{
			UploadOnly = 0,
			DownloadNotifications = 1,
			FullDownload = 2,
		}
		/// <summary>
		/// Shares 0 through 5 with DefinitionFieldType. At 6 it has Header where
		/// DefinitionFieldType has GroupHeader, and it adds members up to 15.
		/// </summary>
		public enum TaskFieldType
		{
			String = 0,
			Bit = 1,
			Number = 2,
			Datetime = 3,
			SingleSelectDropDown = 4,
			MultiSelectDropDown = 5,
			Header = 6,
			BitNullable = 7,
			SingleSelectDropdownWithText = 8,
			RowHeader = 9,
			VisibleRowHeader = 10,
			Location = 11,
			Label = 12,
			Hyperlink = 13,
			Signature = 14,
			Image = 15
		}
		public enum TaskReadOnlyMode
		{
			ReadWrite = 0,
			ReadOnlyShowEmpty = 1,
			ReadOnlyHideEmpty = 2
		}
		/// <summary>
		/// The eleven values are powers of two from 1 to 1024, so display choices can be combined
		/// into one mask.
		/// </summary>
		public enum TimesheetTypeDisplay
		{
			JobNotComplete = 1,
			AssetInspectionCompleted = 2,
			CapitalWorkTask = 4,
			SurveillanceInspectionCompleted = 8,
			FormInspectionCompleted = 16,
			AssetInspectionPaused = 32,
			SurveillanceInspectionPaused = 64,
			FormInspectionPaused = 128,
			JobNoConfirmation = 256,
			JobComplete = 512,
			InspectionRouteCompleted = 1024,
		}
		public enum TimesheetTypeType
		{
			HoursMinutes = 0,
			Number = 1,
			Quantity = 2,
			TimeSpan = 3
		}
		/// <summary>
		/// Powers of two, so the dimensions can be combined. For example, Length|Width is 3.
		/// </summary>
		public enum Unit
		{
			Length = 1,
			Width = 2,
			Depth = 4,
			Other = 8
		}
		public enum VersionStatus
		{
			Active = 0,
			OptionalUpdate = 1,
			MustUpdate = 2,
			OnlyActiveForAllowedUsers = 3,
			NoSuchVersion = 4
		}
		public enum WhenToExecute
		{
			Never = 0,
			AsSoonAsPossible = 1,
			AfterUploads = 2,
			AfterDownloads = 3,
		}
		public enum WorkflowDefaultFor
		{
			JobComplete = 0,
			JobNoActionRequired = 1,
			InspectionComplete = 2,
			CapitalWorkComplete = 3,
			JobReopen = 4,
			SurveillanceComplete = 5,
			CustomModuleComplete = 6
		}
		public enum WorkflowItemBehaviour
		{
			CompleteDenied = 1,
			NoActionRequiredDenied = 2
		}
		public enum WorkflowItemMovementComment
		{
			NoComment = 0,
			Required = 1,
			Optional = 2
		}
		/// <summary>
		/// Powers of two, so movement types can be combined. For example, User|PermissionControlled
		/// is 5.
		/// </summary>
		public enum WorkflowItemMovementType
		{
			User = 1,
			NonUser = 2,
			PermissionControlled = 4
		}
    }
}
