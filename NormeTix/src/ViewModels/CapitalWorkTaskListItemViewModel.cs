/*
 * Presents one capital work task record as a bindable list row, and as a map item through the
 * subclass at the end. LoadFromCapitalWorkTaskListItem keeps the record in _task and copies or
 * formats its fields into observable properties. The date, quantity and chainage texts are built
 * from the raw start, finish and quantity values, while status and sort order are read from _task
 * when asked for. Setters also announce the derived flags that depend on them, so views bound to
 * HasStartDate, ShowQuantityProgress and similar properties refresh without extra calls. Row
 * actions resolve services from the IoC container and either open the task, its parent capital
 * work or a container picker, or write container links to the repository.
 */
using NormeTix.Data;
using MvvmCross;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Models.Composite;
using MvvmCross.Commands;
using MvvmCross.Plugin.Visibility;
using MvvmCross.ViewModels;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.ViewModels
{
	public class CapitalWorkTaskListItemViewModel : MvxViewModel, IContainerContentViewModel
	{
		/// <summary>
		/// Record last passed to LoadFromCapitalWorkTaskListItem; the date and quantity helpers,
		/// ContainerSortOrder and TaskStatus read it directly rather than copied values.
		/// </summary>
		protected CapitalWorkTaskListItem _task = null;

		private bool _userCanView;
		private string _taskNumber;
		private string _startDateDescription;
		private string _finishDateDescription;
		private string _quantity;
		private decimal? _quantityProgress;
		private string _name;
		private string _description;
		private string _assignedCompanyAbbreviation;
		private string _assignedUserName;
		private string _assetFullName;
		private bool _holdPoint;
		private CapitalWorkTaskHoldPointStatus? _holdPointStatus;
		private string _chainage;
		private bool _canAddToContainer;
		private int _regionID;
		private int _contractID;
		private int _capitalWorkID;
		private string _capitalWorkTaskUniqueID;
		private string _capitalWorkName;
		private bool _selected;

		public CapitalWorkTaskListItemViewModel(CapitalWorkTaskListItem task, Func<CapitalWorkTaskListItemViewModel, Task> contextMenuAction, bool canAddToContainer)
		{
			// The lambda passes this instance, so one shared contextMenuAction can tell which row
			// opened the menu.
			ContextMenuCommand = new MvxAsyncCommand(() => contextMenuAction.Invoke(this));

			CanAddToContainer = canAddToContainer;

			LoadFromCapitalWorkTaskListItem(task);
		}

		/// <summary>
		/// Can be called again on an existing row to refresh it with a new record, since every
		/// displayed value is reassigned through its notifying setter.
		/// </summary>
		public void LoadFromCapitalWorkTaskListItem(CapitalWorkTaskListItem task)
		{
			_task = task;

			RegionID = task?.RegionID ?? 0;
			ContractID = task?.ContractID ?? 0;
			CapitalWorkTaskID = task?._id ?? 0;
			CapitalWorkID = task?.CapitalWorkID ?? 0;
			CapitalWorkTaskUniqueID = task?.UniqueID;
			CapitalWorkName = task?.CapitalWorkName;
			Name = task?.Name;
			Description = task?.Description;
			AssignedCompanyAbbreviation = task?.AssignedCompanyAbbreviation;
			AssignedUserName = task?.AssignedUserName;
			AssetFullName = task?.AssetCode + (task?.AssetCode != null && Name != null ? " " : "") + task?.AssetName;
			HoldPoint = task?.HoldPoint ?? false;
			HoldPointStatus = (CapitalWorkTaskHoldPointStatus?)task?.HoldPointStatus;

			// The chainage text depends on which ends are known: from 100 and to 250 gives the
			// chainage term then "100 to 250", from only gives "100", and to only gives "up to
			// 250". The label word comes from the terminology service so it follows the configured
			// wording.
			if(task?.FromTDI != null && task?.ToTDI != null)
			{
				var terminologyService = Mvx.IoCProvider.Resolve<ITerminologyService>();

				Chainage = $"{terminologyService.GetTerminology(TerminologyKey.Chainage)} {task?.FromTDI} to {task?.ToTDI}";
			}
			else if(task?.FromTDI != null)
			{
				var terminologyService = Mvx.IoCProvider.Resolve<ITerminologyService>();

				Chainage = $"{terminologyService.GetTerminology(TerminologyKey.Chainage)} {task?.FromTDI}";
			}
			else if (task?.ToTDI != null)
			{
				var terminologyService = Mvx.IoCProvider.Resolve<ITerminologyService>();

				Chainage = $"{terminologyService.GetTerminology(TerminologyKey.Chainage)} up to {task?.ToTDI}";
			}

			Comments = task?.Comments;

			// These helpers read _task, which is assigned at the top of this method, so they have
			// to run after that assignment.
			SetStartDateFields();
			SetFinishDateFields();
			SetQuantity();

			// TaskStatus and TaskStatusName have no backing field or setter, so their change is
			// announced explicitly once the new record is in place.
			RaisePropertyChanged(() => TaskStatus);
			RaisePropertyChanged(() => TaskStatusName);
		}

		/// <summary>
		/// Null when no record is loaded or the record carries no order.
		/// </summary>
		public int? ContainerSortOrder => _task?.ContainerSortOrder;

		/// <summary>
		/// Opens the container picker for this task and links the task to each container chosen
		/// there; nothing is written when the picker returns no result or an empty list.
		/// </summary>
		public async Task AddToContainer()
		{
			IWritableRepositoryAsync<CustomModuleLink> _customModuleLinkRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CustomModuleLink>>();

			var addContainerItemViewModelResult = await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
				.Navigate<AddContainerItemViewModel, AddContainerItemViewModelArguments, AddContainerItemViewModelResult>(new AddContainerItemViewModelArguments
				{
					ChildItemType = -1,
					ChildID = CapitalWorkTaskID,
					ChildUniqueID = CapitalWorkTaskUniqueID,
					RegionID = RegionID,
					ContractID = ContractID
				});

			if(!addContainerItemViewModelResult?.ContainersToAddTo.IsNullOrEmpty() ?? false)
			{
				// A single repository query fetches the existing links of all chosen containers at
				// once.
				var containerIDs = addContainerItemViewModelResult.ContainersToAddTo.ConvertAll(c => c.InspectionID);
				var existingContainerLinks = await _customModuleLinkRepository.WhereAsync(cml =>
					containerIDs.Contains(cml.InspectionID)
				);

				foreach (var inspection in addContainerItemViewModelResult.ContainersToAddTo)
				{
					// The new link's SortOrder is one past the highest SortOrder among those
					// existing links, or 1 when there are none; for example existing orders 3 and
					// 5 give 6.
					int max = 0;
					if (existingContainerLinks.Any())
					{
						max = existingContainerLinks.Max(cml => cml.SortOrder);
					}

					// Containers without an InspectionID are skipped, because the link stores that
					// ID as a plain int.
					if(inspection.InspectionID == null)
					{
						continue;
					}

					// Each link gets a fresh GUID as its own UniqueID and identifies this task by
					// both ID and UniqueID, with the source table fixed as CapitalWorkTask.
					await _customModuleLinkRepository.InsertOrUpdateAsync(new CustomModuleLink
					{
						InspectionID = inspection.InspectionID ?? default(int),
						InspectionUniqueID = inspection.UniqueID,
						SourceTableName = "CapitalWorkTask",
						SourceTableID = ID,
						SortOrder = max + 1,
						SourceTableUniqueID = UniqueID,
						UniqueID = Guid.NewGuid().ToString()
					});
				}
			}
		}

		/// <summary>
		/// An actual start takes priority over a planned one, giving "Started &lt;date&gt;" once
		/// work has begun and "Due to start &lt;date&gt;" otherwise.
		/// </summary>
		private void SetStartDateFields()
		{
			if (_task.ActualStart.HasValue)
			{
				var dateTime = _task.ActualStart.Value.AsUnixTime();
				StartDateDescription = "Started " + dateTime.ToString(Constants.LongDateOnlyFormat);
			}
			else if (_task.PlannedStart.HasValue)
			{
				var dateTime = _task.PlannedStart.Value.AsUnixTime();
				StartDateDescription = "Due to start " + dateTime.ToString(Constants.LongDateOnlyFormat);
			}
		}

		/// <summary>
		/// Builds "Finished &lt;date&gt;" from the actual finish, otherwise "Finishing on
		/// &lt;date&gt;" from the planned finish, each optionally followed by a bracketed span
		/// rounded to days.
		/// </summary>
		private void SetFinishDateFields()
		{
			if (_task.ActualFinish != null)
			{
				var timeDifference = _task.ActualFinish.GetValueOrDefault() - _task.ActualStart.GetValueOrDefault();
				// The span is left out when either end is zero, which is also what
				// GetValueOrDefault yields for a missing start, so a finish with no recorded start
				// shows only the date.
				var daysDuration = _task.ActualFinish.GetValueOrDefault() == 0 ||
								   _task.ActualStart.GetValueOrDefault() == 0
					? ""
					: " (" + TimeUtility.GetTimeSpanString(timeDifference, TimeUtility.TimeSpanStringAccuracy.Day) + ")";
				var dateTime = _task.ActualFinish.Value.AsUnixTime();
				FinishDateDescription = "Finished " + dateTime.ToString(Constants.LongDateOnlyFormat) + daysDuration;
			}
			else if (_task.PlannedFinish != null)
			{
				// For a planned finish the span is measured from the actual start when work has
				// begun, otherwise from the planned start.
				var timeDifference = (_task.PlannedFinish.GetValueOrDefault()) -
					(_task.ActualStart ?? _task.PlannedStart.GetValueOrDefault());
				var daysDuration = _task.PlannedFinish.GetValueOrDefault() == 0 ||
					(_task.ActualStart ?? _task.PlannedStart.GetValueOrDefault()) == 0
					? ""
					: " (" + TimeUtility.GetTimeSpanString(timeDifference, TimeUtility.TimeSpanStringAccuracy.Day) + ")";
				var dateTime = _task.PlannedFinish.Value.AsUnixTime();
				FinishDateDescription = "Finishing on " + dateTime.ToString(Constants.LongDateOnlyFormat) + daysDuration;
			}
		}

		/// <summary>
		/// Example: with timesheet quantities, completed 5 and estimated 20 with unit m give
		/// QuantityProgress 0.25 and "5 of 20 m completed"; with no estimate, completed 3 gives "3
		/// m completed" and no bar; without timesheet quantities an estimate of 10 gives "10 m
		/// estimated". Every other case clears both values.
		/// </summary>
		private void SetQuantity()
		{
			var estimatedQuantity = _task?.EstimatedQuantity;
			var completedQuantity = (decimal?)(_task?.CompletedQuantity ?? 0);
			// The leading space is added only when a unit exists, so a blank unit leaves no
			// trailing space after the number.
			var unitName = string.IsNullOrWhiteSpace(_task?.UnitName) ? string.Empty : " " + _task?.UnitName;

			if (_task?.TimesheetHasQuantity ?? false)
			{
				// Requiring a positive estimate also keeps the division below from dividing by
				// zero.
				if (estimatedQuantity != null && estimatedQuantity > 0)
				{
					QuantityProgress = completedQuantity / estimatedQuantity;
					Quantity = $"{completedQuantity} of {estimatedQuantity}{unitName} completed";
					return;
				}

				if (completedQuantity > 0)
				{
					QuantityProgress = null;
					Quantity = $"{completedQuantity}{unitName} completed";
					return;
				}
			}
			else if (estimatedQuantity > 0)
			{
				QuantityProgress = null;
				Quantity = $"{estimatedQuantity}{unitName} estimated";
				return;
			}

			QuantityProgress = null;
			Quantity = "";
		}

		public MvxAsyncCommand ContextMenuCommand { get; private set; }

		public bool UserCanView
		{
			get { return _userCanView; }
			set
			{
				SetProperty(ref _userCanView, value);
				// TaskNumberColour has no setter, so it is announced here to follow changes in
				// permission.
				RaisePropertyChanged(() => TaskNumberColour);
			}
		}

		public string TaskNumber
		{
			get { return _taskNumber; }
			set { SetProperty(ref _taskNumber, value); }
		}

		/// <summary>
		/// Rows the user may not view show their number in the bad colour; all others show it in
		/// gray.
		/// </summary>
		public Color TaskNumberColour
		{
			get
			{
				if (!UserCanView)
				{
					return Colour.ColourBad;
				}

				return Color.Gray;
			}
		}

		public string StartDateDescription
		{
			get { return _startDateDescription; }
			set
			{
				SetProperty(ref _startDateDescription, value);
				RaisePropertyChanged(() => HasStartDate);
			}
		}

		public bool HasStartDate => !string.IsNullOrWhiteSpace(StartDateDescription);

		public string FinishDateDescription
		{
			get { return _finishDateDescription; }
			set
			{
				SetProperty(ref _finishDateDescription, value);
				RaisePropertyChanged(() => HasEndDate);
			}
		}

		public bool HasEndDate => !string.IsNullOrWhiteSpace(FinishDateDescription);

		public string Quantity
		{
			get { return _quantity; }
			set
			{
				SetProperty(ref _quantity, value);
				RaisePropertyChanged(()=> ShowQuantityProgressOrQuantity);
			}
		}

		public decimal? QuantityProgress
		{
			get => _quantityProgress;
			set
			{
				// Three read-only properties derive from this value, so each is announced after it
				// changes.
				SetProperty(ref _quantityProgress, value);
				RaisePropertyChanged(() => QuantityProgressPercentage);
				RaisePropertyChanged(() => ShowQuantityProgress);
				RaisePropertyChanged(() => ShowQuantityProgressOrQuantity);
			}
		}

		public int? QuantityProgressPercentage
		{
			get
			{
				var hundred = 100;

				if (_quantityProgress.HasValue)
				{
					// Multiplies the fraction by 100 and truncates toward zero, so 0.333 becomes
					// 33; null means no progress bar.
					decimal? result = _quantityProgress * hundred;
					return (int)result.Value;
				}
				
				return null;
			}
		}

		public bool ShowQuantityProgress => _quantityProgress.HasValue;

		/// <summary>
		/// True when either a bar or a text line exists, so the view can hide the whole quantity
		/// area when both are absent.
		/// </summary>
		public bool ShowQuantityProgressOrQuantity => ShowQuantityProgress || !string.IsNullOrWhiteSpace(Quantity);

		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}

		public string Description
		{
			get { return _description; }
			set
			{
				SetProperty(ref _description, value);
				RaisePropertyChanged(() => HasDescription);
			}
		}

		public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

		public string AssignedCompanyAbbreviation
		{
			get { return _assignedCompanyAbbreviation; }
			set { SetProperty(ref _assignedCompanyAbbreviation, value); }
		}

		public string AssignedUserName
		{
			get { return _assignedUserName; }
			set { SetProperty(ref _assignedUserName, value); }
		}

		public string AssetFullName
		{
			get => _assetFullName;
			set
			{
				SetProperty(ref _assetFullName, value);
				RaisePropertyChanged(() => HasAsset);
			}
		}

		public bool HoldPoint
		{
			get => _holdPoint; 
			set => SetProperty(ref _holdPoint, value); 
		}

		public CapitalWorkTaskHoldPointStatus? HoldPointStatus
		{
			get => _holdPointStatus; 
			set => SetProperty(ref _holdPointStatus, value); 
		}

		public bool HasAsset => !string.IsNullOrWhiteSpace(AssetFullName);

		public string Chainage
		{
			get { return _chainage; }
			set { SetProperty(ref _chainage, value); }
		}

		public string Comments { get; private set; }

		public int CapitalWorkTaskID { get; private set; }

		public bool CanAddToContainer
		{
			get => _canAddToContainer;
			set => SetProperty(ref _canAddToContainer, value);
		}

		public int RegionID
		{
			get => _regionID;
			set => SetProperty(ref _regionID, value);
		}

		public int ContractID
		{
			get => _contractID;
			set => SetProperty(ref _contractID, value);
		}

		public int CapitalWorkID
		{
			get => _capitalWorkID;
			set => SetProperty(ref _capitalWorkID, value);
		}

		public string CapitalWorkTaskUniqueID
		{
			get => _capitalWorkTaskUniqueID;
			set => SetProperty(ref _capitalWorkTaskUniqueID, value);
		}

		public string CapitalWorkName
		{
			get => _capitalWorkName;
			set => SetProperty(ref _capitalWorkName, value);
		}

		public bool Selected
		{
			get => _selected;
			set => SetProperty(ref _selected, value);
		}

		/// <summary>
		/// Derived from the actual dates only: an actual start and finish mean Complete, a start
		/// alone means InProgress, and no actual start means NotStarted whatever the planned dates
		/// or any recorded finish.
		/// </summary>
		public CapitalWorkTaskStatus TaskStatus
		{
			get
			{
				if (_task?.ActualStart != null)
				{
					if (_task?.ActualFinish != null)
					{
						return CapitalWorkTaskStatus.Complete;
					}
					return CapitalWorkTaskStatus.InProgress;
				}
				return CapitalWorkTaskStatus.NotStarted;
			}
		}

		/// <summary>
		/// Upper-case labels for the status badge; the default branch returns an empty string for
		/// any other enum value.
		/// </summary>
		public string TaskStatusName
		{
			get
			{
				switch (TaskStatus)
				{
					case CapitalWorkTaskStatus.NotStarted:
						return "SCHEDULED";
					case CapitalWorkTaskStatus.InProgress:
						return "IN PROGRESS";
					case CapitalWorkTaskStatus.Complete:
						return "COMPLETE";
					default:
                        return string.Empty;
				}
			}
		}

		/// <summary>
		/// ID and UniqueID are aliases, so writing either changes CapitalWorkTaskID or
		/// CapitalWorkTaskUniqueID, and AddToContainer reads them back when building links.
		/// </summary>
		public int ID
		{
			get => CapitalWorkTaskID;
			set => CapitalWorkTaskID = value;
		}

		public string UniqueID
		{
			get => CapitalWorkTaskUniqueID;
			set => CapitalWorkTaskUniqueID = value;
		}

		/// <summary>
		/// Awaits the task tab until it closes with its result, then passes that result together
		/// with the same argument object to the caller's handler.
		/// </summary>
		public async Task OpenCapitalWorkTask(Func<CapitalWorkTaskTabViewModelResult, CapitalWorkTaskTabViewModelArguments, Task> handleEditCapitalWorkTaskResult)
		{
			var capitalWorkTaskTabViewModelArguments = new CapitalWorkTaskTabViewModelArguments
			{
				CapitalWorkTaskID = CapitalWorkTaskID
			};

			var capitalWorkTaskTabViewModelResult = await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
				.Navigate<CapitalWorkTaskTabViewModel, CapitalWorkTaskTabViewModelArguments, CapitalWorkTaskTabViewModelResult>(capitalWorkTaskTabViewModelArguments);

			await handleEditCapitalWorkTaskResult(capitalWorkTaskTabViewModelResult, capitalWorkTaskTabViewModelArguments);
		}

		/// <summary>
		/// Same pattern as OpenCapitalWorkTask, opening the parent capital work identified by
		/// CapitalWorkID.
		/// </summary>
		public async Task OpenCapitalWork(Func<CapitalWorkViewResult, CapitalWorkViewArguments, Task> handleEditCapitalWorkResult)
		{
			var capitalWorkViewArguments = new CapitalWorkViewArguments
			{
				CapitalWorkID = CapitalWorkID
			};

			var capitalWorkViewResult = await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
				.Navigate<CapitalWorkTabViewModel, CapitalWorkViewArguments, CapitalWorkViewResult>(capitalWorkViewArguments);

			await handleEditCapitalWorkResult(capitalWorkViewResult, capitalWorkViewArguments);
		}
	}

	/// <summary>
	/// Adds the position, marker and tap settings a map layer uses; none are filled from the task
	/// record here, and all start at their defaults except TappableOnMap, which starts true.
	/// </summary>
	public class CapitalWorkTaskMapItemViewModel : CapitalWorkTaskListItemViewModel, IMapItemViewModel
	{
		public CapitalWorkTaskMapItemViewModel(CapitalWorkTaskListItem task, Func<CapitalWorkTaskListItemViewModel, Task> contextMenuAction, bool canAddToContainer) : base(task, contextMenuAction, canAddToContainer)
		{
		}

		public string MapUniqueId { get; set; }

		public int? MapId { get; set; }

		public NetTopologySuite.Geometries.Geometry LocationGeometry { get; set; }

		public List<MapLocation> Locations { get; set; }

		public bool Draggable { get; set; }

		public bool TappableOnMap { get; set; } = true;

		public DateTime? Date { get; set; }

		public MapMarkerType MarkerType { get; set; }

		public float ZIndex { get; set; }

		public Func<Task> TapActionAsync { get; set; }

		public bool ShowMarkerOnMap { get; set; }

		public Color? Colour { get; set; }

		public bool Hidden { get; set; }

		/// <summary>
		/// Falls back to "Task" when the record had no name.
		/// </summary>
		public override string ToString()
		{
			return Name ?? "Task";
		}
	}
}
