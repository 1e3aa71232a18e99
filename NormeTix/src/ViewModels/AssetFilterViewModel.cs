/*
 * Drives the asset filter screen. It reads active asset types, their active parent links, classes
 * and companies, then builds a tree of type entries plus a flat class-then-type list for display.
 * It maps an IAssetFilter onto bindable selections for stages, types, distance and hierarchy.
 * Prepare stores the arguments and starts location tracking, and Initialize loads the data and
 * applies the filter, which may first be rebuilt from stored settings. Setters write each change
 * straight into the current _filter and the settings service. CloseCommandAction copies the
 * selections into the filter, optionally saves them, stops tracking and returns the filter with a
 * changed flag.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public class AssetFilterViewModel : MvxViewModel<AssetFilterViewModelArguments, AssetFilterViewModelResult>, IClosableViewModel
    {
        private readonly IReadableRepositoryAsync<AssetClass> _assetClassRepository;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IReadableRepositoryAsync<AssetTypeParent> _assetTypeParentsRepository;
        private readonly IMvxNavigationService _navigationService;
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IAssetHierarchyItemService _assetHierarchyItemService;

        /// <summary>
        /// Slider bounds in metres, fixed at 1 km and 10 km.
        /// </summary>
        public int DistanceFromMin => 1000;
        public int DistanceFromMax => 10000;

        /// <summary>
        /// Shown as whole kilometres from 1000 m upward, using integer division: 1000 gives "1Km",
        /// 10000 gives "10Km" and 1500 would give "1Km".
        /// </summary>
        public string DistanceFromMinLabel
        {
            get
            {
                if (DistanceFromMin < 1000)
                {
                    return DistanceFromMin.ToString() + "m";
                }
                return (DistanceFromMin / 1000).ToString() + "Km";
            }
        }

        public string DistanceFromMaxLabel
        {
            get
            {
                if (DistanceFromMax < 1000)
                {
                    return DistanceFromMax.ToString() + "m";
                }
                return (DistanceFromMax / 1000).ToString() + "Km";
            }
        }

        /// <summary>
        /// Every type entry created for the tree, children included, even entries later left out of
        /// AssetTypes. Initialize subscribes to all of them.
        /// </summary>
        List<AssetFilterAssetTypeViewModel> _allAssetTypes = new List<AssetFilterAssetTypeViewModel>();
        private AssetFilterViewModelArguments _parameter;
        /// <summary>
        /// The filter being edited. Reset and LoadFilteringFromSettingsAndPermissions replace it,
        /// and the setters below write into whichever instance is current.
        /// </summary>
        private IAssetFilter _filter;
        private AssetFilterMode _assetFilterMode;
        /// <summary>
        /// Most setters write this field directly, so no Changed notice is raised for them; only
        /// type toggles go through the Changed property.
        /// </summary>
        private bool _changed;
        private bool _plannedStage;
        private bool _activeStage;
        private bool _disposedStage;
        private bool _inactiveStage;
        private bool _distanceFromEnabled;
        private int? _distanceFrom;
        /// <summary>
        /// Label prefix, replaced in Initialize when the incoming filter carries its own name.
        /// </summary>
        private string _distanceFromName = "Distance from Me - ";
        private MvxObservableCollection<AssetFilterAssetTypeViewModel> _assetTypes = new MvxObservableCollection<AssetFilterAssetTypeViewModel>();
        private MvxObservableCollection<AssetFilterAssetClassViewModel> _assetClasses = new MvxObservableCollection<AssetFilterAssetClassViewModel>();
        /// <summary>
        /// Flat display list: each class followed by its types in tree order, then the classless
        /// root types with their descendants.
        /// </summary>
        private MvxObservableCollection<MvxViewModel> _assetClassesAndAssetTypes = new MvxObservableCollection<MvxViewModel>();

        public AssetFilterViewModel(IReadableRepositoryAsync<AssetClass> assetClassRepository,
                                    IReadableRepositoryAsync<AssetType> assetTypeRepository,
                                    IReadableRepositoryAsync<AssetTypeParent> assetTypeParentRepository,
                                    IMvxNavigationService navigationService,
                                    ISettingsService settingsService,
                                    IUserDialogs userDialogService,
                                    ILocationTrackingService locationTrackingService,
                                    IDbSettingService dbSettingService,
                                    IReadableRepositoryAsync<Company> companyRepository,
                                    IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
                                    IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository,
                                    IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository,
                                    IReadableRepositoryAsync<AssetHierarchyItem> assetHierarchyItemRepository,
                                    IContractService contractService,
                                    IAssetHierarchyItemService assetHierarchyItemService,
                                    IPermissionsService permissionsService)
        {
            _assetClassRepository = assetClassRepository;
            _assetTypeRepository = assetTypeRepository;
            _assetTypeParentsRepository = assetTypeParentRepository;
            _navigationService = navigationService;
            _settingsService = settingsService;
            _userDialogService = userDialogService;
            _locationTrackingService = locationTrackingService;
            _dbSettingService = dbSettingService;
            _companyRepository = companyRepository;
            _assetHierarchyItemService = assetHierarchyItemService;

            // The hierarchy view model receives the hierarchy repositories directly; this view
            // model keeps no reference to them.
            AssetHierarchyViewModel = new AssetHierarchyViewModel(assetHierarchyRepository, contractAssetHierarchyRepository, assetHierarchyLevelRepository, assetHierarchyItemRepository, dbSettingService, contractService, permissionsService, true, false);
        }

        public override void Prepare(AssetFilterViewModelArguments parameter)
        {
            base.Prepare();
            _parameter = parameter;
            _filter = parameter?.Filter;
            // Tracking started here is stopped in CloseCommandAction just before the screen
            // closes.
            _locationTrackingService.Start();
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                using (_userDialogService.LoadingWithCatch("Loading..."))
                {
                    await AssetHierarchyViewModel.Initialize();
                    // Types are built before any filter is applied, because LoadFromFilter selects
                    // among the entries this creates. A null id list means no type is viewable.
                    var assetTypes = await LoadAssetTypes(_parameter?.AssetTypeIDsToView ?? new List<int>() { });
                    // Replaces _filter with one rebuilt from stored settings, so everything after
                    // this reads the rebuilt filter rather than the one passed to Prepare.
                    if (_parameter.LoadFilterFromSettings)
                    {
                        await LoadFilteringFromSettingsAndPermissions(assetTypes);
                    }
                    await LoadFromFilter(_filter);
                    // With no hierarchies to choose from, the picker is hidden and the mode is
                    // forced to asset types.
                    if (!ShowFilterTypePicker)
                    {
                        AssetFilterMode = AssetFilterMode.AssetTypes;
                    }
                    if (_filter.AssetHierarchyID != null)
                    {
                        var id = _filter.AssetHierarchyID ?? 0;
                        await AssetHierarchyViewModel.SetSelectedAssetHierarchy(id);
                    }
                    // Called even when no hierarchy id is stored.
                    await AssetHierarchyViewModel.SetSelectedAssetHierarchyItems(_filter.AssetHierarchyItemIDs);

                    // Subscribed only after the initial selection is applied, so loading does not
                    // count as a user change. Changed is then cleared, because the distance setter
                    // above has already set the flag.
                    _allAssetTypes.ForEach(at => at.CheckedChanged += AssetType_CheckedChanged);
                    Changed = false;
                }

                if (!string.IsNullOrEmpty(_parameter?.Filter?.DistanceFromName))
                {
                    DistanceFromName = _parameter?.Filter?.DistanceFromName;
                }
                // The range and its labels are announced before DistanceFrom, with a 200 ms pause
                // in between.
                await RaisePropertyChanged(() => DistanceFromMin);
                await RaisePropertyChanged(() => DistanceFromMax);
                await RaisePropertyChanged(() => DistanceFromMinLabel);
                await RaisePropertyChanged(() => DistanceFromMaxLabel);
                await Task.Delay(200);
                await RaisePropertyChanged(() => DistanceFrom);
                await RaisePropertyChanged(() => ShowFilterTypePicker);
            }
            catch (Exception)
            {
                await _userDialogService.AlertAsync("Something went wrong when loading the filter, if this problem continues to occur, consider sending a support message via the support menu to help us track down the problem.", "An error occurred");
            }
        }

        /// <summary>
        /// Copies a type toggle into the filter's AssetTypeFilters by id, updating only the first
        /// matching entry. It does nothing when that list is null or has no entry for the id.
        /// </summary>
        public void SetAssetTypeFilterValue(int assetTypeID, bool value)
        {
            var assetType = _filter.AssetTypeFilters?.Find(at => at.AssetTypeID == assetTypeID);
            if (assetType != null)
            {
                assetType.Selected = value;
            }
        }

        private async Task LoadFromFilter(IAssetFilter filter, bool setDistanceFromMe = true)
        {
            if (setDistanceFromMe)
            {
                // Distance is on exactly when the filter holds a saved distance, and that value is
                // then used; when it is off, DistanceFrom becomes null.
                DistanceFromEnabled = filter?.DistanceFromFilterLocation != null;
                DistanceFrom = DistanceFromEnabled ? (filter?.DistanceFromFilterLocation ?? DistanceFromMin) : (int?)null;
            }
            // Stage fields are set directly and then announced. This bypasses the setters, so
            // loading neither writes settings or the filter nor marks a change. Each stage
            // defaults to true when there is no filter.
            _plannedStage = filter?.PlannedStage ?? true;
            await RaisePropertyChanged(() => PlannedStage);
            _activeStage = filter?.ActiveStage ?? true;
            await RaisePropertyChanged(() => ActiveStage);
            _disposedStage = filter?.DisposedStage ?? true;
            await RaisePropertyChanged(() => DisposedStage);
            _inactiveStage = filter?.InactiveStage ?? true;
            await RaisePropertyChanged(() => InactiveStage);

            // Every entry is cleared first, and then only entries matching a saved node are
            // reselected. Selected also writes settings and raises CheckedChanged, so each
            // assignment is stored, and once Initialize has subscribed it also marks a change.
            AssetTypes.ToList().ForEach(at => at.Selected = false);
            AssetClassesAndAssetTypes.Where(vm => vm is AssetFilterAssetTypeViewModel).ToList().ForEach(at => ((AssetFilterAssetTypeViewModel)at).Selected = false);
            // A null filter falls back to the enum's zero value.
            AssetFilterMode = filter?.AssetFilterMode ?? 0;
            if (filter?.AssetTypeNodes != null)
            {
                filter?.AssetTypeNodes?.ForEach(node =>
                {
                    // Matching uses AssetTypeNode.Equals, and a saved node that matches no entry
                    // is ignored.
                    AssetTypes.Where(at => at.AssetTypeNode.Equals(node))?.ToList()?.ForEach(at => at.Selected = true);
                    AssetClassesAndAssetTypes.Where(vm => vm is AssetFilterAssetTypeViewModel vav && vav.AssetTypeNode.Equals(node))?.ToList()?.ForEach(at => ((AssetFilterAssetTypeViewModel)at).Selected = true);
                });
            }
            else
            {
                // With no saved nodes, every type starts selected, children as well as roots, since
                // a node matches only its own path.
                AssetTypes.ToList().ForEach(at => at.Selected = true);
                AssetClassesAndAssetTypes.Where(vm => vm is AssetFilterAssetTypeViewModel)?.ToList()?.ForEach(at => ((AssetFilterAssetTypeViewModel)at).Selected = true);
            }
        }

        /// <summary>
        /// Rebuilds both display collections from active types and active parent links. It returns
        /// only the root types, which the caller passes on to the settings loader.
        /// </summary>
        private async Task<List<AssetType>> LoadAssetTypes(List<int> assetTypeIDsToView)
        {
            AssetTypes.Clear();
            AssetClassesAndAssetTypes.Clear();

            var assetTypes = await _assetTypeRepository.WhereAsync(assetType => assetType.Status == (int)DatabaseValue.Status.Active);
            var assetTypeParents = await _assetTypeParentsRepository.WhereAsync(atp => atp.Status == (int)DatabaseValue.Status.Active);
            // Ids of the types that some link names as a child, used to decide which types start a
            // tree.
            var assetTypeIdsWithParents = assetTypeParents.Select(atp => atp.ChildAssetTypeID);

            try
            {

                _allAssetTypes = new List<AssetFilterAssetTypeViewModel>();
                var assetTypeModels = new List<MvxViewModel>();

                // Roots are types with a class, even when they are also a child, plus classless
                // types that no link names as a child, sorted by name. For example, a classless
                // type with a parent link is reached only through its parent.
                var assetTypesToReturn = assetTypes.Where(assetType => assetType.AssetClassID.HasValue || !assetTypeIdsWithParents.Contains(assetType._id)).OrderBy(assetType => assetType.Name).ToList();
                // Each root's whole subtree is added to assetTypeModels depth-first. The roots go
                // into _allAssetTypes here, while children are added inside the recursion.
                assetTypesToReturn.ForEach(assetType => _allAssetTypes.Add(AddAssetTypeAndChildren(assetType, null, assetTypeModels, assetTypes, assetTypeParents, null, 0, assetTypeIDsToView)));

                // Pruning affects only the flat list; pruned entries stay in their parent's
                // ChildAssetTypes and in _allAssetTypes.
                RemoveUnavailableAssetTypes(assetTypeModels);

                // Classless roots become group headings, so a root named "Pump" is shown as "All
                // Pumps".
                assetTypeModels.Where(vm => vm is AssetFilterAssetTypeViewModel viewModel && viewModel.Depth == 0 && !viewModel.AssetClassId.HasValue).ToList().ForEach(vm =>
                {
                    if (vm is AssetFilterAssetTypeViewModel at)
                    {
                        at.AssetTypeName = "All " + at.AssetTypeName + "s";
                    }
                });

                // Every item in assetTypeModels is a type entry, so the cast yields no nulls.
                AssetTypes.AddRange(assetTypeModels.ConvertAll(vm => vm as AssetFilterAssetTypeViewModel));
                // Only classes with at least one listed type are loaded; a null id from a
                // classless type matches no class.
                var assetClassIDsWithAssetTypes = AssetTypes.Select(at => at.AssetClassId).Distinct();
                var assetClasses = await _assetClassRepository.WhereAsync(ac => assetClassIDsWithAssetTypes.Contains(ac._id));
                var companyIDs = assetClasses.Select(ac => ac.CompanyID).Distinct();
                var companies = await _companyRepository.WhereAsync(c => companyIDs.Contains(c._id));
                AssetClasses.AddRange(assetClasses.Select(ac =>
                {
                    var companyGroup = string.Empty;
                    // The company abbreviation is appended only when the loaded classes span more
                    // than one company, giving "class name - abbreviation".
                    if (companies.Count > 1)
                    {
                        var company = companies.Find(c => c._id == ac.CompanyID);
                        companyGroup = " - " + company.Abbreviation;
                    }

                    return new AssetFilterAssetClassViewModel
                    {
                        Id = ac._id,
                        Name = ac.Name + companyGroup
                    };
                }));

                var classesAndTypes = new List<MvxViewModel>();
                // Classes come first, ordered by name. For each class, every type carrying that
                // class id is added with its descendants, and the duplicate check skips a nested
                // type once its root has already added it.
                foreach (var assetClass in AssetClasses.OrderBy(ac => ac.Name))
                {
                    classesAndTypes.Add(assetClass);
                    AssetTypes.Where(at => at.AssetClassId == assetClass.Id)
                        .ToList()
                        .ForEach(at => AddAssetTypeAndChildrenToList(at, classesAndTypes));
                }
                // Classless roots follow all the classes.
                foreach (var assetType in AssetTypes.Where(assetType => assetType.Depth == 0 && !assetType.AssetClassId.HasValue))
                {
                    AddAssetTypeAndChildrenToList(assetType, classesAndTypes);
                }

                AssetClassesAndAssetTypes.AddRange(classesAndTypes);

                return assetTypesToReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// True when some leaf below can be viewed. A child that has its own children counts only
        /// through its descendants, so parent, then a viewable child, then a hidden leaf gives
        /// false.
        /// </summary>
        private bool HasAvailableChildren(AssetFilterAssetTypeViewModel assetType)
        {
            var hasAvailable = false;
            foreach (var child in assetType.ChildAssetTypes)
            {
                hasAvailable |= (child.ChildAssetTypes.Count == 0 && child.CanViewAssetType);
                hasAvailable |= (child.ChildAssetTypes.Count > 0 && HasAvailableChildren(child));
            }

            return hasAvailable;
        }

        /// <summary>
        /// Drops entries the user cannot view, unless HasAvailableChildren finds a viewable leaf
        /// beneath them, so hidden parents still appear as a path to visible types. Removals are
        /// collected first because the list cannot change while it is being enumerated.
        /// </summary>
        private void RemoveUnavailableAssetTypes(List<MvxViewModel> assetTypes)
        {
            var toRemoveList = new List<AssetFilterAssetTypeViewModel>();
            foreach (var vm in assetTypes)
            {
                if (vm is AssetFilterAssetTypeViewModel assetType && !assetType.CanViewAssetType)
                {
                    if (assetType.ChildAssetTypes.Count == 0 || (assetType.ChildAssetTypes.Count > 0 && !HasAvailableChildren(assetType)))
                    {
                        toRemoveList.Add(assetType);
                    }
                }
            }
            foreach (var assetType in toRemoveList)
            {
                assetTypes.Remove(assetType);
            }
        }

        public AssetHierarchyViewModel AssetHierarchyViewModel { get; }

        /// <summary>
        /// Creates the entry for one type at one position and recurses into its children, adding
        /// each entry to destinationList in pre-order. Entries are made per path, so a type with
        /// two parents gets two entries with different nodes.
        /// </summary>
        private AssetFilterAssetTypeViewModel AddAssetTypeAndChildren(AssetType assetType, AssetFilterAssetTypeViewModel parentAssetType, List<MvxViewModel> destinationList, IEnumerable<AssetType> assetTypes, IEnumerable<AssetTypeParent> assetTypeParents, AssetTypeParent assetTypeParent, int depth, List<int> assetTypeIDsToView)
        {
            // The class id comes from the parent's node, else from the type's own class, else 0.
            // The parents list is the parent's list plus the parent's id. For example, root 5 in
            // class 2 gives class 2, type 5 and no parents, and its child 9 gives class 2, type 9
            // and parents [5].
            var assetTypeNode = new AssetTypeNode
            {
                AssetClassId = parentAssetType?.AssetTypeNode?.AssetClassId ?? assetType.AssetClassID ?? 0,
                AssetTypeId = assetType._id
            };
            if (parentAssetType?.AssetTypeNode != null)
            {
                assetTypeNode.AssetTypeParents.AddRange(parentAssetType.AssetTypeNode.AssetTypeParents);
                assetTypeNode.AssetTypeParents.Add(parentAssetType.AssetTypeId);
            }

            var viewModel = new AssetFilterAssetTypeViewModel(_settingsService)
            {
                AssetTypeId = assetType._id,
                AssetTypeName = assetType.Name,
                AssetClassId = assetType.AssetClassID,
                ParentAssetType = parentAssetType,
                BackgroundColour = assetType.BackgroundColour,
                Depth = depth,
                ForegroundColour = assetType.ForegroundColour,
                Prefix = assetType.Prefix,
                AssetTypeNode = assetTypeNode,
                CanViewAssetType = assetTypeIDsToView.Contains(assetType._id),
                ChildAssetTypes = new List<AssetFilterAssetTypeViewModel>()
            };

            // This link into the parent's children is what HasAvailableChildren and the pruning
            // step walk later.
            if (viewModel.ParentAssetType != null)
            {
                viewModel.ParentAssetType.ChildAssetTypes.Add(viewModel);
            }

            destinationList.Add(viewModel);

            // Children are the targets of links whose parent is this type. Below a root, the link
            // that led here is excluded, whether it matches by id or by the same parent–child
            // pair.
            var childrenLinks = assetTypeParent == null
                ? assetTypeParents.Where(atp => atp.ParentAssetTypeID == assetType._id).Select(atp => atp.ChildAssetTypeID)
                : assetTypeParents.Where(atp => atp.ParentAssetTypeID == assetType._id && atp._id != assetTypeParent._id && (atp.ParentAssetTypeID != assetTypeParent.ParentAssetTypeID || atp.ChildAssetTypeID != assetTypeParent.ChildAssetTypeID)).Select(atp => atp.ChildAssetTypeID);
            assetTypes.Where(at => childrenLinks.Contains(at._id)).OrderBy(at => at.Name).ToList().ForEach(childAssetType =>
            {
                // The link passed down is the first one found for this parent–child pair.
                var subAssetTypeParent = assetTypeParents.FirstOrDefault(atp => atp.ParentAssetTypeID == assetType._id && atp.ChildAssetTypeID == childAssetType._id);
                // Child entries are recorded in _allAssetTypes here; the root entry is recorded by
                // the caller.
                _allAssetTypes.Add(AddAssetTypeAndChildren(childAssetType, viewModel, destinationList, assetTypes, assetTypeParents, subAssetTypeParent, depth + 1, assetTypeIDsToView));
            });

            return viewModel;
        }

        /// <summary>
        /// Wired in Initialize. It sets the Changed property so the change is announced, then
        /// copies the toggle into AssetTypeFilters.
        /// </summary>
        private void AssetType_CheckedChanged(object sender, AssetTypeFilterChangedEventArgs e)
        {
            Changed = true;
            SetAssetTypeFilterValue(e.AssetTypeID, e.Checked);
        }

        /// <summary>
        /// Adds an entry and then, depth-first, every entry in AssetTypes whose parent is this
        /// exact instance. An entry already in the list is skipped together with its subtree.
        /// </summary>
        private void AddAssetTypeAndChildrenToList(AssetFilterAssetTypeViewModel assetType, List<MvxViewModel> list)
        {
            if (list.Contains(assetType) == false)
            {
                list.Add(assetType);
                AssetTypes.Where(at => at.ParentAssetType == assetType).ToList().ForEach(at => AddAssetTypeAndChildrenToList(at, list));
            }
        }

        public int AssetFilterModeInt
        {
            get
            {
                return (int)AssetFilterMode;
            }
            set
            {
                // Negative values are clamped to 0, so -1 selects the zero mode.
                AssetFilterMode = (AssetFilterMode)(value < 0 ? 0 : value);
                _changed = true;
            }
        }

        public AssetFilterMode AssetFilterMode
        {
            get => _assetFilterMode;
            set
            {
                // Writes the mode into the current _filter, which must therefore be set before the
                // first assignment; the three dependent notices follow.
                SetProperty(ref _assetFilterMode, value);
                _filter.AssetFilterMode = value;
                RaisePropertyChanged(() => AssetFilterModeInt);
                RaisePropertyChanged(() => ShowAssetTypes);
                RaisePropertyChanged(() => ShowAssetHierarchy);
            }
        }

        /// <summary>
        /// The picker appears only when the hierarchy view model has loaded hierarchies.
        /// </summary>
        public bool ShowFilterTypePicker => !AssetHierarchyViewModel.AssetHierarchies.IsNullOrEmpty();
        public bool ShowAssetTypes => AssetFilterMode == AssetFilterMode.AssetTypes;
        public bool ShowAssetHierarchy => AssetFilterMode == AssetFilterMode.AssetHierarchies;

        public ICommand AssetTypesSelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    AssetFilterMode = AssetFilterMode.AssetTypes;
                    _changed = true;
                });
            }
        }

        public ICommand AssetHierarchySelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    AssetFilterMode = AssetFilterMode.AssetHierarchies;
                    _changed = true;
                });
            }
        }

        public bool Changed
        {
            get => _changed;
            set => SetProperty(ref _changed, value);
        }

        public ICommand PlannedStageToggleCommand
        {
            get => new MvxCommand(() => PlannedStage = !PlannedStage);
        }
        /// <summary>
        /// Each stage setter updates the view, the filter and the stored setting together and marks
        /// a change. The toggle command above inverts the current value through this setter.
        /// </summary>
        public bool PlannedStage
        {
            get => _plannedStage;
            set
            {
                SetProperty(ref _plannedStage, value);
                _filter.PlannedStage = value;
                _settingsService.AssetPlannedStage = value;
                _changed = true;
            }
        }

        public ICommand ActiveStageToggleCommand
        {
            get => new MvxCommand(() => ActiveStage = !ActiveStage);
        }
        public bool ActiveStage
        {
            get => _activeStage;
            set
            {
                SetProperty(ref _activeStage, value);
                _filter.ActiveStage = value;
                _settingsService.AssetActiveStage = value;
                _changed = true;
            }
        }

        public ICommand DisposedStageToggleCommand
        {
            get => new MvxCommand(() => DisposedStage = !DisposedStage);
        }
        public bool DisposedStage
        {
            get => _disposedStage;
            set
            {
                SetProperty(ref _disposedStage, value);
                _filter.DisposedStage = value;
                _settingsService.AssetDisposedStage = value;
                _changed = true;
            }
        }

        public ICommand InactiveStageToggleCommand
        {
            get => new MvxCommand(() => InactiveStage = !InactiveStage);
        }
        public bool InactiveStage
        {
            get => _inactiveStage;
            set
            {
                SetProperty(ref _inactiveStage, value);
                _filter.InactiveStage = value;
                _settingsService.AssetInactiveStage = value;
                _changed = true;
            }
        }

        public bool DistanceFromEnabled
        {
            get => _distanceFromEnabled;
            set
            {
                SetProperty(ref _distanceFromEnabled, value);
                if (value == true)
                {
                    // Turning distance on with no saved distance, or with one below the minimum,
                    // puts DistanceFrom at the minimum, so null becomes 1000. Turning it off
                    // leaves DistanceFrom as it is, and CloseCommandAction clears it.
                    if ((_filter.DistanceFromFilterLocation ?? 0) < DistanceFromMin)
                    {
                        DistanceFrom = DistanceFromMin;
                    }
                }
                _changed = true;
            }
        }

        public int? DistanceFrom
        {
            get => _distanceFrom;
            set
            {
                SetProperty(ref _distanceFrom, value);
                // Written to settings and to the filter together; null is allowed and is used when
                // distance filtering is off.
                _settingsService.AssetDistanceFromMe = value;
                _filter.DistanceFromFilterLocation = value;
                _changed = true;
                RaisePropertyChanged(() => DistanceFromFormatted);
            }
        }

        public string DistanceFromName
        {
            get => _distanceFromName;
            set => SetProperty(ref _distanceFromName, value);
        }

        public string DistanceFromFormatted
        {
            // Metres with current-culture group separators, so 2500 shows as "2,500m" in English;
            // null shows as "m".
            get => $"{_distanceFrom:n0}m";
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        /// <summary>
        /// Steps run in this order: the distance is cleared when off, type and hierarchy selections
        /// are copied into the filter, settings are optionally saved, and then tracking stops and
        /// the screen closes with the result.
        /// </summary>
        public async Task CloseCommandAction()
        {
            if (!DistanceFromEnabled)
            {
                _filter.DistanceFromFilterLocation = null;
                _settingsService.AssetDistanceFromMe = null;
            }

            // AllAssetTypeNodes lists every viewable path, while AssetTypeNodes lists only the
            // selected viewable ones. Entries kept only as hidden parents reach neither list.
            _filter.AllAssetTypeNodes = AssetTypes.Where(at => at.CanViewAssetType).Select(at => at.AssetTypeNode).ToList();
            _filter.AssetTypeNodes = AssetTypes.Where(at => at.Selected && at.CanViewAssetType).Select(at => at.AssetTypeNode).ToList();

            var assetHierarchyItemIds = AssetHierarchyViewModel.SelectedAssetHierarchyItems.ConvertAll(ahi => ahi._id);
            // The selected hierarchy item ids are passed through the service first, and the filter
            // keeps the service's result rather than the raw selection.
            _filter.AssetHierarchyItemIDs = await _assetHierarchyItemService.GetChildFreeAssetHierarchyItemIDsFromIDList(assetHierarchyItemIds);
            _filter.AssetHierarchyID = AssetHierarchyViewModel.SelectedAssetHierarchy?._id;

            // Changes made inside the hierarchy view model count as changes too.
            var result = new AssetFilterViewModelResult { Changed = (_changed || AssetHierarchyViewModel.Changed), Filter = _filter };

            if (_parameter?.SaveChangesToSettings == true)
            {
                using (_userDialogService.LoadingWithCatch("Saving Filtering..."))
                {
                    await _dbSettingService.SetIntValue("Asset Filter Mode", (int)_filter.AssetFilterMode);
                    // Nodes are saved as their ToString text, and
                    // LoadFilteringFromSettingsAndPermissions parses them back with
                    // AssetTypeNode.FromString.
                    await _dbSettingService.SetValueList("Show Asset Type Nodes", _filter.AssetTypeNodes.Select(node => node.ToString()).ToList(), true);
                    await _dbSettingService.SetIntValue("Asset Hierarchy ID", _filter.AssetHierarchyID);
                    await _dbSettingService.SaveIdList("Asset Hierarchy IDs", _filter.AssetHierarchyItemIDs, null, true);
                }
            }

            _locationTrackingService.Stop();
            await _navigationService.Close(this, result);
        }

        public ICommand ResetCommand => new MvxAsyncCommand(Reset);
        public ICommand DistanceFromMeToggleCommand => new MvxCommand(() => DistanceFromEnabled = !DistanceFromEnabled);

        /// <summary>
        /// Restores defaults while keeping the current location. Settings for the asset types are
        /// reset, and a new filter is loaded from settings using only active types the user may
        /// view, sorted by name.
        /// </summary>
        private async Task Reset()
        {
            var currentPoint = _filter.LocationToFilterAndSortBy;

            _settingsService.ResetAssetFilteringToDefaults(_filter.AssetTypeFilters);
            _filter = new AssetFilter();

            var assetTypeIDsToView = _parameter?.AssetTypeIDsToView ?? new List<int>() { };
            var assetTypes = (await _assetTypeRepository.WhereAsync(assetType => assetType.Status == (int)DatabaseValue.Status.Active)).Where(at => assetTypeIDsToView.Contains(at._id))?.OrderBy(assetType => assetType.Name)?.ToList();

            await _filter.LoadFromSettings(_settingsService, assetTypes);
            _filter.NotContractIds = await Mvx.IoCProvider.Resolve<IDbSettingService>().GetIDList("Preferred Contracts", "0");
            _filter.AssetTypeIds = assetTypeIDsToView;

            _filter.LocationToFilterAndSortBy = currentPoint;

            // The distance controls keep their current values; only stages, mode and type
            // selections are reloaded. The CheckedChanged handlers are attached by now, so
            // reselecting also calls SetAssetTypeFilterValue on the new filter.
            await LoadFromFilter(_filter, setDistanceFromMe: false);

            _changed = true;

            // Refreshes every binding, because the filter instance has changed.
            await RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Builds a fresh filter from settings and then overrides parts of it with stored database
        /// values. The new _filter is assigned before AssetFilterMode, because that setter writes
        /// into it.
        /// </summary>
        private async Task LoadFilteringFromSettingsAndPermissions(List<AssetType> assetTypes)
        {
            _filter = new AssetFilter();
            await _filter.LoadFromSettings(_settingsService, assetTypes);

            AssetFilterMode = (AssetFilterMode)(await _dbSettingService.GetIntValue("Asset Filter Mode") ?? 0);
            var assetTypesCommaList = await _dbSettingService.GetValueList("Show Asset Type Nodes", null);
            // Parses each saved node text back into a node.
            _filter.AssetTypeNodes = assetTypesCommaList.Select(AssetTypeNode.FromString).ToList();
            _filter.AssetHierarchyID = await _dbSettingService.GetIntValue("Asset Hierarchy ID");
            _filter.AssetHierarchyItemIDs = await _dbSettingService.GetIDList("Asset Hierarchy IDs", null);
            _filter.NotContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
            _filter.AssetTypeIds = _parameter.AssetTypeIDsToView;
            if (_locationTrackingService.CurrentLocation != null)
            {
                // NetTopologySuite points take X and then Y, so longitude comes first.
                var currentPoint = new NetTopologySuite.Geometries.Point(_locationTrackingService.CurrentLocation.Coordinates.Longitude, _locationTrackingService.CurrentLocation.Coordinates.Latitude);
                _filter.LocationToFilterAndSortBy = currentPoint;
            }
        }

        public ICommand ToggleAssetTypeCommand => new MvxCommand<AssetFilterAssetTypeViewModel>(ToggleAssetTypeCommandAction);
        /// <summary>
        /// Toggling goes through Selected, so settings, CheckedChanged and AssetTypeFilters all
        /// follow.
        /// </summary>
        public void ToggleAssetTypeCommandAction(AssetFilterAssetTypeViewModel assetType)
        {
            assetType.Selected = !assetType.Selected;
        }

        public MvxObservableCollection<AssetFilterAssetTypeViewModel> AssetTypes
        {
            get => _assetTypes;
            set => SetProperty(ref _assetTypes, value);
        }

        public MvxObservableCollection<AssetFilterAssetClassViewModel> AssetClasses
        {
            get => _assetClasses;
            set => SetProperty(ref _assetClasses, value);
        }

        public ICommand ToggleAssetClassOrAssetTypeCommand => new MvxCommand<MvxViewModel>(ToggleAssetClassOrAssetTypeCommandAction);
        /// <summary>
        /// Class rows are ignored; only type rows toggle.
        /// </summary>
        public void ToggleAssetClassOrAssetTypeCommandAction(MvxViewModel viewModel)
        {
            if (viewModel is AssetFilterAssetTypeViewModel assetType)
            {
                assetType.Selected = !assetType.Selected;
            }
        }

        public MvxObservableCollection<MvxViewModel> AssetClassesAndAssetTypes
        {
            get => _assetClassesAndAssetTypes;
            set => SetProperty(ref _assetClassesAndAssetTypes, value);
        }
    }
}
