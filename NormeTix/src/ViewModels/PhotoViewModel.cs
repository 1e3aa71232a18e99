/*
 * Wraps a `Photo` record for display. It works out the local thumbnail file name and path, tracks
 * download state and progress for the UI, and forwards copy and delete to callbacks supplied by
 * the owner. The constructor copies fields from the photo and builds a date-and-time caption. It
 * also stores the copy permission, which `CanCopy` combines with the parent flag. Setters raise
 * change notifications for any derived properties that depend on them, so bound views refresh. The
 * path changes with `LoadFromTemp`: temporary photos are named by unique ID, while other photos
 * are named by numeric ID.
 */
using System;
using System.Windows.Input;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class PhotoViewModel : MvxViewModel
    {
        /// <summary>
        /// This re-raises `ImageFilePath` without changing it, so a bound image reloads the file
        /// from the same path.
        /// </summary>
        public ICommand RefreshThumbnailCommand => new MvxCommand(() => 
        {
            RaisePropertyChanged(() => ImageFilePath);
        });

        public bool IsParent
        {
            get { return _isParent; }
            set
            {
                SetProperty(ref _isParent, value);
                RaisePropertyChanged(() => CanCopy);
            }
        }

        public int PhotoId
        {
            get { return _photoId; }
            set
            {
                SetProperty(ref _photoId, value);
            }
        }

        public string FileExtension
        {
            get { return _fileExtension; }
            set
            {
                SetProperty(ref _fileExtension, value);
            }
        }

        public string ThumbnailURL
        {
            get { return _thumbnailURL; }
            set
            {
                SetProperty(ref _thumbnailURL, value);
            }
        }

        public string UniqueId
        {
            get { return _uniqueId; }
            set
            {
                SetProperty(ref _uniqueId, value);
            }
        }

        public bool ThumbnailDownloading
        {
            get { return _thumbnailDownloading; }
            set
            {
                SetProperty(ref _thumbnailDownloading, value);
                // The inverse flag is computed, so it is notified alongside the stored one.
                RaisePropertyChanged(() => ThumbnailNotDownloading);
            }
        }
        public bool ThumbnailNotDownloading => !ThumbnailDownloading;

        public void SetThumbnailDownloading()
        {
            /*This is a workaround for pictures that aren't properly updating to show the thumbnail once downloading has finished.*/
            RaisePropertyChanged(() => ImageFilePath);
            ThumbnailDownloading = true;
        }

        public void SetThumbnailDownloaded()
        {
            /*This is a workaround for pictures that aren't properly updating to show the thumbnail once downloading has finished.*/
            RaisePropertyChanged(() => ImageFilePath);
            ThumbnailDownloading = false;
        }

        public string ImageFilename
        {
            // For example, with extension ".jpg", PhotoId 42 gives "42.jpg", while `LoadFromTemp`
            // with unique ID "abc" gives "abc.jpg".
            get { return LoadFromTemp ? _uniqueId + _fileExtension : $"{PhotoId}{_fileExtension}"; }
        }

        public string ImageFilePath
        {
            // The folder is chosen by the same flag that chooses the name, so temporary photos
            // resolve into the temporary thumbnails location.
            get { return LoadFromTemp ? _fileService.GetImagePath(ImageType.ThumbnailsTemp, ImageFilename) : _fileService.GetImagePath(ImageType.Thumbnails, ImageFilename); }
        }


        /// <summary>
        /// Copy and delete are optional callbacks, and each receives this instance. When a callback
        /// was not supplied, its command does nothing.
        /// </summary>
        public ICommand CopyPhotoCommand => new MvxAsyncCommand(async () => 
        {
            if (_copyCommand!=null)
            {
                await _copyCommand.Invoke(this);
            }
        });


        public ICommand DeletePhotoCommand => new MvxAsyncCommand(async () => 
        { 
            if (_deleteCommand != null)
            {
                await _deleteCommand.Invoke(this);
            }
        });

        public string Caption
        {
            get => _caption;
            set
            {
                SetProperty(ref _caption, value);
            }
        }

        public float? DownloadProgress
        {
            get => _downloadProgress; 
            set
            {
                // Setting progress to null hides the indicator, because `DownloadProgressShowing`
                // tests `HasValue`.
                SetProperty(ref _downloadProgress, value);
                RaisePropertyChanged(() => DownloadProgressPercentage);
                RaisePropertyChanged(() => DownloadProgressShowing);
            }
        }

        public bool DownloadProgressShowing => DownloadProgress.HasValue;
        /// <summary>
        /// "P0" multiplies by 100 and rounds to a whole percent in the current culture. For
        /// example, 0.42 formats as 42 percent.
        /// </summary>
        public string DownloadProgressPercentage => DownloadProgress == null ? "" : DownloadProgress.Value.ToString("P0");

        public bool LoadFromTemp
        {
            get => _loadFromTemp;
            set
            {
                // The file name and path both depend on this flag, so both are notified.
                SetProperty(ref _loadFromTemp, value);
                RaisePropertyChanged(() => ImageFilename);
                RaisePropertyChanged(() => ImageFilePath);
            }
        }

        /// <summary>
        /// Deletion is allowed only for a non-positive ID on a non-parent photo. For example,
        /// PhotoId 0 with `IsParent` false gives true.
        /// </summary>
        public bool CanDelete => PhotoId <= 0 && !_isParent;
        /// <summary>
        /// Both the constructor flag and `IsParent` must be true for copying to be allowed.
        /// </summary>
        public bool CanCopy => _canCopy && _isParent;

        private readonly IFileService _fileService;
        /// <summary>
        /// These callbacks are supplied by the creator and are null when omitted.
        /// </summary>
        private readonly Func<PhotoViewModel, System.Threading.Tasks.Task> _copyCommand;
        private readonly Func<PhotoViewModel, System.Threading.Tasks.Task> _deleteCommand;
        private readonly bool _canCopy;

        private bool _isParent;
        private int _photoId;
        private string _fileExtension;
        private string _thumbnailURL;
        private string _uniqueId;
        private bool _thumbnailDownloading;
        private string _caption;

        private float? _downloadProgress;
        private bool _loadFromTemp;

        public PhotoViewModel(Photo photo, IFileService fileService, Func<PhotoViewModel, System.Threading.Tasks.Task> deleteCommand = null, Func<PhotoViewModel, System.Threading.Tasks.Task> copyCommand = null, bool isParent = false, bool canCopy = true)
        {
            _deleteCommand = deleteCommand;
            _copyCommand = copyCommand;
            _fileExtension = photo.FileExtension;
            _thumbnailURL = photo.ThumbnailURL;
            // `UniqueId` is set through its property, while the extension and URL are written to
            // their fields directly.
            UniqueId = photo.UniqueID;
            // The file service is assigned before the path notifications below, which read
            // `ImageFilePath` through it.
            _fileService = fileService;
            PhotoId = photo._id;
            RaisePropertyChanged(() => ImageFilename);
            RaisePropertyChanged(() => ImageFilePath);
            var createdDateUnixTime = photo.CreatedDate.AsUnixTime();
            // The created date is converted with `AsUnixTime`, then formatted as a long date, " -
            // ", and the company's time format.
            Caption = createdDateUnixTime.ToString(Constants.LongDateOnlyFormat) + " - " + createdDateUnixTime.ToString(LocalModels.CompanySettings.TimeFormat);
            IsParent = isParent;
            // `_canCopy` is assigned after `IsParent` has already raised `CanCopy`, so `CanCopy`
            // is raised once more on the next line with both inputs final.
            _canCopy = canCopy;
            RaisePropertyChanged(() => CanCopy);
        }
    }
}
