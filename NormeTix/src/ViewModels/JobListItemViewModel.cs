/*
 * Turns one job or capital-work row (a JobListItem) into a bindable list/map item. It derives the
 * title, subtitle, chainage, due or age text, quantity progress, status and priority colours,
 * distance and a map geometry. LoadFromJobListItem picks the item kind and branches into
 * SetForCapitalWork or SetForJob. The job branch keeps the raw dates and quantities in private
 * fields, so RefreshJobValues can rebuild the time-relative text later without the model.
 * ShowJobMenu builds an action sheet from permission checks and repository lookups, then sends the
 * chosen label to navigation helpers that can raise ClearMap before a screen and ShowMap after it.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Point = NetTopologySuite.Geometries.Point;

using static NormeTix.Data.DataServices.Permissions.PermissionsService;
using static NormeTix.Data.DataServices.Contracts.ContractService;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.CapitalWorkTasks;

namespace NormeTix.ViewModels
{
	/// <summary>
	/// Serves both as a map item and as container content. MapId and MapUniqueId alias ID and
	/// UniqueID, so map code and list code share one identity.
	/// </summary>
	public class JobListItemViewModel : MvxViewModel, IJobMapItemViewModel, IContainerContentViewModel
	{
		/// <summary>
		/// Raised by NavigateTo just before navigating when clearMap is true. ShowMap is raised
		/// after the navigation task completes, and is not raised if that navigation throws.
		/// </summary>
		public event EventHandler<EventArgs> ClearMap;
		public event EventHandler<EventArgs> ShowMap;
		public class OpenJobEventArgs : EventArgs
		{
			public OpenJobEventArgs()
			{ }
		}

		/// <summary>
		/// Convenience constructor: passes no context-menu action, turns on viewing inspections and
		/// jobs on the asset, and allows adding to a container.
		/// </summary>
		public JobListItemViewModel(JobListItem model, ILocationTrackingService locationService, bool showPriority, bool isTablet) : this(model, locationService, showPriority, null, true, true, true, isTablet) { }
		public bool TappableOnMap { get; set; } = true;
		public bool ShowMenuButton { get; set; } = true;
		/// <summary>
		/// Starts as true, but both constructors overwrite it with the showPriority argument.
		/// </summary>
		private bool _showPriority = true;
		ILocationTrackingService _locationService;
		/// <summary>
		/// When set, ShowJobMenu loads this inspection to decide whether to offer "Remove from
		/// Custom Module" for this item.
		/// </summary>
		private int? _containerInspectionID;
		/// <summary>
		/// Called with this item when "Remove from Custom Module" is chosen. If it is null, that
		/// choice does nothing.
		/// </summary>
		private Func<IContainerContentViewModel, Task> _removeItemFunction;
		/// <summary>
		/// Every argument is stored before LoadFromJobListItem runs, because loading calls
		/// SetLocation, which reads _locationService. The two asset-view flags are readonly, so
		/// only a constructor can set them.
		/// </summary>
		public JobListItemViewModel(JobListItem model, ILocationTrackingService locationService, bool showPriority, Func<JobListItemViewModel, Task> contextMenuAction, bool allowViewInspectionsOnAsset, bool allowViewJobsOnAsset, bool allowContainerAdd, bool isTablet, int? containerInspectionID = null, Func<IContainerContentViewModel, Task> removeItemFunction = null)
		{
			// The command captures contextMenuAction and calls it with this instance each time it
			// executes.
			JobMenuCommand = new MvxAsyncCommand(() => contextMenuAction(this));
			_locationService = locationService;
			_showPriority = showPriority;
			_allowViewInspectionsOnAsset = allowViewInspectionsOnAsset;
			_allowViewJobsOnAsset = allowViewJobsOnAsset;
			_containerInspectionID = containerInspectionID;
			_removeItemFunction = removeItemFunction;
			IsTablet = isTablet;
			LoadFromJobListItem(model, allowContainerAdd);
		}

		public MvxAsyncCommand JobMenuCommand { get; private set; }

		/// <summary>
		/// The item's position inside a container, copied from the row on each load.
		/// </summary>
		public int? ContainerSortOrder { get; private set; }

		/// <summary>
		/// Raw job values cached by LoadFromJobListItem. SetForJob reads only these fields, so
		/// RefreshJobValues can recompute due/age text and quantities later without the original
		/// row.
		/// </summary>
		private string _jobActivityCode = null;
		private long? _jobDueDate = null;
		private long? _jobApprovedDate = null;
		/// <summary>
		/// Not nullable. For unapproved provisional jobs, SetForJob measures "AGO" text from this
		/// value.
		/// </summary>
		private long _jobModifiedDate;
		private decimal? _estimatedQuantity = null;
		private decimal? _completedQuantity = null;
		private bool _timesheetHasQuantity = false;
		private string _interventionCode = null;
		private string _interventionName;
		private string _hazardCode = null;
		private DatabaseValue.ActivityType? _activityType;
		private bool? _futureWorks;
		private string _etsId = null;

		/// <summary>
		/// Can be called again on an existing instance to reload it. Properties that a branch does
		/// not assign (such as Chainage or LocationGeometry) then keep their earlier values.
		/// </summary>
		public void LoadFromJobListItem(JobListItem model, bool allowContainerAdd)
		{
			// Kind detection: a CapitalWorkID overrides a JobID because it is checked second. With
			// neither present, the item stays a Job with ID 0, which DisplayId shows as "0".
			var type = ListItemType.Job;
			ContainerSortOrder = model?.ContainerSortOrder;
			AllowContainerAdd = allowContainerAdd;
			int id = 0;
			if (model.JobID != null)
			{
				type = ListItemType.Job;
				id = (int)model.JobID;
			}
			if (model.CapitalWorkID != null)
			{
				type = ListItemType.CapitalWork;
				id = (int)model.CapitalWorkID;
			}

			ItemType = type;
			ID = id;
			UniqueID = model.UniqueID;
			AssetTypeID = model.AssetTypeID;
			ContractID = model.ContractID;
			RegionID = model.RegionID;
			ContractName = model.ContractName;
			RegionName = model.RegionName;
			AssignedUserID = model.AssignedUserID;
			// The numeric Completed column is cast straight to the enum. Later, SetForJob uses it
			// to tell NoActionRequired apart from Completed.
			Completed = (DatabaseValue.JobCompleteStatus)model.Completed;
			CreatedDate = TimeUtility.DateFromUnixTime(model.CreatedDate);
			// Date mirrors CreatedDate. Nothing else in this class assigns it.
			Date = CreatedDate;

			// The colour is parsed from hex only when present; otherwise CapitalWorkBackColour
			// keeps its current value.
			if (model.CapitalWorkBackColour != null)
				CapitalWorkBackColour = ColorConverters.FromHex(model.CapitalWorkBackColour);

			// Builds "code - name (section)". For example, code "A12", name "Bridge" and section
			// "North" give "A12 - Bridge (North)". With only the name it is "Bridge (North)". If
			// both name and code are blank after trimming, the result stays null even when a
			// section is set.
			string assetNameAndCode = null;
			string asset_name = model.AssetName?.Trim();
			string asset_code = model.AssetCode?.Trim();
			if (!string.IsNullOrEmpty(asset_name) || !string.IsNullOrEmpty(asset_code))
			{
				var assetSectionName = string.Empty;
				if (model.AssetSectionName != null)
					assetSectionName = $" ({model.AssetSectionName})";

				// The separator appears only when both parts are non-empty, so a lone code or a
				// lone name has no dangling dash.
				var assetNameSeparator = !string.IsNullOrEmpty(asset_name) && !string.IsNullOrEmpty(asset_code) ? " - " : string.Empty;
				assetNameAndCode = $"{asset_code}{assetNameSeparator}{asset_name}{assetSectionName}";
			}

			// Title prefers the row's own Name and falls back to the asset text. That fallback can
			// be null when the asset has neither name nor code.
			var title = string.Empty;
			if (!string.IsNullOrEmpty(model.Name))
				title = model.Name;
			else
				title = assetNameAndCode;

			Title = title;

			// Geometry priority: WKB first; then a chainage pair, which leaves the geometry
			// untouched; then a GPS point, built with longitude as X and latitude as Y. Any parse
			// exception is swallowed, and the previous geometry stays.
			try
			{
				if (model.LocationWkb != null)
				{
					var reader = new WKBReader();
					LocationGeometry = reader.Read(model.LocationWkb);
				}
				else if (model.ChainageFrom != null && model.ChainageTo != null)
				{
					// No asset geometry can be obtained.
				}
				else if (model.JobGpsLat != null && model.JobGpsLong != null && Math.Abs((double)model.JobGpsLat) > 0.000001 && Math.Abs((double)model.JobGpsLong) > 0.000001) // no dummy latitude/longitude
					LocationGeometry = new Point((double)model.JobGpsLong, (double)model.JobGpsLat);
			}
			catch (Exception)
			{
			}

			// A carriageway is shown only when the value is present, is not -1, and the contract
			// road has both a forward and a reverse side. Otherwise it is null, and
			// ShowCarriageway hides it.
			Carriageway = (model.Carriageway != null && model.Carriageway != -1 && model.ContractRoadHasForward == true && model.ContractRoadHasReverse == true) ? (DatabaseValue.Carriageway?)model.Carriageway : null;

			// Reference chainage for the subtitle. Carriageway 0 with a forward point uses
			// PointForward; any other case uses PointReverse when present, else 0. Carriageway 0
			// with no forward point therefore also falls through to PointReverse.
			var pointChainage = 0;

			if (model.Carriageway != null && model.Carriageway == 0 && model.PointForward != null)
				pointChainage = (int)model.PointForward;
			else if (model.PointReverse != null)
				pointChainage = (int)model.PointReverse;


			// Capital works show their asset as the subtitle and a chainage range. Jobs show the
			// distance past a reference point instead.
			if (type == ListItemType.CapitalWork)
			{
				// For capital works, the fallback text replaces a null asset description.
				Subtitle = assetNameAndCode ?? "No asset selected";

				// The three formats are "<term> 100 to 250", "<term> 100" and "<term> up to 250".
				// With neither end set, Chainage is not assigned at all.
				if (model.ChainageFrom != null && model.ChainageTo != null)
				{
					Chainage = $"{Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage)} {model.ChainageFrom} to {model.ChainageTo}";
				}
				else if (model.ChainageFrom != null)
				{
					Chainage = $"{Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage)} {model.ChainageFrom}";
				}
				else if (model.ChainageTo != null)
				{
					Chainage = $"{Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage)} up to {model.ChainageTo}";
				}

				// ActualStart acts as the start date, and InterventionName is passed as the
				// inspectionTypeName parameter. SetForCapitalWork then shows it through
				// ActivityCode.
				SetForCapitalWork(model.ActualStart, model.DueDate, model.CompletedDate, model.Quantity, model.InterventionName);
			}
			else
			{
				// Jobs show only the starting chainage. A null ChainageFrom gives an empty string,
				// and ShowChainage turns false.
				Chainage = model.ChainageFrom != null ? GetNumOfRoadsOrTdiString((int)model.ChainageFrom) : "";
				// A missing ChainageFrom with a PointName still produces a subtitle, using
				// chainage 0. For example, ChainageFrom 1500 with pointChainage 1200 shows "300"
				// plus the unit and point terms.
				Subtitle = model.ChainageFrom != null || model.PointName != null ? GetPointOrInspectionTypeString(model.ChainageFrom ?? 0, pointChainage, model.PointTypeCode, model.PointName) : "";

				// These fields must be filled before SetForJob below, which reads only them.
				_jobActivityCode = model.ActivityCode;
				_jobDueDate = model.DueDate;
				_jobApprovedDate = model.ApprovedDate;
				_jobCompletedDate = model.CompletedDate;
				_jobModifiedDate = model.ModifiedDate;
				_estimatedQuantity = model.Quantity;
				_completedQuantity = model.CompletedQuantity;
				_timesheetHasQuantity = model.TimesheetHasQuantity;
				UnitName = model.UnitName;
				Priority = (DatabaseValue.Priority)model.JobPriority;
				_interventionCode = model.InterventionCode;
				_interventionName = model.InterventionName;
				_hazardCode = model.HazardCode;
				// A null activity type matches no case in SetForJob's switch. The status then
				// stays unknown unless a completed date overrides it.
				_activityType = model.JobTypeActivityType == null ? (DatabaseValue.ActivityType?)null : (DatabaseValue.ActivityType)model.JobTypeActivityType;
				_futureWorks = model.FutureWorks;
				_etsId = model.JobEtsId;

				// For jobs, ActivityCode shows the full intervention code. For capital works,
				// SetForCapitalWork puts the intervention name there instead.
				ActivityCode = model.FullInterventionCode;
				ActivityCategoryCode = model.ActivityCategoryCode;
				ActivityCategoryName = model.ActivityCategoryName;
				Comment = model.Comment;
				CommentCompany = model.CommentCompany;
				CommentDate = model.CommentDate;

				// Runs after the fields above are set. It computes the due text, status, quantity
				// text, priority notifications and IsETS.
				SetForJob();
			}
			Assigned = model.AssignedUserName ?? "Unassigned";
			AssignedCompanyAbbreviation = model.AssignedCompanyAbbreviation ?? "";
			// Distance uses the row's GPS values, with 0 standing in when absent, not
			// LocationGeometry. A geometry that came only from WKB gets a distance only through
			// UpdateDistance.
			SetLocation(model.JobGpsLat ?? 0, model.JobGpsLong ?? 0);

			ThumbnailFileName = model.LatestPhotoFileName;
			ThumbnailURL = model.ThumbnailURL;
			// JobType is built only when the row has an activity type. Otherwise it keeps its
			// previous value.
			if (model.JobTypeActivityType != null)
				JobType = new JobType() { Colour = model.JobTypeColour, ActivityType = model.JobTypeActivityType.Value };

			ActivityMarkerText = model.ActivityMarkerText;
			ActivityMarkerBackColour = model.ActivityMarkerBackColour;
			ActivityMarkerForeColour = model.ActivityMarkerForeColour;
		}

		/// <summary>
		/// Raising ThumbnailFileName lets a bound image reload. The flag setter then also raises
		/// ThumbnailNotDownloading.
		/// </summary>
		public void SetThumbnailDownloading()
		{
			RaisePropertyChanged(() => ThumbnailFileName);
			ThumbnailDownloading = true;
		}

		/// <summary>
		/// Same notification as when the download starts, so the view picks up the downloaded file.
		/// </summary>
		public void SetThumbnailDownloaded()
		{
			RaisePropertyChanged(() => ThumbnailFileName);
			ThumbnailDownloading = false;
		}

		/// <summary>
		/// Capital-work status precedence: a completed date gives Completed, a start date gives In
		/// Progress, and otherwise Scheduled. A completion also replaces any due text with the
		/// completion date in the company date format.
		/// </summary>
		private void SetForCapitalWork(long? jobStartDate, long? jobDueDate, long? jobCompletedDate, decimal? quantity, string inspectionTypeName)
		{
			JobListItemStatus jobStatus = JobListItemStatus.LIST_ITEM_STATUS_UNKNOWN;
			if (jobDueDate == null)
				DueDate = "";
			else
			{
				// Visibility is turned on only when a due date exists. This method never turns it
				// back off.
				DueDateVisibility = true;
				// A positive difference means the due date lies ahead. A difference of exactly 0
				// counts as "TO GO". The text uses the absolute value with a single time unit from
				// TimeUtility.
				long dueDateDifference = jobDueDate.GetValueOrDefault() - TimeUtility.GetLocalTime();

				if (dueDateDifference < 0)
				{
					DueDateColour = Colour.ColourBad;
					DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} OVER";
				}
				else
				{
					DueDateColour = Colour.ColourGood;
					DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} TO GO";
				}
			}

			if (jobCompletedDate != null)
			{
				DueDateColour = Colour.ColourNotStarted;
				var completedDate = jobCompletedDate.AsUnixTime();
				// A completed value that AsUnixTime cannot convert gives an empty due text. The
				// status is still Completed.
				DueDate = completedDate == null ? "" : completedDate.Value.ToString(CompanySettings.DateFormat);
				jobStatus = JobListItemStatus.LIST_ITEM_STATUS_COMPLETED;
			}
			else if (jobStartDate != null)
				jobStatus = JobListItemStatus.LIST_ITEM_STATUS_INPROGRESS;
			else
				jobStatus = JobListItemStatus.LIST_ITEM_STATUS_SCHEDULED;

			JobStatus = jobStatus;
			ActivityCode = inspectionTypeName;
			InterventionName = "";
			// The area is formatted with no decimals and group separators. For example, 1250 gives
			// "Area 1,250m²" in an English culture. A null quantity gives "".
			Quantity = quantity != null ? $"Area {quantity:n0}m\u00B2" : "";
		}

		private ListItemType _itemType;
		public ListItemType ItemType
		{
			get => _itemType;
			set => SetProperty(ref _itemType, value);
		}

		private int _id;
		/// <summary>
		/// The setter also raises DisplayId, which derives from the same backing field.
		/// </summary>
		public int ID
		{
			get => _id;
			set
			{
				SetProperty(ref _id, value);

				RaisePropertyChanged(() => DisplayId);
			}
		}

		public string UniqueID { get; set; }

		public string MapUniqueId => UniqueID;

		/// <summary>
		/// Shares _id with ID. The setter writes the field directly, so it raises no change
		/// notification, and a null becomes 0.
		/// </summary>
		public int? MapId
		{
			get => _id;
			set => _id = value.GetValueOrDefault();
		}

		private int? _assetTypeID;
		public int? AssetTypeID
		{
			get => _assetTypeID;
			set => SetProperty(ref _assetTypeID, value);
		}

		private int? _contractID;
		public int? ContractID
		{
			get => _contractID;
			set => SetProperty(ref _contractID, value);
		}

		private int? _regionID;
		public int? RegionID
		{
			get => _regionID;
			set => SetProperty(ref _regionID, value);
		}

		private string _contractName;
		public string ContractName
		{
			get => _contractName;
			set => SetProperty(ref _contractName, value);
		}

		private string _regionName;
		public string RegionName
		{
			get => _regionName;
			set => SetProperty(ref _regionName, value);
		}

		private DatabaseValue.JobCompleteStatus _completed;
		public DatabaseValue.JobCompleteStatus Completed
		{
			get => _completed;
			set => SetProperty(ref _completed, value);
		}

		/// <summary>
		/// Negative IDs show "ID not set". Zero and positive IDs show the number.
		/// </summary>
		public string DisplayId => _id >= 0 ? _id.ToString() : "ID not set";

		private JobType _jobType;
		public JobType JobType
		{
			get => _jobType;
			set => SetProperty(ref _jobType, value);
		}

		private string _activityCode;
		public string ActivityCode
		{
			get => _activityCode;
			set => SetProperty(ref _activityCode, value);
		}

		private string _intervention;
		public string InterventionName
		{
			get => _intervention;
			set => SetProperty(ref _intervention, value);
		}

		private string _title;
		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		private string _subtitle;
		public string Subtitle
		{
			get => _subtitle;
			set => SetProperty(ref _subtitle, value);
		}

		private string _chainage;
		public string Chainage
		{
			get => _chainage;
			// ShowChainage is raised with each assignment, so whitespace-only chainage hides the
			// label.
			set
			{
				SetProperty(ref _chainage, value);

				RaisePropertyChanged(() => ShowChainage);
			}
		}

		public bool ShowChainage => !string.IsNullOrWhiteSpace(Chainage);

		private DatabaseValue.Carriageway? _carriageway;
		public DatabaseValue.Carriageway? Carriageway
		{
			get => _carriageway;
			set => SetProperty(ref _carriageway, value);
		}

		public bool ShowCarriageway => Carriageway.HasValue;

		private Geometry _locationGeometry;
		public Geometry LocationGeometry
		{
			get => _locationGeometry;
			set => SetProperty(ref _locationGeometry, value);
		}

		public List<MapLocation> Locations { get; set; }

		private string _distance;
		public string Distance
		{
			get => _distance;
			set => SetProperty(ref _distance, value);
		}

		private string _quantity;
		public string Quantity
		{
			get => _quantity;
			set => SetProperty(ref _quantity, value);
		}

		private decimal? _quantityProgress;
		public decimal? QuantityProgress
		{
			get => _quantityProgress;
			// The value is a fraction (0.4 means 40%). The setter re-raises
			// QuantityProgressPercentage, which scales it.
			set
			{
				SetProperty(ref _quantityProgress, value);

				RaisePropertyChanged(() => QuantityProgressPercentage);
			}
		}

		private string _unitName;
		public string UnitName
		{
			get => _unitName;
			set => SetProperty(ref _unitName, value);
		}

		private int? _assignedUserID;
		public int? AssignedUserID
		{
			get => _assignedUserID;
			set => SetProperty(ref _assignedUserID, value);
		}

		private string _assigned;
		public string Assigned
		{
			get => _assigned;
			set => SetProperty(ref _assigned, value);
		}

		private string _assignedCompanyAbbreviation;
		public string AssignedCompanyAbbreviation
		{
			get => _assignedCompanyAbbreviation;
			set => SetProperty(ref _assignedCompanyAbbreviation, value);
		}

		private DateTime? _createdDate;
		public DateTime? CreatedDate
		{
			get => _createdDate;
			set => SetProperty(ref _createdDate, value);
		}

		private string _dueDate;
		public string DueDate
		{
			get => _dueDate;
			set => SetProperty(ref _dueDate, value);
		}

		private long? _jobCompletedDate;
		public long? JobCompletedDate
		{
			get => _jobCompletedDate;
			set => SetProperty(ref _jobCompletedDate, value);
		}

		private string _thumbnailFileName;
		public string ThumbnailFileName
		{
			get => _thumbnailFileName;
			set => SetProperty(ref _thumbnailFileName, value);
		}

		private string _thumbnailURL;
		public string ThumbnailURL
		{
			get => _thumbnailURL;
			set => SetProperty(ref _thumbnailURL, value);
		}

		private string _photoURL;
		public string PhotoURL
		{
			get => _photoURL;
			set => SetProperty(ref _photoURL, value);
		}

		private JobListItemStatus _jobStatus;
		public JobListItemStatus JobStatus
		{
			get => _jobStatus;
			// Name and colour are computed from _jobStatus through JobListStatusUtility, so both
			// are re-raised on every assignment.
			set
			{
				SetProperty(ref _jobStatus, value);

				RaisePropertyChanged(() => JobStatusName);
				RaisePropertyChanged(() => JobStatusColour);
			}
		}

		public string JobStatusName => JobListStatusUtility.GetStatusName(_jobStatus);

		public Color JobStatusColour => JobListStatusUtility.GetStatusColour(_jobStatus);

		public bool ShowPriority
		{
			get => _showPriority;
			set => SetProperty(ref _showPriority, value);
		}

		private DatabaseValue.Priority _priority;
		public DatabaseValue.Priority Priority
		{
			get => _priority;
			// The two dependent notifications are raised unconditionally. So even assigning the
			// current value (as SetForJob does) refreshes PriorityName and PriorityColour
			// bindings.
			set
			{
				SetProperty(ref _priority, value);

				RaisePropertyChanged(() => PriorityName);
				RaisePropertyChanged(() => PriorityColour);
			}
		}

		public string PriorityName => DatabaseValue.PriorityName(_priority);

		/// <summary>
		/// Maps the four known priorities to their palette colours. Any other enum value falls back
		/// to black.
		/// </summary>
		public Color PriorityColour
		{
			get
			{
				switch (_priority)
				{
					case DatabaseValue.Priority.Low:
						return Colour.PriorityLow;
					case DatabaseValue.Priority.Medium:
						return Colour.PriorityMedium;
					case DatabaseValue.Priority.High:
						return Colour.PriorityHigh;
					case DatabaseValue.Priority.Urgent:
						return Colour.PriorityUrgent;
					default:
						return Colour.Black;
				}
			}
		}

		private bool _dueDateVisibility;
		public bool DueDateVisibility
		{
			get => _dueDateVisibility;
			set => SetProperty(ref _dueDateVisibility, value);
		}

		private Color _dueDateColour;
		public Color DueDateColour
		{
			get => _dueDateColour;
			set => SetProperty(ref _dueDateColour, value);
		}

		private bool _distanceVisibility;
		public bool DistanceVisibility
		{
			get => _distanceVisibility;
			set => SetProperty(ref _distanceVisibility, value);
		}

		/// <summary>
		/// The terminology service is resolved and queried on every read, so this always reflects
		/// the current terminology.
		/// </summary>
		public string ETSTitle => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ETS);

		private bool _isETS;
		public bool IsETS
		{
			get => _isETS;
			set => SetProperty(ref _isETS, value);
		}

		private string _activityMarkerText;
		public string ActivityMarkerText
		{
			get => _activityMarkerText;
			set => SetProperty(ref _activityMarkerText, value);
		}

		private string _activityMarkerForeColour;
		public string ActivityMarkerForeColour
		{
			get => _activityMarkerForeColour;
			set => SetProperty(ref _activityMarkerForeColour, value);
		}

		private string _activityMarkerBackColour;
		public string ActivityMarkerBackColour
		{
			get => _activityMarkerBackColour;
			set => SetProperty(ref _activityMarkerBackColour, value);
		}

		private bool _useFadedMapMarker;
		/// <summary>
		/// Exposed as UseDisabledMapMarker, backed by _useFadedMapMarker.
		/// </summary>
		public bool UseDisabledMapMarker
		{
			get => _useFadedMapMarker;
			set => SetProperty(ref _useFadedMapMarker, value);
		}

		private bool _selected;
		public bool Selected
		{
			get => _selected;
			set => SetProperty(ref _selected, value);
		}

		public bool Draggable { get; set; }

		public bool ShowMarkerOnMap { get; set; }

		public bool Hidden { get; set; }

		public bool AllowContainerAdd { get; set; }

		public MapMarkerType MarkerType { get; set; }

		/// <summary>
		/// Uses the "Job" prefix for capital works too, since it does not look at ItemType.
		/// </summary>
		public override string ToString()
		{
			return $"Job - {ID} - {Title}";
		}

		private DateTime? _date;
		public DateTime? Date
		{
			get => _date;
			set => SetProperty(ref _date, value);
		}

		private float _zIndex;
		public float ZIndex
		{
			get => _zIndex;
			set => SetProperty(ref _zIndex, value);
		}

		private Color? _capitalWorkBackColour;
		public Color? CapitalWorkBackColour
		{
			get => _capitalWorkBackColour;
			set => SetProperty(ref _capitalWorkBackColour, value);
		}

		private bool _thumbnailDownloading;
		public bool ThumbnailDownloading
		{
			get => _thumbnailDownloading;
			set
			{
				SetProperty(ref _thumbnailDownloading, value);

				RaisePropertyChanged(() => ThumbnailNotDownloading);
			}
		}

		private bool _isTablet;
		public bool IsTablet
		{
			get => _isTablet;
			// ShowActivityCategory and ShowComment are both gated on _isTablet, so they must be
			// re-raised when this changes.
			set
			{
				SetProperty(ref _isTablet, value);

				RaisePropertyChanged(() => ShowActivityCategory);
				RaisePropertyChanged(() => ShowComment);
			}
		}

		private string _activityCategoryCode;
		public string ActivityCategoryCode
		{
			get => _activityCategoryCode;
			// The description and its visibility both depend on the code, so both are re-raised
			// here and in the name setter below.
			set
			{
				SetProperty(ref _activityCategoryCode, value);

				RaisePropertyChanged(() => ShowActivityCategory);
				RaisePropertyChanged(() => ActivityCategoryDescription);
			}
		}

		private string _activityCategoryName;
		public string ActivityCategoryName
		{
			get => _activityCategoryName;
			set
			{
				SetProperty(ref _activityCategoryName, value);

				RaisePropertyChanged(() => ShowActivityCategory);
				RaisePropertyChanged(() => ActivityCategoryDescription);
			}
		}

		private string _comment;
		public string Comment
		{
			get => _comment;
			set
			{
				// Comment, CommentDate and CommentCompany all feed FullComment, so each setter
				// re-raises it and ShowComment.
				SetProperty(ref _comment, value);

				RaisePropertyChanged(() => ShowComment);
				RaisePropertyChanged(() => FullComment);
			}
		}

		private long? _commentDate;
		public long? CommentDate
		{
			get => _commentDate;
			set
			{
				SetProperty(ref _commentDate, value);

				RaisePropertyChanged(() => ShowComment);
				RaisePropertyChanged(() => FullComment);
			}
		}

		private string _commentCompany;
		public string CommentCompany
		{
			get => _commentCompany;
			set
			{
				SetProperty(ref _commentCompany, value);

				RaisePropertyChanged(() => ShowComment);
				RaisePropertyChanged(() => FullComment);
			}
		}

		/// <summary>
		/// Produces "dd MMM yy - company - comment" only when a company is present. A comment
		/// without a company shows nothing, and ShowComment becomes false.
		/// </summary>
		public string FullComment
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(_commentCompany))
				{
					return
						$"{TimeUtility.DateFromUnixTime(_commentDate):dd MMM yy} - " +
						$"{_commentCompany} - " +
						$"{_comment}";
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Requires a non-blank code. A null name still gives "CODE - ", with an empty tail.
		/// </summary>
		public string ActivityCategoryDescription
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(ActivityCategoryCode))
					return ActivityCategoryCode + " - " + ActivityCategoryName;
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Shown only on tablets and only when there is a category description.
		/// </summary>
		public bool ShowActivityCategory => !string.IsNullOrWhiteSpace(ActivityCategoryDescription) && _isTablet;

		public bool ShowComment => !string.IsNullOrWhiteSpace(FullComment) && _isTablet;

		public bool ThumbnailNotDownloading => !ThumbnailDownloading;

		public Func<Task> TapActionAsync { get; set; }

		/// <summary>
		/// Recomputes distance from the geometry's coordinate (Y as latitude, X as longitude). Call
		/// it after the device location changes. If the geometry or its coordinate is null,
		/// Distance keeps its old value.
		/// </summary>
		public void UpdateDistance()
		{
			var lat = LocationGeometry?.Coordinate?.Y;
			var log = LocationGeometry?.Coordinate?.X;
			if (lat != null && log != null)
				SetLocation((double)lat, (double)log);
		}

		/// <summary>
		/// Hides the distance when both coordinates lie within 0.000001 of zero, or when no current
		/// location is known. One non-zero coordinate is enough, so (-37.8, 0) still shows a
		/// distance.
		/// </summary>
		private void SetLocation(double gpsLat, double gpsLong)
		{
			var currentLocation = _locationService.CurrentLocation;
			if (Math.Abs(gpsLat) > 0.000001 || Math.Abs(gpsLong) > 0.000001)
				if (currentLocation != null)
				{
					Distance = currentLocation.DistanceToAbbreviated(gpsLat, gpsLong);
					DistanceVisibility = true;
					return;
				}
			Distance = "";
			DistanceVisibility = false;
		}

		/// <summary>
		/// Only jobs have their cached fields filled. Capital works keep the text computed at load
		/// time.
		/// </summary>
		public void RefreshJobValues()
		{
			if (ItemType == ListItemType.Job)
				SetForJob();
		}

		/// <summary>
		/// Branches on the cached activity type to choose due or age text and a status. A
		/// completion date then overrides both. Last come the quantity text and the priority and
		/// ETS refresh. Because it reads only cached fields and the current clock, repeated calls
		/// update "OVER"/"TO GO" text as time passes.
		/// </summary>
		private void SetForJob()
		{
			JobListItemStatus jobStatus = JobListItemStatus.LIST_ITEM_STATUS_UNKNOWN;
			// Routine, programmed and hazard jobs count down to a due date, with Open status.
			// Provisional jobs show their age, then a due date if any. Pre-approved jobs show only
			// a due date. Any other type leaves DueDate untouched and the status unknown.
			switch (_activityType)
			{
				case DatabaseValue.ActivityType.Routine:
				case DatabaseValue.ActivityType.Programmed:
				case DatabaseValue.ActivityType.Hazard:
					{
						// Without a due date the text is cleared, but DueDateColour keeps its
						// previous value.
						if (_jobDueDate == null)
							DueDate = "";
						else
						{
							long dueDateDifference = _jobDueDate.GetValueOrDefault() - TimeUtility.GetLocalTime();

							if (dueDateDifference < 0)
							{
								DueDateColour = Colour.ColourBad;
								DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} OVER";
							}
							else
							{
								DueDateColour = Colour.ColourGood;
								DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} TO GO";
							}
						}
						jobStatus = JobListItemStatus.LIST_ITEM_STATUS_OPEN;
						break;
					}
				case DatabaseValue.ActivityType.Provisional:
					{
						string timeAgo = null;
						// Unapproved provisional jobs are aged from their modified time. Approved
						// ones are aged from their approval time, each with its own colour.
						if (_jobApprovedDate == null)
						{
							DueDateColour = Colour.ColourPurple;
							// A non-positive age leaves timeAgo null, so DueDate becomes null
							// unless a due date below replaces it.
							long provisionalDifference = TimeUtility.UnixTime - _jobModifiedDate;
							if (provisionalDifference > 0)
								timeAgo = $"{TimeUtility.GetTimeSpanStringSingleUnit(provisionalDifference)} AGO";
							// Only an explicit true marks future works. False and null both mean
							// Submitted.
							if (_futureWorks == true)
								jobStatus = JobListItemStatus.LIST_ITEM_STATUS_FUTURE;
							else
								jobStatus = JobListItemStatus.LIST_ITEM_STATUS_SUBMITTED;
						}
						else
						{
							DueDateColour = Colour.ColourNotStarted;
							long approvedDifference = TimeUtility.GetLocalTime() - (long)_jobApprovedDate;
							if (approvedDifference > 0)
								timeAgo = $"{TimeUtility.GetTimeSpanStringSingleUnit(approvedDifference)} AGO";
							jobStatus = JobListItemStatus.LIST_ITEM_STATUS_APPROVED;
						}
						DueDate = timeAgo;

						// A due date overrides the age text and colour, but the status chosen
						// above stays.
						if (_jobDueDate != null)
						{
							long dueDateDifference = _jobDueDate.GetValueOrDefault() - TimeUtility.GetLocalTime();

							if (dueDateDifference < 0)
							{
								DueDateColour = Colour.ColourBad;
								DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} OVER";
							}
							else
							{
								DueDateColour = Colour.ColourGood;
								DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} TO GO";
							}
						}
						break;
					}
				case DatabaseValue.ActivityType.PreApproved:
					{
						// The text is cleared first, so a pre-approved job without a due date
						// shows nothing.
						DueDate = "";
						jobStatus = JobListItemStatus.LIST_ITEM_STATUS_PREAPPROVED;
						if (_jobDueDate != null)
						{
							long dueDateDifference = _jobDueDate.GetValueOrDefault() - TimeUtility.GetLocalTime();

							if (dueDateDifference < 0)
							{
								DueDateColour = Colour.ColourBad;
								DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} OVER";
							}
							else
							{
								DueDateColour = Colour.ColourGood;
								DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(dueDateDifference))} TO GO";
							}
						}
						break;
					}
			}

			// Completion overrides every branch above. It shows the time since completion, and the
			// status is split by the Completed column into No Action Required or Completed.
			if (_jobCompletedDate != null)
			{
				DueDateColour = Colour.ColourNotStarted;
				long timeSince = TimeUtility.GetLocalTime() - (long)_jobCompletedDate;
				DueDate = $"{TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(timeSince))} AGO";
				if (Completed == DatabaseValue.JobCompleteStatus.NoActionRequired)
					jobStatus = JobListItemStatus.LIST_ITEM_STATUS_NOACTIONREQUIRED;
				else
					jobStatus = JobListItemStatus.LIST_ITEM_STATUS_COMPLETED;
			}
			// Set on every call, even when DueDate ends up empty or null.
			DueDateVisibility = true;

			InterventionName = _interventionName ?? "";


			// A null completed quantity is stored back as 0. EditTimesheet later relies on this
			// when it computes the remaining quantity.
			_completedQuantity ??= 0;
			// Example: with a timesheet quantity, estimated 10, completed 4 and unit "m", this
			// gives progress 0.4 and "4 of 10 m completed". Without a timesheet quantity it shows
			// just "10 m". An estimate of 0 or null drops the progress bar.
			if (_timesheetHasQuantity)
			{
				if (_estimatedQuantity != null && _estimatedQuantity > 0)
				{
					QuantityProgress = _completedQuantity / _estimatedQuantity;
					Quantity = $"{_completedQuantity} of {_estimatedQuantity} {_unitName} completed";
				}
				else
				{
					QuantityProgress = null;
					Quantity = $"{_completedQuantity} {_unitName} completed";
				}
			}
			else
			{
				if (_estimatedQuantity != null && _estimatedQuantity > 0)
				{
					QuantityProgress = null;
					Quantity = $"{_estimatedQuantity} {_unitName}";
				}
				else
				{
					QuantityProgress = null;
					Quantity = "";
				}
			}

			// Assigning the current value re-raises PriorityName and PriorityColour through the
			// setter.
			Priority = _priority;
			// Assigned last, so bindings see the status only after the due text and colour are
			// settled.
			JobStatus = jobStatus;

			// Any non-null ETS id marks the item, including an empty string.
			IsETS = _etsId != null;
		}

		/// <summary>
		/// Scales the fraction by 100, and the cast to int truncates toward zero. For example,
		/// 0.666 gives 66 and 1.25 gives 125. There is no cap at 100.
		/// </summary>
		public int? QuantityProgressPercentage
		{
			get
			{
				int multiplier = 100;
				if (_quantityProgress != null)
				{
					decimal? progressPercentage = _quantityProgress * multiplier;
					return (int)progressPercentage.Value;
				}
				return null;
			}
		}

		#region CardViewModel

		/// <summary>
		/// The distance past the reference point is jobChainageFrom minus pointChainage, formatted
		/// with group separators. For example, 13545 - 1200 gives "12,345", and a negative result
		/// keeps its minus sign. Kilometre-marker point types add "KM Marker" before the point
		/// name.
		/// </summary>
		private static string GetPointOrInspectionTypeString(int jobChainageFrom, int pointChainage, string pointTypeCode, string pointName)
		{
			var chainageFromString = (jobChainageFrom - pointChainage).ToString("###,###,##0");
			var distancePastUnit = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.DistancePastUnit);
			chainageFromString += distancePastUnit;

			var distancePastShort = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.DistancePastShort);

			if (pointTypeCode != null && pointTypeCode.Equals(DatabaseValue.PointTypeKm))
				return $"{chainageFromString} {distancePastShort} KM Marker {pointName}";

			return $"{chainageFromString} {distancePastShort} {pointName}";
		}

		/// <summary>
		/// Prefixes the starting chainage with the terminology-service label.
		/// </summary>
		private static string GetNumOfRoadsOrTdiString(int jobChainageFrom)
		{
			return $"{Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage)} {jobChainageFrom}";
		}

		#endregion

		/// <summary>
		/// The menu labels double as the switch cases in ShowJobMenu. Editing a label changes both
		/// what the user sees and what gets matched.
		/// </summary>
		const string ActionSheetCancel = "Cancel";
		const string ActionSheetCreateJob = "Create Another Job";
		const string ActionSheetCreateAndLinkJob = "Create and Link Another Job";
		const string JobActionQuickView = "Preview";
		const string JobActionFullView = "Open";
		const string JobActionViewCapitalWork = "View Capital Work";
		const string JobActionFlagging = "Flags";
		const string JobActionReopen = "Reopen";
		const string AddToCustomModule = "Add to Custom Module";
		const string RemoveFromCustomModule = "Remove from Custom Module";
		const string JobActionShowLinkedJobs = "Show Linked Jobs";
		const string JobActionAddShowLinkedJobs = "Add/Show Linked Jobs";
		const string JobActionAddLinkedJob = "Add Linked Job";
		const string PlannedResource = "Planned Resource";
		const string ViewAllJobsOnAsset = "View All Jobs on this Asset";
		const string ViewAllInspectionsOnAsset = "View All Inspections on this Asset";
		const string SendJobPDFToEmail = "Send this Job to...";
		const string GetDirections = "Get Directions";

		/// <summary>
		/// Holds the token of the most recent ShowJobMenu call. The lock guards swapping it, so a
		/// newer call can cancel an older one that is still awaiting.
		/// </summary>
		TaskCancel _cancelShowJobMenu;
		readonly object _cancelShowJobMenuLocker = new object();
		/// <summary>
		/// Jobs resolve the company through their asset type. Capital works go from the
		/// capital-work record to its type. The result is null when a record is missing or the item
		/// is of another kind.
		/// </summary>
		private async Task<int?> GetOwningCompany()
		{
			if (ItemType == ListItemType.Job)
				return (await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>().FindAsync(AssetTypeID))?.CompanyID;
			else if (ItemType == ListItemType.CapitalWork)
			{
				var capitalWorkRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkType>>();
				// Despite its name, this variable holds the capital-work record. Its
				// CapitalWorkTypeID then selects the type that carries the company.
				var capitalWorkType = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWork>>().FindAsync(ID);
				if (capitalWorkType == null)
					return null;
				var capitalWorkTypeId = capitalWorkType.CapitalWorkTypeID;

				return (await capitalWorkRepository.FindAsync(capitalWorkTypeId))?.CompanyID;
			}
			return null;
		}

		/// <summary>
		/// Records the action for crash reports, then opens the editor that matches the item kind,
		/// clearing the map meanwhile. The caller's handler receives both the screen's result and
		/// the arguments used.
		/// </summary>
		public async Task OpenJob(Func<EditJobTabViewModelResult, EditJobTabViewModelArguments, Task> handleAddEditJobResult, Func<CapitalWorkViewResult, CapitalWorkViewArguments, Task> handleEditCapitalWorkResult)
		{
			Mvx.IoCProvider.Resolve<ICrashReportingService>().RecordAction($"{nameof(JobViewModel)} - {nameof(OpenJob)} - {ItemType}, {ID}, {UniqueID}", nameof(JobViewModel));

			if (ItemType == ListItemType.Job)
			{
				var arguments = new EditJobTabViewModelArguments()
				{
					JobID = ID,
					JobUniqueID = UniqueID,
					ContractID = ContractID,
				};
				var result = await NavigateTo<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments, clearMap: true);
				await handleAddEditJobResult(result, arguments);
			}
			else if (ItemType == ListItemType.CapitalWork)
			{
				var arguments = new CapitalWorkViewArguments()
				{
					CapitalWorkID = ID,
				};
				var result = await NavigateTo<CapitalWorkTabViewModel, CapitalWorkViewArguments, CapitalWorkViewResult>(arguments, clearMap: true);
				await handleEditCapitalWorkResult(result, arguments);
			}
		}

		/// <summary>
		/// Groups the allowed asset types by name so the sheet shows each name once. One group
		/// skips the prompt. Otherwise the user picks a name, and the new job is created under this
		/// job as parent.
		/// </summary>
		async Task AddLinkedJob(
			Func<EditJobTabViewModelResult, EditJobTabViewModelArguments, Task> handleAddEditJobResult,
			Func<AssetTypeGroupedByName, int?, string, Task<EditJobTabViewModelResult>> addNewJobForAssetType
		)
		{
			var assetTypeService = Mvx.IoCProvider.Resolve<IAssetTypeService>();
			var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
			var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();

			var parentJobUniqueID = this.UniqueID;
			var parentJobID = this.ID;

			var allowedAssetTypes =
				(await assetTypeService.AssetTypesForCreatingJobs(ContractID));

			var assetTypesWithSameName = allowedAssetTypes.GroupBy(assetType => assetType.Name);
			var assetTypes = new List<AssetTypeGroupedByName>();
			foreach (var assetTypeWithNameGroup in assetTypesWithSameName)
			{
				AssetTypeGroupedByName newTypeGroupedByName = new AssetTypeGroupedByName();
				var assetTypeList = assetTypeWithNameGroup.ToList();

				newTypeGroupedByName.AssetTypeName = assetTypeList[0].Name;
				newTypeGroupedByName.AssetTypePrefix = assetTypeList[0].Prefix;
				newTypeGroupedByName.AssetBackgroundColour = assetTypeList[0].BackgroundColour;
				newTypeGroupedByName.AssetForegroundColour = assetTypeList[0].ForegroundColour;
				newTypeGroupedByName.AssetTypes = assetTypeList;

				assetTypes.Add(newTypeGroupedByName);
			}

			// With exactly one group there is nothing to choose, so the job is created directly.
			// With zero groups, the else branch shows an empty sheet.
			if (assetTypes.Count == 1)
			{
				var result = await addNewJobForAssetType.Invoke(assetTypes[0], parentJobID, parentJobUniqueID);
				// The handler's arguments carry only the parent's JobID, not the new job's.
				await handleAddEditJobResult(result, new EditJobTabViewModelArguments() { JobID = parentJobID });
			}
			else
			{
				var assetTypeNames = assetTypes.ConvertAll(at => at.AssetTypeName);

				var selectedType = await userDialogService.ActionSheetAsync("Select Asset Type", ActionSheetCancel, null, null, assetTypeNames.ToArray());
				if (selectedType != ActionSheetCancel)
				{
					// Names are unique after grouping, so IndexOf maps the chosen label back to
					// exactly one group.
					var selectedTypeIndex = assetTypeNames.IndexOf(selectedType);
					var selectedTypeDetails = assetTypes[selectedTypeIndex];

					var result = await addNewJobForAssetType.Invoke(selectedTypeDetails, parentJobID, parentJobUniqueID);
					await handleAddEditJobResult(result, new EditJobTabViewModelArguments() { JobID = parentJobID });
				}
			}
		}

		readonly bool _allowViewInspectionsOnAsset;
		readonly bool _allowViewJobsOnAsset;

		/// <summary>
		/// Looks up this item's asset in its own repository record, then opens a job list filtered
		/// to that asset. Adding, filtering and further asset drill-down are turned off, and the
		/// map is not cleared. Nothing happens when the record has no asset.
		/// </summary>
		async Task ViewJobsOnAsset()
		{
			var dbSettingsService = Mvx.IoCProvider.Resolve<IDbSettingService>();
			var jobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
			var capitalWorkRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWork>>();

			int? assetID = null;
			if (ItemType == ListItemType.CapitalWork)
			{
				assetID = (await capitalWorkRepository.FindAsync(ID)).AssetID;
			}
			else
			{
				assetID = (await jobRepository.FindAsync(ID)).AssetID;
			}
			if (assetID != null)
			{
				// The two sync flags come from device settings and default to true when unset.
				var jobViewArguments =
					new JobViewModelArguments
					{
						AllowAdd = false,
						NavigateBackButton = true,
						Filter = new JobAndCapitalWorkFilter
						{
							AssetId = assetID,
							NotContractIds = await dbSettingsService.GetIDList("Preferred Contracts", "0"),
							ShowAllJobTypes = true,
						},
						AllowFilter = false,
						AllowViewInspectionsOnAsset = false,
						AllowViewJobsOnAsset = false,
						SyncWhenBrowsingLists = await dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true),
						SyncWhenDataUpdated = await dbSettingsService.GetBooleanValue("Sync When Data Updated", true),
					};
				await NavigateTo<JobActivityViewModel, JobViewModelArguments>(jobViewArguments, clearMap: false);
			}

		}

		/// <summary>
		/// Mirrors ViewJobsOnAsset, but opens an inspection list across all asset types for the
		/// same asset.
		/// </summary>
		async Task ViewInspectionsOnAsset()
		{
			var dbSettingsService = Mvx.IoCProvider.Resolve<IDbSettingService>();
			var jobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
			var capitalWorkRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWork>>();

			int? assetID = null;
			if (ItemType == ListItemType.CapitalWork)
			{
				assetID = (await capitalWorkRepository.FindAsync(ID)).AssetID;
			}
			else
			{
				assetID = (await jobRepository.FindAsync(ID)).AssetID;
			}
			if (assetID != null)
			{
				var inspectionViewArguments =
					new InspectionViewModelArguments
					{
						AllowAdd = false,
						ShowBackButton = true,
						Filter = new InspectionFilter
						{
							AssetID = assetID,
							NotContractIds = await dbSettingsService.GetIDList("Preferred Contracts", "0"),
							AllAssetTypes = true,
						},
						AllowFilter = false,
						AllowViewInspectionsOnAsset = false,
						AllowViewJobsOnAsset = false,
						SyncWhenBrowsingLists = await dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true),
						SyncWhenDataUpdated = await dbSettingsService.GetBooleanValue("Sync When Data Updated", true),
					};
				await NavigateTo<InspectionActivityViewModel, InspectionViewModelArguments>(inspectionViewArguments, clearMap: false);
			}

		}

		/// <summary>
		/// Builds the action list from permissions, links, counts and geometry, shows it, and
		/// dispatches the chosen label. After each slow await the method checks its token and gives
		/// up if a newer call has replaced it, so rapid taps show only the latest menu.
		/// </summary>
		public async Task ShowJobMenu(bool similarJobs, bool addNewJobEnabled, bool allowReopenCompletedJob, bool syncWhenDataUpdated, Func<EditJobTabViewModelResult, EditJobTabViewModelArguments, Task> handleAddEditJobResult, Func<CapitalWorkViewResult, CapitalWorkViewArguments, Task> handleEditCapitalWorkResult, Func<AssetTypeGroupedByName, int?, string, Task<EditJobTabViewModelResult>> addNewJobForAssetType, Action beforeOpenJob = null)
		{
			// Each call cancels the previous caller's token and registers its own before doing any
			// work.
			var cancelShowJobMenu = new TaskCancel();
			lock (_cancelShowJobMenuLocker)
			{
				_cancelShowJobMenu?.Cancel();
				_cancelShowJobMenu = cancelShowJobMenu;
			}

			if (cancelShowJobMenu.Cancelled)
				return;


			var crashReportingService = Mvx.IoCProvider.Resolve<ICrashReportingService>();
			var inspectionTypeService = Mvx.IoCProvider.Resolve<IInspectionTypeService>();
			var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
			var jobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
			var inspectionService = Mvx.IoCProvider.Resolve<IInspectionService>();
			var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
			var mapService = Mvx.IoCProvider.Resolve<IMapService>();
			var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
			var uploadSyncService = Mvx.IoCProvider.Resolve<IUploadSyncService>();
			var logService = Mvx.IoCProvider.Resolve<ILogService>();
			var dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();

			crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(ShowJobMenu)} - {ItemType}, {ID}, {UniqueID}", nameof(JobViewModel));
			
			var jobMenuItems = new List<string>();

			string inspectionJobOption = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.InspectJob);
			var viewInspectionsOption = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ViewJobInspections);;

			// Timesheet types are looked up for the user's company plus the owning company when
			// known. The list may hold the same id twice when they match.
			List<int> timesheetCompanyIds = new List<int>() { App.CompanyID };
			int? ownerCompanyId = await GetOwningCompany();
			if (ownerCompanyId != null)
			{
				timesheetCompanyIds.Add(ownerCompanyId.Value);
			}

			if (cancelShowJobMenu.Cancelled)
				return;

			// A missing contract is queried as contract id 0.
			List<InspectionTypeAndContract> inspectionTypes = await inspectionTypeService.GetSurveillanceInspectionTypesWithContract(ContractID == null ? new List<int>() { 0 } : new List<int>() { ContractID.Value });
			bool createSurveillanceAllowed = false, viewSurveillanceAllowed = false;

			// The permission checks stop early once both create and view rights are found. Rights
			// are ORed across the inspection types. The owning company is used when known, else
			// the user's company.
			if (!inspectionTypes.IsNullOrEmpty())
			{
				var inspectionTypesById = inspectionTypes.GroupBy(it => it._id);

				foreach (var inspectionTypeLines in inspectionTypesById)
				{
					var firstInspectionType = inspectionTypeLines.FirstOrDefault();

					createSurveillanceAllowed |= await permissionsService.IsCompanyAndUserAllowed(ownerCompanyId ?? App.CompanyID, ContractID, null, "Device - Create", true, false, "InspectionType", firstInspectionType._id);
					viewSurveillanceAllowed |= await permissionsService.IsCompanyAndUserAllowed(ownerCompanyId ?? App.CompanyID, ContractID, null, "Device - View", true, false, "InspectionType", firstInspectionType._id);

					if (createSurveillanceAllowed && viewSurveillanceAllowed)
						break;
				}
			}
			if (cancelShowJobMenu.Cancelled)
				return;

			var timesheetTerminology = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Timesheet);
			
			string addPlannedResourceItemName = $"Add {PlannedResource}";
			
			// The similar-jobs mode offers only Preview, plus Get Directions when the geometry
			// allows it.
			if (similarJobs)
			{
				jobMenuItems.Add(JobActionQuickView);
			}
			else
			{
				if (ContractID != null)
				{
					// Keeps only the module inspection types the user may add items to. The option
					// appears only if one remains and this item allows container adds.
					var containerTypes = await inspectionTypeService.GetModuleInspectionTypes(new List<int>() { (int)ContractID }, 3);
					var inspectionTypeIDs = containerTypes.Select(m => m._id).ToList();
					var permissions = await permissionsService.GetAllowedItems("InspectionType", inspectionTypeIDs, new List<string>() { "Device - Add Items" });
					var allowedInspectionTypeIDs = permissions.Where(m => m.Allowed).Select(m => m.SourceTableID).ToList();
					containerTypes = containerTypes.Where(m => allowedInspectionTypeIDs.Contains(m._id)).ToList();
					if (!containerTypes.IsNullOrEmpty() && AllowContainerAdd)
					{
						jobMenuItems.Add(AddToCustomModule);
					}
				}

				// Removal depends on the container's own inspection type. If the container is not
				// found, a null type id is passed to the permission check.
				if (_containerInspectionID != null)
				{
					var containerInspection = await inspectionService.Repository.FindAsync(_containerInspectionID);
					if (await permissionsService.IsUserAllowedByUsersCompany(null, "Device - Remove Items", false, "InspectionType", containerInspection?.InspectionTypeID))
					{
						jobMenuItems.Add(RemoveFromCustomModule);
					}
				}

				if (ItemType == ListItemType.Job)
				{
					jobMenuItems.Add(JobActionQuickView);
					jobMenuItems.Add(JobActionFullView);
					jobMenuItems.Add(JobActionFlagging);

					// If any job links to this one, the label offers show, or add and show.
					// Otherwise only "Add Linked Job" appears, and only when adding is enabled.
					if ((await jobRepository.WhereAsync(j => j.LinkedJobID == ID)).Count > 0)
					{
						if (addNewJobEnabled)
						{
							jobMenuItems.Add($"{JobActionAddShowLinkedJobs}");
						}
						else
						{
							jobMenuItems.Add($"{JobActionShowLinkedJobs}");
						}

					}
					else if (addNewJobEnabled)
					{
						jobMenuItems.Add($"{JobActionAddLinkedJob}");
					}

				}
				else
				{
					jobMenuItems.Add($"{JobActionViewCapitalWork}");
				}

				if (_allowViewJobsOnAsset)
				{
					jobMenuItems.Add(ViewAllJobsOnAsset);
				}
				// Needs both the inspection view permission and the constructor flag. The
				// permission call is awaited even when the flag is false.
				if (await permissionsService.IsCompanyAndUserAllowed(
					ownerCompanyId ?? App.CompanyID,
					ContractID,
					"Inspection",
					"Device - View",
					true,
					false
				) && _allowViewInspectionsOnAsset
				)
				{
					jobMenuItems.Add(ViewAllInspectionsOnAsset);
				}
				if (createSurveillanceAllowed)
				{
					jobMenuItems.Add(inspectionJobOption);
				}
				if (cancelShowJobMenu.Cancelled)
					return;
				// Shown only when the user may view and this item has at least one active
				// inspection.
				if (viewSurveillanceAllowed)
				{
					int surveillanceCount = 0;
					switch (ItemType)
					{
						case ListItemType.Job:
							surveillanceCount = await inspectionService.Repository.CountAsync(i => i.JobID == ID && i.Status == (int)DatabaseValue.Status.Active);
							break;
						case ListItemType.CapitalWork:
							surveillanceCount = await inspectionService.Repository.CountAsync(i => i.CapitalWorkID == ID && i.Status == (int)DatabaseValue.Status.Active);
							break;
					}
					if (surveillanceCount > 0)
					{
						jobMenuItems.Add(viewInspectionsOption);
					}
				}
				if (ItemType == ListItemType.Job)
				{
					jobMenuItems.Add(SendJobPDFToEmail);
				}
				if (cancelShowJobMenu.Cancelled)
					return;
				if (ItemType != ListItemType.CapitalWork)
				{

					// Reopen is offered only for jobs in Completed or No Action Required status,
					// and only when the caller allows it.
					using (userDialogService.LoadingWithCatch("Loading Job Details..."))
					{
						if ((JobStatus == JobListItemStatus.LIST_ITEM_STATUS_COMPLETED || JobStatus == JobListItemStatus.LIST_ITEM_STATUS_NOACTIONREQUIRED) && allowReopenCompletedJob)
						{
							jobMenuItems.Add($"{JobActionReopen}");
						}
					}
				}

				if (cancelShowJobMenu.Cancelled)
					return;

				// The "job complete" timesheet type is included only for jobs whose Completed
				// column is Completed. It is used here just to test whether any planned-resource
				// type exists.
				var timesheetTypesForNewTimesheet = new List<DatabaseValue.TimesheetTypeDisplay>();
				if (ItemType == ListItemType.Job)
				{
					timesheetTypesForNewTimesheet.Add(DatabaseValue.TimesheetTypeDisplay.JobNotComplete);
					if (Completed == DatabaseValue.JobCompleteStatus.Completed)
						timesheetTypesForNewTimesheet.Add(DatabaseValue.TimesheetTypeDisplay.JobComplete);
				}
				else if (ItemType == ListItemType.CapitalWork)
				{
					timesheetTypesForNewTimesheet.Add(DatabaseValue.TimesheetTypeDisplay.CapitalWorkTask);
				}

				var timesheetTypesWithCompanyService = Mvx.IoCProvider.Resolve<ITimesheetTypeWithCompanyService>();
				var timesheetTypesForNewTimesheetPrimary =
					await timesheetTypesWithCompanyService.GetList(new TimesheetTypeWithCompanyFilter()
					{
						PrimaryCompanyId = App.CompanyID,
						CompanyIds = new List<int>() { App.CompanyID, ownerCompanyId ?? 0 },
						Display = timesheetTypesForNewTimesheet,
						ContractId = ContractID,
						OnlyIncludeResourceTypes = true
					});

				// Planned resources need the permission, a job item and at least one matching
				// timesheet type.
				if (
					await permissionsService.IsCompanyAndUserAllowed(
						ownerCompanyId ?? App.CompanyID, 
						ContractID, 
						"Job", 
						"Device - Create Planned Resources", 
						true,
						false
					) && ItemType == ListItemType.Job && !timesheetTypesForNewTimesheetPrimary.IsNullOrEmpty()
				)
				{
					jobMenuItems.Add($"{addPlannedResourceItemName}");
				}

				if (cancelShowJobMenu.Cancelled)
					return;
			}

			// Directions are offered only for geometries that can yield a first coordinate below.
			if (LocationGeometry is Point || LocationGeometry is LineString || LocationGeometry is MultiLineString || LocationGeometry is Polygon)
			{
				jobMenuItems.Add(GetDirections);
			}
			// The sheet returns the chosen label, which the switch then compares against the
			// constants and the runtime labels.
			var jobMenuAction = await userDialogService.ActionSheetAsync("Job Actions", ActionSheetCancel, null, null, jobMenuItems.ToArray());
			switch (jobMenuAction)
			{
				case GetDirections:
					// Chooses the first vertex of the line, of the first line, or of the outer
					// ring, and passes Y as latitude and X as longitude to the map service.
					Coordinate finalCoordinate = null;
					var locationType = LocationGeometry;
					switch (locationType)
					{
						case Point point:
							finalCoordinate = point.Coordinate;
							break;
						case LineString lineString:
							finalCoordinate = lineString.Coordinates[0];
							break;
						case MultiLineString multiLineString:
							finalCoordinate = ((LineString)multiLineString.Geometries[0]).Coordinates[0];
							break;
						case Polygon polygon:
							finalCoordinate = polygon.Shell[0];
							break;
					}

					if (finalCoordinate != null)
					{
						await mapService.NavigateToCoordinate(finalCoordinate.Y, finalCoordinate.X);
					}
					break;
				case JobActionQuickView:
					await JobQuickView();
					break;
				case JobActionFullView:
				case JobActionViewCapitalWork:
					beforeOpenJob?.Invoke();
					await OpenJob(handleAddEditJobResult, handleEditCapitalWorkResult);
					break;
				case JobActionFlagging:
					await FlagJob();
					break;
				case JobActionReopen:
					await ReopenJob();
					break;
				case JobActionAddLinkedJob:
					{
						// Without a job-creation callback, the choice ends the method silently.
						if (addNewJobForAssetType == null)
							return;

						await AddLinkedJob(
							handleAddEditJobResult,
							addNewJobForAssetType
						);
					}
					break;
				case JobActionAddShowLinkedJobs:
				case JobActionShowLinkedJobs:
					await ShowLinkedJobs(addNewJobEnabled);
					break;
				case ViewAllJobsOnAsset:
					await ViewJobsOnAsset();
					break;
				case ViewAllInspectionsOnAsset:
					await ViewInspectionsOnAsset();
					break;
				// This label comes from terminology, so it is matched with a guard rather than a
				// constant. A terminology text equal to an earlier constant label would be caught
				// by that earlier case.
				case string option when option == inspectionJobOption:
					var result = await AddSurveillanceInspection(inspectionTypes, ContractID);
					// A full sync starts only when the inspection reports a change and the caller
					// enabled syncing on data updates.
					if ((result?.Changed ?? false) == true && syncWhenDataUpdated)
					{
						fullSyncService.Sync(true, true, null, true);
					}
					break;
				case AddToCustomModule:
					await AddJobToContainer();
					break;
				case RemoveFromCustomModule:
					if (_removeItemFunction != null)
						await _removeItemFunction.Invoke(this);
					break;
				case SendJobPDFToEmail:
					{
						// The PDF-type sheet is not awaited. ShowJobMenu returns while the chosen
						// option's callback runs PromptForEmailAndSendPDF.
						userDialogService.ActionSheet(new ActionSheetConfig()
						{
							Cancel = new ActionSheetOption(ActionSheetCancel),
							Title = "What type of PDF Report?",
							Options = new List<ActionSheetOption>()
							{
								new ActionSheetOption("Standard", async () => await PromptForEmailAndSendPDF(dbSettingService, fullSyncService, logService, userDialogService, uploadSyncService, JobPDFType.Standard)),
								new ActionSheetOption("Standard + Custom Fields", async () => await PromptForEmailAndSendPDF(dbSettingService, fullSyncService, logService, userDialogService, uploadSyncService, JobPDFType.StandardCustomFields)),
								new ActionSheetOption("Standard + Resource Usage", async () => await PromptForEmailAndSendPDF(dbSettingService, fullSyncService, logService, userDialogService, uploadSyncService, JobPDFType.StandardResourceUsage)),
								new ActionSheetOption("Standard + Custom Fields + Resource Usage", async () => await PromptForEmailAndSendPDF(dbSettingService, fullSyncService, logService, userDialogService, uploadSyncService, JobPDFType.StandardCustomFieldsResourceUsage)),
							}
						});
					}
					break;
				default:
					// Handles the labels built at runtime. Any status other than Open counts as
					// completed when deciding timesheet types.
					if (jobMenuAction == viewInspectionsOption)
					{
						await ViewSurveillanceInspections();
					}
					else if (jobMenuAction == addPlannedResourceItemName)
						await AddPlannedResource(ContractID, timesheetCompanyIds, Completed != DatabaseValue.JobCompleteStatus.Open, UnitName);

					break;
			}
		}

		/// <summary>
		/// Navigates to a container picker. For each chosen container with an InspectionID, it
		/// inserts a link to this item. The sort order is computed once from the existing links of
		/// all chosen containers, so every new link gets the same value: existing orders 2 and 5
		/// give 6 to each.
		/// </summary>
		private async Task AddJobToContainer()
		{
			if (ContractID != null)
			{
				var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
				var customModuleLinkRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CustomModuleLink>>();
				var addContainerItemResult = await navigationService.Navigate<AddContainerItemViewModel, AddContainerItemViewModelArguments, AddContainerItemViewModelResult>(
					new AddContainerItemViewModelArguments
					{
						ChildItemType = ItemType == ListItemType.CapitalWork ? -2 : 0,
						ChildID = ID,
						ChildUniqueID = UniqueID,
						RegionID = (int)RegionID,
						ContractID = (int)ContractID
					}
				);
				// A null result or an empty selection skips any writes.
				if (!addContainerItemResult?.ContainersToAddTo.IsNullOrEmpty() ?? false)
				{
					//order the new containers respective to any other possible containers
					var containerIDs = addContainerItemResult.ContainersToAddTo.ConvertAll(c => c.InspectionID);
					var currentCustomModuleLinks = await customModuleLinkRepository.WhereAsync(cml => containerIDs.Contains(cml.InspectionID));

					foreach (var container in addContainerItemResult.ContainersToAddTo)
					{
						var maxSortOrder = 0;
						if (currentCustomModuleLinks.Any())
						{
							maxSortOrder = currentCustomModuleLinks.Max(cml => cml.SortOrder);
						}
						if (container.InspectionID != null)
							await customModuleLinkRepository.InsertOrUpdateAsync(new CustomModuleLink()
							{
								InspectionID = (int)container.InspectionID,
								InspectionUniqueID = container.UniqueID,
								SourceTableName = ItemType == ListItemType.CapitalWork ? CapitalWork.TableNameConst : Job.TableNameConst,
								SourceTableID = ID,
								SortOrder = maxSortOrder + 1,
								SourceTableUniqueID = UniqueID,
								UniqueID = Guid.NewGuid().ToString()
							});
					}
				}

			}
		}

		/// <summary>
		/// Pre-fills the last recipient or the user name, validates the address, uploads pending
		/// data, then asks the server to email the PDF. Each failure is reported with an alert, and
		/// failures from the send call or an exception are also logged.
		/// </summary>
		private async Task PromptForEmailAndSendPDF(IDbSettingService dbSettingService, IFullSyncService fullSyncService, ILogService logService, IUserDialogs userDialogService, IUploadSyncService uploadSyncService, JobPDFType jobPDFType)
		{
			var lastSentTo = await dbSettingService.GetStringValue("PDF Last Sent To");

			var promptResult = await userDialogService.PromptAsync(new PromptConfig()
			{
				InputType = InputType.Email,
				Title = "Recipient's Email",
				Message = "Next we'll perform an upload to ensure that NormeTix's data is up to date before the PDF is generated",
				Text = lastSentTo ?? App.UserName,
				OkText = "Send"
			});

			if (!promptResult.Ok)
				return;

			var emailAddress = promptResult.Value;

			try
			{
				// The address is saved before validation, so a rejected address is still
				// pre-filled next time.
				if (emailAddress != lastSentTo)
				{
					await dbSettingService.Save("PDF Last Sent To", emailAddress);
				}

				var regex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
				var regexMatch = Regex.IsMatch(emailAddress, regex, RegexOptions.IgnoreCase);
				if (!regexMatch)
				{
					await userDialogService.AlertAsync($"{emailAddress} is an invalid email address");
					return;
				}

				// The upload must succeed first; otherwise the PDF is not requested.
				var synced = false;
				using (userDialogService.LoadingWithCatch("Updating Data..."))
				{
					synced = (await uploadSyncService.UploadAsync(null, null, null, null, true)).Success;
				}

				if (!synced)
				{
					await userDialogService.AlertAsync($"Failed to upload your data to NormeTix.  This needs to be done before sending a PDF to ensure the report's details are up to date.");
					return;
				}

				// The device's local time zone id goes with the request.
				var timezoneCode = TimeZoneInfo.Local.Id;

				if (await uploadSyncService.SendJobPDFToEmail(ID, timezoneCode, emailAddress, jobPDFType) == false)
				{
					await logService.AddServerAndLocalLog(LogLevel.Important, "Job PDF Failed", $"Failed to send job {jobPDFType} PDF for ID: {ID} to email address: {emailAddress}", fullSyncService.LastUsedHost);
					await userDialogService.AlertAsync($"Failed to send Job {ID} to {emailAddress}, please contact NormeTix support.");
					return;
				}
				await userDialogService.AlertAsync($"Successfully sent Job {ID} to {emailAddress}");
			}
			catch (Exception ex)
			{
				await logService.AddLog(LogLevel.Critical, nameof(AlertViewModel), $"Failed to send PDF for Job {ID} to {emailAddress}", ex);
				await userDialogService.AlertAsync($"Failed to send Job {ID} to {emailAddress}, please contact NormeTix support.");
			}
		} 

		/// <summary>
		/// ClearMap and ShowMap bracket the whole time the target screen is open, because the
		/// navigation task resolves only with that screen's result.
		/// </summary>
		private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap = true) where TViewModel : IMvxViewModel<TParameter, TResult>
		{
			if (clearMap) ClearMap?.Invoke(this, new EventArgs());
			var result = await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel, TParameter, TResult>(arguments);
			if (clearMap) ShowMap?.Invoke(this, new EventArgs());
			return result;
		}

		/// <summary>
		/// Same bracketing as above, for screens that return no result.
		/// </summary>
		private async Task NavigateTo<TViewModel, TParameter>(TParameter arguments, bool clearMap = true) where TViewModel : IMvxViewModel<TParameter>
		{
			if (clearMap) ClearMap?.Invoke(this, new EventArgs());
			await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel, TParameter>(arguments);
			if (clearMap) ShowMap?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// A planned resource is a new timesheet opened in planned-resource mode, so there is no
		/// existing timesheet.
		/// </summary>
		async Task AddPlannedResource(int? contractId, List<int> timesheetCompanyIds, bool completed, string unit)
		{
			await EditTimesheet(contractId, null, timesheetCompanyIds, completed, unit, plannedResource: true);
		}

		/// <summary>
		/// Timesheet types come from an existing timesheet's source table, or from the job for a
		/// new one. A new timesheet on a capital work gets no types, so the user sees the "unable
		/// to open" alert instead.
		/// </summary>
		async Task EditTimesheet(int? contractId, Timesheet timesheet, List<int> timesheetCompanyIds, bool completed, string unit, bool plannedResource = false)
		{
			var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
			var timesheetTypes = new List<DatabaseValue.TimesheetTypeDisplay>();

			switch (timesheet?.SourceTableName)
			{
				case "Job":
					timesheetTypes.Add(DatabaseValue.TimesheetTypeDisplay.JobNotComplete);
					if (completed)
						timesheetTypes.Add(DatabaseValue.TimesheetTypeDisplay.JobComplete);
					break;
				case "CapitalWorkTask":
					timesheetTypes.Add(DatabaseValue.TimesheetTypeDisplay.CapitalWorkTask);
					break;
			}

			// This check requires timesheet to be null, while the switch above only matches
			// existing timesheets, so types are never added twice.
			if (timesheet == null && ItemType == ListItemType.Job)
			{
				timesheetTypes.Add(DatabaseValue.TimesheetTypeDisplay.JobNotComplete);
				if (completed)
					timesheetTypes.Add(DatabaseValue.TimesheetTypeDisplay.JobComplete);
			}

			if (!timesheetTypes.Any())
			{
				var terminology = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Timesheet);
				if (plannedResource) terminology = PlannedResource;
				await userDialogService.AlertAsync($"We weren't able to determine the type of the {terminology}, so it can't currently be opened.", $"Unable to open {terminology}");
				return;
			}

			var timesheetTypesWithCompanyService = Mvx.IoCProvider.Resolve<ITimesheetTypeWithCompanyService>();
			var filter = new TimesheetTypeWithCompanyFilter()
			{
				PrimaryCompanyId = App.CompanyID,
				CompanyIds = timesheetCompanyIds,
				Display = timesheetTypes,
				ContractId = contractId
			};
			var timesheetTypesWithCompanyID = await timesheetTypesWithCompanyService.GetList(filter);
			int? capitalWorkID = null;
			string capitalWorkUniqueId = null;
			int? jobID = null;
			string jobUniqueId = null;
			bool? isCompleted = null;
			decimal? remainingQuantity = null;
			// For a new timesheet, the remaining quantity is the estimate (0 if unset) minus what
			// has been completed. For example, 10 - 4 prefills 6. Completing 12 gives -2, which
			// the >= 0 check below drops.
			if (timesheet == null)
			{
				isCompleted = Completed == DatabaseValue.JobCompleteStatus.Completed || Completed == DatabaseValue.JobCompleteStatus.NoActionRequired; //default to check for failed timesheet 
				if (ItemType == ListItemType.CapitalWork)
				{
					capitalWorkID = ID;
					capitalWorkUniqueId = UniqueID;
				}
				else
				{
					jobID = ID;
					jobUniqueId = UniqueID;
					remainingQuantity = _estimatedQuantity.GetValueOrDefault() - _completedQuantity;
				}
			}
			var ownerCompanyId = await GetOwningCompany();

			var timesheetViewArguments = new TimesheetViewArguments
			{
				CapitalWorkID = capitalWorkID,
				CapitalWorkUniqueID = capitalWorkUniqueId,
				JobID = jobID,
				JobUniqueID = jobUniqueId,
				ContractID = contractId,
				TimesheetID = timesheet?._id,
				OwnerCompanyID = ownerCompanyId,
				TimesheetUniqueID = timesheet?.UniqueID,
				TimesheetRelatedTimesheetUniqueID = timesheet?.RelatedTimesheetUniqueID,
				TimesheetTypes = timesheetTypesWithCompanyID,
				PrefillQuantity = isCompleted == false && remainingQuantity >= 0 ? (decimal?)remainingQuantity : null,
				QuantityUnit = unit,
				PlannedResource = plannedResource
			};
			// The map stays visible while the timesheet screen is open.
			var result = await NavigateTo<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(timesheetViewArguments, false);

			// After an existing timesheet is confirmed, the parent job or capital-work task gets a
			// new Modified time.
			if (result?.Confirm == true && timesheet != null)
			{
				switch (timesheet.SourceTableName)
				{
					case "Job":
						var jobRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Job>>();
						var job = await jobRepository.FindByUniqueIdOrId<Job>(timesheet.SourceTableUniqueID, timesheet.SourceTableID);
						job.Modified = TimeUtility.UnixTime;
						await jobRepository.UpdateAsync(job);
						break;
					case "CapitalWorkTask":
						var capitalWorkTaskRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTask>>();
						var capitalWorkTask = await capitalWorkTaskRepository.FindByUniqueIdOrId<CapitalWorkTask>(timesheet.SourceTableUniqueID, timesheet.SourceTableID);
						capitalWorkTask.Modified = TimeUtility.UnixTime;
						await capitalWorkTaskRepository.UpdateAsync(capitalWorkTask);
						break;
				}
			}

		}

		/// <summary>
		/// Opens inspection forms filtered to this item. One of JobID or CapitalWorkID is always
		/// set for these two kinds, so the category below resolves to Surveillance.
		/// </summary>
		async Task ViewSurveillanceInspections()
		{
			var navigationArgument = new InspectionViewModelArguments
			{
				Filter = new InspectionFilter
				{
					AllAssetTypes = true,
					JobID = ItemType == ListItemType.Job ? ID : (int?)null,
					CapitalWorkID = ItemType == ListItemType.CapitalWork ? ID : (int?)null,
					ContractID = ContractID,
					RegionID = RegionID,
				},
				ShowBackButton = true,
				AllowFilter = false,
				InspectionForms = true
			};
			navigationArgument.Filter.InspectionTypeCategory = navigationArgument.Filter.JobID != null || navigationArgument.Filter.CapitalWorkID != null ? DatabaseValue.InspectionTypeCategory.Surveillance : (DatabaseValue.InspectionTypeCategory?)null;
			await NavigateTo<InspectionFormViewModel, InspectionViewModelArguments>(navigationArgument);
		}

		/// <summary>
		/// The service receives two callbacks: one links the new inspection's arguments to this job
		/// or capital work, and one opens the editor with the map cleared.
		/// </summary>
		public async Task<EditInspectionTabViewModelResult> AddSurveillanceInspection(List<InspectionTypeAndContract> inspectionTypes, int? contractID)
		{
			var setDatesForSurveillanceList = new Action<EditInspectionTabViewModelArguments>((arguments) =>
			{
				arguments.JobID = ItemType == ListItemType.Job ? ID : (int?)null;
				arguments.CapitalWorkID = ItemType == ListItemType.CapitalWork ? ID : (int?)null;
				arguments.JobUniqueID = ItemType == ListItemType.Job ? UniqueID : null;
			});
			var navigateToSurveillanceEdit = new Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>>((arguments) =>
			{
				return NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);
			});

			return await Mvx.IoCProvider.Resolve<ISurveillanceInspectionService>().AddSurveillanceInspection(inspectionTypes, contractID, setDatesForSurveillanceList, navigateToSurveillanceEdit);
		}

		/// <summary>
		/// Opens a job list of jobs linked to this one, passing this job's ids so new jobs added
		/// there are linked to it.
		/// </summary>
		private async Task ShowLinkedJobs(bool addNewJobEnabled)
		{
			var dbSettingsService = Mvx.IoCProvider.Resolve<IDbSettingService>();

			JobViewModelArguments jobViewModelArguments =
				new JobViewModelArguments
				{
					AllowAdd = addNewJobEnabled,
					Filter = new JobAndCapitalWorkFilter
					{
						LinkedJobId = ID,
						ShowAllJobTypes = true,
					},
					LinkedJobID = this.ID,
					LinkedJobUniqueID = this.UniqueID,
					SyncWhenBrowsingLists = await dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true),
					SyncWhenDataUpdated = await dbSettingsService.GetBooleanValue("Sync When Data Updated", true),
				};

			await NavigateTo<JobActivityViewModel, JobViewModelArguments, JobViewModelResult>(jobViewModelArguments);
		}

		/// <summary>
		/// Opens the read-only job preview, clearing the map while it is open.
		/// </summary>
		private async Task JobQuickView()
		{
			await NavigateTo<JobQuickViewTabViewModel, EditJobQuickViewTabViewModelArguments>(new EditJobQuickViewTabViewModelArguments()
			{
				JobID = ID,
				JobUniqueID = UniqueID,
			});
		}

		/// <summary>
		/// Opens the flag editor, which saves when closed. If flags changed, all properties are
		/// re-raised so bindings refresh.
		/// </summary>
		private async Task FlagJob()
		{
			var arguments = new JobFlagViewModelArguments()
			{
				JobId = ID,
				ContractId = ContractID,
				Enabled = true,
				SaveOnClose = true,
				DefaultRememberedUsers = true,
			};
			var jobFlagResult = await NavigateTo<JobFlagViewModel, JobFlagViewModelArguments, JobFlagViewModelResult>(arguments, clearMap: false);
			if (jobFlagResult?.Changed ?? false)
			{
				await RaiseAllPropertiesChanged();
			}

		}

		/// <summary>
		/// Reverts a completed job to not-completed locally, clearing who completed it and when,
		/// and stamping ActualModified, and moves its workflow by the JobReopen defaults. A non-blank
		/// reason is stored as a job comment.
		/// </summary>
		private async Task ReopenJob()
		{
			var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
			var jobRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Job>>();

			// Cancelling the prompt leaves the job untouched. Confirming with a blank reason still
			// reopens it.
			var commentResult = await userDialogService.PromptAsync("Please describe why you are reopening this job.", "Reason for reopening", null, null, "", InputType.Default);
			if (!commentResult.Ok)
				return;

			using (userDialogService.LoadingWithCatch("Updating job"))
			{
				// A missing local job is reported, and nothing is written.
				var job = await jobRepository.FindAsync(ID);
				if (job == null)
				{
					await userDialogService.AlertAsync("We were unable to reopen that job, please refresh the list and try again.");
					return;
				}
				job.CompletedFirstName = null;
				job.CompletedLastName = null;
				job.CompletedUserID = null;
				job.CompletedDate = null;
				job.Completed = 0;
				job.ActualModified = DateTime.UtcNow.ToLong();

				await jobRepository.UpdateAsync(job);

				// Like completion, the JobReopen defaults move the job on from its latest workflow history.
				var workflowItemHistoryService = Mvx.IoCProvider.Resolve<IWorkflowItemHistoryService>();
				var latestWorkflowItemHistory = (await workflowItemHistoryService.Repository.WhereAsync(wih => wih.SourceTableName == "Job" && (wih.SourceTableUniqueID == job.UniqueID || wih.SourceTableID == job._id) && wih.Status == (int)DatabaseValue.Status.Active, wih => wih.StatusDate, false)).FirstOrDefault();
				if (latestWorkflowItemHistory != null)
				{
					var workflowItem = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<WorkflowItem>>().FindAsync(latestWorkflowItemHistory.WorkflowItemID);
					foreach (var workflowItemHistory in await workflowItemHistoryService.GetDefaultWorkflowItemHistories("Job", job._id, job.UniqueID, workflowItem.WorkflowID, workflowItem._id, null, DatabaseValue.WorkflowDefaultFor.JobReopen, _locationService?.CurrentLocation))
						await workflowItemHistoryService.Repository.InsertOrUpdateAsync(workflowItemHistory);
				}

				if (!string.IsNullOrWhiteSpace(commentResult?.Value))
				{
					var systemUserRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>();
					var jobCommentRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<JobComment>>();
					var user = await systemUserRepository.FindAsync(App.UserID);
					var jobComment = new JobComment
					{
						ActualModified = DateTime.UtcNow.ToLong(),
						Comment = commentResult.Text,
						CreatedFirstName = user?.Firstname ?? "",
						CreatedLastName = user?.Lastname ?? "",
						JobID = job._id,
						JobUniqueID = job.UniqueID,
						ModifiedUserID = App.UserID,
						Status = 0,
						UniqueID = Guid.NewGuid().ToString(),
						CoPilot = false
					};

					await jobCommentRepository.InsertOrUpdateAsync(jobComment);
				}

				// Clearing the cached completion date lets RefreshJobValues drop the completed
				// status and fall back to the activity-type status.
				JobCompletedDate = null;
				RefreshJobValues();
			}
		}
	}
}
