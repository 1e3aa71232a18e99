/*
 * Lets the user supply one or more images from the camera or the gallery and returns them as open
 * streams with matching file extensions. GetImage first asks the file service to confirm there is
 * enough free space. It then calls GetAvailableImageSources, which checks and requests storage and
 * camera permissions to decide which sources can be offered. It picks the source directly or
 * through an action sheet, runs an optional caller hook, and passes the chosen source name to
 * GetStreams. GetStreams uses the Xamarin.Essentials MediaPicker on Android 13 and above and for
 * single gallery picks, and the media plugin otherwise.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Acr.UserDialogs;
using NormeTix.Extensions;
using MvvmCross;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace NormeTix.Services
{
    public class ImagePickerService : IImagePickerService
    {
        private readonly IHardwareService _hardwareService;
        private readonly IUserDialogs _userDialogService;
        private readonly IFileService _fileService;

        public ImagePickerService(IHardwareService hardwareService, IUserDialogs userDialogService, IFileService fileService)
        {
            _hardwareService = hardwareService;
            _userDialogService = userDialogService;
            _fileService = fileService;
        }

        /// <summary>
        /// Starts with both sources allowed and only ever turns them off. On Android 13 or later no
        /// storage permission is checked and the gallery stays allowed. Elsewhere storage
        /// permission is checked and, if not already granted, requested, and the gallery stays
        /// allowed only if that request is granted. Camera handling runs only when the gallery is
        /// allowed: a device without a camera turns the camera off, and otherwise camera permission
        /// is checked and requested the same way.
        /// </summary>
        public async Task<ImageSources> GetAvailableImageSources()
        {
            var imageSources = new ImageSources
            {
                Camera = true,
                Gallery = true
            };

            var appInfo = Mvx.IoCProvider.Resolve<IAppInfoService>();
            
            if (appInfo.Platform == Platform.Android && CrossDeviceInfo.Current.VersionNumber.Major >= 13)
            {
                imageSources.Gallery = true;
            }
            else
            {
                var galleryStatus = await DevicePermissions.Instance.CheckPermissionStatusAsync<StoragePermission>();

                if (galleryStatus != PermissionStatus.Granted)
                {
                    galleryStatus = await DevicePermissions.Instance.RequestPermissionAsync<StoragePermission>();
                    imageSources.Gallery &= galleryStatus == PermissionStatus.Granted;
                }
            }
            

            if (imageSources.Gallery)
            {
                if (_hardwareService.CameraAvailable)
                {
                    var cameraStatus = await DevicePermissions.Instance.CheckPermissionStatusAsync<CameraPermission>();

                    if (cameraStatus != PermissionStatus.Granted)
                    {
                        cameraStatus = await DevicePermissions.Instance.RequestPermissionAsync<CameraPermission>();
                        imageSources.Camera &= cameraStatus == PermissionStatus.Granted;
                    }
                }
                else
                {
                    imageSources.Camera = false;
                }
            }

            return imageSources;
        }

        /// <summary>
        /// Returns a cancelled result when the user declines to go on after a low-space warning,
        /// when no source is usable, when the action sheet yields "Cancel", or when
        /// postSourceAction returns false; otherwise the result comes from GetStreams.
        /// percentQuality and allowCropping reach only the plugin camera path in GetStreams.
        /// </summary>
        public async Task<GetImageResult> GetImage(int percentQuality = 80, System.Func<Task<bool>>? postSourceAction = null, bool? allowCropping = null, bool singleSelectFromGallery = false, bool forceTakeFromCamera = false)
        {
            // Stays "Cancel" when the gallery is not usable, so GetStreams then takes its default
            // branch and reports a cancelled result.
            var actionResult = "Cancel";

            // The space check gets a message builder that receives the available space to show. A
            // false return ends the call with a cancelled result before any permission prompt
            // appears.
            if (!await _fileService.ConfirmSufficientAvailableSpace(10,
                    availableSpace =>
                        $"Your device appears to have only {availableSpace} remaining, please free up some space before taking any more photos. Try to add a photo anyway?"))
            {
                return new GetImageResult
                {
                    Cancelled = true
                };
            }

            var imageSources = await GetAvailableImageSources();

            if (imageSources.Gallery)
            {
                // With the camera refused or absent, the gallery is used without asking;
                // forceTakeFromCamera skips the sheet only when the camera is usable.
                if (!imageSources.Camera)
                {
                    actionResult = "Gallery";
                }
                else if (forceTakeFromCamera)
                {
                    actionResult = "Camera";
                }
                else
                {
                    // The cancel button text is "Cancel", the same string that the rest of this
                    // method and GetStreams treat as no selection.
                    actionResult = await _userDialogService.ActionSheetAsync("Where from?", "Cancel", null, null,
                        "Camera", "Gallery");
                }
                
                // The hook runs after a source is chosen but before any camera or picker opens;
                // returning false turns the choice into a cancel.
                if (actionResult != "Cancel" && postSourceAction != null)
                {
                    var cancelled = !await postSourceAction();

                    if (cancelled)
                    {
                        actionResult = "Cancel";
                    }
                }
            }

            var appInfo = Mvx.IoCProvider.Resolve<IAppInfoService>();
            // Uses the same Android 13 test as GetAvailableImageSources, so GetStreams picks the
            // API family that the permission checks assumed.
            var isAndroid13plus = appInfo.Platform == Platform.Android && CrossDeviceInfo.Current.VersionNumber.Major >= 13;
            
            return await GetStreams(actionResult, percentQuality, allowCropping, singleSelectFromGallery, isAndroid13plus);
        }

        /// <summary>
        /// Builds a result whose ImageStreams and ImageFileExtensions lists stay index-aligned:
        /// every stream added is paired with exactly one extension. Any source other than "Camera"
        /// or "Gallery" gives a cancelled, empty result. Streams are opened here and returned to
        /// the caller without being disposed.
        /// </summary>
        public async Task<GetImageResult> GetStreams(string source, int percentQuality, bool? allowCropping, bool singleSelectFromGallery, bool isAndroid13plus)
        {
            var result = new GetImageResult
            {
                Cancelled = false
            };

            var images = new List<Stream>();
            var imageExtensions = new List<string>();
            
            switch (source)
            {
                case "Camera":
                    // On Android 13 and above the Essentials MediaPicker is used, so
                    // percentQuality and allowCropping are not applied, and the extension is
                    // always recorded as .jpg.
                    if (isAndroid13plus)
                    {
                        var photo = await MediaPicker.CapturePhotoAsync();
                        var stream = photo != null ? await photo.OpenReadAsync() : null;
                        var path = photo?.FullPath;
                        photo = null;

                        if (stream != null)
                        {
                            images.Add(stream);
                            imageExtensions.Add(".jpg");
                        }
                        
                        // Counts as cancelled only when there is neither a file path nor a stream.
                        // A path with no stream gives Cancelled false with an empty list, and
                        // TakenFromCamera is set even when the capture was cancelled.
                        result.Cancelled = path == null && images.IsNullOrEmpty();
                        result.TakenFromCamera = true;
                    }
                    else
                    {
                        // Plugin capture that does not save to the album; the stream comes from
                        // GetStreamWithImageRotatedForExternalStorage rather than from the raw
                        // file, and the extension is again fixed as .jpg.
                        var photoWithHeader = await CameraOrGallery.Instance.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            SaveToAlbum = false,
                            CompressionQuality = percentQuality,
                            AllowCropping = allowCropping
                        });
                        var path = photoWithHeader?.Path;
                        var stream = photoWithHeader?.GetStreamWithImageRotatedForExternalStorage();

                        if (stream != null)
                        {
                            images.Add(stream);
                            imageExtensions.Add(".jpg");
                        }

                        result.Cancelled = path == null && images.IsNullOrEmpty();
                        result.TakenFromCamera = true;
                    }
                    
                    break;
                case "Gallery":
                    // A single pick through MediaPicker is used when the caller asks for one image
                    // or the device runs Android 13 or above. The extension comes from the picked
                    // file's name, so "IMG_1.png" gives ".png".
                    if (singleSelectFromGallery || isAndroid13plus)
                    {
                        var photo = await MediaPicker.PickPhotoAsync();

                        if (photo != null)
                        {
                            images = new List<Stream>();
                            images.Add(await photo.OpenReadAsync());
                            imageExtensions.Add(Path.GetExtension(photo.FileName));
                        }

                        photo = null;
                    }
                    else
                    {
                        List<MediaFile> photos = null;

                        // Multi-select through the plugin with the count capped only at
                        // int.MaxValue. A photo whose stream is null is skipped together with its
                        // extension, which keeps the two lists aligned.
                        photos = await CameraOrGallery.Instance.PickPhotosAsync(null, new MultiPickerOptions
                        {
                            MaximumImagesCount = int.MaxValue
                        });

                        if (!photos.IsNullOrEmpty())
                        {
                            foreach (var photo in photos)
                            {
                                var stream = photo.GetStream();

                                if (stream != null)
                                {
                                    images.Add(stream);
                                    imageExtensions.Add(Path.GetExtension(photo.Path));
                                }
                            }
                        }
                    }

                    // For the gallery, cancelled simply means no stream was collected, whether the
                    // picker was dismissed or every stream was null.
                    result.Cancelled = images.IsNullOrEmpty();
                    break;
                default:
                    result.Cancelled = true;
                    break;
            }

            result.ImageStreams = images;
            result.ImageFileExtensions = imageExtensions;
            
            return result;
        }
    }
}
