/*
 * Backs one row of a timesheet for a single timesheet type, holding its entered hours and minutes,
 * quantity, start and end times, multiplier and unit. When the type is tied to an asset type, the
 * row also holds a chain of asset-hierarchy levels. Each text property bound to an input has a
 * parsed int or decimal twin, and the setters keep the two in sync. User edits set a sticky
 * Changed flag and raise events for the owning screen. Start and end times are pinned to
 * TimesheetDate, kept within a day of each other and turned into hours and minutes. BuildHierarchy
 * must run before any asset can be selected; it wires each level's selection back into
 * SetSelectedAsset, and ViewDisappeared detaches those handlers.
 */
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using static NormeTix.Constants;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using Acr.UserDialogs;
using static NormeTix.DatabaseValue;
using Unit = NormeTix.Models.Unit;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The row holds no reference to the screen that owns it. It reports adds, deletes, time edits,
    /// asset picks and a finished hierarchy only through the events below and the TimeChanged
    /// callback.
    /// </summary>
    public class TimesheetTypeViewModel : MvxViewModel
    {
        private readonly IReadableRepositoryAsync<Unit> _unitRepository;
        /// <summary>
        /// Neither contract repository is read in this class. Both are handed to each
        /// TimesheetAssetHierarchyViewModel that BuildHierarchy creates.
        /// </summary>
        private readonly IReadableRepositoryAsync<ContractAsset> _contractAssetRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IAssetService _assetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IMvxNavigationService _navigationService;
        private readonly ILogService _logService;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// timesheetType must not be null, because its fields are read straight away. timesheetItem
        /// may be null for a row that has not been saved yet; TimesheetItemID then stays null and
        /// the row gets a fresh GUID as its UniqueID.
        /// </summary>
        public TimesheetTypeViewModel(IAssetService assetService,
                                      IReadableRepositoryAsync<Unit> unitRepository,
                                      IReadableRepositoryAsync<ContractAsset> contractAssetRepository,
                                      IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
                                      IAssetTypeService assetTypeService,
                                      IDbSettingService dbSettingService,
                                      ICrashReportingService crashReportingService,
                                      IMvxNavigationService navigationService,
                                      ILogService logService,
                                      IUserDialogs userDialogService,
                                      TimesheetTypeWithCompany timesheetType,
                                      AssetType assetType,
                                      TimesheetItem timesheetItem,
                                      List<AssetType> allAssetTypes,
                                      List<AssetGroup> allAssetGroups,
                                      List<AssetDefinition> assetDefinitions,
                                      int contractID,
                                      List<int> allowedViewAssetTypeIds)
        {
            _unitRepository = unitRepository;
            _contractAssetRepository = contractAssetRepository;
            _contractSettingRepository = contractSettingRepository;
            _assetService = assetService;
            _assetTypeService = assetTypeService;
            _dbSettingService = dbSettingService;
            _crashReportingService = crashReportingService;
            _navigationService = navigationService;
            _logService = logService;
            _userDialogService = userDialogService;
            TimesheetType = timesheetType;
            ContractId = contractID;
            TimesheetTypeName = timesheetType.Name;
            MultiplierName = timesheetType.MultiplierName;
            TimesheetTypeID = timesheetType._id;
            TimesheetItemID = timesheetItem?._id;
            // The stored numeric type is cast directly to the enum, which every Show* property and
            // IsBlank branch on.
            Type = (TimesheetTypeType)timesheetType.Type;
            CompanyId = timesheetType.CompanyID;
            ChildCompanyRateId = timesheetType.ChildCompanyRateID;
            AssetTypeId = timesheetType.AssetTypeID;
            AssetType = assetType;
            AllAssetTypes = allAssetTypes;
            AllAssetGroups = allAssetGroups;
            AssetDefinitions = assetDefinitions;
            UniqueID = timesheetItem?.UniqueID ?? Guid.NewGuid().ToString();
            // The list is created only when an asset type is given. BuildHierarchy inserts levels
            // into it, and without one it stays null, which ChildLevel and AnyInHierarchySelected
            // treat as having no levels.
            if (assetType != null)
            {
                AssetHierarchy = new List<TimesheetAssetHierarchyViewModel>();
            }
            _alllowedViewAssetTypeIds = allowedViewAssetTypeIds;
        }

        /// <summary>
        /// The owner subscribes to these. AddItemForType passes this row back through
        /// ItemAddedEventArgs. HoursMinutesChanged fires on Hours and Minutes edits while Changed
        /// is true. HierarchyBuilt fires once the level for the row's own asset type has been
        /// built.
        /// </summary>
        public event EventHandler<ItemAddedEventArgs> AddItemForType;
        public event EventHandler<EventArgs> AssetSelected;
        public event EventHandler<EventArgs> DeleteItem;
        public event EventHandler<EventArgs> HoursMinutesChanged;
        public event EventHandler<EventArgs> HierarchyBuilt;

        public List<AssetType> AllAssetTypes { get; set; }
        public List<AssetGroup> AllAssetGroups { get; set; }
        public List<AssetDefinition> AssetDefinitions { get; set; }

        /// <summary>
        /// Ordered from the topmost parent asset type at index 0 down to the row's own asset type,
        /// because BuildHierarchy always inserts at the front as it walks upward.
        /// </summary>
        private List<TimesheetAssetHierarchyViewModel> _assetHierarchy;
        public List<TimesheetAssetHierarchyViewModel> AssetHierarchy
        {
            get { return _assetHierarchy; }
            set { SetProperty(ref _assetHierarchy, value, nameof(AssetHierarchy)); }
        }

        /// <summary>
        /// Awaited by PickTime with true after the user picks a start or end time through the
        /// dialog. It is not called when StartDate or EndDate are set in code.
        /// </summary>
        public Func<TimesheetTypeViewModel, bool, Task> TimeChanged { get; set; }

        /// <summary>
        /// The level whose asset type equals AssetTypeId. It is null when there is no hierarchy,
        /// and the Show* properties then fall back to visible.
        /// </summary>
        public TimesheetAssetHierarchyViewModel ChildLevel => AssetHierarchy?.FirstOrDefault(ah => ah.IsChildLevel);

        /// <summary>
        /// Subscriptions to each hierarchy level's AssetSelectedEvent. BuildHierarchy attaches them
        /// and ViewDisappeared detaches them.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();

        /// <summary>
        /// SetSelectedAsset is started without being awaited, so the level that raised the event
        /// does not wait for the unit lookup or the UI updates.
        /// </summary>
        void Level_AssetSelected(object sender, AssetSelectedEventArgs e) => TaskExtensions.DoNotAwait(SetSelectedAsset(e.Asset));
 
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Unhooks every hierarchy level so that their selection events no longer reach this
            // row after the view is gone.
            _handlers.ForEach(handler => handler.RemoveHandler());
        }


        /// <summary>
        /// The Hours, Minutes, Quantity, StartDate and EndDate setters only ever OR into this flag.
        /// Once an edit sets it, it stays true; nothing in this class sets it back to false.
        /// </summary>
        private bool _changed;
        public bool Changed
        {
            get { return _changed; }
            set { SetProperty(ref _changed, value, nameof(Changed)); }
        }

        private int _companyId;
        public int CompanyId
        {
            get { return _companyId; }
            set { SetProperty(ref _companyId, value, nameof(CompanyId)); }
        }

        private int _contractId;
        public int ContractId
        {
            get { return _contractId; }
            set { SetProperty(ref _contractId, value, nameof(ContractId)); }
        }

        private int? _assetTypeId;
        public int? AssetTypeId
        {
            get { return _assetTypeId; }
            set
            {
                SetProperty(ref _assetTypeId, value, nameof(AssetTypeId));
                // ShowDeleteButton depends on whether the row has an asset type, so its binding is
                // refreshed here.
                RaisePropertyChanged(nameof(ShowDeleteButton));
            }
        }

        private int? _childCompanyRateId;

        public int? ChildCompanyRateId
        {
            get { return _childCompanyRateId; }
            set { SetProperty(ref _childCompanyRateId, value, nameof(ChildCompanyRateId)); }
        }

        private string _timesheetTypeName;
        public string TimesheetTypeName
        {
            get { return _timesheetTypeName; }
            set
            {
                SetProperty(ref _timesheetTypeName, value, nameof(TimesheetTypeName));
                RaisePropertyChanged(nameof(TimesheetTypeRowTitle));
            }
        }

        /// <summary>
        /// Appended to the row title in brackets. It also gates ShowTimeTotal, which is shown only
        /// for no suffix, a suffix of "1", or an asset-typed row.
        /// </summary>
        private string _rowSuffix;
        public string RowSuffix
        {
            get { return _rowSuffix; }
            set
            {
                SetProperty(ref _rowSuffix, value, nameof(RowSuffix));
                RaisePropertyChanged(nameof(TimesheetTypeRowTitle));
                RaisePropertyChanged(nameof(ShowTimeTotal));
            }
        }

        /// <summary>
        /// For example, name "Travel" with suffix "2" gives "Travel (2)". A blank or whitespace
        /// suffix gives just the name.
        /// </summary>
        public string TimesheetTypeRowTitle
        {
            get
            {
                return string.IsNullOrWhiteSpace(RowSuffix) ? TimesheetTypeName : $"{TimesheetTypeName} ({RowSuffix})";
            }
        }

        private string _multiplierName;
        public string MultiplierName
        {
            get { return _multiplierName; }
            set
            {
                SetProperty(ref _multiplierName, value, nameof(MultiplierName));
                // ShowMultiplier is hidden whenever this name is blank.
                RaisePropertyChanged(nameof(ShowMultiplier));
            }
        }
        /// <summary>
        /// Text form of the multiplier as typed. Text that does not parse as an int, including null
        /// or "", leaves MultiplierInt null. The parsed value goes into the backing field directly
        /// so that the MultiplierInt setter does not run and write the text back.
        /// </summary>
        private string _multiplier;
        public string Multiplier
        {
            get { return _multiplier; }
            set
            {
                SetProperty(ref _multiplier, value, nameof(Multiplier));
                if (int.TryParse(value, out int multiplierInt))
                {
                    _multiplierInt = multiplierInt;
                }
                else
                {
                    _multiplierInt = null;
                }
                RaisePropertyChanged(() => MultiplierInt);
            }
        }

        /// <summary>
        /// Numeric twin of Multiplier. Setting it rewrites the text field directly, with null
        /// becoming "", and raises a change for Multiplier only, so the Multiplier setter's parsing
        /// is skipped.
        /// </summary>
        private int? _multiplierInt;
        public int? MultiplierInt
        {
            get { return _multiplierInt; }
            set
            {
                SetProperty(ref _multiplierInt, value, nameof(MultiplierInt));
                if (value == null)
                {
                    _multiplier = "";
                }
                else
                {
                    _multiplier = value.Value.ToString();
                }
                RaisePropertyChanged(() => Multiplier);
            }
        }

        /// <summary>
        /// Hours and minutes added to the displayed total from outside this row's own inputs. They
        /// do not count toward IsBlank or Changed.
        /// </summary>
        private int _otherHours;
        public int OtherHours
        {
            get { return _otherHours; }
            set
            {
                SetProperty(ref _otherHours, value, nameof(OtherHours));
                RaisePropertyChanged(() => TotalHoursAndMinutes);
            }
        }

        private int _otherMinutes;
        public int OtherMinutes
        {
            get { return _otherMinutes; }
            set
            {
                SetProperty(ref _otherMinutes, value, nameof(OtherMinutes));
                RaisePropertyChanged(() => TotalHoursAndMinutes);
            }
        }

        /// <summary>
        /// Text of the hours input. It is parsed into HoursInt the same way Multiplier is parsed
        /// into MultiplierInt.
        /// </summary>
        private string _hours;
        public string Hours
        {
            get { return _hours; }
            set
            {
                // Null and "" compare as equal here, so clearing an already empty field does not
                // mark the row as changed.
                Changed |= (_hours ?? string.Empty) != (value ?? string.Empty);
                SetProperty(ref _hours, value, nameof(Hours));
                if (int.TryParse(value, out int hoursInt))
                {
                    _hoursInt = hoursInt;
                }
                else
                {
                    _hoursInt = null;
                }
                RaisePropertyChanged(() => HoursInt);
                RaisePropertyChanged(() => TotalHoursAndMinutes);
                RaisePropertyChanged(() => ShowDeleteButton);
                // Changed is sticky, so after the first real edit every later assignment raises
                // HoursMinutesChanged, including one that repeats the same value.
                if (Changed)
                {
                    HoursMinutesChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Writing this, as CalculateHoursMinutesFromStartEndDate does, updates the text and its
        /// binding but does not touch Changed or raise HoursMinutesChanged. Only the Hours setter
        /// does those.
        /// </summary>
        private int? _hoursInt;
        public int? HoursInt
        {
            get { return _hoursInt; }
            set
            {
                SetProperty(ref _hoursInt, value, nameof(HoursInt));
                if (value == null)
                {
                    _hours = "";
                }
                else
                {
                    _hours = value.Value.ToString();
                }

                RaisePropertyChanged(() => Hours);
            }
        }

        /// <summary>
        /// Minutes text input. It follows the same rules as Hours: null and "" compare as equal for
        /// Changed, unparsable text leaves MinutesInt null, and HoursMinutesChanged fires while
        /// Changed is true.
        /// </summary>
        private string _minutes;
        public string Minutes
        {
            get { return _minutes; }
            set
            {
                Changed |= (_minutes ?? string.Empty) != (value ?? string.Empty);
                SetProperty(ref _minutes, value, nameof(Minutes));
                if (int.TryParse(value, out int minutesInt))
                {
                    _minutesInt = minutesInt;
                }
                else
                {
                    _minutesInt = null;
                }
                RaisePropertyChanged(() => MinutesInt);
                RaisePropertyChanged(() => TotalHoursAndMinutes);
                RaisePropertyChanged(() => ShowDeleteButton);
                if (Changed)
                {
                    HoursMinutesChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Numeric twin of Minutes. Like HoursInt, it writes the text field directly and skips
        /// Changed and the change event.
        /// </summary>
        private int? _minutesInt;
        public int? MinutesInt
        {
            get { return _minutesInt; }
            set
            {
                SetProperty(ref _minutesInt, value, nameof(MinutesInt));
                if (value == null)
                {
                    _minutes = "";
                }
                else
                {
                    _minutes = value.Value.ToString();
                }
                RaisePropertyChanged(() => Minutes);
            }
        }

        /// <summary>
        /// Minutes above 59 carry into the hours. For example, hours "2", minutes "50", OtherHours
        /// 1 and OtherMinutes 20 give minutes 70, hours 2+1+1=4 and a result of "4:10". Unparsed
        /// entries count as 0.
        /// </summary>
        public string TotalHoursAndMinutes
        {
            get
            {
                var minutes = (_minutesInt ?? 0) + OtherMinutes;
                var hours = (_hoursInt ?? 0) + OtherHours + Math.Floor(minutes / 60d);
                minutes = minutes % 60;

                return $"{hours}:{minutes:00}";
            }
        }

        /// <summary>
        /// Quantity text input, parsed with decimal.TryParse under the current culture. Changed is
        /// marked the same way as for Hours, but no event is raised.
        /// </summary>
        private string _quantity;
        public string Quantity
        {
            get { return _quantity; }
            set
            {
                Changed |= (_quantity ?? string.Empty) != (value ?? string.Empty);
                SetProperty(ref _quantity, value, nameof(Quantity));
                if (decimal.TryParse(value, out decimal quantity))
                {
                    _quantityDecimal = quantity;
                }
                else
                {
                    _quantityDecimal = null;
                }
                RaisePropertyChanged(() => QuantityDecimal);
                RaisePropertyChanged(() => ShowDeleteButton);
            }
        }

        private decimal? _quantityDecimal;
        public decimal? QuantityDecimal
        {
            get { return _quantityDecimal; }
            set
            {
                SetProperty(ref _quantityDecimal, value, nameof(QuantityDecimal));
                if (value == null)
                {
                    _quantity = "";
                }
                else
                {
                    _quantity = value.Value.ToString();
                }
                RaisePropertyChanged(() => Quantity);
            }
        }

        /// <summary>
        /// Name of the selected asset's unit, filled by SetSelectedAsset and
        /// SetSelectedAssetAndParents. It is shown only for types that are not time based.
        /// </summary>
        private string _unit;
        public string Unit
        {
            get { return _unit; }
            set
            {
                SetProperty(ref _unit, value, nameof(Unit));
                RaisePropertyChanged(nameof(ShowUnit));
            }
        }

        /// <summary>
        /// Changing the day moves the existing start and end times onto the new date while keeping
        /// their time of day. Both assignments go through the setters, so the times are
        /// re-adjusted, hours and minutes are recalculated, and Changed can be set.
        /// </summary>
        private DateTime _timesheetDate;
        public DateTime TimesheetDate
        {
            get { return _timesheetDate; }
            set
            {
                _timesheetDate = value;
                var startTimeSpan = StartDate?.TimeOfDay;
                var endTimeSpan = EndDate?.TimeOfDay;
                StartDate = startTimeSpan?.MergeIntoDateTime(value);
                EndDate = endTimeSpan?.MergeIntoDateTime(value);
                // Adding a null TimeSpan? gives null, so an unset default stays unset.
                DefaultStartDate = TimesheetDate.Date + DefaultStartDate?.TimeOfDay;
                DefaultEndDate = TimesheetDate.Date + DefaultEndDate?.TimeOfDay;
            }
        }

        private DateTime? _startTime;

        /// <summary>
        /// Start of a TimeSpan row. A real change marks Changed, pulls the pair within one day and
        /// recalculates HoursInt and MinutesInt.
        /// </summary>
        public DateTime? StartDate
        {
            get { return _startTime; }
            set
            {
                bool changed = _startTime != value;
                Changed |= changed;
                SetProperty(ref _startTime, value, nameof(StartDate));
                // AdjustDateForStartAndEndDates can assign StartDate again. That nested call runs
                // this setter once more before the outer call goes on to calculate.
                if (changed)
                {
                    AdjustDateForStartAndEndDates();
                    CalculateHoursMinutesFromStartEndDate();
                }
                RaisePropertyChanged(() => StartTimeString);
                RaisePropertyChanged(() => TotalHoursAndMinutes);
                RaisePropertyChanged(() => ShowDeleteButton);
            }
        }

        private DateTime? _endTime;

        public DateTime? EndDate
        {
            get { return _endTime; }
            set
            {
                bool changed = _endTime != value;
                Changed |= changed;
                SetProperty(ref _endTime, value, nameof(EndDate));
                if (changed)
                {
                    AdjustDateForStartAndEndDates();
                    CalculateHoursMinutesFromStartEndDate();
                }
                RaisePropertyChanged(() => EndTimeString);
                RaisePropertyChanged(() => TotalHoursAndMinutes);
                RaisePropertyChanged(() => ShowDeleteButton);
            }
        }

        /// <summary>
        /// Formatted with the company's time format. "--:--" is shown while no time is set.
        /// </summary>
        public string StartTimeString
        {
            get { return _startTime?.ToString(CompanySettings.TimeFormat) ?? "--:--"; }
        }

        public string EndTimeString
        {
            get { return _endTime?.ToString(CompanySettings.TimeFormat) ?? "--:--"; }
        }

        /// <summary>
        /// Times held back for asset-typed rows until an asset is chosen. SetStartAndEndTimes fills
        /// them, and SetSelectedAsset copies them into any empty start or end. They skip the
        /// setters' adjustment and do not mark Changed.
        /// </summary>
        public DateTime? DefaultStartDate { get; set; }

        public DateTime? DefaultEndDate { get; set; }

        private string _uniqueID;
        public string UniqueID
        {
            get { return _uniqueID; }
            set { SetProperty(ref _uniqueID, value, nameof(UniqueID)); }
        }

        /// <summary>
        /// True only for non-blank units on types other than HoursMinutes and TimeSpan, whose
        /// totals are shown as time instead.
        /// </summary>
        public bool ShowUnit => !string.IsNullOrWhiteSpace(_unit) && !new[] { TimesheetTypeType.HoursMinutes, TimesheetTypeType.TimeSpan }.Contains(Type);

        private TimesheetTypeType _type;
        public TimesheetTypeType Type
        {
            get { return _type; }
            set
            {
                SetProperty(ref _type, value, nameof(Type));
                RaisePropertyChanged(() => ShowUnit);
                RaisePropertyChanged(() => ShowQuantity);
                RaisePropertyChanged(() => ShowTime);
                RaisePropertyChanged(() => ShowTimeTotal);
                RaisePropertyChanged(() => ShowStartTime);
                RaisePropertyChanged(() => ShowEndTime);
            }
        }

        /// <summary>
        /// Each read builds a new command instance.
        /// </summary>
        public ICommand AddItemCommand
        {
            get { return new MvxCommand(AddItem); }
        }

        public void AddItem()
        {
            AddItemForType?.Invoke(this, new ItemAddedEventArgs()
            {
                ItemViewModel = this
            });
        }


        /// <summary>
        /// For a TimeSpan row without an asset type, a half-filled pair of times is cleared on the
        /// spot and DeleteItem is not raised. In every other case, including both times set, the
        /// owner is asked to delete the row.
        /// </summary>
        public ICommand DeleteItemCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if ((Type == TimesheetTypeType.TimeSpan) && (AssetTypeId == null))
                    {
                        if ((StartDate == null) || (EndDate == null))
                        {
                            StartDate = null;
                            EndDate = null;
                            // A null multiplier fails parsing, so MultiplierInt also becomes null.
                            Multiplier = null;
                            return;
                        }
                    }
                    DeleteItem?.Invoke(this, new EventArgs());
                });
            }
        }

        private int? _timesheetItemID;
        public int? TimesheetItemID
        {
            get { return _timesheetItemID; }
            set
            {
                SetProperty(ref _timesheetItemID, value, nameof(TimesheetItemID));
                RaisePropertyChanged(nameof(ShowDeleteButton));
            }
        }

        private int _timesheetTypeID;
        public int TimesheetTypeID
        {
            get { return _timesheetTypeID; }
            set { SetProperty(ref _timesheetTypeID, value, nameof(TimesheetTypeID)); }
        }

        private AssetType _assetType;
        public AssetType AssetType
        {
            get { return _assetType; }
            set
            {
                SetProperty(ref _assetType, value, nameof(AssetType));
                RaisePropertyChanged(nameof(AssetTypeName));
            }
        }

        public string AssetTypeName 
        { 
            get { return AssetType?.Name ?? string.Empty; }
        }


        private TimesheetTypeWithCompany _timesheetType;
        public TimesheetTypeWithCompany TimesheetType
        {
            get { return _timesheetType; }
            set { SetProperty(ref _timesheetType, value, nameof(TimesheetType)); }
        }

        /// <summary>
        /// Hidden when there is no multiplier name. Otherwise it follows the child level's
        /// visibility, or is shown when there is no hierarchy.
        /// </summary>
        public bool ShowMultiplier
        {
            get
            {
                if (string.IsNullOrWhiteSpace(MultiplierName)) return false;
                return ChildLevel?.IsVisible ?? true;
            }
        }

        /// <summary>
        /// Only Quantity and Number types show the quantity input. The time inputs below are chosen
        /// from Type in the same way, and each defers to the child level's visibility.
        /// </summary>
        public bool ShowQuantity
        {
            get
            {
                if (Type == TimesheetTypeType.Quantity || Type == TimesheetTypeType.Number)
                {
                    return ChildLevel?.IsVisible ?? true;
                }
                return false;
            }
        }

        public bool ShowTime
        {
            get
            {
                if (Type == TimesheetTypeType.HoursMinutes)
                {
                    return ChildLevel?.IsVisible ?? true;
                }
                return false;
            }
        }

        /// <summary>
        /// For time-based types, the total is shown only on an unsuffixed or first ("1") row, or on
        /// any row with an asset type. This lets split rows without assets avoid repeating the
        /// total.
        /// </summary>
        public bool ShowTimeTotal
        {
            get
            {
                if (new[] { TimesheetTypeType.HoursMinutes, TimesheetTypeType.TimeSpan }.Contains(Type))
                {
                    if (string.IsNullOrWhiteSpace(RowSuffix) || RowSuffix == "1" || AssetTypeId != null)
                    {
                        return ChildLevel?.IsVisible ?? true;
                    }
                }
                return false;
            }
        }

        public bool ShowStartTime
        {
            get
            {
                if (Type == TimesheetTypeType.TimeSpan)
                {
                    return ChildLevel?.IsVisible ?? true;
                }
                return false;
            }
        }

        public bool ShowEndTime
        {
            get
            {
                if (Type == TimesheetTypeType.TimeSpan)
                {
                    return ChildLevel?.IsVisible ?? true;
                }
                return false;
            }
        }

        /// <summary>
        /// Says whether the row's value for its type has been left empty. HoursMinutes is blank
        /// unless either field is non-blank and parsed as an int; Number and Quantity need a parsed
        /// quantity; TimeSpan needs both times. Other types are never blank.
        /// </summary>
        public bool IsBlank
        {
            get
            {
                // For example, Hours "abc" with Minutes "" counts as blank, because neither field
                // parsed, while Hours "" with Minutes "15" does not.
                if (Type == TimesheetTypeType.HoursMinutes && !(!string.IsNullOrWhiteSpace(Hours) && HoursInt != null || !string.IsNullOrWhiteSpace(Minutes) && MinutesInt != null)) return true;
                if (new[] { TimesheetTypeType.Number, TimesheetTypeType.Quantity }.Contains(Type) && !(!string.IsNullOrWhiteSpace(Quantity) && QuantityDecimal.HasValue)) return true;
                if (Type == TimesheetTypeType.TimeSpan) return StartDate == null || EndDate == null;
                return false;
            }
        }

        private bool _showingAnyDeleteButtons;
        public bool ShowingAnyDeleteButtons
        {
            get { return _showingAnyDeleteButtons; }
            set { SetProperty(ref _showingAnyDeleteButtons, value, nameof(ShowingAnyDeleteButtons)); }
        }

        /// <summary>
        /// True as soon as any level has a group or an asset selected. A null entry in the list is
        /// skipped.
        /// </summary>
        private bool AnyInHierarchySelected
        {
            get
            {
                if (AssetHierarchy != null)
                {
                    foreach (var assetH in AssetHierarchy)
                    {
                        if (assetH?.SelectedGroup != null || assetH?.SelectedAsset != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the button shows in two cases. The first is an
        /// unsaved asset-typed row that has either a hierarchy selection or a non-blank value. The
        /// second is any TimeSpan row with at least one time set.
        /// </summary>
        public bool ShowDeleteButton => (TimesheetItemID == null &&
                                         AssetTypeId != null && (AnyInHierarchySelected || !IsBlank) ||
                                         Type == TimesheetTypeType.TimeSpan && (StartDate != null || EndDate != null));

        public bool IsAssetSelected
        {
            get
            {
                if (AssetTypeId != null)
                {
                    return ChildLevel?.SelectedAsset != null;
                }
                return false;
            }
        }

        /// <summary>
        /// The row must have a selected child asset, and the row's asset type must be in the
        /// allowed-view list. A null list gives false.
        /// </summary>
        public bool ShowOpenAsset { get => IsAssetSelected && (_alllowedViewAssetTypeIds?.Contains(AssetTypeId ?? 0) ?? false); }

        private readonly List<int> _alllowedViewAssetTypeIds;

        /// <summary>
        /// Builds one level for assetType from the given assets, puts it in front of the current
        /// levels and makes it the parent of the previous top level. It then recurses with the
        /// parent assets of those assets, so the levels end up ordered from the top parent down to
        /// the child. The recursion stops when no asset has a parent or the parent type is unknown.
        /// </summary>
        public async Task BuildHierarchy(
            IAssetService assetService,
            IReadableRepositoryAsync<AssetGroup> assetGroupRepository,
            List<AssetCore> assets,
            List<AssetGroup> allAssetGroups,
            List<AssetDefinition> assetDefinitions,
            AssetType assetType,
            int contractID)
        {
            // This also ends the recursion when AllAssetTypes holds no type for the parent assets.
            if ((assetType == null) || (assets == null)) return;

            // Only groups that the given assets belong to are offered at this level.
            List<int> availableAssetGroupIDs = assets.Where(a => a.AssetGroupID != null).Select(a => a.AssetGroupID.Value)
                .ToList();
            List<AssetGroup> assetGroups = allAssetGroups.Where(ag => availableAssetGroupIDs.Contains(ag._id)).ToList();

            AssetDefinition assetDefinition =
                assetDefinitions.Find(ad => ad.AssetTypeID == assetType._id);
            string assetDefinitionName;
            // "Asset Group" is used when no definition matches this asset type or its display name
            // is blank.
            if (!string.IsNullOrWhiteSpace(assetDefinition?.DisplayName))
            {
                assetDefinitionName = assetDefinition?.DisplayName;
            }
            else
            {
                assetDefinitionName = "Asset Group";
            }
            // True only for the level built for the row's own asset type. ChildLevel finds that
            // level, and it is the only one that raises HierarchyBuilt.
            var isChild = assetType._id == AssetTypeId;
            var assetHierarchyLevel = new TimesheetAssetHierarchyViewModel(assetService, assetGroupRepository, _contractAssetRepository, _contractSettingRepository, _dbSettingService, _logService, _userDialogService, CompanyId, assetType, assetGroups, assetDefinitionName, isChild, contractID, TimesheetType, assets);
            _handlers.Add(new Handler<EventHandler<AssetSelectedEventArgs>>(
                Level_AssetSelected,
                handler => assetHierarchyLevel.AssetSelectedEvent += handler,
                handler => assetHierarchyLevel.AssetSelectedEvent -= handler));
            // Only the handler just added is attached; those of earlier levels already are.
            _handlers.Last().AddHandler();
            // The current first entry is the level built just before this one, one step further
            // down, so the new level becomes its parent.
            if (!AssetHierarchy.IsNullOrEmpty())
            {
                AssetHierarchy[0].ParentInHierarchy = assetHierarchyLevel;
            }
            AssetHierarchy.Insert(0, assetHierarchyLevel);
            // Keeps only the assets that have a parent. The lookup below passes every one of those
            // IDs, duplicates included.
            var parentAssetIDs = assets.ConvertAll(a => a.ParentAssetID).Cast<int?>().Where(id => id.HasValue);
            if (!parentAssetIDs.IsNullOrEmpty())
            {
                List<AssetCore> parentAssets = await _assetService.GetAssetCores(new AssetFilter
                {
                    AssetIds = parentAssetIDs.Select(id => id.Value).ToList()
                });
                if (!parentAssets.IsNullOrEmpty())
                {
                    // The parent level's type is taken from the first parent asset returned, so
                    // all parents are treated as sharing one asset type.
                    var parentAssetType = AllAssetTypes.Find(at => at._id == parentAssets[0].AssetTypeID);
                    await this.BuildHierarchy(assetService, assetGroupRepository, parentAssets, allAssetGroups, assetDefinitions, parentAssetType, contractID);
                }
            }

            // Each call is awaited, including the nested ones, so by this point every parent level
            // above has been built. The child call raises HierarchyBuilt only after the whole
            // chain is complete.
            await RaisePropertyChanged(() => ChildLevel);
            if (isChild)
            {
                HierarchyBuilt?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Selects assetID on level and then walks up ParentInHierarchy, selecting each ancestor
        /// asset and its group. IgnoreParentSelection is held true on each level while its parents
        /// are being set, and is cleared once the parents are done.
        /// </summary>
        public async Task SetAssetOnLevelAndAbove(TimesheetAssetHierarchyViewModel level, int assetID)
        {
            level.IgnoreParentSelection = true;
            // A level that has no loaded assets loads them first, so that the selection can find
            // the asset.
            if ((level.AssetList?.Count ?? 0) == 0)
                await level.PopulateAssets();
            level.SetSelectedAsset(assetID);
            
            // The full asset core is fetched to learn its group and its parent. If it is not
            // found, the group is cleared and the walk stops at this level.
            List<AssetCore> assets = await _assetService.GetAssetCores(new AssetFilter
            {
                AssetIds = new List<int>() { assetID }
            });
            AssetCore asset = assets.IsNullOrEmpty() ? null : assets[0];
            level.SetSelectedGroup(asset?.AssetGroupID);
            if (asset?.ParentAssetID != null && level.ParentInHierarchy != null)
            {
                List<AssetCore> parentAssets = await _assetService.GetAssetCores(new AssetFilter
                {
                    AssetIds = new List<int>() {asset?.ParentAssetID ?? 0}
                });
                AssetCore parentAsset = parentAssets.IsNullOrEmpty() ? null : parentAssets[0];
                // If the parent lookup finds nothing, 0 is passed up as the asset ID.
                await this.SetAssetOnLevelAndAbove(level.ParentInHierarchy, parentAsset?._id ?? 0);
                
            }
            level.IgnoreParentSelection = false;
        }

        /// <summary>
        /// Restores a saved selection from the child level up through its parents, then sets the
        /// unit from the child's selected asset. ChildLevel must exist, because
        /// SetAssetOnLevelAndAbove uses the level without a null check.
        /// </summary>
        public async Task SetSelectedAssetAndParents(int assetID)
        {
            await  SetAssetOnLevelAndAbove(ChildLevel, assetID);

            var unit = await _unitRepository.FindAsync(ChildLevel?.SelectedAsset?.UnitID);

            Unit = unit?.Name;
        }

        /// <summary>
        /// Clears the group on every level. AssetHierarchy must not be null here.
        /// ClearSelectedAsset below does the same for assets.
        /// </summary>
        public async Task ClearSelectedGroup()
        {
            AssetHierarchy.ForEach(ah => ah.SetSelectedGroup(null));
            await RaisePropertyChanged(() => ShowDeleteButton);
        }

        public async Task ClearSelectedAsset()
        {
            AssetHierarchy.ForEach(ah => ah.SetSelectedAsset(null));
            await RaisePropertyChanged(() => ShowDeleteButton);
        }

        /// <summary>
        /// Runs whenever any hierarchy level raises AssetSelectedEvent. Visibility is refreshed
        /// first because it depends on the child level. The child's selection, unit, default times
        /// and the AssetSelected event follow only when a child level exists.
        /// </summary>
        public async Task SetSelectedAsset(AssetCore asset)
        {
            await RaisePropertyChanged(() => ShowMultiplier);
            await RaisePropertyChanged(() => ShowTime);
            await RaisePropertyChanged(() => ShowTimeTotal);
            await RaisePropertyChanged(() => ShowQuantity);
            if (ChildLevel != null)
            {
                ChildLevel.SetSelectedAsset(asset?._id);
                await RaisePropertyChanged(() => ShowDeleteButton);
                await RaisePropertyChanged(() => ShowOpenAsset);
                var unit = await _unitRepository.FindAsync(ChildLevel?.SelectedAsset?.UnitID);
                Unit = unit?.Name;

                // ??= fills only times that are still empty, so times the user already set are
                // kept. Assigning a time runs the StartDate and EndDate setters, which adjust the
                // pair and recalculate the hours.
                if (Type == TimesheetTypeType.TimeSpan) {
                    StartDate ??= DefaultStartDate;
                    EndDate ??= DefaultEndDate;
                }

                AssetSelected?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes asset details returned from the edit-asset screen to the child level. It does
        /// nothing when there is no hierarchy or no child level.
        /// </summary>
        public void UpdateAssetDetails(AssetDetails assetDetails)
        {
            if (ChildLevel == null) return;
            ChildLevel.UpdateSelectedAssetDetails(assetDetails);
        }


        /// <summary>
        /// Looks up the parent asset, the asset's type, the parent's type and the user's asset-type
        /// permissions. It then opens the edit-asset screen and applies any updated asset it
        /// returns. If the asset type is not found, reading its CompanyID throws and the catch
        /// block handles it.
        /// </summary>
        private async Task OpenAsset(int assetID, string assetUniqueID, int? parentAssetID, int assetTypeID, string assetName)
        {
            try
            {
                var parentAsset = await _assetService.Repository.FindAsync(a => a._id == parentAssetID);
                var assetType = await _assetTypeService.Repository.FindAsync(at => at._id == assetTypeID);
                var parentAssetTypeID = parentAsset?.AssetTypeID ?? 0;
                var parentAssetType = await _assetTypeService.Repository.FindAsync(at => at._id == parentAssetTypeID);
                var assetTypePermissions = await _assetTypeService.GetAssetTypePermissions();


                // The company falls back to App.CompanyID when the asset type has none. The ID
                // list is read from the "Preferred Assets" database setting, with "0" passed as
                // the second argument.
                var result = await _navigationService.Navigate<EditAssetTabViewModel,
                    EditAssetViewArguments,
                    EditAssetViewResult>(new EditAssetViewArguments
                {
                    AssetID = assetID,
                    AssetUniqueID = assetUniqueID,
                    AssetTypeID = assetTypeID,
                    CompanyID = assetType.CompanyID ?? App.CompanyID,
                    NotAssetIDs =
                        await _dbSettingService.GetIDList("Preferred Assets",
                            "0"),
                    ParentAssetTypeID = parentAssetType?._id,
                    AssetTypeIDsToView = assetTypePermissions.AllowedViewAssetTypeIds,
                    AssetTypeIDsToCreate = assetTypePermissions.AllowedCreateAssetTypeIds,
                    AssetTypeIDsToEdit = assetTypePermissions.AllowedEditAssetTypeIds,
                    AssetTypeIDsToDelete = assetTypePermissions.AllowedDeleteAssetTypeIds,
                    AssetTypeIDsToEditStage = assetTypePermissions.AllowedEditStageAssetTypeIds,
                });
                // Reached only when navigation does not throw; a null result (the screen left
                // without one) updates nothing. Any exception is logged and reported to the user.
                UpdateAssetDetails(result?.UpdatedAsset);
            }
            catch (Exception ex)
            {
                // The sync service is resolved here only to attach the last used host to the
                // critical log entry.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(level: LogLevel.Critical,
                      name: "EditInspectionViewModel",
                   detail: $"Failed to open selected asset {assetID}",
                exception: ex,
                host: fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync($"Failed to open the {assetName} asset, please report this issue.");
            }
        }

        /// <summary>
        /// Opens the child level's selected asset, if any.
        /// </summary>
        private async Task OpenSelectedAsset()
        {
            var asset = ChildLevel?.SelectedAsset;
            // The action is recorded even when no asset is selected, before the early return.
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(OpenSelectedAsset)} - {asset?._id}", nameof(EditJobViewModel));

            if (asset == null) return;
            await OpenAsset(asset._id, asset.UniqueID, asset.ParentAssetID, asset.AssetTypeID, asset.Name);
        }

        public ICommand OpenAssetCommand
        {
            get { return new MvxAsyncCommand(OpenSelectedAsset); }
        }

        /// <summary>
        /// Shows a time picker seeded with the current time of day. Cancelling changes nothing. On
        /// OK, the picked time is put on TimesheetDate, passed to setter, and TimeChanged is
        /// awaited.
        /// </summary>
        private async Task PickTime(DateTime? selectedTime, Action<DateTime?> setter)
        {
            var result = await _userDialogService.TimePromptAsync(new TimePromptConfig
            {
                SelectedTime = selectedTime?.TimeOfDay
            });

            if (result.Ok)
            {
                DateTime? selectedDateTime = result.SelectedTime.MergeIntoDateTime(TimesheetDate);
                setter(selectedDateTime);
                if (TimeChanged != null)
                {
                    await TimeChanged(this, true);
                }
            }
        }

        /// <summary>
        /// When the row needs no asset, or one is already selected, the times are applied at once.
        /// Otherwise they are stored as defaults, which SetSelectedAsset applies when an asset is
        /// picked.
        /// </summary>
        public void SetStartAndEndTimes(TimeSpan? startTime, TimeSpan? endTime)
        {
            if (AssetTypeId == null || (ChildLevel?.SelectedAsset != null))
            {
                StartDate = startTime?.MergeIntoDateTime(TimesheetDate);
                EndDate = endTime?.MergeIntoDateTime(TimesheetDate);
                AdjustDateForStartAndEndDates();
            }
            else
            {
                DefaultStartDate = startTime?.MergeIntoDateTime(TimesheetDate);
                DefaultEndDate = endTime?.MergeIntoDateTime(TimesheetDate);
            }
        }

        /// <summary>
        /// Keeps StartDate before EndDate and less than a day earlier; EndDate itself is never
        /// moved. For example, start 22:00 and end 06:00 on the same day moves the start to 22:00
        /// on the previous day, giving 8 hours. Start 09:00 on one day and end 10:00 the next moves
        /// the start to 09:00 on the end's day.
        /// </summary>
        private void AdjustDateForStartAndEndDates()
        {
            if (StartDate == null || EndDate == null) return;
            DateTime startDateTime = StartDate.Value;
            DateTime endDateTime = EndDate.Value;

            // Both checks use the values read on entry, not the reassigned StartDate. When the
            // first branch runs, end minus start is negative, so the second branch cannot also
            // run.
            if (startDateTime > endDateTime)
            {
                TimeSpan t = startDateTime.TimeOfDay;
                StartDate = t.MergeIntoDateTime(endDateTime.AddDays(-1));
            }
            if ((endDateTime - startDateTime).Days >= 1)
            {
                TimeSpan t = startDateTime.TimeOfDay;
                StartDate = t.MergeIntoDateTime(endDateTime);
            }
        }

        /// <summary>
        /// Sets HoursInt and MinutesInt from the span between the times, or clears both when either
        /// time is missing. Seconds are dropped first, so 08:15:40 to 17:45:10 gives 9 hours 30
        /// minutes.
        /// </summary>
        private void CalculateHoursMinutesFromStartEndDate()
        {
            if (StartDate == null || EndDate == null)
            {
                HoursInt = null;
                MinutesInt = null;
                return;
            }
            DateTime startDateTime = StartDate.Value;
            DateTime endDateTime = EndDate.Value;

            startDateTime = new DateTime(startDateTime.Year, startDateTime.Month, startDateTime.Day, startDateTime.Hour, startDateTime.Minute, 0);
            endDateTime = new DateTime(endDateTime.Year, endDateTime.Month, endDateTime.Day, endDateTime.Hour, endDateTime.Minute, 0);

            // TimeSpan.Hours is only the hours part, from 0 to 23. Whole days are left out, which
            // relies on AdjustDateForStartAndEndDates having run first in the setters.
            TimeSpan t = endDateTime - startDateTime;
            HoursInt = t.Hours;
            MinutesInt = t.Minutes;
        }

        /// <summary>
        /// The setter lambda goes through StartDate's property setter, so a picked time is adjusted
        /// and recalculated like any other assignment. The end-time command works the same way.
        /// </summary>
        public ICommand PickStartTimeCommand
        {
            get { return new MvxAsyncCommand(() => PickTime(StartDate, dt => StartDate = dt)); }
        }

        public ICommand PickEndTimeCommand
        {
            get { return new MvxAsyncCommand(() => PickTime(EndDate, dt => EndDate = dt)); }
        }
    }
}
