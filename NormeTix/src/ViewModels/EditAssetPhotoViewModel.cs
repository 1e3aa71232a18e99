/*
 * Backs the photo tab of the asset editor by handing all of its work to a nested photo gallery
 * view model. The constructor builds that gallery with the shared services, Prepare configures it
 * from the navigation arguments, and Initialize starts it once. For a new asset the gallery keeps
 * photos in temporary storage, and Save later attaches them to the asset's real identifiers.
 * Prepare must run before CanEdit is read, because both depend on the stored arguments.
 */
using NormeTix.Data.DataServices.Settings;
using NormeTix.Services;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Models;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public class EditAssetPhotoViewModel : MvxViewModel
                                    <EditAssetViewArguments>, IAssetTabViewModel
    {
        private EditAssetViewArguments _parameter;
        /// <summary>
        /// True when the arguments carry no AssetID. It decides whether photos are kept temporarily
        /// and relaxes the edit rule.
        /// </summary>
        private bool _newAsset;

        private readonly IConnectivityService _connectivityService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IFileService _fileService;
        private readonly IImageService _imageService;
        private readonly IImagePickerService _imagePickerService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly IPhotoService _photoService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IVersionInformationService _versionInformationService;

        /// <summary>
        /// Stops the gallery from being initialised twice when Initialize runs again. It is set
        /// only after the gallery's own Initialize completes, so a failed attempt is retried.
        /// </summary>
        private bool _fragmentInitialised;

        private PhotoGalleryFragmentViewModel _photoGalleryFragmentViewModel;

        public EditAssetPhotoViewModel(IConnectivityService connectivityService,
            ICrashReportingService crashReportingService,
            IFileService fileService,
            System.IO.Abstractions.IFileSystem fileSystem,
            IImageService imageService,
            IImagePickerService imagePickerService,
            ILogService logService,
            IMvxNavigationService navigationService,
            IWritableRepositoryAsync<Photo> photoRepository,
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
            _fileService = fileService;
            _imageService = imageService;
            _imagePickerService = imagePickerService;
            _logService = logService;
            _navigationService = navigationService;
            _photoRepository = photoRepository;
            _photoService = photoService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _versionInformationService = versionInformationService;

            _crashReportingService.RecordAction(
                nameof(EditAssetPhotoViewModel));

            // The gallery receives the same service instances, plus several that this class only
            // passes through without keeping.
            PhotoGalleryFragmentViewModel = new PhotoGalleryFragmentViewModel(_connectivityService,
                _crashReportingService, _fileService, fileSystem, _imageService,
                _imagePickerService, _logService, _navigationService, _photoService,
                _uploadSyncService, _userDialogService, _versionInformationService, messenger,
                dbSettingService, mediaService, fullSyncService);
        }

        public override void Prepare(EditAssetViewArguments parameter)
        {
            _parameter = parameter;
            _newAsset = !parameter.AssetID.HasValue;

            // SourceIds holds 0 for a new asset because GetValueOrDefault is used. AddButton is
            // true for a new asset, or when the existing asset's type is in AssetTypeIDsToEdit.
            // For example, AssetID 5 with AssetTypeID 3 and list {3} gives true, while a null list
            // gives false. CanEditPhotos is copied as its current value, so setting it after
            // Prepare does not reach the gallery.
            PhotoGalleryFragmentViewModel.Prepare(new PhotoGalleryArguments
            {
                SourceTable = "Asset",
                SourceIds = new List<int> { parameter.AssetID.GetValueOrDefault() },
                SourceUniqueIds = new List<string> { parameter.AssetUniqueID },
                SourceTableIdToAddTo = parameter.AssetID,
                SourceTableUniqueIdToAddTo = parameter.AssetUniqueID,
                Toolbar = false,
                AddButton = (_parameter.AssetID.HasValue && (_parameter.AssetTypeIDsToEdit?.Contains(_parameter.AssetTypeID) ?? false)) || !_parameter.AssetID.HasValue,
                LoadAndSaveToTemp = _newAsset,
                CanEditPhotos = CanEditPhotos
            });
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            if (!_fragmentInitialised)
                await PhotoGalleryFragmentViewModel.Initialize();
            _fragmentInitialised = true;
        }


        /// <summary>
        /// Attaches photos held in temporary storage to the saved asset. Call it once the asset has
        /// its ID and unique ID, since the gallery for a new asset had neither.
        /// </summary>
        public async Task Save(int assetId, string assetUniqueId)
        {
            await PhotoGalleryFragmentViewModel.SaveTempPhotos(assetId, assetUniqueId);
        }

        public bool CanEdit
        {
            // Follows the same rule as the gallery's add button: any new asset may be edited,
            // otherwise only asset types listed in AssetTypeIDsToEdit, and a null list means no
            // edit.
            get => _newAsset || (_parameter.AssetTypeIDsToEdit?.Contains(_parameter.AssetTypeID) ?? false);
        }

        public bool CanEditPhotos { get; set; }

        public PhotoGalleryFragmentViewModel PhotoGalleryFragmentViewModel
        {
            get => _photoGalleryFragmentViewModel;
            set => SetProperty(ref _photoGalleryFragmentViewModel, value);
        }
    }
}
