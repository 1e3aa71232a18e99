/*
 * Hosts a job's quick view as a tab container: a details tab always comes first, and a documents
 * tab follows when the user holds either document permission. Initialize looks up the job when an
 * id is supplied and, if nothing is found, shows an alert that closes the view. It then builds the
 * tabs and selects the first. The details view model's AssetChanged event rebuilds the document
 * tab's sections from fresh permission checks, pointing them at the job's contract documents and
 * the job's own documents. The trailing classes carry job search filters in and results out.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Navigation;
using NormeTix.LocalModels;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Input for the tab container; GetEditJobViewArguments copies every property one-for-one into
    /// the details view model's arguments.
    /// </summary>
    public class EditJobQuickViewTabViewModelArguments
    {
        /// <summary>
        /// Tried first during lookup; when null, Initialize queries id 0 and then falls back to
        /// JobUniqueID.
        /// </summary>
        public int? JobID { get; set; }

        public string JobUniqueID { get; set; }

        public List<int> AssetTypeIDs { get; set; }

        /// <summary>
        /// Defaults to true, so callers must opt out explicitly.
        /// </summary>
        public bool AllowHazard { get; set; } = true;
        
        public string JobUniqueIdLinkedJob { get; set; } = null;
        
        public string CopyFromJobUniqueID { get; set; } = null;
        public string AddToInspectionUniqueID { get; set; } = null;
        public int? AddToInspectionID { get; set; } = null;
        public bool? CopyInspectionCarriageway { get; set; } = null;
        
        public string AddToInspectionActionUniqueID { get; set; } = null;
        public int? AddToInspectionActionID { get; set; } = null;
        public List<int> InspectionContractRoadIds { get; set; } = null;
        public string AssetUniqueID { get; set; }
        public int? AssetID { get; set; }
        public bool FromAlert { get; set; }
    }
    
    public class JobQuickViewTabViewModel : MvxViewModel<EditJobQuickViewTabViewModelArguments>, IClosableViewModel
    {
        private readonly IAppInfoService _appInfoService;
        private readonly IWritableRepositoryAsync<ContractDocument> _contractDocumentRepository;
        private readonly IReadableRepositoryAsync<Job> _jobRepository;
        private readonly IWritableRepositoryAsync<JobDocument> _jobDocumentRepository;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;
        /// <summary>
        /// Set in Prepare, which MvvmCross calls before Initialize; Initialize dereferences it
        /// without a null check.
        /// </summary>
        private EditJobQuickViewTabViewModelArguments _parameter;
        private JobQuickViewModel _jobQuickViewModel;
        private DocumentListViewModel _documentListViewModel;
        private Job _job;
        private NormeTix.Models.Composite.AssetWithContractRoad _selectedAsset;
        
        
        /// <summary>
        /// Index 0 is always the details tab; the documents tab, when present, is index 1.
        /// </summary>
        public List<TabViewModel> Tabs { get; set; } = new List<TabViewModel>();

        public JobQuickViewTabViewModel(
            IAppInfoService appInfoService,
            IWritableRepositoryAsync<ContractDocument> contractDocumentRepository,
            IReadableRepositoryAsync<Job> jobRepository,
            IWritableRepositoryAsync<JobDocument> jobDocumentRepository,
            IMvxNavigationService navigationService, 
            IPermissionsService permissionsService,
            ITerminologyService termService,
            IUserDialogs userDialogService)
        {
            _appInfoService = appInfoService;
            _contractDocumentRepository = contractDocumentRepository;
            _jobRepository = jobRepository;
            _jobDocumentRepository = jobDocumentRepository;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _termService = termService;
            _userDialogService = userDialogService;
        }

        public override void Prepare(EditJobQuickViewTabViewModelArguments parameter)
        {
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            // The loading indicator is disposed when this block exits, including on the early
            // return after a failed lookup.
            using (_userDialogService.LoadingWithCatch())
            {
                await base.Initialize();

                // When neither id is supplied, no lookup happens and the tabs are built without a
                // loaded job.
                if (_parameter.JobID != null || _parameter.JobUniqueID != null)
                {
                    // Example: JobID null and JobUniqueID "abc" gives FindAsync(0) first, which
                    // then falls through to the unique-id query below.
                    _job = await _jobRepository.FindAsync(_parameter.JobID != null ? _parameter.JobID.Value : 0);
                    if (_job == null && _parameter.JobUniqueID != null)
                    {
                        _job = await _jobRepository.FindAsync(j => j.UniqueID == _parameter.JobUniqueID);
                    }

                    if (_job == null)
                    {
                        // closeAfter is true, so dismissing the alert closes this view; returning
                        // here leaves Tabs unbuilt and SelectedTabIndex at -1.
                        ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                        return;
                    }
                }

                // Clearing first keeps a repeated Initialize from appending duplicate tabs.
                Tabs.Clear();

                _jobQuickViewModel = new JobQuickViewModel();
                _jobQuickViewModel?.Prepare(GetEditJobViewArguments());
                // Subscribing is what drives document reloads; without it the documents tab would
                // keep the empty sections prepared below.
                _jobQuickViewModel.AssetChanged += JobQuickViewModel_AssetChanged;
                Tabs.Add(new TabViewModel
                {
                    Title = "DETAILS",
                    ViewModel = _jobQuickViewModel
                });

                if (await CanViewDocuments())
                {
                    _documentListViewModel = new DocumentListViewModel();
                    // Starts with no sections; the real contract and job sections are filled in by
                    // ReloadDocuments once an asset change is raised.
                    _documentListViewModel.Prepare(new DocumentListViewModelArguments
                    {
                        CanAdd = true,
                        DocumentSections = new List<DocumentListViewModelArgumentsSection>()
                    });
                    Tabs.Add(new TabViewModel
                    {
                        Title = "DOCUMENTS",
                        ViewModel = _documentListViewModel
                    });
                }
                // ShowTabs depends on the tab count, which has just changed, so the view is told
                // to re-read it.
                await RaisePropertyChanged(() => ShowTabs);

                // Moving from -1 to 0 runs the setter's first-load logic for the details tab.
                SelectedTabIndex = 0;
            }
        }

        /// <summary>
        /// Compares by reference against the document view model; when no documents tab was
        /// created, that field is null and this is false.
        /// </summary>
        public bool DocumentTabSelected => ReferenceEquals(Tabs[SelectedTabIndex].ViewModel, _documentListViewModel);

        private EditJobViewArguments GetEditJobViewArguments()
        {
            return new EditJobViewArguments
            {
                JobID = _parameter.JobID,
                JobUniqueID = _parameter.JobUniqueID,
                AssetTypeIDs = _parameter.AssetTypeIDs,
                AllowHazard = _parameter.AllowHazard,
                JobUniqueIDLinkedJob = _parameter.JobUniqueIdLinkedJob,
                CopyFromJobUniqueID = _parameter.CopyFromJobUniqueID,
                AddToInspectionUniqueID = _parameter.AddToInspectionUniqueID,
                AddToInspectionID = _parameter.AddToInspectionID,
                CopyInspectionCarriageway = _parameter.CopyInspectionCarriageway,
                AddToInspectionActionUniqueID = _parameter.AddToInspectionActionUniqueID,
                AddToInspectionActionID = _parameter.AddToInspectionActionID,
                InspectionContractRoadIds = _parameter.InspectionContractRoadIds,
                AssetUniqueID = _parameter.AssetUniqueID,
                AssetID = _parameter.AssetID,
                FromAlert = _parameter.FromAlert

            };
        }

        /// <summary>
        /// Either permission enables the tab, matching the two checks that decide which sections
        /// GetDocumentsParameter adds.
        /// </summary>
        private async Task<bool> CanViewDocuments()
        {
            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents"))
            {
                return true;
            }

            return await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Manage Documents");
        }

        /// <summary>
        /// Starts navigation for every tab at once and completes when all have finished; a failure
        /// in any of them surfaces from Task.WhenAll.
        /// </summary>
        private async Task ShowInitialViewModels()
        {
            var navigatingTasks = new List<Task>();
            foreach (var tab in Tabs)
            {
                navigatingTasks.Add(_navigationService.Navigate(tab.ViewModel));
            }
            await Task.WhenAll(navigatingTasks);
        }

        /// <summary>
        /// Does nothing when the documents tab was never created because the user had neither
        /// permission.
        /// </summary>
        private async Task ReloadDocuments()
        {
            if (_documentListViewModel == null)
            {
                return;
            }
            
            var documentListParameter = await GetDocumentsParameter();
            if (documentListParameter != null)
            {
                // Prepare must come before Initialize so the document list rebuilds with the new
                // sections.
                _documentListViewModel.Prepare(documentListParameter);
                await _documentListViewModel.Initialize();
            }
        }

        private async Task<DocumentListViewModelArguments> GetDocumentsParameter()
        {
         
            // Read when the arguments are built: with no job loaded, contractId is 0 and jobId is
            // null. The queries below capture these values, so they only reflect a later job
            // change after another reload.
            var contractId = _jobQuickViewModel.Job?.ContractID ?? 0;
            var jobId = _jobQuickViewModel.Job?._id;
            
            var sections = new List<DocumentListViewModelArgumentsSection>();
            var canAdd = false;

            // The contract section lists active contract documents for the job's contract; its
            // documents can be deleted only with the separate delete permission, and they are
            // never editable.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents"))
            {
                sections.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = _termService.GetTerminology(TerminologyKey.Contract),
                    GetDocumentIds = async () => (await _contractDocumentRepository.WhereAsync(contractDoc => contractDoc.ContractID == contractId && contractDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(contractDoc => new IdAndUniqueId {Id = contractDoc.DocumentID}),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - Delete Documents"),
                    PostDeleteDocument = document => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document, _contractDocumentRepository, cd => cd.DocumentID == document._id && cd.ContractID == contractId),
                    CanEdit = false
                });
            }

            // Holding job document rights also makes any sections added above copyable, so
            // contract documents can be duplicated into the job.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Manage Documents"))
            {
                sections.ForEach(getDoc => getDoc.CanCopy = true);
                // Example: with the contract section present, the empty message ends "...tapping
                // the plus button below, or duplicate Contract Documents from the list above.";
                // without it, the message ends at "below.".
                var fromContractString = sections.Count > 0 ? ", or duplicate Contract Documents from the list above" : "";
                sections.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = "Job",
                    GetDocumentIds = async () => (await _jobDocumentRepository.WhereAsync(jobDoc => jobDoc.JobID == jobId && jobDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(capitalWorkDoc => new IdAndUniqueId {Id = capitalWorkDoc.DocumentID, UniqueId = capitalWorkDoc.DocumentUniqueID}),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Delete Documents"),
                    PostDeleteDocument = document => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document, _jobDocumentRepository, jd => jd.DocumentID == document._id && jd.JobID == jobId),
                    EmptyListMessage = "There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below" + fromContractString + "."
                });
                // Adding documents is only allowed with the job permission, because
                // PostAddDocument always attaches new documents to the job.
                canAdd = true;
            }
            
            // PostAddDocument reads _jobQuickViewModel.Job when a document is added, not when
            // these arguments are built. It inserts an active JobDocument link with a freshly
            // generated unique id.
            return new DocumentListViewModelArguments
            {
                DocumentSections = sections,
                PostAddDocument = document => _jobDocumentRepository.InsertOrUpdateAsync(new JobDocument
                {
                    JobID = _jobQuickViewModel.Job._id,
                    JobUniqueID = _jobQuickViewModel.Job.UniqueID,
                    DocumentID = document._id,
                    DocumentUniqueID = document.UniqueID,
                    Status = (int)DatabaseValue.Status.Active,
                    UniqueID = Guid.NewGuid().ToString()
                }, true),
                CanAdd = canAdd
            };
        }

        /// <summary>
        /// When closeAfter is true, dismissing the alert runs CloseCommandAction; otherwise
        /// dismissing only hides the alert.
        /// </summary>
        private void ShowAlert(string title, string message, bool closeAfter)
        {
            var alertConfig = new AlertConfig
            {
                Title = title,
                Message = message,
                OnAction = closeAfter ?  (Action)(async () => { await CloseCommandAction(); }) : null
            };
            _userDialogService.Alert(alertConfig);
        }

        private static readonly string StandardErrorTitle = "An error occurred";

        private static readonly string StandardErrorMessage =
            "We were unable to load some necessary data. Please contact support if this error persists.";

        #region Events
        
        /// <summary>
        /// The reload runs without being awaited, so this handler returns immediately while the
        /// sections rebuild in the background.
        /// </summary>
        private void JobQuickViewModel_AssetChanged(object sender, JobQuickViewModel.AssetChangedEventArgs e)
        {
            _selectedAsset = e.SelectedAsset;
            ReloadDocuments().DoNotAwait();
        }
        
        #endregion

        #region Actions
        
        /// <summary>
        /// Out-of-range indexes are ignored by the SelectedTabIndex setter.
        /// </summary>
        private void TabSelectedCommandAction(int index)
        {
            SelectedTabIndex = index;
        }

        /// <summary>
        /// The document list is cleared before navigation closes this view; when there is no
        /// documents tab, only the close runs.
        /// </summary>
        public  async Task CloseCommandAction()
        {
            _documentListViewModel?.ClearForClosing();
            await _navigationService.Close(this);
        }
        
        #endregion

        #region Commands
        /// <summary>
        /// Each get creates a new command instance wrapping the matching action.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);
        public ICommand ShowInitialViewModelsCommand => new MvxAsyncCommand(ShowInitialViewModels);
        #endregion

        #region Getters and Setters

        /// <summary>
        /// Chooses whether or not to display tabs, based off the number of ViewModels
        /// </summary>
        public bool ShowTabs => Tabs.Count > 1;

        /// <summary>
        /// Stays -1 until Initialize selects the first tab.
        /// </summary>
        private int _selectedTabIndex = -1;
        /// <summary>
        /// The currently selected tab for this tab container
        /// </summary>
        public int SelectedTabIndex {
            get => _selectedTabIndex;
            set
            {
                // Rejects out-of-range values, e.g. index 1 when only the details tab exists, so
                // Tabs[_selectedTabIndex] below stays valid.
                if (value < 0 || value >= Tabs.Count)
                {
                    return;
                }
                
                // The first-load check below runs even when the value is unchanged.
                SetProperty(ref _selectedTabIndex, value);
                
                // If the tab content is not yet loaded
                if (!Tabs[_selectedTabIndex].ContentLoaded)
                {
                    // On iOS the newly selected view model is not initialized automatically, so 'Initialize()' is called here.
                    if (_appInfoService.Platform == Platform.iOS)
                    {
                        // The Initialize task is started but not awaited, so the setter returns
                        // before the tab's data has loaded.
                        Tabs[_selectedTabIndex].ViewModel.Initialize();
                    }

                    // Marking the tab loaded keeps reselecting it from initializing it again.
                    Tabs[_selectedTabIndex].ContentLoaded = true;
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// Job search input; most filters are nullable so each can be left unset, while
    /// ArchivedAssetData is a plain bool that defaults to false.
    /// </summary>
    public class JobSearchViewModelArgument
    {
        public int? JobId { get; set; }
        public bool? Open { get; set; }
        public bool? Approved { get; set; }
        public bool? Completed { get; set; }
        public bool? NoActionRequired { get; set; }
        public int? RegionId { get; set; }
        public int? ContractId { get; set; }
        public int? AssetTypeId { get; set; }
        public int? AssetId { get; set; }
        public int? ActivityCategoryId { get; set; }
        public int? ActivityId { get; set; }
        public int? InterventionId { get; set; }
        public int? SystemUserId { get; set; }
        public int? CompanyId { get; set; }
        public DateTime? DateCreatedFrom { get; set; }
        public DateTime? DateCreatedTo { get; set; }
        public List<Data.DataServices.JobList.JobTypeSubFilter> JobTypeFilters { get; set; }
        public Data.DataServices.JobList.JobTypeSubFilter SelectedJobTypeFilter { get; set; }
        public bool? ShowOnlyCapitalWorks { get; set; }
        public bool ArchivedAssetData { get; set; }
        public int? OnlyAllowedContractID { get; set; }
        public JobSearchMode? SearchMode { get; set; }
    }

    /// <summary>
    /// Mirrors the search argument's filters, except that it carries JobOrCapitalWorkId in place of
    /// JobId and omits JobTypeFilters, OnlyAllowedContractID and SearchMode.
    /// </summary>
    public class JobSearchViewModelResult
    {
        public int? JobOrCapitalWorkId { get; set; }
        public bool? Open { get; set; }
        public bool? Approved { get; set; }
        public bool? Completed { get; set; }
        public bool? NoActionRequired { get; set; }
        public int? RegionId { get; set; }
        public int? ContractId { get; set; }
        public int? AssetTypeId { get; set; }
        public int? AssetId { get; set; }
        public int? ActivityCategoryId { get; set; }
        public int? ActivityId { get; set; }
        public int? InterventionId { get; set; }
        public int? CompanyId { get; set; }
        public int? SystemUserId { get; set; }
        public DateTime? DateCreatedFrom { get; set; }
        public DateTime? DateCreatedTo { get; set; }
        public Data.DataServices.JobList.JobTypeSubFilter SelectedJobTypeFilter { get; set; }
        public bool? ShowOnlyCapitalWorks { get; set; }
        public bool ArchivedAssetData { get; set; }

    }
}
