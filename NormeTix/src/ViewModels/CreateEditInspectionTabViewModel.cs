/*
 * Rebuilds the ordered tab list for the inspection editing screen. Tabs are added in a fixed
 * order: details, then items for containers, map for assets and containers, documents, timesheet
 * tabs, then one tab per enabled custom child module. Each call cancels any earlier call still
 * running, and re-checks its own token after every await, so only the newest call replaces `Tabs`.
 * On Android each tab's view model is initialized before its tab is added. `QuickJobRequest` holds
 * the photos and job result of a quick job request.
 */
using NormeTix.Data;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
	public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
	{
		/// <summary>
		/// When `justDetails` is true only the details tab is kept. Custom module tabs need a
		/// non-null `contractID`.
		/// </summary>
		public async Task UpdateTabs(Nullable<int> contractID = default(Nullable<int>), bool justDetails = false)
		{
			CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
			// Under the lock, this call cancels the previous call's source and becomes the current
			// one. Any earlier call then stops at its next token check without touching `Tabs`.
			lock (_updateTabsLocker)
			{
				// Custom module view models are rebuilt from scratch by this call, so stale ones
				// are dropped here.
				CustomModuleLists?.Clear();
				_updateTabsCancellationToken?.Cancel();
				_updateTabsCancellationToken = cancellationTokenSource;
			}
			CancellationToken token = cancellationTokenSource.Token;
			if (token.IsCancellationRequested)
			{
				return;
			}
			if (_appInfoService.Platform == Platform.Android && !EditInspectionGroupViewModel.InitializeStarted)
			{
				await EditInspectionGroupViewModel.Initialize();
			}
			token = cancellationTokenSource.Token;
			if (token.IsCancellationRequested)
			{
				return;
			}
			// The existing details tab is reused if present, so the details view model keeps its
			// tab instead of getting a new wrapper.
			TabViewModel tabViewModel = Tabs.FirstOrDefault((TabViewModel t) => t.ViewModel == EditInspectionGroupViewModel);
			if (tabViewModel == null)
			{
				tabViewModel = new TabViewModel
				{
					Title = "DETAILS",
					ViewModel = EditInspectionGroupViewModel
				};
			}
			List<TabViewModel> list = new List<TabViewModel>();
			list.Add(tabViewModel);
			List<TabViewModel> tabs = list;
			token = cancellationTokenSource.Token;
			if (token.IsCancellationRequested)
			{
				return;
			}
			if (!justDetails)
			{
				TabViewModel item;
				Nullable<InspectionTypeCategory> inspectionTypeCategory = _parameter.InspectionTypeCategory;
				InspectionTypeCategory inspectionTypeCategory2 = InspectionTypeCategory.Container;
					
				// The value and `HasValue` test together make a null category match nothing, so no
				// items tab is added.
				if (inspectionTypeCategory.GetValueOrDefault() == inspectionTypeCategory2 && inspectionTypeCategory.HasValue)
				{
					if (_appInfoService.Platform == Platform.Android)
					{
						await ContainerContentListViewModel.Initialize();
					}
					token = cancellationTokenSource.Token;
					if (token.IsCancellationRequested)
					{
						return;
					}
					item = new TabViewModel
					{
						Title = "ITEMS",
						ViewModel = ContainerContentListViewModel
					};
					tabs.Add(item);
				}
				inspectionTypeCategory = _parameter.InspectionTypeCategory;
				inspectionTypeCategory2 = InspectionTypeCategory.Asset;
				// Both asset and container inspections get a map tab.
				if (inspectionTypeCategory.GetValueOrDefault() == inspectionTypeCategory2 && inspectionTypeCategory.HasValue || _parameter.InspectionTypeCategory == InspectionTypeCategory.Container)
				{
					if (_appInfoService.Platform == Platform.Android)
					{
						await InspectionMapViewModel.Initialize();
					}
					token = cancellationTokenSource.Token;
					if (token.IsCancellationRequested)
					{
						return;
					}
					item = new TabViewModel
					{
						Title = "MAP",
						ViewModel = InspectionMapViewModel
					};
					tabs.Add(item);
				}
				if (_appInfoService.Platform == Platform.Android)
				{
					await DocumentListViewModel.Initialize();
				}
				token = cancellationTokenSource.Token;
				if (token.IsCancellationRequested)
				{
					return;
				}
				item = new TabViewModel
				{
					Title = "DOCUMENTS",
					ViewModel = DocumentListViewModel
				};
				tabs.Add(item);
				// Timesheet tabs are appended only when the call returns a non-empty list; a null
				// result adds nothing.
				List<TabViewModel> timesheetTabs = await SetupTimesheetTabs(false);
				token = cancellationTokenSource.Token;
				if (token.IsCancellationRequested)
				{
					return;
				}
				if (timesheetTabs != null && timesheetTabs.Any())
				{
					tabs.AddRange(timesheetTabs);
				}
				inspectionTypeCategory = _parameter.InspectionTypeCategory;
				inspectionTypeCategory2 = InspectionTypeCategory.ParentedModule;
				// Inspections that are themselves parented modules get no custom module tabs.
				if (inspectionTypeCategory.GetValueOrDefault() != inspectionTypeCategory2 || !inspectionTypeCategory.HasValue)
				{
					// The candidates are every active inspection type in the ParentedModule
					// category.
					List<InspectionType> inspectionTypes = await _inspectionTypeRepository.WhereAsync((InspectionType cmp) => cmp.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule && cmp.Status == (int)DatabaseValue.Status.Active, default(CancellationToken));
					List<InspectionViewModel> viewModels = new List<InspectionViewModel>();
					// The route comes from the selected route. If none is selected, it falls back
					// to the stored group, found by unique ID or by ID.
					Nullable<int> inspectionRouteID = EditInspectionGroupViewModel?.SelectedRoute?._id;
					Nullable<int> inspectionGroupID = _parameter.InspectionGroupID;
					if (inspectionGroupID.HasValue && !inspectionRouteID.HasValue)
					{
						InspectionGroup inspectionGroup = await _inspectionGroupRepository.FindByUniqueIdOrId<InspectionGroup>(_parameter.InspectionGroupUniqueId, inspectionGroupID.Value);
						inspectionRouteID = ((inspectionGroup != null) ? inspectionGroup.InspectionRouteID : null);
					}
					// Custom module tabs are built only for a known contract when there is no
					// route, whether the route ID is null or 0.
					if (contractID.HasValue && (inspectionRouteID == 0 || !inspectionRouteID.HasValue))
					{
						foreach (InspectionType customModuleInspectionType in inspectionTypes)
						{
							bool showTab = false;
							if (_parameter.InspectionTypeCategory == InspectionTypeCategory.Asset)
							{
								string settingName = $"CustomModuleParentsForInspectionType_{customModuleInspectionType._id}";
								ContractSetting contractSetting = await _contractSettingRepository.FindAsync((ContractSetting cs) => cs.ContractID == contractID && cs.Name == settingName && cs.Status == (int)DatabaseValue.Status.Active, default(CancellationToken));
								int settingValue;
								// The setting value is read as a bit field, and bit 2 enables the
								// tab. For example, "3" gives 3 & 2 = 2, so the tab is shown. "1"
								// gives 0, so it is hidden. A missing or non-numeric value fails
								// TryParse and hides it.
								if (int.TryParse(contractSetting?.Value, out settingValue) && (settingValue & 2) > 0)
								{
									showTab = true;
								}
							}
							else
							{
								string formSettingName = $"ChildModule_{customModuleInspectionType._id}_ParentInspectionType";
								inspectionTypeCategory = _parameter.InspectionTypeCategory;
								inspectionTypeCategory2 = InspectionTypeCategory.Asset;
								if (!(inspectionTypeCategory.GetValueOrDefault() == inspectionTypeCategory2 && inspectionTypeCategory.HasValue))
								{
									inspectionTypeCategory = _parameter.InspectionTypeCategory;
									inspectionTypeCategory2 = InspectionTypeCategory.ParentedModule;
									if (!(inspectionTypeCategory.GetValueOrDefault() == inspectionTypeCategory2 && inspectionTypeCategory.HasValue))
									{
										// The current type comes from the parameter first and
										// falls back to the group view model's selected type. With
										// neither, `showTab` stays false.
										Nullable<int> currentInspectionTypeID = _parameter?.InspectionType?._id ?? EditInspectionGroupViewModel?.SelectedInspectionType?._id;
										if (currentInspectionTypeID.HasValue)
										{
											string parentInspectionTypeIDString = currentInspectionTypeID.ToString();
											// The tab is shown when an active contract setting
											// names this module as a child of the current
											// inspection type, with its value equal to that type's
											// ID as a string.
											showTab = await _contractSettingRepository.FindAsync((ContractSetting cs) => cs.ContractID == contractID && cs.Name == formSettingName && cs.Value == parentInspectionTypeIDString && cs.Status == (int)DatabaseValue.Status.Active, default(CancellationToken)) != null;
										}
									}
								}
							}
							Nullable<int> CompanyID = customModuleInspectionType.CompanyID;
							// A module type with no company is checked with company ID 0.
							int getDataAsCompanyID = CompanyID ?? 0;
							// The permission check runs for every candidate type, even when
							// `showTab` is already false. Both conditions must hold for a tab.
							bool flag = await _permissionsService.IsCompanyAndUserAllowed(getDataAsCompanyID, contractID, null, "Device - View", false, false, "InspectionType", customModuleInspectionType._id);
							if (showTab && flag)
							{
								// Each custom module gets its own new list view model. Its filter
								// limits it to records whose parent is this inspection, matched by
								// table name "Inspection" plus ID and unique ID.
								InspectionViewModel viewModel = Mvx.IoCProvider.IoCConstruct<InspectionViewModel>();
								InspectionViewModelArguments vmArguments = new InspectionViewModelArguments
								{
									Filter = new InspectionFilter
									{
										InspectionTypeID = customModuleInspectionType._id,
										CustomModuleParentSourceTableName = "Inspection",
										CustomModuleParentSourceTableID = _parameter?.InspectionID,
										CustomModuleParentSourceTableUniqueID = _parameter?.InspectionUniqueId,
										InspectionTypeCategory = InspectionTypeCategory.ParentedModule,
										ContractID = contractID
									},
									AllowAdd = true,
									AllowFilter = false,
									InspectionForms = true,
									InspectionType = customModuleInspectionType,
									InitialSort = InspectionForListSortOrder.ModifiedDate,
									AllowAddToContainer = false,
									SyncWhenBrowsingLists = (await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true)),
									SyncWhenDataUpdated = (await _dbSettingService.GetBooleanValue("Sync When Data Updated", true)),
									NextNewInspectionGroupID = NextNewInspectionGroupID,
									NextNewInspectionID = NextNewInspectionID,
									NextNewInspectionActionID = NextNewInspectionActionID
								};
								// `Prepare` runs before `Initialize`, so the arguments are in
								// place when the list loads.
								viewModel.Prepare(vmArguments);
								viewModels.Add(viewModel);
								if (_appInfoService.Platform == Platform.Android)
								{
									Task task = viewModel.Initialize();
									await task;
								}
								token = cancellationTokenSource.Token;
								if (token.IsCancellationRequested)
								{
									return;
								}
								// The tab title is the module type's name in upper case.
								tabs.Add(new TabViewModel
								{
									Title = customModuleInspectionType.Name.ToUpper(),
									ViewModel = viewModel
								});
							}
						}
					}
					// These view models are kept in `CustomModuleLists`, which was cleared at the
					// start of the call.
					CustomModuleLists.AddRange(viewModels);
					token = cancellationTokenSource.Token;
					if (token.IsCancellationRequested)
					{
						return;
					}
				}
			}
			
			List<TabViewModel> previousTabs = Tabs.ToList();
			// The collection is replaced in one step, then listeners are told through
			// `TabsUpdated` and the `ShowTabs` property change.
			Tabs.ReplaceWith(tabs);
			TabsUpdated?.Invoke(this, new EventArgs());
			await RaisePropertyChanged(() => ShowTabs);
		}
	}

	/// <summary>
	/// Carries the photos and job creation result of one quick job, plus whether it was started
	/// from an on-screen button.
	/// </summary>
	internal class QuickJobRequest
	{
		/// <summary>
		/// Starts as an empty list, so callers can add photos without a null check.
		/// </summary>
		public List<ImageBytesAndMetadata> Photos { get; set; } = new List<ImageBytesAndMetadata>();

		public ICreateJobResult CreateJobResult { get; set; }

		public bool FromOnScreenButton { get; set; }
	}
}
