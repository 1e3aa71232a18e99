/*
 * Shows the photos attached to one or more records, optionally next to a read-only set from parent
 * records, and lets the user open, edit, add, copy and delete them. Prepare stores the arguments,
 * and Initialize loads rows and groups them, by job stage when the source is "Job", into Photos
 * and ParentPhotos. The setters of those lists rebuild the PhotosAndHeader lists the view binds
 * to. Missing full-size images are downloaded through IPhotoService, and completion callbacks
 * decide whether to open or copy the result. Photos saved in temp mode stay in temp folders until
 * SaveTempPhotos moves them, and sync messages remap their ids meanwhile.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Receives PhotoGalleryArguments through Prepare and returns a PhotoGalleryResult when
    /// CloseCommandAction closes it.
    /// </summary>
    public class PhotoGalleryViewModel : MvxViewModel<PhotoGalleryArguments, PhotoGalleryResult>, IClosableViewModel
    {
        // Services
        private readonly IConnectivityService _connectivityService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IImageService _imageService;
        private readonly IImagePickerService _imagePickerService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxMessenger _messenger;
        private readonly IPhotoService _photoService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IVersionInformationService _versionInformationService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IMediaService _mediaService;
        private readonly IFullSyncService _fullSyncService;
        /// <summary>
        /// Set by Prepare and read by Initialize and most later actions. SyncMessageRecordUploaded
        /// rewrites its id fields in place.
        /// </summary>
        private PhotoGalleryArguments _parameter;

        /// <summary>
        /// Holds photo view models with a full-size download in flight. DownloadImage adds to it
        /// and DownloadComplete removes from it. DownloadOrOpenPhoto checks it to avoid a second
        /// download of the same photo, and DownloadComplete opens an image only once it is empty.
        /// </summary>
        private readonly List<PhotoViewModel> _currentlyDownloading = new List<PhotoViewModel>();
        /// <summary>
        /// Holds photos saved into the temp folders during this session. DeletePhoto,
        /// SaveTempPhotos and the sync id remapping work on this list.
        /// </summary>
        private readonly List<IPhoto> _tempPhotos = new List<IPhoto>();
        private List<Photo> _parentPhotoModels = new List<Photo>();
        /// <summary>
        /// Holds the photo rows of the displayed records. CopyPhoto, AddPhotoCommandAction and
        /// DeletePhoto keep it in step with Photos, and it is handed back on close.
        /// </summary>
        private List<Photo> _photoModels = new List<Photo>();

        /// <summary>
        /// Both flags are copied from the arguments in Initialize. _canEditPhotos sends non-parent
        /// photos to the editor, and _canCopyPhotos is passed to each grouped PhotoViewModel.
        /// </summary>
        private bool _canEditPhotos;
        private bool _canCopyPhotos;

        /// <summary>
        /// Kept for the whole lifetime of the view model, because MvvmCross messenger subscriptions
        /// are weak by default and end once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;

        private const int MaxJobPhotos = 10;
        /// <summary>
        /// These stage names serve both as group headers and as action-sheet buttons, so
        /// PromptAndCopyPhoto's switch matches the exact text the user picked.
        /// </summary>
        private const string BeforeOption = "Before";
        private const string DuringOption = "During";
        private const string AfterOption = "After";

        // Properties
        private bool _showToolbar = true;

        private bool _showAddButton;

        private List<MvxObservableCollection<PhotoViewModel>> _parentPhotos;

        private List<MvxObservableCollection<PhotoViewModel>> _photos;

        private List<PhotosAndHeader> _parentPhotosAndHeaders;

        private List<PhotosAndHeader> _photosAndHeaders;

        private List<string> _parentHeaders;

        private List<string> _headers;

        private bool _showHeaders;

        private bool _loadAndSaveToTemp;

        private string _parentHeaderTitle;

        private string _childHeaderTitle;

        public ICommand DeletePhotoCommand => new MvxAsyncCommand<PhotoViewModel>(DeletePhoto);
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        /// <summary>
        /// The tuple carries (section, index): the position of the group, then the position of the
        /// photo within that group.
        /// </summary>
        public ICommand OpenPhotosCommand => new MvxAsyncCommand<Tuple<int, int>>(value => OpenPhotosCommandAction(value.Item1, value.Item2));
        public ICommand OpenParentPhotosCommand => new MvxAsyncCommand<Tuple<int, int>>(value => OpenParentPhotosCommandAction(value.Item1, value.Item2));
        public ICommand AddPhotoCommand => new MvxAsyncCommand(AddPhotoCommandAction);

        public bool ShowToolbar
        {
            get => _showToolbar;
            set => SetProperty(ref _showToolbar, value);
        }

        public bool ShowAddButton
        {
            get => _showAddButton;
            set => SetProperty(ref _showAddButton, value);
        }

        public List<MvxObservableCollection<PhotoViewModel>> ParentPhotos
        {
            get => _parentPhotos;
            set
            {
                SetProperty(ref _parentPhotos, value);
                // Every assignment rebuilds ParentPhotosAndHeaders using whatever ParentHeaders
                // holds at that moment, so headers must be assigned before photos.
                UpdateParentPhotosAndHeaders();
            }
        }

        public List<MvxObservableCollection<PhotoViewModel>> Photos
        {
            get => _photos;
            set
            {
                SetProperty(ref _photos, value);
                // Every assignment rebuilds PhotosAndHeaders from the current Headers and
                // ShowHeaders, which is why callers set those first.
                UpdatePhotosAndHeaders();
            }
        }

        public List<PhotosAndHeader> ParentPhotosAndHeaders
        {
            get => _parentPhotosAndHeaders;
            set => SetProperty(ref _parentPhotosAndHeaders, value);
        }

        public List<PhotosAndHeader> PhotosAndHeaders
        {
            get => _photosAndHeaders;
            set => SetProperty(ref _photosAndHeaders, value);
        }

        public List<string> ParentHeaders
        {
            get => _parentHeaders;
            set
            {
                SetProperty(ref _parentHeaders, value);
                UpdateParentPhotosAndHeaders();
            }
        }

        public List<string> Headers
        {
            get => _headers;
            set
            {
                SetProperty(ref _headers, value);
                // Assigning headers also rebuilds the list, so the usual headers-then-photos
                // sequence rebuilds twice. The second rebuild is the one with matching counts.
                UpdatePhotosAndHeaders();
            }
        }

        public bool ShowHeaders
        {
            get => _showHeaders;
            set => SetProperty(ref _showHeaders, value);
        }

        public bool LoadAndSaveToTemp
        {
            get => _loadAndSaveToTemp;
            set => SetProperty(ref _loadAndSaveToTemp, value);
        }

        /// <summary>
        /// True only when ParentPhotos holds at least one group. Empty stages are dropped when
        /// grouping, so having no parent photos gives false. Nothing notifies this property
        /// automatically, which is why Initialize raises its change by hand.
        /// </summary>
        public bool ShowParentAndChildJobPhotoHeaders => ParentPhotos?.Any() ?? false;

        public string ParentHeaderTitle
        {
            get => _parentHeaderTitle;
            set => SetProperty(ref _parentHeaderTitle, value);
        }

        public string ChildHeaderTitle
        {
            get => _childHeaderTitle;
            set => SetProperty(ref _childHeaderTitle, value);
        }

        public PhotoGalleryViewModel(
            IConnectivityService connectivityService,
            ICrashReportingService crashReportingService,
            IFileService fileService,
            IFileSystem fileSystem,
            IImageService imageService,
            IImagePickerService imagePickerService,
            ILogService logService,
            IMvxNavigationService navigationService,
            IPhotoService photoService,
            IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService,
            IVersionInformationService versionInformationService,
            IMvxMessenger messenger,
            IDbSettingService dbSettingService,
            IMediaService mediaService,
            IFullSyncService fullSyncService)
        {
            _connectivityService = connectivityService;
            _crashReportingService = crashReportingService;
            _imageService = imageService;
            _imagePickerService = imagePickerService;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _logService = logService;
            _navigationService = navigationService;
            _photoService = photoService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _versionInformationService = versionInformationService;
            _messenger = messenger;
            _dbSettingService = dbSettingService;
            _mediaService = mediaService;
            _fullSyncService = fullSyncService;

            _crashReportingService.RecordAction(nameof(PhotoGalleryViewModel));

            // Sync messages let the gallery swap temporary ids for the ones assigned after upload.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
        }

        public override void Prepare(PhotoGalleryArguments parameter)
        {
            // The arguments are only stored here; validation and loading wait for Initialize.
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            // Loading needs either a ready Photos list or both SourceTable and SourceIds.
            // Otherwise the method logs, alerts and closes without loading. For example,
            // SourceTable "Job" with both SourceIds and Photos null fails this check.
            if (_parameter == null || (_parameter.Photos == null && (_parameter.SourceTable == null || _parameter.SourceIds == null)))
            {
                await _logService.AddLog(LogLevel.Critical, nameof(PhotoGalleryViewModel), $"Parameter or source details null - {_parameter == null}, {_parameter?.SourceTable}, {_parameter?.SourceIds?.ToList()}, {_parameter?.Photos}");

                _userDialogService.Alert("An error has occurred and we're unable to display the photos you're seeking.  Please try again.", "Unable to display");

                await _navigationService.Close(this);

                return;
            }

            // The dialog is disposed when Initialize returns. It covers the queries and grouping,
            // but not the thumbnail downloads that continue in the background.
            using var progressDialog = _userDialogService.LoadingWithCatch("Loading photos...");

            // Unsubscribed in ViewDestroy. Registering only after validation means an early close
            // never leaves a handler attached.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            _canEditPhotos = _parameter.CanEditPhotos;

            _canCopyPhotos = _parameter.CanCopyPhotos;

            // A null toolbar flag means the toolbar is shown, and a null add-button flag means the
            // button is hidden.
            ShowToolbar = _parameter.Toolbar ?? true;

            ShowAddButton = _parameter.AddButton ?? false;

            LoadAndSaveToTemp = _parameter.LoadAndSaveToTemp;

            // If there are parent source ids then get the parent photos.
            _parentPhotoModels = _parameter.ParentSourceIds != null
                ? await _photoService.Repository.WhereAsync(photo => photo.SourceTableName == _parameter.SourceTable
                                                                     && _parameter.ParentSourceIds.Contains(photo.SourceTableID)
                                                                     && photo.Status == (int)DatabaseValue.Status.Active)
                : new List<Photo>();

            // If there are no photos in the parameters but there should be then get them.
            _photoModels = _parameter.Photos ??
                (_parameter.SourceIds != null ? await _photoService.Repository.WhereAsync(photo => photo.SourceTableName == _parameter.SourceTable &&
                                                                                           _parameter.SourceIds.Contains(photo.SourceTableID) &&
                                                                                           photo.Status == (int)DatabaseValue.Status.Active) : new List<Photo>());

            // Only "Job" sources get stage grouping and headers. ShowHeaders is set before any
            // photo list is assigned, because the photos setters read it while building the header
            // lists.
            if (_parameter.SourceTable == "Job")
            {
                ShowHeaders = true;

                // Parent photos are flagged as parents, so they open read-only, never load from
                // temp and take taps through the parent path.
                var parentPhotos = GroupJobPhotos(_parentPhotoModels, out var parentHeaders, true);

                ParentHeaders = parentHeaders;
                ParentPhotos = parentPhotos;

                await RaisePropertyChanged(() => ShowParentAndChildJobPhotoHeaders);

                if (!_parameter.ParentSourceIds.IsNullOrEmpty())
                {
                    // Only the first id appears in the title, and only when it is positive.
                    // ParentSourceIds [42] gives "Photos from Linked Job (42)", while [-5] gives
                    // "Photos from Linked Job". With no parent ids the title stays unset.
                    var sourceId = _parameter.ParentSourceIds[0] > 0 ? $" ({_parameter.ParentSourceIds[0]})" : string.Empty;

                    ParentHeaderTitle = $"Photos from Linked Job{sourceId}";
                }
                
                if (!_parameter.SourceIds.IsNullOrEmpty())
                {
                    // The child title follows the same rule: SourceIds [0] gives "Photos for This
                    // Job" with no number.
                    var sourceId = _parameter.SourceIds[0] > 0 ? $" ({_parameter.SourceIds[0]})" : string.Empty;

                    ChildHeaderTitle = $"Photos for This Job{sourceId}";
                }

                var photos = GroupJobPhotos(_photoModels, out var headers, false);

                // Headers are assigned before photos so the rebuild started by the Photos setter
                // pairs each group with its header.
                Headers = headers;
                Photos = photos;
            }
            else
            {
                ShowHeaders = false;

                // Non-job sources get a single headerless group with every loaded photo.
                // ParentPhotos stays unset, so the parent section stays hidden.
                Photos = new List<MvxObservableCollection<PhotoViewModel>> { new MvxObservableCollection<PhotoViewModel>(_photoModels?.Select(CreatePhotoViewModel)) };
            }

            // Thumbnail downloads are not awaited, so the gallery appears at once. Each call gets
            // its own flattened list, which DownloadThumbnails trims without touching the groups.
            if (!ParentPhotos.IsNullOrEmpty())
            {
                var photos = ParentPhotos.SelectMany(photoList => photoList).ToList();

                DownloadThumbnails(photos).DoNotAwait();
            }

            if (!Photos.IsNullOrEmpty())
            {
                var photos = Photos.SelectMany(photoList => photoList).ToList();

                DownloadThumbnails(photos).DoNotAwait();
            }
        }

        /// <summary>
        /// Builds a view model for an ungrouped photo: no copy action, not a parent, and temp
        /// loading taken from the arguments.
        /// </summary>
        private PhotoViewModel CreatePhotoViewModel(Photo photo)
        {
            return new PhotoViewModel(photo, _fileService, DeletePhoto, null, false, true) { LoadFromTemp = _parameter.LoadAndSaveToTemp };
        }

        /// <summary>
        /// Splits rows into up to three groups in Before, During, After order and skips empty
        /// stages, so headers[i] always names group i. Rows whose ImageType is none of the three
        /// are dropped. For example, two During rows and one After row give headers ["During",
        /// "After"] and groups of 2 and 1.
        /// </summary>
        private List<MvxObservableCollection<PhotoViewModel>> GroupJobPhotos(List<Photo> photoModels, out List<string> headers, bool isParent)
        {
            List<MvxObservableCollection<PhotoViewModel>> newPhotos = new List<MvxObservableCollection<PhotoViewModel>>();

            // A lookup returns an empty sequence for a missing key, so absent stages need no
            // special case.
            var groupedPhotos = photoModels.ToLookup(photo => photo.ImageType);

            newPhotos = new List<MvxObservableCollection<PhotoViewModel>>();
            headers = new List<string>();

            // Parent photos never load from temp, whatever LoadAndSaveToTemp says.
            var beforePhotos = groupedPhotos[(int)DatabaseValue.PhotoType.Before].Select(photo => new PhotoViewModel(photo, _fileService, DeletePhoto, PromptAndCopyPhoto, isParent, _canCopyPhotos) { LoadFromTemp = !isParent && _parameter.LoadAndSaveToTemp }).ToList();
            var duringPhotos = groupedPhotos[(int)DatabaseValue.PhotoType.During].Select(photo => new PhotoViewModel(photo, _fileService, DeletePhoto, PromptAndCopyPhoto, isParent, _canCopyPhotos) { LoadFromTemp = !isParent && _parameter.LoadAndSaveToTemp }).ToList();
            var afterPhotos = groupedPhotos[(int)DatabaseValue.PhotoType.After].Select(photo => new PhotoViewModel(photo, _fileService, DeletePhoto, PromptAndCopyPhoto, isParent, _canCopyPhotos) { LoadFromTemp = !isParent && _parameter.LoadAndSaveToTemp }).ToList();

            if (beforePhotos is { Count: > 0 })
            {
                newPhotos.Add(new MvxObservableCollection<PhotoViewModel>(beforePhotos));
                headers.Add(BeforeOption);
            }

            if (duringPhotos is { Count: > 0 })
            {
                newPhotos.Add(new MvxObservableCollection<PhotoViewModel>(duringPhotos));
                headers.Add(DuringOption);
            }

            if (afterPhotos is { Count: > 0 })
            {
                newPhotos.Add(new MvxObservableCollection<PhotoViewModel>(afterPhotos));
                headers.Add(AfterOption);
            }

            return newPhotos;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            // Removes the handler added in Initialize; otherwise the static Connectivity event
            // would keep reaching this instance.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Whenever connectivity changes and Internet is available, retries thumbnails for every
        /// parent and child photo. DownloadThumbnails skips any photo whose thumbnail file is
        /// already on disk.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (await _connectivityService.IsInternetAvailable())
            {
                if (!ParentPhotos.IsNullOrEmpty())
                {
                    var photos = ParentPhotos.SelectMany(photoList => photoList).ToList();

                    DownloadThumbnails(photos).DoNotAwait();
                }

                if (!Photos.IsNullOrEmpty())
                {
                    var photos = Photos.SelectMany(photoList => photoList).ToList();

                    DownloadThumbnails(photos).DoNotAwait();
                }
            }
        }
        
        /// <summary>
        /// Works on the caller's flattened list, not on the groups. Photos with an existing
        /// thumbnail file are removed from the list, the rest are marked as downloading, and their
        /// ids go to the photo service. The same handler is passed for both callbacks, so each
        /// requested photo is marked downloaded whichever callback fires.
        /// </summary>
        private async Task DownloadThumbnails(List<PhotoViewModel> photos)
        {
            var photoIDsToRemove = photos
                .Where(photo =>
                {
                    var path = _fileService.GetImagePath(ImageType.Thumbnails, photo.ImageFilename);
                    return _fileSystem.File.Exists(path);
                })
                .Select(photo => photo.PhotoId).ToList();

            // Removal is by PhotoId, so every entry sharing an id whose thumbnail exists is
            // dropped.
            photos.RemoveAll(photo => photoIDsToRemove.Contains(photo.PhotoId));

            photos.ForEach(photo => photo.SetThumbnailDownloading());

            List<int> photosToBeDownloaded = photos.ConvertAll(photo => photo.PhotoId);

            await _photoService.DownloadThumbnails(photosToBeDownloaded,
                photoID => photos.Find(p => p.PhotoId == photoID).SetThumbnailDownloaded(),
                photoID => photos.Find(p => p.PhotoId == photoID).SetThumbnailDownloaded())
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the file name from UniqueID plus extension when _id is 0, and from _id plus
        /// extension otherwise. For example, _id 0, UniqueID U and extension .jpg give U.jpg. The
        /// temp flag selects the temp folders for both the full-size image and the thumbnail.
        /// </summary>
        private void DeletePhotoFiles(Photo photo, bool temp)
        {
            var sourceFilename = (photo._id == 0
                ? $"{photo.UniqueID}{photo.FileExtension}"
                : $"{photo._id}{photo.FileExtension}");

            var filepath = _fileService.GetImagePath(temp ? ImageType.FullSizeTemp : ImageType.FullSize, sourceFilename);

            var thumbnailPath = _fileService.GetImagePath(temp ? ImageType.ThumbnailsTemp : ImageType.Thumbnails, sourceFilename);

            _fileSystem.File.Delete(filepath);

            _fileSystem.File.Delete(thumbnailPath);
        }

        /// <summary>
        /// Requires Internet before asking, even when the full-size file is already local. The
        /// chosen stage becomes a PhotoType, and any answer other than the three stage names or
        /// "Cancel" leaves Before. A local file is copied at once; otherwise the photo is
        /// downloaded with the stage passed along, and CopyAfterDownload copies it when the
        /// download finishes.
        /// </summary>
        public async Task PromptAndCopyPhoto(PhotoViewModel photoViewModel)
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(DeletePhoto)} - {photoViewModel?.PhotoId}", nameof(PhotoGalleryViewModel));

            if (!await _connectivityService.IsInternetAvailable())
            {
                await _userDialogService.AlertAsync("Unable to copy this image, it is unavailable and can not be downloaded as it appears that you have no Internet connection.");
                return;
            }

            string result = await _userDialogService.ActionSheetAsync("Job stage to copy this photo to:", "Cancel", null, null, BeforeOption, DuringOption, AfterOption);

            if (result != "Cancel")
            {
                DatabaseValue.PhotoType newPhotoType = DatabaseValue.PhotoType.Before;

                switch (result)
                {
                    case BeforeOption:
                        newPhotoType = DatabaseValue.PhotoType.Before;
                        break;
                    case DuringOption:
                        newPhotoType = DatabaseValue.PhotoType.During;
                        break;
                    case AfterOption:
                        newPhotoType = DatabaseValue.PhotoType.After;
                        break;
                }

                // Looks in the temp or permanent full-size folder according to the photo's own
                // LoadFromTemp.
                var imagePath = _fileService.GetImagePath(photoViewModel.LoadFromTemp ? ImageType.FullSizeTemp : ImageType.FullSize, photoViewModel.ImageFilename);

                if (_fileSystem.File.Exists(imagePath))
                {
                    await CopyPhoto(imagePath, newPhotoType);
                }
                else
                {
                    await DownloadImage(photoViewModel, CopyAfterDownload, newPhotoType);
                }
            }
        }

        /// <summary>
        /// Saves a new photo from the file at imagePath against the first source record only, then
        /// regroups every row in _photoModels. When SourceIds is empty nothing is saved, but the
        /// groups are still rebuilt. Rebuilding creates new PhotoViewModel objects, so per-item
        /// state such as download progress is not carried across.
        /// </summary>
        public async Task CopyPhoto(string imagePath, DatabaseValue.PhotoType imageType)
        {
            // Save the copy of the file to the source
            var newPhotos = new List<IPhoto>();

            // The file stays open only while SavePhotos reads it.
            using (var fileStream = new FileStream(imagePath, FileMode.Open))
            {
                var streams = new List<Stream>() { fileStream };

                if (!_parameter.SourceIds.IsNullOrEmpty())
                {
                    newPhotos = await _photoService.SavePhotos(streams, _parameter.SourceTable, _parameter.SourceIds[0], _parameter.SourceUniqueIds[0], false,
                        imageType, null, LoadAndSaveToTemp, tryExtractLocation: true);
                }
            }

            if (!newPhotos.IsNullOrEmpty())
            {
                // In temp mode the new photo is also tracked for SaveTempPhotos and DeletePhoto.
                if (LoadAndSaveToTemp)
                {
                    _tempPhotos.AddRange(newPhotos);
                }

                // Only the first returned photo is added to the rows, and only when it is a Photo.
                if (newPhotos[0] is Photo newLocalPhoto)
                {
                    _photoModels.Add(newLocalPhoto);
                }
            }

            // Headers go first so the Photos setter pairs each group with its new header.
            var photos = GroupJobPhotos(_photoModels, out var headers, false);
            Headers = headers;
            Photos = photos;
        }

        /// <summary>
        /// After confirmation, looks the photo up in _photoModels, then in the repository, then in
        /// _tempPhotos. A photo with a positive _id returns without any change. Otherwise a row
        /// with a nonzero _id is deleted from the repository, its files are deleted from the temp
        /// or permanent folders, and it is removed from _tempPhotos, _photoModels and its display
        /// group.
        /// </summary>
        public async Task DeletePhoto(PhotoViewModel photoViewModel)
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(DeletePhoto)} - {photoViewModel?.PhotoId}", nameof(PhotoGalleryViewModel));

            var confirmResult = await _userDialogService.ConfirmAsync("Are you sure you want to delete this photo?", null, "Yes", "No");

            if (confirmResult)
            {
                var foundPhoto = _photoModels.Find(p => p.UniqueID == photoViewModel.UniqueId) ??
                    await _photoService.Repository.FindAsync(p => p.UniqueID == photoViewModel.UniqueId);

                // This is set even when the row came from _photoModels, so a temp photo's files
                // are deleted from the temp folders.
                var foundInTemp = _tempPhotos.Any(p => p.UniqueID == photoViewModel.UniqueId);

                if (foundPhoto == null)
                {
                    foundPhoto = _tempPhotos.Find(p => p.UniqueID == photoViewModel.UniqueId) as Photo;
                    foundInTemp = true;
                }

                if (foundPhoto?._id > 0)
                {
                    return;
                }

                if (foundPhoto != null)
                {
                    // An _id of 0 means there is no repository row to delete; the files are still
                    // removed.
                    if (foundPhoto._id != default)
                    {
                        await _photoService.Repository.DeleteAsync(foundPhoto);
                    }

                    DeletePhotoFiles(foundPhoto, foundInTemp);

                    if (foundInTemp)
                    {
                        _tempPhotos.RemoveAll(p => p.UniqueID == photoViewModel.UniqueId);
                    }

                    _photoModels.Remove(foundPhoto);

                    // Remove the photo from its group, and remove the group if it is now empty
                    var group = Photos.Find(list => list.Any(photo => photo.UniqueId == photoViewModel.UniqueId));

                    var photoViewModelToDelete = group?.FirstOrDefault(photo => photo.UniqueId == photoViewModel.UniqueId);

                    if (photoViewModelToDelete != null)
                    {
                        group?.Remove(photoViewModelToDelete);

                        // Empty groups are removed only when headers are shown. A non-job gallery
                        // therefore keeps its single headerless group, and AddPhotoCommandAction
                        // can still add to Photos[0].
                        if (group != null && group.Count == 0 && ShowHeaders)
                        {
                            Photos.Remove(group);
                        }
                    }
                }

                await RaisePropertyChanged(() => Photos);
            }
        }

        /// <summary>
        /// Pairs each parent group with the header at the same index, but only when ShowHeaders is
        /// on and a header exists there. Taps are routed to DownloadOrOpenPhoto as parent photos.
        /// The method writes the backing field and raises the change itself, so each call publishes
        /// a new list with new handlers.
        /// </summary>
        private void UpdateParentPhotosAndHeaders()
        {
            _parentPhotosAndHeaders = new List<PhotosAndHeader>();

            // A null ParentPhotos gives an empty list rather than an error.
            for (var x = 0; x < (ParentPhotos?.Count ?? 0); x++)
            {
                var set = new PhotosAndHeader();

                if (ShowHeaders)
                {
                    if ((_parentHeaders?.Count ?? 0) > x)
                    {
                        set.Header = _parentHeaders[x];
                    }
                }

                set.Photos = ParentPhotos[x];

                set.PhotoClicked += async (sender, e) =>
                {
                    await DownloadOrOpenPhoto(e.Photo, true);
                };

                _parentPhotosAndHeaders.Add(set);
            }

            RaisePropertyChanged(() => ParentPhotosAndHeaders);
        }

        /// <summary>
        /// Works like UpdateParentPhotosAndHeaders for the displayed groups. Taps open these as
        /// non-parent photos, which lets them reach the editor when editing is allowed.
        /// </summary>
        private void UpdatePhotosAndHeaders()
        {
            _photosAndHeaders = new List<PhotosAndHeader>();

            for (var x = 0; x < (Photos?.Count ?? 0); x++)
            {
                var set = new PhotosAndHeader();

                if (ShowHeaders)
                {
                    if ((_headers?.Count ?? 0) > x)
                    {
                        set.Header = _headers[x];
                    }
                }

                set.Photos = Photos[x];

                set.PhotoClicked += async (sender, e) =>
                {
                    await DownloadOrOpenPhoto(e.Photo, false);
                };

                _photosAndHeaders.Add(set);
            }

            RaisePropertyChanged(() => PhotosAndHeaders);
        }

        /// <summary>
        /// Always reports Changed = true and hands back _photoModels itself, which reflects the
        /// adds, copies and deletes made here.
        /// </summary>
        public async Task CloseCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(CloseCommandAction)}", nameof(PhotoGalleryViewModel));

            var result = new PhotoGalleryResult
            {
                Changed = true,
                Photos = _photoModels,
            };

            await _navigationService.Close(this, result);
        }

        /// <summary>
        /// Guards against a missing list or an out-of-range position by logging, without waiting,
        /// and ignoring the tap. With two groups, section 2 fails because 2 &gt; 1.
        /// </summary>
        private async Task OpenPhotosCommandAction(int section, int index)
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(OpenPhotosCommandAction)} - {section}, {index}", nameof(PhotoGalleryViewModel));

            if (Photos == null || section > Photos.Count - 1 || index > Photos[section].Count - 1)
            {
                _logService.AddLog(LogLevel.Critical, nameof(PhotoGalleryViewModel), $"Photo list is null, or index is out of bounds. section: {section}; index: {index}").DoNotAwait();
                return;
            }

            var photoViewModel = Photos[section][index];

            await DownloadOrOpenPhoto(photoViewModel, false);
        }

        private async Task OpenParentPhotosCommandAction(int section, int index)
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(OpenPhotosCommandAction)} - {section}, {index}", nameof(PhotoGalleryViewModel));

            // This is the same guard applied to ParentPhotos. The photo opens as a parent, so it
            // never reaches the editor.
            if (ParentPhotos == null || section > ParentPhotos.Count - 1 || index > ParentPhotos[section].Count - 1)
            {
                _logService.AddLog(LogLevel.Critical, nameof(PhotoGalleryViewModel), $"Parent photo list is null, or index is out of bounds. section: {section}; index: {index}").DoNotAwait();
                return;
            }

            var photoViewModel = ParentPhotos[section][index];

            await DownloadOrOpenPhoto(photoViewModel, true);
        }

        /// <summary>
        /// Opens the image when its full-size file is already on disk. Otherwise it starts a
        /// download unless this same view model is already downloading. The parent flag decides
        /// which group list DownloadComplete searches.
        /// </summary>
        private async Task DownloadOrOpenPhoto(PhotoViewModel photoViewModel, bool isParent)
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(DownloadOrOpenPhoto)} - {photoViewModel?.PhotoId}", nameof(PhotoGalleryViewModel));

            // OpenSingleImage is tried first and short-circuits, so the in-flight check runs only
            // when the file is missing.
            if (!await OpenSingleImage(photoViewModel) && !_currentlyDownloading.Contains(photoViewModel))
            {
                if (isParent)
                {
                    await DownloadImage(photoViewModel, ParentDownloadComplete);
                }
                else
                {
                    await DownloadImage(photoViewModel, ChildDownloadComplete);
                }
            }
        }

        /// <summary>
        /// Returns true whenever the full-size file exists, whether the user then edits, views or
        /// backs out; false means a download is needed. Editable non-parent photos go to the
        /// editor, by file paths for temp photos and by ids otherwise, and the thumbnail is
        /// refreshed when the editor reports a change. All other photos go to the read-only single
        /// view.
        /// </summary>
        private async Task<bool> OpenSingleImage(PhotoViewModel photoViewModel)
        {
            var savedPath = _fileService.GetImagePath(photoViewModel.LoadFromTemp ? ImageType.FullSizeTemp : ImageType.FullSize, photoViewModel.ImageFilename);

            if (_fileSystem.File.Exists(savedPath))
            {
                if (_canEditPhotos && !photoViewModel.IsParent)
                {
                    if (photoViewModel.LoadFromTemp)
                    {
                        var result = await _navigationService.Navigate<ImageEditViewModel, ImageEditViewModelArguments, ImageEditViewModelResult>(new ImageEditViewModelArguments
                        {
                            LoadByPath = new ImageEditViewModelArguments.ByPaths
                            {
                                FilePath = _fileService.GetImagePath(ImageType.FullSizeTemp, photoViewModel.ImageFilename),
                                ThumbnailPath = _fileService.GetImagePath(ImageType.ThumbnailsTemp, photoViewModel.ImageFilename),
                            },
                        });

                        if (result?.Changed == true)
                        {
                            photoViewModel.RefreshThumbnailCommand.Execute(null);
                        }
                    }
                    else
                    {
                        var result = await _navigationService.Navigate<ImageEditViewModel, ImageEditViewModelArguments, ImageEditViewModelResult>(new ImageEditViewModelArguments
                        {
                            LoadByPhoto = new ImageEditViewModelArguments.ByPhoto
                            {
                                PhotoId = photoViewModel.PhotoId,
                                PhotoUniqueId = photoViewModel.UniqueId,
                            },
                        });

                        if (result?.Changed == true)
                        {
                            photoViewModel.RefreshThumbnailCommand.Execute(null);
                        }
                    }
                }
                else
                {
                    var photoArguments = new PhotoSingleViewModelArguments
                    {
                        FileName = photoViewModel.ImageFilename,
                        LoadFromTemp = photoViewModel.LoadFromTemp,
                    };

                    await _navigationService.Navigate<PhotoSingleViewModel, PhotoSingleViewModelArguments>(photoArguments);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks connectivity before marking the photo as in flight, so an offline attempt only
        /// alerts and leaves nothing marked. imageType is set only for copies and is passed to the
        /// service; the copy path in DownloadComplete reads complete.DestinationImageType.
        /// </summary>
        private async Task DownloadImage(PhotoViewModel photoViewModel, Action<IPhotoDownloadComplete> downloadCompleteAction, DatabaseValue.PhotoType? imageType = null)
        {
            _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(DownloadImage)} - {photoViewModel?.PhotoId}", nameof(PhotoGalleryViewModel));

            if (!await _connectivityService.IsInternetAvailable())
            {
                await _userDialogService.AlertAsync("The image can not be downloaded as it appears that you have no Internet connection.", "NormeTix");
                return;
            }

            _currentlyDownloading.Add(photoViewModel);

            // Progress updates go straight to the view model's DownloadProgress, and
            // DownloadComplete clears it.
            await _photoService.DownloadPhoto(photoViewModel.PhotoId, photoViewModel.ImageFilename, (progress) => photoViewModel.DownloadProgress = progress, downloadCompleteAction, imageType);
        }

        /// <summary>
        /// Copy downloads pass isParent true, so the completed photo is looked up among
        /// ParentPhotos only.
        /// </summary>
        private void CopyAfterDownload(IPhotoDownloadComplete complete)
        {
            DownloadComplete(complete, true, true);
        }

        private void ParentDownloadComplete(IPhotoDownloadComplete complete)
        {
            DownloadComplete(complete, true, false);
        }

        private void ChildDownloadComplete(IPhotoDownloadComplete complete)
        {
            DownloadComplete(complete, false, false);
        }

        /// <summary>
        /// Finds the first view model with the completed PhotoId in the parent or child groups. On
        /// failure it clears that photo's progress and in-flight mark, then alerts with the
        /// service's message or a default. On success it notifies both photo lists. It then either
        /// copies the downloaded file to the chosen stage or, when no other download is still
        /// running, opens it, so several downloads finishing together open only the last one.
        /// </summary>
        private void DownloadComplete(IPhotoDownloadComplete complete, bool isParent, bool attemptedCopy)
        {
            PhotoViewModel completePhoto = null;

            var photos = isParent ? ParentPhotos : Photos;

            for (var i = 0; i < photos.Count; i++)
            {
                completePhoto = photos[i].FirstOrDefault(photo => photo.PhotoId == complete.PhotoId);

                if (completePhoto != null)
                {
                    break;
                }
            }

            if (!complete.Success)
            {
                if (completePhoto != null)
                {
                    _currentlyDownloading.Remove(completePhoto);
                    completePhoto.DownloadProgress = null;
                }

                var message = complete.Message ?? "We were unable to download your image. Please check your Internet connection and try again.";
                _userDialogService.Alert(message, "Unable to download");
            }
            else
            {
                // Both lists are notified, whichever one held the photo.
                RaisePropertyChanged(() => ParentPhotos);
                RaisePropertyChanged(() => Photos);

                if (completePhoto != null)
                {
                    _currentlyDownloading.Remove(completePhoto);
                    completePhoto.DownloadProgress = null;

                    if (attemptedCopy)
                    {
                        var savedPath = _fileService.GetImagePath(completePhoto.LoadFromTemp ? ImageType.FullSizeTemp : ImageType.FullSize, completePhoto.ImageFilename);

                        if (_fileSystem.File.Exists(savedPath))
                        {
                            // A null DestinationImageType becomes the enum's default value, and
                            // the copy runs without being awaited.
                            CopyPhoto(savedPath, complete.DestinationImageType.GetValueOrDefault()).DoNotAwait();
                        }
                    }
                    else if (_currentlyDownloading.Count == 0)
                    {
                        OpenSingleImage(completePhoto).DoNotAwait();
                    }
                }
            }
        }

        /// <summary>
        /// Saves every image the picker returns as a Before photo on SourceTableIdToAddTo, or on 0
        /// when that is null. Each photo is appended to the first group, whatever its header. Any
        /// exception is logged and shown as an alert.
        /// </summary>
        private async Task AddPhotoCommandAction()
        {
            try
            {
                _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(AddPhotoCommandAction)}", nameof(PhotoGalleryViewModel));

                var imageResult = await _imagePickerService.GetImage(100);

                // A cancelled pick ends quietly; only an empty result that was not cancelled is
                // logged as critical.
                if (imageResult.Cancelled)
                {
                    return;
                }

                if (imageResult.ImageStreams.IsNullOrEmpty())
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(PhotoGalleryViewModel), "Failed to add image, but not cancelled.");

                    _userDialogService.Alert("We weren't able to add your image.  Please reopen the asset and try again.", "Unable to add image");

                    return;
                }

                var newPhotos = await _photoService.SavePhotos(imageResult.ImageStreams, _parameter.SourceTable, _parameter.SourceTableIdToAddTo.GetValueOrDefault(), 
                    _parameter.SourceTableUniqueIdToAddTo, imageResult.TakenFromCamera, DatabaseValue.PhotoType.Before, null, LoadAndSaveToTemp, tryExtractLocation: true);

                if (LoadAndSaveToTemp)
                {
                    _tempPhotos.AddRange(newPhotos);
                }

                foreach (var photo in newPhotos)
                {
                    // The view model is built from the returned photo cast to Photo, which is null
                    // for any other IPhoto type.
                    var photoViewModel = new PhotoViewModel(photo as Photo, _fileService, DeletePhoto, null, false, true) { LoadFromTemp = LoadAndSaveToTemp };

                    if (photo is Photo newLocalPhoto)
                    {
                        _photoModels.Add(newLocalPhoto);
                    }

                    // When there are no groups yet, a single Before group is created. Headers are
                    // set first so the Photos setter pairs them.
                    if (Photos.Count == 0)
                    {
                        Headers = new List<string> { BeforeOption };
                        Photos = new List<MvxObservableCollection<PhotoViewModel>> { new MvxObservableCollection<PhotoViewModel>() };
                    }

                    Photos[0].Add(photoViewModel);

                    // The new item reaches the view through the observable group; this change
                    // notification does not rebuild PhotosAndHeaders.
                    await RaisePropertyChanged(() => Photos);
                }
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(PhotoGalleryViewModel), "Unable to save image.", ex);

                _userDialogService.Alert("We weren't able to save your image.  Please reopen the asset and try again.", "Unable to save image");
            }
        }

        /// <summary>
        /// Moves every temp photo into permanent storage for the given source record. For each
        /// photo it sets the source ids, inserts or updates the row, and writes any WKT location
        /// with a separate SQL update. It then moves the full-size and thumbnail files from
        /// UniqueID-based temp names to _id-based names. The camera-roll setting is read again for
        /// each photo.
        /// </summary>
        public async Task SaveTempPhotos(int sourceTableId, string sourceTableUniqueId)
        {
            var success = true;

            foreach (var iPhoto in _tempPhotos)
            {
                var photo = iPhoto as Photo;

                photo.SourceTableID = sourceTableId;

                photo.SourceTableUniqueID = sourceTableUniqueId;

                success &= (await _photoService.Repository.InsertOrUpdateAsync(photo, true)) != default;

                if (iPhoto is PhotoWithWktIgnored photoWithWkt && photoWithWkt.LocationWkt != null)
                {
                    // The location is written as SQL text through GeomFromText, with single quotes
                    // doubled so the WKT stays one string literal, and the update is keyed on the
                    // row's _id after the insert.
                    await _photoService.Repository.ExecuteCommandAsync($"update Photo set Location=GeomFromText('{photoWithWkt.LocationWkt.Replace("'", "''")}') where _id={photo._id}");
                }

                var sourceFilename = photo.UniqueID + photo.FileExtension;
                var fullSizeSource = _fileService.GetImagePath(ImageType.FullSizeTemp, sourceFilename);
                var thumbnailSource = _fileService.GetImagePath(ImageType.ThumbnailsTemp, sourceFilename);

                // The destination name uses the _id the row has after InsertOrUpdateAsync, while
                // the temp name used UniqueID. This matches the naming in DeletePhotoFiles.
                var destinationFilename = $"{photo._id}{photo.FileExtension}";
                var fullSizeDestination = _fileService.GetImagePath(ImageType.FullSize, destinationFilename);
                var thumbnailDestination = _fileService.GetImagePath(ImageType.Thumbnails, destinationFilename);

                var savePhotosToCameraRoll = await _dbSettingService.GetBooleanValue("Save Photos To Camera Roll", false);
                
                // File moves run off the calling thread; only the camera-roll save is sent back to
                // the main thread.
                await Task.Run(() =>
                {
                    File.Move(fullSizeSource, fullSizeDestination);

                    if (photo.TakenFromCamera && savePhotosToCameraRoll)
                    {
                        // The camera-roll copy is read from the file's permanent path, because the
                        // move has already happened.
                        InvokeOnMainThread(() =>
                        {
                            var bytes = File.ReadAllBytes(fullSizeDestination);
                            _mediaService.SaveImageFromByte(bytes, sourceFilename);
                        });
                    }

                    // An older thumbnail with the same _id-based name is deleted and logged first,
                    // because File.Move throws when the destination exists.
                    if (File.Exists(thumbnailDestination))
                    {
                        File.Delete(thumbnailDestination);

                        _logService.AddServerAndLocalLog(LogLevel.Critical, "Thumbnail Replaced", "Deleted the thumbnail: " + destinationFilename + " before saving a new photo and thumbnail of the same name",
                            _fullSyncService.LastUsedHost, true);
                    }

                    // A missing temp thumbnail is only logged; the full-size file has already been
                    // moved by this point.
                    if (File.Exists(thumbnailSource))
                    {
                        File.Move(thumbnailSource, thumbnailDestination);
                    }
                    else
                    {
                        _logService.AddServerAndLocalLog(LogLevel.Critical, "Failed Save Thumbnail", "Unable to create thumbnail for: " + destinationFilename + " as the file " + sourceFilename + " couldn't be found in the temp folder",
                            _fullSyncService.LastUsedHost, true);
                    }
                });
            }
        }

        /// <summary>
        /// Only RecordUploaded messages are acted on; all other message types are ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        /// <summary>
        /// When an uploaded record receives a new id, replaces the old id wherever this gallery
        /// holds it. For the source table that means SourceTableIdToAddTo, SourceIds and the temp
        /// photos' SourceTableID. For Photo it means PhotoId in the displayed groups (not
        /// ParentPhotos) and the temp photos' _id.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // A null e also returns here, because both sides are then null; the later lines rely
            // on e being set.
            if (e?.OriginalId == e?.NewId)
            {
                return; // NewId not yet set (an updated record so just ignore)
            }

            // A breadcrumb is recorded only for the source table or the Photo table; messages for
            // other tables match neither branch below.
            if (new List<string> { _parameter?.SourceTable, "Photo" }.Contains(e?.Item?.TableName))
            {
                _crashReportingService.RecordAction($"{nameof(PhotoGalleryViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string>() { nameof(PhotoGalleryViewModel), nameof(OnSyncMessage) });
            }

            if (e.Item.TableName == _parameter?.SourceTable)
            {
                // Updating this means later adds from AddPhotoCommandAction attach to the new id.
                if (_parameter?.SourceTableIdToAddTo == e.OriginalId)
                {
                    _parameter.SourceTableIdToAddTo = e.NewId;
                }

                if (_parameter?.SourceIds?.Contains(e.OriginalId) == true)
                {
                    // The new id is appended before the old one is removed, so positions shift.
                    // SourceIds [-3, 7] with -3 becoming 15 ends as [7, 15], and the SourceIds[0]
                    // that CopyPhoto uses becomes 7.
                    _parameter.SourceIds.Add(e.NewId);
                    _parameter.SourceIds.Remove(e.OriginalId);
                }

                // Temporary photos at the time of creation can have the source table id updated
                _tempPhotos?.Where(photo => photo.SourceTableID == e.OriginalId).ToList().ForEach(photo => photo.SourceTableID = e.NewId);
            }
            else if (e.Item.TableName == "Photo")
            {
                // In the thumbnail list replace the Photo Id with the new one
                Photos?.ForEach(photoList => photoList.Where(photo => photo.PhotoId == e.OriginalId).ToList().ForEach(photo => photo.PhotoId = e.NewId));

                // Temporary photos at the time of creation can have their id updated
                _tempPhotos?.Where(photo => photo._id == e.OriginalId).ToList().ForEach(photo => photo._id = e.NewId);
            }
        }

        /// <summary>
        /// One group as the view binds it: an optional header, its photos, and a tap command. The
        /// tap command raises PhotoClicked, which the gallery's Update methods handle with
        /// DownloadOrOpenPhoto.
        /// </summary>
        public class PhotosAndHeader : MvxViewModel
        {
            public event EventHandler<PhotoClickedArgs> PhotoClicked;

            public string Header { get; set; }

            public MvxObservableCollection<PhotoViewModel> Photos { get; set; }

            /// <summary>
            /// With no PhotoClicked handler attached, a tap does nothing.
            /// </summary>
            public ICommand PhotoClickCommand => new MvxCommand<PhotoViewModel>(photo =>
            {
                PhotoClicked?.Invoke(this, new PhotoClickedArgs { Photo = photo });
            });

            public class PhotoClickedArgs : EventArgs
            {
                public PhotoViewModel Photo { get; set; }
            }
        }
    }
}
