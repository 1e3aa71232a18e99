/*
 * Lists documents in one or more sections, taken from the local document repository by the id
 * lists each argument section supplies, and lets the user add, open, copy, delete and reshare
 * them. Prepare stores the navigation arguments. Initialize subscribes to cloud, sync and
 * document-shared messages, then loads the sections unless the arguments were just restored from a
 * bundle. Adding or copying inserts a local record, runs the caller's post-add callback and
 * appends a row to the last section. The message handlers keep rows in step with downloads,
 * uploads and id changes after sync, and ClearForClosing drops the callbacks and subscriptions.
 */
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public class DocumentListViewModel : MvxViewModel<DocumentListViewModelArguments, DocumentListViewModelResult>
    {
        /// <summary>
        /// Action-sheet labels. AddDocument compares the user's pick against these exact strings,
        /// so the sharing pair also decides whether a new document is limited to this company
        /// (JustMyCompany) or open to all (AnyCompany).
        /// </summary>
        private const string JustMyCompany = "Just users in my organisation";
        private const string AnyCompany = "Users from any organisation";
        private const string SourceBrowse = "Browse for file";
        private const string SourceCamera = "Camera";
        private const string SourceGallery = "Photo Gallery";

        private bool _loading;
        private DocumentListViewModelArguments _parameter;
        private bool _canAdd;
        private bool _showHeaders;
        /// <summary>
        /// Set by ReloadFromBundle so that the next Initialize skips LoadDocuments. Initialize
        /// clears it again afterwards, so any later initialization loads normally.
        /// </summary>
        private bool _reloadingFromStasis = false;

        private readonly ICloudService _cloudService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IWritableRepositoryAsync<Document> _documentRepository;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IFullSyncService _fullSyncService;
        private readonly IImagePickerService _imagePickerService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// Caller-supplied callback taken from the arguments. It runs after each new or copied
        /// document is inserted and before its file is queued or copied. ClearForClosing sets it to
        /// null.
        /// </summary>
        private Func<Document, Task> _postAddDocument;
        /// <summary>
        /// Kept in fields because an MvvmCross subscription stays alive only while its token is
        /// referenced. ClearForClosing unsubscribes each token that was created.
        /// </summary>
        private MvxSubscriptionToken _cloudListener;
        private MvxSubscriptionToken _syncListener;
        private MvxSubscriptionToken _documentSharedListener;

        /// <summary>
        /// One entry per argument section whose GetDocumentIds callback is set, rebuilt by
        /// LoadDocuments. AddDocument and CopyDocument append new rows to the last entry.
        /// </summary>
        public MvxObservableCollection<DocumentListSection> DocumentSections { get; set; }
            = new MvxObservableCollection<DocumentListSection>();

        /// <summary>
        /// Raised for non-image files so the platform view can try to open the file itself and
        /// report through the callback whether it did.
        /// </summary>
        private readonly MvxInteraction<OpenFileNativeInteraction> _openFileInteraction
            = new MvxInteraction<OpenFileNativeInteraction>();

        /// <summary>
        /// Required by MvvmCross Framework
        /// </summary>
        public DocumentListViewModel()
        {
            // The parameterless path resolves every dependency from the IoC container. Unlike the
            // other constructor, it records no crash-reporting action.
            _cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            _crashReportingService = Mvx.IoCProvider.Resolve<ICrashReportingService>();
            _documentRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Document>>();
            _fileService = Mvx.IoCProvider.Resolve<IFileService>();
            _fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>();
            _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            _imagePickerService = Mvx.IoCProvider.Resolve<IImagePickerService>();
            _logService = Mvx.IoCProvider.Resolve<ILogService>();
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
        }

        /// <summary>
        /// Takes explicit dependencies, stores them and records a crash-reporting action under this
        /// class name.
        /// </summary>
        public DocumentListViewModel(
            ICloudService cloudService,
            ICrashReportingService crashReportingService,
            IWritableRepositoryAsync<Document> documentRepository,
            IFileService fileService,
            IFileSystem fileSystem,
            IFullSyncService fullSyncService,
            IImagePickerService imagePickerService,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IUserDialogs userDialogService)
        {
            _cloudService = cloudService;
            _crashReportingService = crashReportingService;
            _documentRepository = documentRepository;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _fullSyncService = fullSyncService;
            _imagePickerService = imagePickerService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _userDialogService = userDialogService;

            _crashReportingService.RecordAction(nameof(DocumentListViewModel));
        }

        /// <summary>
        /// MvvmCross calls this with the navigation arguments before Initialize. They are only
        /// stored here and read in Initialize.
        /// </summary>
        public override void Prepare(DocumentListViewModelArguments parameter)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Runs after Prepare or after ReloadFromBundle. Any exception, including one from
        /// LoadDocuments or the repository query, is logged with the last sync host and shown as an
        /// alert rather than rethrown.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                // Without arguments nothing is subscribed or loaded, and the method returns after
                // the alert, leaving the list empty.
                if (Parameter == null)
                {
                    // The sync service is resolved again here only to read the host for the log
                    // entry.
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await _logService.AddServerAndLocalLog(
                        LogLevel.Critical,
                        nameof(DocumentListViewModel),
                        $"Unable to load documents, null parameter",
                        fullSyncService.LastUsedHost);
                    await _userDialogService.AlertAsync("We were unable to load your documents, please try again.");
                    return;
                }

                // Cloud and sync messages are delivered on the publishing thread. Shared-document
                // messages are delivered on the main thread, where their handler shows action
                // sheets and prompts.
                _cloudListener = _messenger.Subscribe<CloudServiceMessage>(OnCloudServiceMessage);
                _syncListener = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
                _documentSharedListener = _messenger.SubscribeOnMainThread<DocumentSharedMessage>(OnDocumentShared);

                // Copied from the arguments into bindable properties. ShowHeaders must be set
                // before LoadDocuments because it decides whether section names are kept.
                CanAdd = Parameter.CanAdd;
                _postAddDocument = Parameter.PostAddDocument;
                ShowHeaders = Parameter.ShowHeaders;

                // A restored Parameter has every GetDocumentIds set to null, because the callbacks
                // were cleared before saving, so LoadDocuments would add no sections.
                if (!_reloadingFromStasis)
                    await LoadDocuments();

                // Reset even when the load was skipped, so a later Initialize on the same instance
                // loads again.
                _reloadingFromStasis = false;
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(DocumentListViewModel),
                    $"Unable to initialize",
                    ex,
                    _fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync("We were unable to show the document section, please try again or report this error if it continues to occur.", "Documents");
            }
        }

        /// <summary>
        /// Writes the arguments as JSON for ReloadFromBundle. The section callbacks are set to null
        /// and PostAddDocument is left out, so only CanAdd, ShowHeaders and the plain section data
        /// reach the JSON.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            try
            {
                base.SaveStateToBundle(bundle);
                var jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();

                // With no arguments nothing is written, and a later ReloadFromBundle fails to find
                // the key and only logs.
                if (Parameter == null)
                {
                    return;
                }

                // The callbacks are removed before serializing. LoadDocuments skips any section
                // whose GetDocumentIds is null.
                var sections = Parameter.DocumentSections;
                sections.ForEach(s =>
                {
                    s.GetDocumentIds = null;
                    s.PostDeleteDocument = null;
                });

                var parameter = new DocumentListViewModelArguments
                {
                    CanAdd = Parameter.CanAdd,
                    ShowHeaders = Parameter.ShowHeaders,
                    DocumentSections = sections
                };

                // Stored under the backing field's name, "_parameter", which ReloadFromBundle
                // reads back with the same nameof.
                bundle.Data[nameof(_parameter)] = jsonConverter.SerializeObject(parameter);
            }
            catch (Exception ex)
            {
                // Failures here are logged and not rethrown, and the bundle may be left without
                // the key.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                // This call is not awaited because the method is synchronous. The saved value is
                // logged only if the key was written.
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(EditInspectionTabViewModel),
                    "Failed to save state " + (bundle?.Data != null && bundle.Data.TryGetValue(nameof(_parameter), out var savedParameter) ? savedParameter : null),
                    ex,
                    fullSyncService.LastUsedHost,
                    false);
            }
        }

        /// <summary>
        /// Reverses SaveStateToBundle: reads the JSON under "_parameter", restores Parameter and
        /// sets _reloadingFromStasis so the following Initialize skips LoadDocuments. A missing key
        /// or unreadable JSON is logged with whatever text was read, and Parameter and the flag
        /// keep their old values.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            string parameterJson = null;
            try
            {
                base.ReloadFromBundle(state);
                var jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();

                // The indexer throws when the key is missing, which sends a bundle saved without
                // arguments to the catch.
                parameterJson = state.Data[nameof(_parameter)];
                Parameter = jsonConverter.DeserializeObject<DocumentListViewModelArguments>(parameterJson);
                // Set only after a successful parse. After a failed restore, Initialize runs with
                // whatever Parameter already holds.
                _reloadingFromStasis = true;
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(EditInspectionTabViewModel),
                    "Failed to restore state " + parameterJson,
                    ex,
                    fullSyncService.LastUsedHost,
                    false);
            }
        }

        /// <summary>
        /// Rebuilds DocumentSections from Parameter. Only active documents visible to this company
        /// (AllowedCompanyID null or equal to App.CompanyID) are kept. Sections are awaited one
        /// after another, so the list order follows the argument order. A null Parameter throws at
        /// the first dereference.
        /// </summary>
        public async Task LoadDocuments()
        {
            Loading = true;
            // Cleared before the null check, so a call with no argument sections leaves an empty
            // list.
            DocumentSections.Clear();

            if (Parameter.DocumentSections == null)
            {
                Loading = false;
                return;
            }

            foreach (var documentSection in Parameter.DocumentSections)
            {
                if (documentSection.GetDocumentIds != null)
                {
                    // Each section's ids are fetched and queried in turn. A section whose callback
                    // throws ends the whole load.
                    var idsAndUniqueIds = await documentSection.GetDocumentIds();

                    // The pairs are split: a pair with an empty UniqueId matches by local _id, and
                    // all other pairs match by UniqueID. Example: the pairs (5, "") and (-2, null)
                    // and (7, "abc") give ids [5, -2] and unique ids ["abc"].
                    var documentIdWithoutUniqueIds = idsAndUniqueIds
                        .Where(idsAndUniqueIds => string.IsNullOrEmpty(idsAndUniqueIds.UniqueId))
                        .ToList()
                        .ConvertAll(idsAndUniqueIds => idsAndUniqueIds.Id);

                    var documentUniqueIds = idsAndUniqueIds
                        .Where(idsAndUniqueIds => !string.IsNullOrEmpty(idsAndUniqueIds.UniqueId))
                        .ToList()
                        .ConvertAll(idsAndUniqueIds => idsAndUniqueIds.UniqueId);

                    // A record matches if either list contains it. A record named both by id and
                    // by unique id still yields one row per section.
                    var documents = await _documentRepository
                        .WhereAsync(document =>
                            (documentIdWithoutUniqueIds.Contains(document._id) || documentUniqueIds.Contains(document.UniqueID))
                            && (document.AllowedCompanyID == null || document.AllowedCompanyID == App.CompanyID)
                            && document.Status == (int)DatabaseValue.Status.Active);

                    // Section names are dropped when ShowHeaders is false. Title then shows only
                    // the " - No documents" suffix, and only for an empty section.
                    var section = new DocumentListSection
                    {
                        SectionName = ShowHeaders ? documentSection.Title : null,
                        PostDeleteDocument = documentSection.PostDeleteDocument,
                        EmptyListMessage = documentSection.EmptyListMessage
                    };

                    // The section's command raises OpenDocument with the tapped row. The row is
                    // routed to the private OpenDocument overload.
                    section.OpenDocument += async (sender, e) => await OpenDocument(e.Document);

                    // Delete, sharing and copy actions are passed only for documents whose
                    // CompanyID equals App.CompanyID, and only when the section allows them;
                    // otherwise that action is null. Opening is always passed. Example: with
                    // CompanyID 9 and App.CompanyID 4, a row gets no delete, sharing or copy
                    // action even when CanDelete, CanEdit and CanCopy are all set.
                    section.Documents.AddRange(documents.ConvertAll(
                        document => new DocumentViewModel(
                            _fileService,
                            _fileSystem,
                            document,
                            documentSection.CanDelete && document.CompanyID == App.CompanyID ? vm => DeleteDocument(vm) : null,
                            document.CompanyID == App.CompanyID && documentSection.CanEdit ? vm => ChangeSharing(vm) : null,
                            documentSection.CanCopy && document.CompanyID == App.CompanyID ? vm => CopyDocument(vm) : null,
                            vm => OpenDocument(vm)) { CanEdit = documentSection.CanEdit }));

                    // A section is added even when its query returns nothing. Its EmptyListMessage
                    // and Title then describe the empty state.
                    DocumentSections.Add(section);
                }
            }

            Loading = false;
        }

        /// <summary>
        /// Entry point for AddCommand. With no stream given, the source is chosen interactively.
        /// </summary>
        public async Task AddDocument()
        {
            await AddDocument(null, null);
        }

        /// <summary>
        /// Asks who may see the document first. If no stream was given, it then gets one from the
        /// file picker, gallery or camera and names images from a prompt. OnDocumentShared calls
        /// this with an open stream, which skips source selection. Any exception is logged and
        /// shown as a retry alert.
        /// </summary>
        public async Task AddDocument(Stream fileStream, string fileName)
        {
            _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - AddDocument", nameof(DocumentListViewModel));

            try
            {
                // The same array is used to validate the answer and, later, to choose the sharing
                // mode.
                var sharingOptions = new[] { JustMyCompany, AnyCompany };
                var sharing = await _userDialogService.ActionSheetAsync("Who should be able to see the document?", "Cancel", null, null, sharingOptions);
                // Cancel, or any answer other than the two options, stops here before any file is
                // picked.
                if (!sharingOptions.Contains(sharing))
                {
                    return;
                }

                if (fileStream == null)
                {
                    // The camera captures an image, so we need to check for space
                    if (!await _fileService.ConfirmSufficientAvailableSpace(10, availableSpace => $"Your device appears to have only {availableSpace} remaining, please free up some space before taking any more photos. Try to add a document anyway?"))
                    {
                        return;
                    }

                    string choice;
                    var imagePickerCanDo = await _imagePickerService.GetAvailableImageSources();
                    // Browse is the base option, and each Insert(0) pushes earlier entries down.
                    // With both sources available the list becomes [Camera, Photo Gallery, Browse
                    // for file]; with neither, only browse remains and it is used without asking.
                    var imagePickerOptions = new List<string>()
                    {
                        SourceBrowse
                    };

                    if (imagePickerCanDo.Gallery)
                    {
                        imagePickerOptions.Insert(0, SourceGallery);
                    }

                    if (imagePickerCanDo.Camera)
                    {
                        imagePickerOptions.Insert(0, SourceCamera);
                    }

                    if (imagePickerOptions.Count == 1)
                    {
                        choice = SourceBrowse;
                    }
                    else
                    {
                        choice = await _userDialogService.ActionSheetAsync("Where should the document come from?", "Cancel", null, null, imagePickerOptions.ToArray());
                    }

                    // "Cancel" matches the dialog's cancel text. Any other unlisted answer falls
                    // through with fileStream still null, so nothing is added.
                    switch (choice)
                    {
                        case "Cancel":
                            return;

                        case SourceBrowse:
                            // A dismissed picker returns null, which leaves fileStream null, so
                            // nothing is added.
                            var result = await Xamarin.Essentials.FilePicker.PickAsync(new PickOptions { PickerTitle = "Add a Document" });
                            if (result != null)
                            {
                                // The opened stream and the picked file name replace the null
                                // arguments.
                                fileStream = await result.OpenReadAsync();
                                fileName = result.FileName;
                            }
                            break;

                        case SourceGallery:
                            var info = Mvx.IoCProvider.Resolve<IAppInfoService>();
                            // The last argument is true only on iOS 13 or later, and false on
                            // every other platform.
                            var galleryImageResult = await _imagePickerService.GetStreams("Gallery", 100, default, true, info.Platform == Services.Platform.iOS ? CrossDeviceInfo.Current.VersionNumber.Major >= 13 : false);
                            // A cancelled pick or an empty result ends the add. When several
                            // images come back, only the first stream is used.
                            if (galleryImageResult.Cancelled || galleryImageResult.ImageStreams.IsNullOrEmpty())
                            {
                                return;
                            }

                            fileStream = galleryImageResult.ImageStreams[0];
                            // Falls back to ".jpg" when no extension is reported.
                            var galleryExtension = galleryImageResult.ImageFileExtensions.IsNullOrEmpty() ? ".jpg" : galleryImageResult.ImageFileExtensions[0];
                            // Waits until the view reports the app is in front, or the wait limit
                            // passes, before showing the name prompt.
                            await WaitUntilTopMost();
                            var galleryPromptResult = await _userDialogService.PromptAsync("What should the file be called?", placeholder: "");
                            // A blank prompt, or a null result, names the file from the current
                            // date and time in yyyy-MM-dd HH:mm form. The image extension is
                            // appended in both cases.
                            fileName = string.IsNullOrWhiteSpace(galleryPromptResult?.Text)
                                ? $"{DateTime.Now:yyyy-MM-dd HH:mm}{galleryExtension}"
                                : $"{galleryPromptResult.Text}{galleryExtension}";
                            break;

                        case SourceCamera:
                            var platform = Mvx.IoCProvider.Resolve<IAppInfoService>();
                            // Same flow as the gallery case, except the source string passed is
                            // the "Camera" label itself.
                            var cameraImageResult = await _imagePickerService.GetStreams(SourceCamera, 100, default, true, platform.Platform == Services.Platform.iOS ? CrossDeviceInfo.Current.VersionNumber.Major >= 13 : false);
                            if (cameraImageResult.Cancelled || cameraImageResult.ImageStreams.IsNullOrEmpty())
                            {
                                return;
                            }

                            fileStream = cameraImageResult.ImageStreams[0];
                            var cameraExtension = cameraImageResult.ImageFileExtensions.IsNullOrEmpty() ? ".jpg" : cameraImageResult.ImageFileExtensions[0];
                            await WaitUntilTopMost();
                            var cameraPromptResult = await _userDialogService.PromptAsync("What should the file be called?", placeholder: "");
                            fileName = string.IsNullOrWhiteSpace(cameraPromptResult?.Text)
                                ? $"{DateTime.Now:yyyy-MM-dd HH:mm}{cameraExtension}"
                                : $"{cameraPromptResult.Text}{cameraExtension}";
                            break;
                    }
                }

                // Reached with a stream from the caller or from a chosen source. The sharing
                // answer then picks whether the document is limited to this company.
                if (fileStream != null)
                {
                    switch (sharing)
                    {
                        case JustMyCompany:
                            // false makes the private overload set AllowedCompanyID to
                            // App.CompanyID.
                            await AddDocument(fileStream, fileName, false);
                            break;

                        case AnyCompany:
                            await AddDocument(fileStream, fileName, true);
                            break;

                        default:
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(DocumentListViewModel),
                    "Unable to add a new document",
                    ex,
                    _fullSyncService.LastUsedHost);

                // The catch only logs and alerts. A record inserted before the failure stays
                // stored.
                await _userDialogService.AlertAsync("Something went wrong! Please try to add your document again.");
            }
        }

        /// <summary>
        /// Creates and inserts the local record, runs the caller's callback, queues the stream for
        /// upload, adds a row to the last section and starts a sync, in that order.
        /// </summary>
        private async Task AddDocument(Stream fileStream, string fileName, bool global)
        {
            // When global is true, AllowedCompanyID is left null, which LoadDocuments treats as
            // visible to every company. A non-seekable stream records FileSize 0. Name falls back
            // to the current date and time when fileName is null, because the path helper returns
            // null for a null path.
            var document = new Document
            {
                AllowedCompanyID = global ? (int?)null : App.CompanyID,
                CompanyID = App.CompanyID,
                CreatedDate = DateTime.Now.ToLong(),
                CreatedUserID = App.UserID,
                FileExtension = _fileSystem.Path.GetExtension(fileName),
                FileSize = fileStream.CanSeek ? fileStream.Length : 0L,
                FileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload,
                LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload,
                Name = _fileSystem.Path.GetFileNameWithoutExtension(fileName) ?? DateTime.Now.ToString(Constants.LongDateOnlyFormat + " HHmm"),
                Type = (int)DocumentType.Document,
                UniqueID = Guid.NewGuid().ToString()
            };

            await _documentRepository.InsertAsync(document);

            // Runs after the insert and before the file is queued. An exception from it
            // propagates, skipping the upload queue and the new row.
            if (_postAddDocument != null)
            {
                await _postAddDocument(document);
            }

            // Hands the stream to the cloud service for upload, using the last sync host.
            await _cloudService.SaveDocumentForUpload(document, fileStream, _fullSyncService.LastUsedHost);

            // New documents always go into the last section. When there are no sections the
            // document is saved but not listed.
            if (DocumentSections.Count > 0)
            {
                var section = DocumentSections[DocumentSections.Count - 1];
                // The new row gets delete and sharing actions but no copy action, whatever the
                // section's flags are.
                section.Documents.Add(new DocumentViewModel(_fileService, _fileSystem, document, DeleteDocument, ChangeSharing, null, OpenDocument));

                await RaisePropertyChanged(() => DocumentSections);
                // Title is recomputed here because row changes only raise EmptyList.
                await section.RefreshTitle();
            }

            // Starts a sync once the document is stored and queued. The call is not awaited.
            _fullSyncService.Sync(true, true, null, true);
        }

        /// <summary>
        /// Each property read builds a new command object. AddCommand is enabled while CanAdd is
        /// true, and OpenDocumentCommand takes a (section index, row index) pair.
        /// </summary>
        public ICommand AddCommand => new MvxAsyncCommand(AddDocument, () => CanAdd);
        public ICommand OpenDocumentCommand => new MvxAsyncCommand<Tuple<int, int>>(OpenDocument);
        public ICommand ReuploadChangedFileCommand => new MvxAsyncCommand<Document>(ReuploadChangedDocument);

        /// <summary>
        /// Specialized cross platform event handler that will wait until the topmost document is visible.  This is used when we are going to call into
        /// native code to prompt the user for input (like what the picture name should be).  This code let's us wait until the background logic
        /// is complete and the app is in focus.
        /// </summary>
        public EventHandler<WaitUntilTopEventArgs> WaitUntilTop;

        /// <summary>
        /// A WaitUntilTop handler that sets Top to false keeps WaitUntilTopMost polling until Top
        /// becomes true again or the limit passes.
        /// </summary>
        public class WaitUntilTopEventArgs : EventArgs
        {
            public bool Top { get; set; }
        }

        /// <summary>
        /// Raises WaitUntilTop, then polls Top every 50 ms for at most 3000 ms of delay, which is
        /// 60 polls; counter counts milliseconds, not loop turns. On Android a further 200 ms pause
        /// follows.
        /// </summary>
        private async Task WaitUntilTopMost()
        {
            // Starts at true, so with no subscriber the loop below is skipped.
            var waiter = new WaitUntilTopEventArgs { Top = true };
            WaitUntilTop?.Invoke(this, waiter);

            var counter = 0;
            var maxCount = 3000;
            while (!waiter.Top && (counter < maxCount))
            {
                await Task.Delay(50);
                counter += 50;
            }

            // Android always gets the extra pause, even when the app was already in front.
            if (CurrentDeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Opens the first http, https, ftp or file address found anywhere in the text in the
        /// external browser. A trailing full stop or comma is not included, because the last
        /// character class omits them. Text with no such address is logged as critical and reported
        /// to the user.
        /// </summary>
        public async Task GoToLinkedDocument(string url)
        {
            Regex RegexUrl = new Regex("(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]", RegexOptions.IgnoreCase);
            // Matches searches the whole text, and only the first match is opened.
            var urlMatches = RegexUrl.Matches(url);
            if (urlMatches.Count > 0)
            {
                await BrowserUtility.OpenAsync(urlMatches[0].Value, BrowserLaunchMode.External);
            }
            else
            {
                await _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(DocumentListViewModel),
                    $"Invalid Document URL: '{url}'",
                    _fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync($"Unable to open document from URL: {url}, as it appears invalid");
            }
        }

        /// <summary>
        /// Item1 is the section index and Item2 the row index. Out-of-range indexes are ignored:
        /// with two sections and four rows in the second, (1, 4) returns without doing anything.
        /// </summary>
        public async Task OpenDocument(Tuple<int, int> index)
        {
            _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - OpenDocument", nameof(DocumentListViewModel));
            var sectionIndex = index.Item1;
            var documentIndex = index.Item2;

            if (DocumentSections.Count <= sectionIndex || DocumentSections[sectionIndex].Documents.Count <= documentIndex)
                return;
            var document = DocumentSections[sectionIndex].Documents[documentIndex];

            await OpenDocument(document);
        }

        /// <summary>
        /// Linked URLs go to the browser. A file still uploading from this device, or one with a
        /// newer server copy, is refused. A missing local file is downloaded first and opened from
        /// the download callback, and an existing file opens at once. Images go to
        /// ImageEditViewModel and are re-uploaded if changed. Other files go to the native
        /// interaction first, then to the file service.
        /// </summary>
        private async Task OpenDocument(DocumentViewModel document)
        {
            // A non-blank URL takes priority over any stored file, and the file status checks
            // below are not applied.
            if (!string.IsNullOrWhiteSpace(document.Document.URL))
            {
                //Go To Address in browser.
                await GoToLinkedDocument(document.Document.URL);
                return;
            }

            // Checks only the local status. The server status is checked next.
            if (document.Document.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.Uploading)
            {
                await _userDialogService.AlertAsync("This document is currently uploading from your device, please wait until it's uploaded.");
                return;
            }

            var filePath = _cloudService.GetDocumentFilePath(document.Document);
            // A newer server copy is assumed when the local file is neither up to date nor
            // waiting to upload from this device while the server copy is still pending upload,
            // uploading or being edited.
            var serverHasNewerVersion = document.Document.LocalFileStatus != (int)DatabaseValue.DocumentFileStatus.UpToDate
                && document.Document.LocalFileStatus != (int)DatabaseValue.DocumentFileStatus.PendingUpload
                && new[] { (int)DatabaseValue.DocumentFileStatus.PendingUpload, (int)DatabaseValue.DocumentFileStatus.Uploading, (int)DatabaseValue.DocumentFileStatus.Editing }.Contains(document.Document.FileStatus);

            // Example: a local status other than UpToDate or PendingUpload, with server status
            // Editing, stops here. The same server status with a local UpToDate status opens
            // normally.
            if (serverHasNewerVersion)
            {
                await _userDialogService.AlertAsync("There is a newer version of this document that has been edited by another user, please try again once it has uploaded.");
                return;
            }

            // The download is not awaited, so this method returns at once. The open steps run from
            // the success callback, and the failure callback only alerts.
            if (!_fileSystem.File.Exists(filePath))
            {
                _cloudService.DownloadFromCloud(
                    DocumentType.Document,
                    document.Document._id,
                    _fullSyncService.LastUsedHost,
                    new Func<Task>(async () =>
                    {
                        // Sync and document uploads are stopped before the file is shown. Nothing
                        // in this method restarts them.
                        await _fullSyncService.Stop(false);
                        _cloudService.StopUploadingDocuments();

                        // The extension is lowered first, so the match ignores case. A null
                        // extension matches nothing and takes the non-image path.
                        if (new[] { ".gif", ".jpg", ".jpeg", ".bmp", ".png" }.Contains(document.Document.FileExtension?.ToLower()))
                        {
                            var result = await _navigationService.Navigate<ImageEditViewModel, ImageEditViewModelArguments, ImageEditViewModelResult>(new ImageEditViewModelArguments
                            {
                                CanEdit = document.CanEdit,
                                LoadByDocument = new ImageEditViewModelArguments.ByDocument
                                {
                                    DocumentId = document.Document._id,
                                    DocumentUniqueId = document.Document.UniqueID,
                                    FilePath = filePath
                                }
                            });

                            // Only a changed image is re-uploaded. The upload is not awaited, and
                            // the thumbnail flag is set at once.
                            if (result?.Changed == true)
                            {
                                ReuploadChangedDocument(document.Document).DoNotAwait();
                                document.ThumbnailExists = true;
                            }
                        }
                        else
                        {
                            // handled is read straight after Raise, so it counts only if the view
                            // calls the callback synchronously during Raise.
                            var handled = false;
                            _openFileInteraction.Raise(new OpenFileNativeInteraction
                            {
                                Callback = result => handled = result,
                                FilePath = filePath,
                                Document = document.Document,
                            });

                            if (handled)
                            {
                                // When the native view opened the file, the local status is set to
                                // UpToDate and saved, and the file service is not used.
                                document.Document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.UpToDate;
                                await _documentRepository.UpdateAsync(document.Document);
                                return;
                            }

                            // Falls back to the file service. A false result means no app opened
                            // the file.
                            if (!await _fileService.OpenFile(document.Name, filePath))
                            {
                                await _userDialogService.AlertAsync("Something went wrong when trying to open your file, do you have an app installed that is able to open that type of file?");
                            }
                        }
                    }),
                    new Func<Task>(async () => await _userDialogService.AlertAsync($"Failed to download the document: '{document.Name}', please contact NormeTix support if this error persists."))).DoNotAwait();
            }
            else
            {
                // Same open steps as the download callback, run directly because the file is
                // already on disk.
                await _fullSyncService.Stop(false);
                _cloudService.StopUploadingDocuments();

                if (new[] { ".gif", ".jpg", ".jpeg", ".bmp", ".png" }.Contains(document.Document.FileExtension?.ToLower()))
                {
                    var result = await _navigationService.Navigate<ImageEditViewModel, ImageEditViewModelArguments, ImageEditViewModelResult>(new ImageEditViewModelArguments
                    {
                        CanEdit = document.CanEdit,
                        LoadByDocument = new ImageEditViewModelArguments.ByDocument
                        {
                            DocumentId = document.Document._id,
                            DocumentUniqueId = document.Document.UniqueID,
                            FilePath = filePath
                        }
                    });

                    if (result?.Changed == true)
                    {
                        // Same image handling as in the download callback.
                        ReuploadChangedDocument(document.Document).DoNotAwait();
                        document.ThumbnailExists = true;
                    }
                }
                else
                {
                    var handled = false;
                    _openFileInteraction.Raise(new OpenFileNativeInteraction
                    {
                        Callback = result => handled = result,
                        FilePath = filePath,
                        Document = document.Document,
                    });

                    if (handled)
                    {
                        document.Document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.UpToDate;
                        await _documentRepository.UpdateAsync(document.Document);
                        return;
                    }

                    if (!await _fileService.OpenFile(document.Name, filePath))
                    {
                        await _userDialogService.AlertAsync("Something went wrong when trying to open your file, do you have an app installed that is able to open that type of file?");
                    }
                }
            }
        }

        /// <summary>
        /// Records an action with both ids, written with null-conditional access, and passes the
        /// document to the cloud service for re-upload. Callers do not await it.
        /// </summary>
        private async Task ReuploadChangedDocument(Document document)
        {
            _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - {nameof(ReuploadChangedDocument)} - {document?._id} / {document?.UniqueID}", nameof(DocumentListViewModel));
            await _cloudService.UploadChangedDocument(document, _fullSyncService.LastUsedHost);
        }

        /// <summary>
        /// Deletes without asking. DeleteDocument and ClearDocuments reach it.
        /// </summary>
        private async Task PerformDocumentDelete(DocumentViewModel documentViewModel)
        {
            // The stored record is reloaded by _id instead of using the row's copy, so the status
            // change is made on the current record.
            var document = await _documentRepository.FindAsync(documentViewModel.Document._id);

            // When the record is gone, a log, an alert and a property refresh follow, and the row
            // itself stays in the list.
            if (document == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(DocumentListViewModel), $"Unable to find document {documentViewModel?.Document?._id} for deletion.", _fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync("Something went wrong when deleting your document, please close this screen and come back to reload the list.");
                await RaisePropertyChanged(() => DocumentSections);
                return;
            }

            // A negative _id takes the local path: the record is removed and the file is deleted
            // from the upload folder.
            if (document._id < 0)
            {
                await _documentRepository.DeleteAsync(document);
                _fileService.DeleteDocument(DocumentFolder.Upload, documentViewModel.FileName);
            }
            else
            {
                // Soft delete: the record stays with Deleted status, which LoadDocuments filters
                // out, and the file is removed from the document folder.
                document.Status = (int)DatabaseValue.Status.Deleted;
                await _documentRepository.UpdateAsync(document);
                _fileService.DeleteDocument(DocumentFolder.Document, documentViewModel.FileName);
            }

            // As with File.Delete, a missing thumbnail file does not throw.
            _fileSystem.File.Delete(documentViewModel.ThumbnailPath);

            // Each section that holds this row object loses it. That section's callback and title
            // refresh then run.
            foreach (var section in DocumentSections)
            {
                if (section.Documents.Contains(documentViewModel))
                {
                    section.Documents.Remove(documentViewModel);

                    if (section.PostDeleteDocument != null)
                    {
                        await section.PostDeleteDocument(documentViewModel.Document);
                    }

                    await section.RefreshTitle();
                }
            }

            await RaisePropertyChanged(() => DocumentSections);
        }

        /// <summary>
        /// Asks for confirmation with the document name and deletes only on Yes. Rows receive this
        /// method as their delete action.
        /// </summary>
        public async Task DeleteDocument(DocumentViewModel documentViewModel)
        {
            _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - DeleteDocument", nameof(DocumentListViewModel));

            if (await _userDialogService.ConfirmAsync($"Are you sure you want to delete {documentViewModel.Name}?", null, "Yes", "No"))
            {
                await PerformDocumentDelete(documentViewModel);
            }
        }

        /// <summary>
        /// Deletes every row reporting CanDelete, without confirmation. Rows are first gathered
        /// into a separate list because PerformDocumentDelete removes them from the collections
        /// being enumerated, which would make the enumeration throw.
        /// </summary>
        public async Task ClearDocuments()
        {
            var documentModels = new List<DocumentViewModel>();
            foreach (var section in DocumentSections)
            {
                foreach (var documentView in section.Documents)
                {
                    if (documentView.CanDelete)
                    {
                        documentModels.Add(documentView);
                    }
                }
            }

            foreach (var view in documentModels)
            {
                await PerformDocumentDelete(view);
            }
        }

        /// <summary>
        /// Saves only a real change. A shared document becomes company-only on the first option,
        /// and a company-only one becomes shared on the second. Cancel, or picking the current
        /// setting, leaves the record alone. Example: with AllowedCompanyID 4, "Users from any
        /// organisation" sets it to null and saves.
        /// </summary>
        public async Task ChangeSharing(DocumentViewModel documentViewModel)
        {
            _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - ChangeSharing", nameof(DocumentListViewModel));

            const string thisCompany = "Just users in my organisation";
            const string anyCompany = "Users from any organisation";
            // The labels match the class constants, so the answer is one of these or the cancel
            // text.
            var sharing = await _userDialogService.ActionSheetAsync("Who should be able to see the document?", "Cancel", null, null, new[] { thisCompany, anyCompany });
            bool handled = false;

            if (documentViewModel.Document.AllowedCompanyID == null && sharing == thisCompany)
            {
                documentViewModel.Document.AllowedCompanyID = App.CompanyID;
                handled = true;
            }
            else if (documentViewModel.Document.AllowedCompanyID != null && sharing == anyCompany)
            {
                documentViewModel.Document.AllowedCompanyID = null;
                handled = true;
            }

            if (handled)
            {
                // Only the local record is updated. No sync or upload is started here.
                await _documentRepository.UpdateAsync(documentViewModel.Document);
            }
        }

        /// <summary>
        /// Copies a row into a new document owned by this company, keeping the source's ids in
        /// SourceDocumentID and SourceDocumentUniqueID. A missing local file queues a download and
        /// asks the user to retry. A newer server copy needs confirmation. The file is copied on
        /// disk to the new document's path, and the row is appended to the last section.
        /// </summary>
        public async Task CopyDocument(DocumentViewModel documentViewModel)
        {
            _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - CopyDocument", nameof(DocumentListViewModel));

            const string cancel = "Cancel";
            const string thisCompany = "Just users in my organisation";
            const string anyCompany = "Users from any organisation";
            const string copying = "Copying...";

            var sourceDocument = documentViewModel.Document;
            // Path of the source's local copy. The copy needs that file on disk.
            var sourceFilePath = _cloudService.GetDocumentFilePath(sourceDocument);
            if (!_fileSystem.File.Exists(sourceFilePath))
            {
                // Queued with no callbacks, and the copy does not wait for it.
                _cloudService.DownloadFromCloud(DocumentType.Document, sourceDocument._id, _fullSyncService.LastUsedHost, null, null).DoNotAwait();
                await _userDialogService.AlertAsync("This file is currently in the download queue, please try again once it's been downloaded.");
                return;
            }

            // Same newer-version test as OpenDocument, but here the user may continue after
            // confirming.
            var serverHasNewerVersion = sourceDocument.LocalFileStatus != (int)DatabaseValue.DocumentFileStatus.UpToDate
                && sourceDocument.LocalFileStatus != (int)DatabaseValue.DocumentFileStatus.PendingUpload
                && new[] { (int)DatabaseValue.DocumentFileStatus.PendingUpload, (int)DatabaseValue.DocumentFileStatus.Uploading, (int)DatabaseValue.DocumentFileStatus.Editing }.Contains(sourceDocument.FileStatus);

            if (serverHasNewerVersion)
            {
                if (!await _userDialogService.ConfirmAsync("There is a newer version of this document that has been edited by another user, are you sure you want to copy it now (the copy will not receive the updated version)?"))
                {
                    return;
                }
            }

            var sharing = await _userDialogService.ActionSheetAsync("Who should be able to see the copy of " + documentViewModel.Name + "?", "Cancel", null, null, new[] { thisCompany, anyCompany });
            // Only the two sharing options go on to create the copy.
            if (sharing != cancel && (sharing == thisCompany || sharing == anyCompany))
            {
                // The object from LoadingWithCatch is disposed when the block ends, even on an
                // exception.
                using (_userDialogService.LoadingWithCatch(copying))
                {
                    // Unlike AddDocument, Status is set to Active explicitly, and Description,
                    // Type and FileSize come from the source.
                    var newDocument = new Document
                    {
                        Status = (int)DatabaseValue.Status.Active,
                        UniqueID = Guid.NewGuid().ToString(),
                        Name = sourceDocument.Name,
                        Description = sourceDocument.Description,
                        CreatedDate = DateTime.Now.ToLong(),
                        CreatedUserID = App.UserID,
                        FileExtension = sourceDocument.FileExtension,
                        FileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload,
                        LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload,
                        FileSize = sourceDocument.FileSize,
                        CompanyID = App.CompanyID,
                        AllowedCompanyID = sharing == thisCompany ? App.CompanyID : (int?)null,
                        Type = sourceDocument.Type,
                        SourceDocumentID = sourceDocument._id,
                        SourceDocumentUniqueID = sourceDocument.UniqueID
                    };

                    // Inserted before the callback and the file copy, so a failure in either
                    // leaves the new record in place.
                    await _documentRepository.InsertAsync(newDocument);

                    if (_postAddDocument != null)
                    {
                        await _postAddDocument(newDocument);
                    }

                    // The destination path is computed from the new record, so it needs the
                    // inserted document's fields.
                    _fileSystem.File.Copy(sourceFilePath, _cloudService.GetDocumentFilePath(newDocument));

                    var section = DocumentSections[DocumentSections.Count - 1];
                    // The copied row gets delete and sharing actions but no copy action.
                    section.Documents.Add(new DocumentViewModel(_fileService, _fileSystem, newDocument, DeleteDocument, ChangeSharing, null, OpenDocument));

                    await RaisePropertyChanged(() => DocumentSections);
                    // Refreshes the count-based title of the section that received the copy.
                    await section.RefreshTitle();
                }
            }
        }

        /// <summary>
        /// Drops the arguments, the post-add callback and each loaded section's delete callback,
        /// then unsubscribes each message token that Initialize created. Rows stay in
        /// DocumentSections.
        /// </summary>
        public void ClearForClosing()
        {
            Parameter = null;
            _postAddDocument = null;
            // ToList copies the sections before the callbacks are cleared.
            DocumentSections.ToList().ForEach(section => section.PostDeleteDocument = null);

            // A null token means Initialize did not subscribe, for example when it had no
            // arguments.
            if (_cloudListener != null)
            {
                _messenger?.Unsubscribe<CloudServiceMessage>(_cloudListener);
            }

            if (_syncListener != null)
            {
                _messenger?.Unsubscribe<SyncMessage>(_syncListener);
            }

            if (_documentSharedListener != null)
            {
                _messenger?.Unsubscribe<DocumentSharedMessage>(_documentSharedListener);
            }
        }

        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        /// <summary>
        /// Plain field access with no change notification. Prepare, ReloadFromBundle and
        /// ClearForClosing set it.
        /// </summary>
        public DocumentListViewModelArguments Parameter
        {
            get => _parameter;
            set => _parameter = value;
        }

        public bool CanAdd
        {
            get => _canAdd;
            set => SetProperty(ref _canAdd, value);
        }

        public bool ShowHeaders
        {
            get => _showHeaders;
            set => SetProperty(ref _showHeaders, value);
        }

        /// <summary>
        /// Views subscribe here to receive OpenFileNativeInteraction requests.
        /// </summary>
        public IMvxInteraction<OpenFileNativeInteraction> OpenFileInteraction => _openFileInteraction;

        /// <summary>
        /// Request sent to the view. The view passes true to Callback when it opened the file
        /// itself.
        /// </summary>
        public class OpenFileNativeInteraction
        {
            public Action<bool> Callback { get; set; }
            public string FilePath { get; set; }
            public Document Document { get; set; }
            public bool CanEdit { get; set; }
        }

        /// <summary>
        /// Wraps a row, or a plain choice, as an entry for OnDocumentShared's action sheet.
        /// ToString gives the row's own text for Update, fixed labels for AddNew and Cancel, and an
        /// empty string otherwise.
        /// </summary>
        private class DocumentForActionSheet
        {
            public DocumentViewModel DocumentViewModel { get; set; }
            public ActionSheetActionType ActionType { get; set; }

            public override string ToString()
            {
                switch (ActionType)
                {
                    case ActionSheetActionType.Update:
                        return DocumentViewModel.ToString();

                    case ActionSheetActionType.AddNew:
                        return "Add as a new Document";

                    case ActionSheetActionType.Cancel:
                        return "Cancel";

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Update overwrites a listed row's file, AddNew creates a document from the shared file,
        /// and Cancel matches no case in OnDocumentShared.
        /// </summary>
        private enum ActionSheetActionType
        {
            Update,
            AddNew,
            Cancel
        }

        /// <summary>
        /// Bindable list of rows for one section. Changes to Documents raise EmptyList, but Title
        /// is raised only by RefreshTitle or a new SectionName, so callers that add or remove rows
        /// call RefreshTitle.
        /// </summary>
        public class DocumentListSection : MvxViewModel
        {
            private string _sectionName;
            public MvxObservableCollection<DocumentViewModel> Documents { get; set; } = new MvxObservableCollection<DocumentViewModel>();

            public DocumentListSection()
            {
                // The handler is attached to the collection created here. A collection assigned
                // later through the setter has no handler.
                Documents.CollectionChanged += Documents_CollectionChanged;
            }

            /// <summary>
            /// Keeps EmptyList in step with adds and removes. The notification is not awaited.
            /// </summary>
            private void Documents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                RaisePropertyChanged(() => EmptyList);
            }

            public async Task RefreshTitle()
            {
                await RaisePropertyChanged(() => Title);
            }

            public ICommand OpenDocumentCommand
            {
                // A new command is built on each read. Executing it raises OpenDocument with the
                // tapped row, which DocumentListViewModel handles.
                get => new MvxCommand<DocumentViewModel>(document => OpenDocument?.Invoke(this, new OpenDocumentEventArgs { Document = document }));
            }

            public event EventHandler<OpenDocumentEventArgs> OpenDocument;

            public string SectionName
            {
                get => _sectionName;
                set
                {
                    SetProperty(ref _sectionName, value);
                    // Title depends on SectionName, so it is raised too whenever the name is set.
                    RaisePropertyChanged(() => Title);
                }
            }

            /// <summary>
            /// Example: SectionName "Reports" with no rows gives "Reports - No documents". A null
            /// SectionName with rows gives an empty string.
            /// </summary>
            public string Title => SectionName + (Documents.Count == 0 ? " - No documents" : "");

            public string EmptyListMessage { get; set; }

            public bool EmptyList => Documents.Count == 0;

            /// <summary>
            /// Run by PerformDocumentDelete after a row is removed. LoadDocuments copies it from
            /// the argument section, and ClearForClosing clears it.
            /// </summary>
            public Func<Document, Task> PostDeleteDocument { get; set; }

            public class OpenDocumentEventArgs : EventArgs
            {
                public DocumentViewModel Document { get; set; }
            }
        }

        #region Receiving Messages

        /// <summary>
        /// Updates matching rows from cloud events. Rows are matched by local _id, and a missing id
        /// falls back to 0. Errors are logged with the message ids and not rethrown.
        /// </summary>
        private void OnCloudServiceMessage(CloudServiceMessage message)
        {
            try
            {
                _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - {nameof(OnCloudServiceMessage)} - {message?.CloudMessageType}", new List<string> { nameof(DocumentListViewModel), nameof(OnCloudServiceMessage) });

                // Ignores messages that concern no document download, no uploaded document and no
                // thumbnail. Example: a download of another document type with neither of the
                // other two set returns here.
                if (message?.DownloadItem?.DocumentType != DocumentType.Document
                    && message?.UploadedDocument == null
                    && message?.ThumbnailDocument == null)
                {
                    return;
                }

                // Other message types fall through the switch and change nothing.
                switch (message.CloudMessageType)
                {
                    case CloudServiceMessage.MessageType.FileDownloaded:
                        FindDocuments(message?.DownloadItem?.Id ?? 0)?.ForEach(
                            vm =>
                            {
                                // When a download finishes, the progress text is cleared and the
                                // file is marked present.
                                vm.FileDownloadPercentage = null;
                                vm.FileExists = true;
                                vm.ThumbnailExists = false;
                            });
                        break;

                    case CloudServiceMessage.MessageType.FileDownloading:
                        FindDocuments(message?.DownloadItem?.Id ?? 0)?.ForEach(
                            vm => vm.FileDownloadPercentage = $"{message.Progress * 100:N0}%");
                        break;

                    case CloudServiceMessage.MessageType.FileUploaded:
                        // The uploaded record replaces each matching row's Document.
                        FindDocuments(message?.UploadedDocument?._id ?? 0)?.ForEach(vm => vm.Document = message.UploadedDocument);
                        break;

                    case CloudServiceMessage.MessageType.ThumbnailDownloaded:
                        // Only the thumbnail flag changes, and the file state is left alone.
                        FindDocuments(message?.ThumbnailDocument?._id ?? 0)?.ForEach(vm => vm.ThumbnailExists = true);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(LogLevel.Critical,
                    nameof(DocumentListViewModel),
                    $"Unable to handle cloud message for {message?.CloudMessageType}" +
                    $" : {message?.DownloadItem?.Id} / {message?.UploadedDocument?._id} / {message?.ThumbnailDocument?._id}",
                    ex,
                    _fullSyncService.LastUsedHost,
                    false);
            }
        }

        /// <summary>
        /// Keeps rows matchable by FindDocuments after a Document record upload reports a different
        /// id. Other message types, non-Document items and unchanged ids are ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            try
            {
                if (message?.SyncMessageType != SyncMessage.MessageType.RecordUploaded)
                {
                    return;
                }

                _crashReportingService.RecordAction($"{nameof(DocumentListViewModel)} - {nameof(OnSyncMessage)} - {message?.SyncMessageType}", new List<string> { nameof(DocumentListViewModel), nameof(OnSyncMessage) });

                var details = message.RecordUploadDetails;

                // Example: for a Document with OriginalId -3 and NewId 120, every row holding -3
                // moves to 120. Equal ids need no change.
                if (!(details?.Item is Document) || details.OriginalId == details.NewId)
                {
                    return;
                }

                FindDocuments(details.OriginalId)?.ForEach(doc => doc.Document._id = details.NewId);
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(LogLevel.Critical,
                    nameof(DocumentListViewModel),
                    $"Unable to handle sync message {message?.SyncMessageType}" +
                    $" : {message?.RecordUploadDetails?.Item}, {message?.RecordUploadDetails?.OriginalId}, {message?.RecordUploadDetails?.NewId}",
                    ex,
                    _fullSyncService.LastUsedHost,
                    false);
            }
        }

        /// <summary>
        /// Handles a file shared into the app at SourcePath. If the cloud service finds a matching
        /// document that is also listed here, the user confirms and that document's file is
        /// overwritten. Otherwise the user picks a listed row to overwrite, adds the file as a new
        /// document, or cancels. As an async void handler it has no caller to observe exceptions,
        /// so all work sits inside the try and failures are only logged.
        /// </summary>
        private async void OnDocumentShared(DocumentSharedMessage message)
        {
            try
            {
                List<DocumentViewModel> documents = new List<DocumentViewModel>();

                foreach (DocumentListSection ds in DocumentSections)
                    foreach (DocumentViewModel d in ds.Documents)
                        documents.Add(d);

                // One Update entry per listed row across all sections, followed by a single AddNew
                // entry. Cancel is supplied as the sheet's cancel choice.
                var documentsForActionsheet = documents.ConvertAll(d => new DocumentForActionSheet
                {
                    ActionType = ActionSheetActionType.Update,
                    DocumentViewModel = d
                });
                documentsForActionsheet.Add(new DocumentForActionSheet { ActionType = ActionSheetActionType.AddNew });

                // Looks up a document to replace from the shared file's path. The result is null
                // when nothing is found.
                var matchingDocument = await _cloudService.GetDocumentToReplace(message.SourcePath);
                // The match must also be listed on this screen. With no match, the comparison
                // against a null id is false.
                var canUpdateMatchingDocument = documents.Any(d => d.Document._id == matchingDocument?._id);

                var destinationPath = (string)null;
                if (matchingDocument != null)
                {
                    destinationPath = _cloudService.GetDocumentFilePath(matchingDocument);
                }

                var userDialog = Mvx.IoCProvider.Resolve<IUserDialogs>();

                //If we can not find the original file or the current Supervisor can not update the file prompt the user.
                if (string.IsNullOrWhiteSpace(destinationPath) || !canUpdateMatchingDocument)
                {
                    // Returns the chosen wrapper. The Cancel wrapper matches no case, so nothing
                    // happens.
                    var actionResult = await _userDialogService.ActionSheetAsync("Unable to find a matching document choose a document to overwrite or create a new one", new DocumentForActionSheet { ActionType = ActionSheetActionType.Cancel }, null, null, documentsForActionsheet.ToArray());

                    switch (actionResult.ActionType)
                    {
                        case ActionSheetActionType.Update:
                            //Replace the file.
                            destinationPath = _cloudService.GetDocumentFilePath(actionResult.DocumentViewModel.Document);
                            // The chosen row's local file path is the destination for the shared
                            // file.
                            await _cloudService.UpdateDocument(message.SourcePath, destinationPath);
                            break;

                        case ActionSheetActionType.AddNew:

                            //Ask for a file name to be entered
                            var promptResult = await _userDialogService.PromptAsync("Enter a filename for the new file", placeholder: "");

                            // The default name is the current date and time in the app's long date
                            // format plus HHmm. A confirmed, non-blank prompt replaces it, and the
                            // shared file's extension is appended either way.
                            var filename = System.DateTime.Now.ToString(Constants.LongDateOnlyFormat + " HHmm");
                            var extension = System.IO.Path.GetExtension(message.SourcePath);
                            if (promptResult.Ok && !string.IsNullOrWhiteSpace(promptResult.Text))
                            {
                                filename = promptResult.Text;
                            }
                            // Goes through the public AddDocument, so the sharing question is
                            // still asked. The shared file is deleted afterwards even if that
                            // question was cancelled.
                            var shareFileStream = File.OpenRead(message.SourcePath);
                            await AddDocument(shareFileStream, filename + extension);
                            File.Delete(message.SourcePath);

                            break;
                    }

                }
                else
                {
                    // A confirmed match is overwritten in place. Declining leaves the shared file
                    // as it is.
                    if (await _userDialogService.ConfirmAsync("Found the Document \"" + matchingDocument.Name + "\" to update in NormeTix.  Do you want to continue the update?"))
                    {
                        await _cloudService.UpdateDocument(message.SourcePath, destinationPath);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(DocumentListViewModel),
                    "Unable to handle document shared message with path: " + message?.SourcePath,
                    ex,
                    _fullSyncService.LastUsedHost,
                    false);
            }
        }

        /// <summary>
        /// Collects every row in any section whose document _id equals id, or an empty list when
        /// none match. The same record can appear in several sections, so callers update each one.
        /// </summary>
        private List<DocumentViewModel> FindDocuments(int id)
            => DocumentSections.SelectMany(list => list.Documents).Where(doc => doc.Document._id == id).ToList();

        #endregion
    }
}
