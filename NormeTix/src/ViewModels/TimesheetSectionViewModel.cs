/*
 * Drives one section of a timesheet screen: a set of company-rate pickers and the ordered rows of
 * timesheet types the user fills in. The constructor keeps its own list of every row and wires
 * each row's add, asset-selected, delete and time-changed callbacks to handlers here. Most of
 * those handlers end in DeleteOrAddRow, which can remove a row that has been blanked and then asks
 * AddNewItemRow for a fresh blank row of the same type. AddNewItemRow clones a row under a shared
 * lock, builds the clone's asset hierarchy, inserts it and rebuilds DisplayedTimesheetTypes. That
 * displayed list is a view of the full list, filtered by the selected company rates and merged in
 * place. PopulateCompanyRates fills CompanyRates, and choosing a rate there re-filters the rows
 * and adds blank rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using Unit = NormeTix.Models.Unit;
using NormeTix.Services;
using MvvmCross.Commands;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Models.Composite;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using System.Threading;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
	public class TimesheetSectionViewModel : MvxViewModel
	{
		/// <summary>
		/// Static, so a single permit is shared by every instance; AddNewItemRow waits on it so
		/// that row additions, often started without awaiting, run one at a time.
		/// </summary>
		private static readonly SemaphoreSlim _addRowLock = new SemaphoreSlim(1, 1);

		private readonly IReadableRepositoryAsync<CompanyRate> _companyRateRepository;
		private readonly IReadableRepositoryAsync<CompanyContract> _companyContractRepository;
		private readonly ITimesheetItemService _timesheetItemService;
		private readonly IAssetService _assetService;
		private readonly IReadableRepositoryAsync<AssetGroup> _assetGroupRepository;
		private readonly IReadableRepositoryAsync<Unit> _unitRepository;
		private readonly IReadableRepositoryAsync<Company> _companyRepository;
		private readonly IReadableRepositoryAsync<ContractAsset> _contractAssetRepository;
		private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
		private readonly IAssetTypeService _assetTypeService;
		private readonly IDbSettingService _dbSettingService;
		private readonly ICrashReportingService _crashReportingService;
		private readonly IMvxNavigationService _navigationService;
		private readonly ILogService _logService;
		private readonly IUserDialogs _userDialogService;

		private readonly int? _contractID;
		private readonly int? _ownerCompanyID;
		/// <summary>
		/// Existing timesheets, which may be null; they preselect rates in PopulateCompanyRates and
		/// exclude their own items in CalculateOtherTimesheetCounts.
		/// </summary>
		private readonly List<Timesheet> _timesheets;
		/// <summary>
		/// Every row, including rows hidden because their ChildCompanyRateId is not selected;
		/// DisplayedTimesheetTypes is derived from this list.
		/// </summary>
		private readonly List<TimesheetTypeViewModel> _timesheetTypes;
		private readonly List<int> _allowedViewAssetTypeIds;

		private bool _rateLoading = false;
		private bool _showRate;

		private int? _assetTypeId;
		private int? _timesheetTypeId;
		private DateTime _timesheetDate;
		private string _comments;
		private string _timesheetTypeName;
		private ThreadSafeObservableCollection<TimesheetCompanyRateViewModel> _companyRates = new ThreadSafeObservableCollection<TimesheetCompanyRateViewModel>();
		private bool _editable = true;
		private ThreadSafeObservableCollection<TimesheetTypeViewModel> _displayedTimesheetTypes = new ThreadSafeObservableCollection<TimesheetTypeViewModel>();

		public TimesheetSectionViewModel(IReadableRepositoryAsync<CompanyRate> companyRateRepository,
			IReadableRepositoryAsync<CompanyContract> companyContractRepository,
			IReadableRepositoryAsync<Unit> unitRepository, IReadableRepositoryAsync<ContractAsset> contractAssetRepository,
			IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
			ITimesheetItemService timesheetItemService, List<TimesheetTypeViewModel> timesheetTypes, IAssetService assetService,
			IReadableRepositoryAsync<AssetGroup> assetGroupRepository, IReadableRepositoryAsync<Company> companyRepository, IAssetTypeService assetTypeService,
			IDbSettingService dbSettingService, ICrashReportingService crashReportingService,
			IMvxNavigationService navigationService, ILogService logService, IUserDialogs userDialogService,
			int? timesheetTypeID, string timesheetTypeName, int? assetTypeID, bool newTimesheet, bool showRate, DateTime timesheetDate,
			List<Timesheet> timesheets, int? contractID, int? ownerCompanyID, List<int> allowedViewAssetTypeIds)
		{
			_companyRateRepository = companyRateRepository;
			_companyContractRepository = companyContractRepository;
			_timesheetItemService = timesheetItemService;
			_assetService = assetService;
			_unitRepository = unitRepository;
			_contractAssetRepository = contractAssetRepository;
			_contractSettingRepository = contractSettingRepository;
			_assetGroupRepository = assetGroupRepository;
			_companyRepository = companyRepository;
			_assetTypeService = assetTypeService;
			_dbSettingService = dbSettingService;
			_crashReportingService = crashReportingService;
			_navigationService = navigationService;
			_logService = logService;
			_userDialogService = userDialogService;
			// Copied so that inserting and removing rows leaves the caller's list untouched; this
			// must happen before TimesheetDate is set below, whose setter pushes the date to every
			// row in this list.
			_timesheetTypes = new List<TimesheetTypeViewModel>();
			_timesheetTypes.AddRange(timesheetTypes);
			
			TimesheetTypeId = timesheetTypeID;
			ShowRate = showRate;
			_contractID = contractID;
			_ownerCompanyID = ownerCompanyID;
			TimesheetTypeName = timesheetTypeName;
			AssetTypeId = assetTypeID;
			TimesheetDate = timesheetDate;
			_timesheets = timesheets;

			// Filtering depends on the selected rates, so the displayed list is built here only
			// for new timesheets or when rates are hidden; otherwise later calls such as
			// SelectCompanyRate build it.
			if (newTimesheet || !showRate)
			{
				UpdateDisplayedTimesheetTypes();
			}

			timesheetTypes.ForEach(t =>
			{
				t.AddItemForType += AddItemForType;
				t.AssetSelected += TimesheetTypeViewModel_AssetSelected;
				t.DeleteItem += DeleteItem;
				// TimeChanged is a delegate assignment, so it replaces any handler already set,
				// unlike the three events above.
				t.TimeChanged = TimesheetTypeViewModel_TimeChanged;
			});

			_allowedViewAssetTypeIds = allowedViewAssetTypeIds;
		}

		/// <summary>
		/// Loads the active rates of the contract's active companies and builds one picker per
		/// company, but only for App.CompanyID and the owner company. The owner's rates are
		/// narrowed to those some row names as ChildCompanyRateId.
		/// </summary>
		public async Task PopulateCompanyRates()
{
    List<int> contractCompanyIDs = (await _companyContractRepository.WhereAsync(cc => cc.ContractID == _contractID && cc.Status == (int)DatabaseValue.Status.Active)).ConvertAll(cc => cc.CompanyID);
    List<CompanyRate> companyRates = await _companyRateRepository.WhereAsync(r => contractCompanyIDs.Contains(r.CompanyID) && r.Status == (int)DatabaseValue.Status.Active);

    // Group the company rates by company ID
    IEnumerable<IGrouping<int, CompanyRate>> groupedRates = companyRates.GroupBy(r => r.CompanyID);

    // Create new company rates
    CompanyRates.Clear();
    foreach (var companyRateGroup in groupedRates)
    {
        var groupRates = companyRateGroup.ToList();

        int companyID = companyRateGroup.Key;
        // companyID.Equals on the nullable owner ID means a null owner matches no company.
        if(companyID != App.CompanyID && !companyID.Equals(_ownerCompanyID))
        {
            continue;
        }
        List<CompanyRate> validCompanyRates = groupRates;
        if (companyID != App.CompanyID)
        {
            List<int?> applicableCompanyRateIds = _timesheetTypes.Where(tt => tt.CompanyId == companyID).ToList().ConvertAll(tt => tt.ChildCompanyRateId);
            validCompanyRates = groupRates.Where(cr => applicableCompanyRateIds.Contains(cr._id)).ToList();
        }
        // Don't show a rate component unless the company rate is valid in the context of the selected timesheet types
        if (validCompanyRates.Any())
        {
            // Preselects the first valid rate whose ID is the CompanyRateID of an existing
            // timesheet; this is null when there are no timesheets or no match.
            CompanyRate newDefaultCompanyRate = validCompanyRates.FirstOrDefault(cs => _timesheets?.ConvertAll(ts => ts.CompanyRateID)?.Contains(cs._id) == true);
            TimesheetCompanyRateViewModel companyRateVm = new TimesheetCompanyRateViewModel(_companyRateRepository, _companyRepository)
            {
                CompanyID = companyID,
                CompanyRates = validCompanyRates,
                Editable = Editable,
                SelectedCompanyRate = newDefaultCompanyRate,
                DefaultCompanyRate = validCompanyRates[0]
            };
            CompanyRates.Add(companyRateVm);

            // Find an existing rate component for this new rate component to copy the selection from
            TimesheetCompanyRateViewModel copyRateFrom = null;
            // Pairs the new picker with one earlier picker whose rate names match according to
            // AllElementsMatch. Pickers that already copy from another are skipped, so each
            // follower links to a leader. Whichever side lacks a selection takes the other's rate
            // by name.
            foreach (var existingCr in CompanyRates.Where(cr => cr != companyRateVm && !cr.CopyingFromAnotherCompanyRate))
            {
                // Checks if company rate names match for each company rate component
                if (existingCr.CompanyRates.ConvertAll(r => r.Name).AllElementsMatch(validCompanyRates.ConvertAll(r => r.Name)))
                {
                    companyRateVm.CopyingFromAnotherCompanyRate = true;
                    copyRateFrom = existingCr;
                    if (companyRateVm.SelectedCompanyRate == null)
                    {
                        companyRateVm.SelectedCompanyRate = companyRateVm.CompanyRates.FirstOrDefault(cr => cr.Name == existingCr.SelectedCompanyRate?.Name);
                    }

                    if (existingCr.SelectedCompanyRate == null)
                    {
                        existingCr.SelectedCompanyRate = existingCr.CompanyRates.FirstOrDefault(cr => cr.Name == companyRateVm.SelectedCompanyRate?.Name);
                    }

                    // When the leader's selection changes, the follower selects its own rate with
                    // the same name. For example, if both offer Day and Night and the leader picks
                    // Night, the follower selects its Night.
                    copyRateFrom.SelectCompanyRate += async (sender, args) =>
                    {
                        CompanyRate toCopy = companyRateVm.CompanyRates.FirstOrDefault(cr => cr.Name == copyRateFrom.SelectedCompanyRate.Name);
                        if (toCopy != null)
                        {
                            await companyRateVm.CompanyRateSelected(toCopy);
                        }
                    };

                    // A picker is linked to at most one other picker.
                    break;
                }
            }
        }
    }

    // Any picker still without a selection after pairing falls back to its first valid rate.
    foreach (TimesheetCompanyRateViewModel cr in CompanyRates)
    {
        if (cr.SelectedCompanyRate == null)
        {
            cr.SelectedCompanyRate = cr.DefaultCompanyRate;
        }
    }

    // Company details are loaded only when more than one picker is visible.
    if (CompanyRates.Where(cr => cr.ShowCompanyRate).Count() > 1)
    {
        foreach (var companyRateVm in CompanyRates)
        {
            await companyRateVm.LoadCompany();
        }
    }

    // Every picker, leader or follower, re-runs SelectCompanyRate without awaiting it; this is
    // attached to the picker objects created by this call.
    CompanyRates.ToList().ForEach(cr => cr.SelectCompanyRate += (sender, args) => SelectCompanyRate().DoNotAwait());
}
		/// <summary>
		/// After a rate change, refreshes the displayed rows. It then adds a blank row for the
		/// section's fixed timesheet type, or for each distinct displayed type when there is none.
		/// </summary>
		private async Task SelectCompanyRate()
		{
			UpdateDisplayedTimesheetTypes();
			
			if (!_timesheetTypeId.HasValue)
			{
				List<int> timesheetTypeIDs = DisplayedTimesheetTypes.Select(tt => tt.TimesheetTypeID).Distinct().ToList();

				foreach (var timesheetTypeID in timesheetTypeIDs)
				{
					await AddNewItemRow(timesheetTypeID);
				}
			}
			else
			{
				await AddNewItemRow(_timesheetTypeId.Value);
			}
		}
		
		/// <summary>
		/// Returns the new blank row, or null when none is added. When forceIndex is given, it
		/// skips the search and the blank check and clones the row at that position in the
		/// filtered, ID-sorted list.
		/// </summary>
		public async Task<TimesheetTypeViewModel> AddNewItemRow(int timesheetTypeID, int? forceIndex = null)
		{
			try
			{
				await _addRowLock.WaitAsync();
				// Other-hours totals are refreshed first, while holding the lock.
				await CalculateOtherTimesheetCounts();

				int foundIndex = -1;
				// A picker with no selection contributes 0.
				List<int> selectedCompanyRates = CompanyRates.ToList().ConvertAll(cr => cr.SelectedCompanyRate?._id ?? 0);
				List<TimesheetTypeViewModel> flattenedTypes = _timesheetTypes
					.Where(type => type.ChildCompanyRateId == null || selectedCompanyRates.Contains(type.ChildCompanyRateId.Value))
					.OrderBy(tt => tt.TimesheetTypeID).ToList();
				// Finds the last row of each run of equal TimesheetTypeID. OrderBy is stable and
				// clones are inserted after their source, so this is the most recent row of that
				// type. For IDs [3,3,5] and timesheetTypeID 3, index 1 is chosen, unless that row
				// is a Quantity row.
				for (int i = 0; i < flattenedTypes.Count; i++)
				{
					if (i == flattenedTypes.Count - 1 || flattenedTypes[i].TimesheetTypeID != flattenedTypes[i + 1].TimesheetTypeID)
					{
						if (flattenedTypes[i].TimesheetTypeID == timesheetTypeID && flattenedTypes[i].Type != DatabaseValue.TimesheetTypeType.Quantity)
						{
							foundIndex = i;
							break;
						}
					}
				}

				if (foundIndex < 0 && !forceIndex.HasValue)
				{
					return null;
				}

				// If the latest row of the type is still blank, no row is added, so each type
				// keeps a single trailing blank row.
				if (!forceIndex.HasValue && flattenedTypes[forceIndex ?? foundIndex].IsBlank)
				{
					return null;
				}

				// Timesheet Types may not have yet been rebuilt to include the changes to Company counts
				TimesheetTypeViewModel foundType = flattenedTypes[forceIndex ?? foundIndex];
				
				if (foundType == null)
				{
					return null;
				}

				TimesheetTypeViewModel typeViewModel = new TimesheetTypeViewModel(_assetService, _unitRepository,
					_contractAssetRepository, _contractSettingRepository, _assetTypeService, _dbSettingService, _crashReportingService,
					_navigationService, _logService, _userDialogService,
					foundType.TimesheetType, foundType.AssetType, null,
					foundType.AllAssetTypes, foundType.AllAssetGroups,
					foundType.AssetDefinitions, foundType.ContractId,
					_allowedViewAssetTypeIds);

				var timesheetTypeIDString = foundType.TimesheetTypeID.ToString();
				// A contract setting named ExcludeZeroQuantityResource whose Value equals this
				// type's ID as text turns on zero-quantity exclusion, and only for Quantity and
				// Number types.
				ContractSetting setting = await _contractSettingRepository.FindAsync(cs =>
					cs.ContractID == foundType.ContractId && cs.Name == "ExcludeZeroQuantityResource" && cs.Value == timesheetTypeIDString && cs.Status == (int)DatabaseValue.Status.Active);
				bool excludeZeroQuantityResource = setting != null && (foundType.Type == DatabaseValue.TimesheetTypeType.Quantity || foundType.Type == DatabaseValue.TimesheetTypeType.Number);

				List<int> NonPreferredAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");

				// Assets are limited to the row's asset type (0 when it has none) and to its
				// contract, minus the IDs from the preferred-assets setting and the stage listed
				// in NotStages.
				List<AssetCore> assetCores = await _assetService.GetAssetCores(new AssetFilter
				{
					AssetTypeIds = new List<int> { foundType.AssetTypeId ?? 0 },
					ContractIds = new List<int> { foundType.ContractId },
					NotStages = new List<int> { 4 },
					NotAssetIds = NonPreferredAssetIds,
					ExcludeZeroQuantity = excludeZeroQuantityResource
				}, true);

				await typeViewModel.BuildHierarchy(_assetService, _assetGroupRepository, assetCores, foundType.AllAssetGroups, foundType.AssetDefinitions, foundType.AssetType, foundType.ContractId);
				// The same wiring as in the constructor, so the new row's callbacks also come back
				// to this section.
				typeViewModel.AddItemForType += AddItemForType;
				typeViewModel.AssetSelected += TimesheetTypeViewModel_AssetSelected;
				typeViewModel.DeleteItem += DeleteItem;
				typeViewModel.TimeChanged = TimesheetTypeViewModel_TimeChanged;
				typeViewModel.TimesheetDate = TimesheetDate;
				typeViewModel.DefaultStartDate = foundType.StartDate;
				typeViewModel.DefaultEndDate = foundType.EndDate;

				// Inserted directly after its source row in the unfiltered list, so it joins that
				// type's run.
				int insertIndex = _timesheetTypes.IndexOf(foundType);
				_timesheetTypes.Insert(insertIndex + 1, typeViewModel);
				UpdateDisplayedTimesheetTypes();
				return typeViewModel;
			}
			finally
			{
				// The lock is released on every exit, including the early null returns.
				_addRowLock.Release();
			}
		}

		/// <summary>
		/// Each read of the property builds a new command.
		/// </summary>
		public ICommand FocusChangeCommand => new MvxAsyncCommand<TimesheetTypeViewModel>(DeleteOrAddRow);
		
		private async Task DeleteOrAddRow(TimesheetTypeViewModel timesheetType)
		{
			// A row is removed before the blank row is added only if it was changed and is now
			// blank; a plain Item row must also have no multiplier.
			if (timesheetType != null && (timesheetType.AssetTypeId != null ||
				      timesheetType.MultiplierInt == null) &&
				      timesheetType.IsBlank && timesheetType.Changed &&
				      timesheetType.TimesheetType?.Type == (int)DatabaseValue.TimesheetTypeType.HoursMinutes
			   )
			{
				await DeleteItemViewModel(timesheetType);
			}

			// This always runs, even when no row was deleted; a null row searches for type ID 0.
			await AddNewItemRow(timesheetType?.TimesheetTypeID ?? 0);
		}

		public void AddItemForType(object sender, ItemAddedEventArgs e)
		{
			DeleteOrAddRow(e.ItemViewModel).DoNotAwait();
		}

		public void DeleteItem(object sender, EventArgs e)
		{
			TimesheetTypeViewModel timesheetType = sender as TimesheetTypeViewModel;
			DeleteItemViewModel(timesheetType).DoNotAwait();
		}

		public async Task DeleteItemViewModel(TimesheetTypeViewModel typeViewModel)
		{
			// Counted before the replacement row is added.
			int showDeleteButtonCount = _timesheetTypes.Count(tt => tt.ShowDeleteButton);

			// The replacement is forced to index 0 only when the section has a fixed asset type
			// and no row shows a delete button.
			await AddNewItemRow(typeViewModel.TimesheetTypeID, AssetTypeId != null && showDeleteButtonCount < 1 ? 0 : (int?)null);
			
			// A lone row is cleared in place rather than removed.
			if (_timesheetTypes.Count == 1)
			{
				await typeViewModel.ClearSelectedGroup();
				await typeViewModel.ClearSelectedAsset();
				typeViewModel.Multiplier = null;
				typeViewModel.Hours = null;
				typeViewModel.Minutes = null;
				typeViewModel.StartDate = null;
				typeViewModel.EndDate = null;
			}
			else
			{
				_timesheetTypes.Remove(typeViewModel);
			}

			UpdateDisplayedTimesheetTypes();
			// Totals are recomputed because the removed row's hours no longer count toward its
			// siblings.
			await CalculateOtherTimesheetCounts();
		}

		public async Task CalculateOtherTimesheetCounts(List<TimesheetItem> itemsOnTimesheetDate = null)
		{
			// The window covers the whole calendar day of the timesheet date: a date at 14:30
			// gives 00:00:00.000 to 23:59:59.999 of that day.
			List<TimesheetItem> timesheetItemsOnDate = itemsOnTimesheetDate ?? await _timesheetItemService.GetList(new TimesheetItemFilter
			{
				TimesheetCreatedUserID = App.UserID,
				TimesheetCreatedDateFrom = _timesheetDate.Date,
				TimesheetCreatedDateTo = _timesheetDate.Date.AddDays(1).AddMilliseconds(-1)
			});

			// Items belonging to the timesheets being edited are dropped, because their values
			// come from the rows themselves.
			if (_timesheets.IsNullOrEmpty() == false)
			{
				List<int> timesheetIds = _timesheets.ConvertAll(ts => ts._id);
				timesheetItemsOnDate = timesheetItemsOnDate.Where(item => timesheetIds.Contains(item.TimesheetID) == false).ToList();
			}

			foreach (TimesheetTypeViewModel typeViewModel in _timesheetTypes)
			{
				// Stored items match on type and, for rows with an asset type, on the row's
				// selected asset.
				IEnumerable<TimesheetItem> timesheetSameType = timesheetItemsOnDate.Where(item =>
					item.TimesheetTypeID == typeViewModel.TimesheetTypeID &&
					(typeViewModel.AssetTypeId == null || item.AssetID == typeViewModel.ChildLevel?.SelectedAsset?._id));
				typeViewModel.OtherHours = timesheetSameType.Sum(item => item.Hours ?? 0);
				typeViewModel.OtherMinutes = timesheetSameType.Sum(item => item.Minutes ?? 0);

				// Unsaved sibling rows are added too. For two rows of one type holding 2h and 3h,
				// the first gets 3 and the second gets 2 on top of the stored totals. Minutes are
				// summed separately, without carrying into hours.
				List<TimesheetTypeViewModel> typeViewModels = _timesheetTypes.Where(tt =>
					tt.TimesheetTypeID == typeViewModel.TimesheetTypeID && tt != typeViewModel &&
					(typeViewModel.AssetTypeId == null ||
					 tt.ChildLevel?.SelectedAsset?._id == typeViewModel.ChildLevel?.SelectedAsset?._id)).ToList();
				typeViewModel.OtherHours += typeViewModels.Sum(vm => vm.HoursInt ?? 0);
				typeViewModel.OtherMinutes += typeViewModels.Sum(vm => vm.MinutesInt ?? 0);
			}
		}

		public void UpdateDisplayedTimesheetTypes()
		{
			List<int> selectedCompanyRates = CompanyRates.ToList().ConvertAll(cr => cr.SelectedCompanyRate?._id ?? 0);
			List<TimesheetTypeViewModel> orderedTimesheetTypes = _timesheetTypes
				.Where(type => type.ChildCompanyRateId == null || selectedCompanyRates.Contains(type.ChildCompanyRateId.Value))
				.OrderBy(tt => tt.TimesheetTypeID).ToList();
			// The sort puts HoursMinutes and TimeSpan rows first, then Quantity, then all others,
			// with ties broken by type ID. Number 2, Quantity 9 and TimeSpan 5 come out as 5, 9,
			// 2.
			var timeTypes = new[] { DatabaseValue.TimesheetTypeType.HoursMinutes, DatabaseValue.TimesheetTypeType.TimeSpan };
			Comparer<TimesheetTypeViewModel> comparer = Comparer<TimesheetTypeViewModel>.Create((TimesheetTypeViewModel a, TimesheetTypeViewModel b) =>
			{
				if (timeTypes.Contains(a.Type) && timeTypes.Contains(b.Type) == false)
				{
					return -1;
				}
				
				if (timeTypes.Contains(b.Type) && timeTypes.Contains(a.Type) == false)
				{
					return 1;
				}

				if (a.Type == DatabaseValue.TimesheetTypeType.Quantity && b.Type != DatabaseValue.TimesheetTypeType.Quantity)
				{
					return -1;
				}
				
				if (b.Type == DatabaseValue.TimesheetTypeType.Quantity && a.Type != DatabaseValue.TimesheetTypeType.Quantity)
				{
					return 1;
				}

				return a.TimesheetTypeID.CompareTo(b.TimesheetTypeID);
			});

			orderedTimesheetTypes.Sort(comparer);
			
			// Captured before the merge so that Quantity values can be restored on rows that
			// replace these.
			List<TimesheetTypeViewModel> oldQuantities = DisplayedTimesheetTypes.Where(timesheetType => timesheetType.Type == DatabaseValue.TimesheetTypeType.Quantity).ToList();

			if (DisplayedTimesheetTypes.Count == 0)
			{
				DisplayedTimesheetTypes.AddRange(orderedTimesheetTypes);
			}
			else
			{
				List<string> timesheetTypeUniqueIds = orderedTimesheetTypes.ConvertAll(tt => tt.UniqueID);
				// The displayed collection is updated in place: rows no longer allowed are
				// removed, and surviving rows keep their objects and positions.
				DisplayedTimesheetTypes.Where(dtt => timesheetTypeUniqueIds.Contains(dtt.UniqueID) == false).ToList().ForEach(dtt => DisplayedTimesheetTypes.Remove(dtt));

				List<TimesheetTypeViewModel> toDisplay = DisplayedTimesheetTypes.ToList();
				List<string> displayedUniqueIds = toDisplay.ConvertAll(dtt => dtt.UniqueID);
				IEnumerable<TimesheetTypeViewModel> toAdd = orderedTimesheetTypes.Where(tt => displayedUniqueIds.Contains(tt.UniqueID) == false);
				int minIndex = 0;
				// Each new row goes after the last displayed row with the same type ID, or before
				// the first row the comparer ranks after it, or at the end. minIndex resumes the
				// search where the previous insertion landed, since toAdd is already in sorted
				// order.
				foreach (TimesheetTypeViewModel newType in toAdd)
				{
					bool added = false;
					for (int i = minIndex; i < DisplayedTimesheetTypes.Count; i++)
					{
						if (DisplayedTimesheetTypes[i].TimesheetTypeID == newType.TimesheetTypeID)
						{
							// toDisplay mirrors DisplayedTimesheetTypes, so its indexes are also
							// valid positions in the displayed collection.
							int toDisplayIndex = toDisplay.FindLastIndex(dtt => dtt.TimesheetTypeID == newType.TimesheetTypeID);
							if (toDisplayIndex < 0)
							{
								continue;
							}

							DisplayedTimesheetTypes.Insert(toDisplayIndex + 1, newType);
							toDisplay.Insert(toDisplayIndex + 1, newType);
							minIndex = toDisplayIndex + 1;
							added = true;
							break;
						}
						
						if (comparer.Compare(newType, DisplayedTimesheetTypes[i]) < 0)
						{
							DisplayedTimesheetTypes.Insert(i, newType);
							toDisplay.Insert(i, newType);
							minIndex = i;
							added = true;
							break;
						}
					}
					
					if (!added)
					{
						DisplayedTimesheetTypes.Add(newType);
						toDisplay.Add(newType);
					}
				}
			}

			// Every row learns whether any row shows a delete button.
			bool anyDeleteButtonsVisible = DisplayedTimesheetTypes.Any(tt => tt.ShowDeleteButton);
			DisplayedTimesheetTypes.ToList().ForEach(tt => tt.ShowingAnyDeleteButtons = anyDeleteButtonsVisible);

			DisplayedTimesheetTypes.GroupBy(tt => tt.TimesheetTypeID).ToList().ForEach(group =>
			{
				var groupList = group.ToList();
				if (groupList.Count > 1)
				{
					// In a type with several rows, blank rows read "Add New" and the others are
					// numbered by their 1-based position in the group: filled, filled, blank gives
					// "1", "2", "Add New".
					groupList.ForEach(tt => tt.RowSuffix = tt.IsBlank ? "Add New" : (groupList.IndexOf(tt) + 1).ToString());
				}
				else if (groupList.Count == 1)
				{
					groupList[0].RowSuffix = null;
				}
			});

			// Quantity rows left empty take the value an earlier displayed row of the same type ID
			// held.
			foreach (TimesheetTypeViewModel quantityType in DisplayedTimesheetTypes.Where(timesheetType => timesheetType.Type == DatabaseValue.TimesheetTypeType.Quantity))
			{
				if (quantityType.Quantity.IsNullOrEmpty())
				{
					quantityType.Quantity = oldQuantities.FirstOrDefault(tt => tt.TimesheetTypeID == quantityType.TimesheetTypeID)?.Quantity;
				}
			}
		}

		private void TimesheetTypeViewModel_AssetSelected(object sender, EventArgs e)
		{
			TimesheetTypeViewModel typeViewModel = sender as TimesheetTypeViewModel;
			if (typeViewModel == null)
				return;
			// Only a filled row with a chosen asset triggers a new row.
			if (!typeViewModel.IsBlank && typeViewModel.IsAssetSelected)
			{
				DeleteOrAddRow(sender as TimesheetTypeViewModel).DoNotAwait();
			}
		}

		private async Task TimesheetTypeViewModel_TimeChanged(TimesheetTypeViewModel timesheetTypeViewModel, bool askToCopy)
		{
			// This acts only for filled rows that either have no asset type or have an asset
			// chosen; the blank row is requested without waiting for it.
			if (!timesheetTypeViewModel.IsBlank && (timesheetTypeViewModel.AssetType == null || timesheetTypeViewModel.IsAssetSelected))
			{
				DeleteOrAddRow(timesheetTypeViewModel).DoNotAwait();

				if (askToCopy)
				{
					// Candidates are other TimeSpan rows that are either filled with no asset
					// type, or have an asset selected, since && binds tighter than ||.
					List<TimesheetTypeViewModel> others = _displayedTimesheetTypes.Where(tt => tt != timesheetTypeViewModel && tt.Type == DatabaseValue.TimesheetTypeType.TimeSpan && (tt.AssetType == null && !tt.IsBlank || tt.IsAssetSelected)).ToList();
					if (others.Any())
					{
						var result = await _userDialogService.ConfirmAsync("Copy selected time to other entries?");
						if (result)
						{
							foreach (var timesheet in others)
							{
								timesheet.StartDate = timesheetTypeViewModel.StartDate;
								timesheet.EndDate = timesheetTypeViewModel.EndDate;
							}
						}
					}
				}
			}
		}

		public ThreadSafeObservableCollection<TimesheetCompanyRateViewModel> CompanyRates
		{
			get => _companyRates;
			set => SetProperty(ref _companyRates, value);
		}

		public bool RateLoading
		{
			get => _rateLoading;
			set
			{
				SetProperty(ref _rateLoading, value);
				// CompanyRateEnabled derives from this value, so its change is raised as well.
				RaisePropertyChanged(() => CompanyRateEnabled);
			}
		}


		public bool CompanyRateEnabled => RateLoading == false && Editable;


		public bool ShowRate
		{
			get => _showRate;
			set => SetProperty(ref _showRate, value);
		}

		public bool Editable
		{
			get => _editable;
			set
			{
				SetProperty(ref _editable, value);
				// CompanyRateEnabled also depends on Editable, so its change is raised here too.
				RaisePropertyChanged(() => CompanyRateEnabled);
			}
		}

		public int? AssetTypeId
		{
			get => _assetTypeId;
			set => SetProperty(ref _assetTypeId, value);
		}

		public int? TimesheetTypeId
		{
			get => _timesheetTypeId;
			set => SetProperty(ref _timesheetTypeId, value);
		}

		public DateTime TimesheetDate
		{
			get => _timesheetDate;
			set
			{
				SetProperty(ref _timesheetDate, value);

				// Pushed to every row, hidden ones included.
				_timesheetTypes.ForEach(tt => tt.TimesheetDate = value);
			}
		}

		public string Comments
		{
			get => _comments;
			set => SetProperty(ref _comments, value);
		}

		public string TimesheetTypeName
		{
			get => _timesheetTypeName;
			set
			{
				SetProperty(ref _timesheetTypeName, value);
				RaisePropertyChanged(() => ShowTimesheetTypeName);
			}
		}

		public bool ShowTimesheetTypeName => string.IsNullOrWhiteSpace(TimesheetTypeName) == false;

		/// <summary>
		/// Bound by the view; UpdateDisplayedTimesheetTypes edits this collection in place rather
		/// than replacing it.
		/// </summary>
		public ThreadSafeObservableCollection<TimesheetTypeViewModel> DisplayedTimesheetTypes
		{
			get => _displayedTimesheetTypes;
			set => SetProperty(ref _displayedTimesheetTypes, value);
		}
	}
}
