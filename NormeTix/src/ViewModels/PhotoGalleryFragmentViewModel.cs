/*
 * A gallery subclass with no behaviour of its own. Its constructor takes the same sixteen services
 * and forwards them in the same order to PhotoGalleryViewModel, so every load, command and sync
 * reaction is inherited unchanged.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.IO.Abstractions;

namespace NormeTix.ViewModels
{
    public class PhotoGalleryFragmentViewModel : PhotoGalleryViewModel
    {
        #region  Constructors

        /// <summary>
        /// This parameter list must stay in step with the base constructor. Any service added there
        /// has to be added here too and passed through in the matching position.
        /// </summary>
        public PhotoGalleryFragmentViewModel(
            IConnectivityService connectivityService
            , ICrashReportingService crashReportingService
            , IFileService fileService
            , IFileSystem fileSystem
            , IImageService imageService
            , IImagePickerService imagePickerService
            , ILogService logService
            , IMvxNavigationService navigationService
            , IPhotoService photoService
            , IUploadSyncService uploadSyncService
            , IUserDialogs userDialogService
            , IVersionInformationService versionInformationService
            , IMvxMessenger messenger
            , IDbSettingService dbSettingService
            , IMediaService mediaService
            , IFullSyncService fullSyncService
        ) : base(connectivityService, crashReportingService, fileService, fileSystem, imageService, imagePickerService, logService, navigationService, photoService, uploadSyncService, userDialogService, versionInformationService, messenger, dbSettingService, mediaService, fullSyncService) { }
        #endregion
    }
}
