/*
 * Backs a support screen where the user picks a reason, enters a phone number and free text, and
 * sends diagnostics through ISupportService. If details are missing, the user is asked to confirm
 * before anything is sent. It also offers two maintenance actions: publishing a messenger message
 * that asks for the Google Maps cache to be cleared, and deleting the local full-size and
 * thumbnail image files of stored photos. Reasons is filled lazily by PopulateReasonSelected, and
 * ReasonSelected stores the picked entry, which SendCommandAction later reads along with Phone and
 * Info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class SupportViewModel : MvxViewModel, IClosableViewModel
    {
        #region Fields
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly ISupportService _supportService;
        private readonly IUserDialogs _userDialogService;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IPhotoService _photoService;
        /// <summary>
        /// Log category used for both local and server log entries when sending fails.
        /// </summary>
        private const String LogName = "Diagnostics";
        private String[] _reasons;
        private String _selectedReason;
        private String _phone;
        private String _info;
        private bool _downloadSupportingFilesVisible;
        #endregion

        #region Constructor
        public SupportViewModel(ILogService logService, IMvxMessenger messenger, IMvxNavigationService navigationService, ISupportService supportService,
            IUserDialogs userDialogService, IFileService fileService, IFileSystem fileSystem, IPhotoService photoService)
        {
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _supportService = supportService;
            _userDialogService = userDialogService;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _photoService = photoService;
        }
        #endregion

        #region Lifecycle
        public override async Task Initialize()
        {
            await base.Initialize();

            // The extra download option is shown only when the signed-in user name contains this
            // lowercase text; Contains is case-sensitive, so a name with different casing hides
            // it.
            DownloadSupportingFilesVisible = App.UserName.Contains("normetix");
        }
        #endregion

        #region Commands
        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }

        public async Task PopulateReasonSelected()
        {
            // The fixed list is built only when none is set yet, so repeated calls keep the same
            // array and raise no further property change.
            if (Reasons.IsNullOrEmpty())
            {
                var reasons = new List<String>
                {
                    "I'm not able to send or receive Jobs or Inspections",
                    "GPS / Location information seems wrong",
                    "I can't attach Photos or Documents",
                    "NormeTix is closing unexpectedly",
                    "Other"
                };
                Reasons = reasons.ToArray();
            }
        }

        public void ReasonSelected(String reason)
        {
            SelectedReason = reason;
        }

        private async Task SendCommandAction()
        {
            String host = null;
            try
            {
                var missingValues = new List<String>();
                // A reason counts as given when either a reason is picked or free text is entered;
                // for example, Info alone with no SelectedReason passes this check.
                if (String.IsNullOrEmpty(_selectedReason) && String.IsNullOrEmpty(_info))
                {
                    missingValues.Add("a reason for sending diagnostic information");
                }

                if (String.IsNullOrEmpty(_phone))
                {
                    missingValues.Add("your phone number");
                }

                // Missing details only warn. With both missing, the message reads "You haven't
                // filled in a reason for sending diagnostic information or your phone number…".
                // Send anyway continues, while Cancel returns without sending.
                if (missingValues.Count > 0)
                {
                    var message = $"You haven't filled in {String.Join(" or ", missingValues)}. It will be MUCH easier for us to help you if you do!";
                    var userResponse = await _userDialogService.ConfirmAsync(message, "The more information, the better!", "Send anyway", "Cancel");
                    if (!userResponse)
                    {
                        return;
                    }
                }

                var uploaded = false;
                using (_userDialogService.LoadingWithCatch("We're copying and sending your information now, please be patient!\n\nWe appreciate your help in improving NormeTix!"))
                {
                    // The public properties return the same fields checked above. A false result
                    // ends silently, with no alert.
                    uploaded = await _supportService.CopyAndSendDatabase(Phone, SelectedReason, Info);
                }

                if (uploaded)
                {
                    await _userDialogService.AlertAsync("Your information has been sent, thanks for helping improve NormeTix!");
                }
            }
            catch (Exception exc)
            {
                // Any exception from the dialogs, the upload or the success alert lands here; it
                // is logged as critical under the Diagnostics category, and the user is told to
                // contact support.
                if (host != null)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, LogName, "Unable to send diagnostics", exc, host);
                }
                else
                {
                    await _logService.AddLog(LogLevel.Critical, LogName, "Unable to send diagnostics", exc);
                }
                await _userDialogService.AlertAsync("An unexpected error occurred whilst sending your diagnostic information, please contact support.", "Unable to send");
            }
        }

        private async Task ClearGoogleMapsCacheCommandAction()
        {
            // Nothing is cleared unless the user confirms.
            if (await _userDialogService.ConfirmAsync("Please only use this option if NormeTix is having serious problems with Google Maps (e.g. crashing).\n\nDeleting these files could cause Google Maps to behave unpredictably."))
            {
                // No files are deleted here; the message goes to any subscriber, and the following
                // alert neither waits for nor checks a result.
                _messenger.Publish(new ClearGoogleMapsCacheMessage(this));

                await _userDialogService.AlertAsync("Google Maps cache has been cleared.");
            }
        }

        private async Task ClearLocalPhotosCommandAction()
        {
            if(await _userDialogService.ConfirmAsync("This will clear all photos on the device that have been uploaded to the server.  Are you sure?"))
            {
                List<Photo> uploadedPhotos;
                using (_userDialogService.LoadingWithCatch("Deleting Photos..."))
                {
                    // Selects every stored photo with a positive _id, except those whose source is
                    // the current user's SystemUser record; for example, a photo with
                    // SourceTableName SystemUser and SourceTableID equal to App.UserID is kept.
                    var photosList = await _photoService.Repository.WhereAsync(p => p._id > 0 && (p.SourceTableName != nameof(SystemUser) || p.SourceTableID != App.UserID));
                    uploadedPhotos = photosList;

                    // Deletion runs on a worker thread but is awaited inside the using block, so
                    // the loading dialog stays up until every file is processed.
                    await Task.Run(() =>
                    {
                        foreach(var photo in uploadedPhotos)
                        {
                            string fileName;
                            if (photo._id != default)
                            {
                                // The name is the id followed by the stored extension; for
                                // example, _id 42 with FileExtension ".jpg" gives "42.jpg", which
                                // is then resolved under both the full-size and thumbnail folders.
                                fileName = $"{photo._id}{photo.FileExtension}";
                            }
                            else
                            {
                                fileName = $"{photo.UniqueID}{photo.FileExtension}";
                            }
                            var fullImagePath = _fileService.GetImagePath(ImageType.FullSize, fileName);
                            var thumbnailPath = _fileService.GetImagePath(ImageType.Thumbnails, fileName);

                            // Only the image files are removed, and the Photo records stay in the
                            // repository. As with System.IO, deleting a file that does not exist
                            // does not throw.
                            _fileSystem.File.Delete(fullImagePath);
                            _fileSystem.File.Delete(thumbnailPath);
                        }
                    });
                }

                await _userDialogService.AlertAsync("Photos have been cleared.");
            }
        }
        #endregion

        #region Commands Exposed

        /// <summary>
        /// Each read of these properties creates a new command object, so a binding gets a fresh
        /// instance whenever it evaluates.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        /// <summary>
        /// Exposed as a delegate rather than a command, so the view can await the filling of the
        /// reasons.
        /// </summary>
        public Func<Task> PopulateReasonSelectedFunction => async () => await PopulateReasonSelected();
        public ICommand ReasonSelectedCommand => new MvxCommand<String>(ReasonSelected);
        public ICommand SendCommand => new MvxAsyncCommand(SendCommandAction);
        public ICommand ClearGoogleMapsCacheCommand => new MvxAsyncCommand(ClearGoogleMapsCacheCommandAction);
        public ICommand ClearLocalPhotosCommand => new MvxAsyncCommand(ClearLocalPhotosCommandAction);
        public String ClearPhotosDescription => "If your device is running out of space, clear uploaded photos to free up space.";

        public String[] Reasons
        {
            get => _reasons;
            // SetProperty raises a change notification only when the new value differs from the
            // stored one.
            set => SetProperty(ref _reasons, value);
        }

        public String SelectedReason
        {
            get => _selectedReason;
            set => SetProperty(ref _selectedReason, value);
        }

        public String Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public String Info
        {
            get => _info;
            set => SetProperty(ref _info, value);
        }

        public bool DownloadSupportingFilesVisible
        {
            get => _downloadSupportingFilesVisible;
            set => SetProperty(ref _downloadSupportingFilesVisible, value);
        }

        #endregion

        #region Support Classes

        /// <summary>
        /// Carries only its sender; it is published through IMvxMessenger once the clear-cache
        /// option is confirmed.
        /// </summary>
        public class ClearGoogleMapsCacheMessage : MvxMessage
        {
            public ClearGoogleMapsCacheMessage(object sender) : base(sender)
            { }
        }

        public class AddSupportFilesEventArgs : EventArgs
        {
            /// <summary>
            /// Starts as an empty list, so handlers can add files without a null check.
            /// </summary>
            public List<SupportFile> SupportFiles { get; set; } = new List<SupportFile>();

            public class SupportFile
            {
                public String Name { get; set; }
                public byte[] Bytes { get; set; }
            }
        }
        #endregion
    }
}
