/*
 * Manages photo files and their records. Full-size images are fetched through a download manager
 * into the temp folder and then moved into the image folder with a thumbnail made from them;
 * thumbnails are fetched over HTTP in bulk, with missing URLs looked up through the sync service
 * first. New photos, given as bytes or streams, become a Photo record with a location taken from
 * the device or from EXIF, then an image and thumbnail on disk, and optionally a camera roll copy.
 * Callers learn outcomes through callbacks rather than return values. All methods share the
 * repository, one HttpClient and a lock around starting downloads.
 */
using Acr.UserDialogs;
using ExifLib;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Location;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Plugin.DownloadManager.Abstractions;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using File = System.IO.File;
using Point = NetTopologySuite.Geometries.Point;


namespace NormeTix.Services
{
    public class PhotoService : IPhotoService
    {
        /// <summary>
        /// Passed to the caller's completeAction; DestinationImageType is filled only on the
        /// success path, where it echoes the imageType given to DownloadPhoto.
        /// </summary>
        public class PhotoDownloadComplete : IPhotoDownloadComplete
        {
            public int PhotoId { get; set; }

            public bool Success { get; set; }

            public string Message { get; set; }

            public DatabaseValue.PhotoType? DestinationImageType { get; set; }
        }

        private readonly IConnectivityService _connectivityService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IImageService _imageService;
        private readonly ILogService _logService;
        private readonly IMediaService _mediaService;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly IVersionInformationService _versionInformationService;
        /// <summary>
        /// Held while a downloader is initialised and started, so two DownloadPhoto calls on this
        /// instance never interleave those two steps.
        /// </summary>
        private readonly object _initialiseDownloadLocker = new object();
        private readonly ILocationTrackingService _locationTrackingService;
        /// <summary>
        /// One client serves every thumbnail request; a request over the 30-second timeout throws
        /// and is handled by that photo's own catch, failing only that photo.
        /// </summary>
        private readonly HttpClient _httpClient;

        public PhotoService(IConnectivityService connectivityService, IDbSettingService dbSettingService,
            IFileService fileService, IFileSystem fileSystem, IImageService imageService, ILogService logService,
            IMediaService mediaService, IWritableRepositoryAsync<Photo> photoRepository,
            IVersionInformationService versionInformationService, ILocationTrackingService locationTrackingService)
        {
            _connectivityService = connectivityService;
            _dbSettingService = dbSettingService;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _imageService = imageService;
            _logService = logService;
            _mediaService = mediaService;
            _photoRepository = photoRepository;
            _versionInformationService = versionInformationService;
            _locationTrackingService = locationTrackingService;
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        /// <summary>
        /// Gives callers the same repository this service writes through, so their reads see its
        /// URL updates.
        /// </summary>
        public IWritableRepositoryAsync<Photo> Repository => _photoRepository;

        /// <summary>
        /// The returned task finishes once the download has started and the handler is attached;
        /// success or failure arrives later through completeAction. Progress starts at 0 so the
        /// indicator shows before any bytes arrive.
        /// </summary>
        public async Task DownloadPhoto(int photoId, string filename, Action<float?> progressAction,
            Action<IPhotoDownloadComplete> completeAction, DatabaseValue.PhotoType? imageType = null)
        {
            // Resolved from the container on each call and outside the try, so a resolution
            // failure reaches the caller instead of completeAction.
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            try
            {
                var downloader = new Downloader();

                // start with progress indicator visible
                progressAction?.Invoke(0);

                // A missing record gives a null URL here, which sends the call into the server
                // lookup below just like a blank URL does.
                var url = (await _photoRepository.FindAsync(photoId))?.URL;

                // Asks the server for this one photo; a URL it returns is stored as both URL and
                // ThumbnailURL and saved, so a later call skips the lookup. If none comes back,
                // the blank url is still handed to the downloader.
                if (string.IsNullOrWhiteSpace(url))
                {
                    var photos = await fullSyncService.GetPhotosWithURLs(new List<int> { photoId });
                    var serverPhoto = photos?.FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(serverPhoto?.URL))
                    {
                        // Found again to be updated; if the photo has no local record this is
                        // null, the next line throws, and the outer catch reports a generic
                        // failure.
                        var photoToUpdate = await _photoRepository.FindAsync(photoId);
                        photoToUpdate.URL = serverPhoto.URL;
                        photoToUpdate.ThumbnailURL = serverPhoto.URL;

                        await _photoRepository.InsertOrUpdateAsync(photoToUpdate, false);

                        url = photoToUpdate.URL;
                    }
                }

                // Downloads land in the temp folder and only move into the image folder after the
                // size check, so a cut-off download never shows up as a finished image.
                var tempPath = Path.Combine(_fileService.TempFolder, filename);

                lock (_initialiseDownloadLocker)
                {
                    downloader.InitializeDownload(url, tempPath);
                    downloader.StartDownloading(true);
                }

                // Only Status changes and the two byte counts are handled; COMPLETED, FAILED and
                // CANCELED each send exactly one completion, and other statuses send nothing.
                downloader.File.PropertyChanged += async (sender, e) =>
                {
                    if (sender is IDownloadFile file)
                    {
                        switch (e.PropertyName)
                        {
                            case nameof(file.Status):
                                if (file.Status == DownloadFileStatus.COMPLETED)
                                {
                                    // A COMPLETED status still counts as failure when the temp
                                    // file is missing or holds zero bytes, such as an empty
                                    // response body; a null FileInfo counts as length 0.
                                    if (!_fileSystem.File.Exists(tempPath) ||
                                        (_fileSystem.FileInfo.New(tempPath)?.Length ?? 0) == 0)
                                    {
                                        await _logService.AddLog(LogLevel.Critical, nameof(PhotoService),
                                            $"Unable to download image, temp file not present or zero byte response. Path: {url}");
                                        completeAction?.Invoke(new PhotoDownloadComplete
                                        {
                                            Message =
                                                "We were unable to download your image. Please check your Internet connection and try again.",
                                            Success = false,
                                            PhotoId = photoId
                                        });
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The destination is the full-size path for the same
                                            // filename, so callers that pass
                                            // "{_id}{FileExtension}" make the file visible to
                                            // PhotoExists.
                                            var destinationPath = _fileService.GetImagePath(ImageType.FullSize, filename);

                                            // if we somehow already have a file, delete.
                                            if (_fileSystem.File.Exists(tempPath))
                                            {
                                                _fileSystem.File.Delete(destinationPath);
                                            }

                                            // Move does not overwrite an existing file, so any
                                            // file still at the destination makes it throw into
                                            // the catch below.
                                            _fileSystem.File.Move(tempPath, destinationPath);

                                            // The thumbnail comes from the just-moved full-size
                                            // file; its errors are logged inside the helper and
                                            // never stop the success callback.
                                            await CreateThumbnailAsNecessary(filename);

                                            completeAction?.Invoke(new PhotoDownloadComplete
                                                { Success = true, PhotoId = photoId, DestinationImageType = imageType });
                                        }
                                        catch (Exception ex)
                                        {
                                            // The temp file may still be on disk at this point;
                                            // the user is asked to reopen the screen rather than
                                            // told of a connection problem.
                                            await _logService.AddLog(LogLevel.Critical, nameof(PhotoService),
                                                $"Unable to move downloaded file. Path: {url}", ex);

                                            completeAction?.Invoke(new PhotoDownloadComplete
                                            {
                                                Message =
                                                    "Something went wrong after downloading your image, please close and reopen this screen then try again if necessary.",
                                                Success = false,
                                                PhotoId = photoId
                                            });
                                        }
                                    }
                                }
                                else if (file.Status == DownloadFileStatus.FAILED ||
                                         file.Status == DownloadFileStatus.CANCELED)
                                {
                                    // Logged as Important rather than Critical, since a failed or
                                    // cancelled transfer is treated as a connectivity problem, not
                                    // a local fault.
                                    await _logService.AddLog(LogLevel.Important, nameof(PhotoService),
                                        $"Unable to download image, cancelled or failed. Path: {url}");

                                    completeAction?.Invoke(new PhotoDownloadComplete
                                    {
                                        Message =
                                            "We were unable to download your image. Please check your Internet connection and try again.",
                                        Success = false,
                                        PhotoId = photoId
                                    });
                                }

                                break;

                            case nameof(file.TotalBytesExpected):
                            case nameof(file.TotalBytesWritten):
                                // Progress is the fraction written over expected, e.g. 512000
                                // written of 1024000 expected gives 0.5; either property changing
                                // sends an update.
                                progressAction?.Invoke(file.TotalBytesWritten / file.TotalBytesExpected);
                                break;
                        }
                    }
                };
            }
            catch (Exception e)
            {
                // Covers failures before the handler is attached, such as the repository, the URL
                // lookup or starting the downloader; it is logged locally and to the server with
                // the last used sync host.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(PhotoService),
                    $"Failed to download {photoId}, {filename}", e, fullSyncService.LastUsedHost);
                completeAction?.Invoke(new PhotoDownloadComplete
                {
                    Message =
                        "We were unable to download your image, if this issue persists, please contact support.",
                    Success = false,
                    PhotoId = photoId
                });
            }
        }

        /// <summary>
        /// Checks only the full-size file, named from the record's _id and extension; thumbnails
        /// are ignored. It uses the static File class, not the injected file system.
        /// </summary>
        public bool PhotoExists(Photo photo)
        {
            return File.Exists(_fileService.GetImagePath(ImageType.FullSize, $"{photo._id}{photo.FileExtension}"));
        }

        /// <summary>
        /// No imageType is passed, so a successful completion from this overload carries a null
        /// DestinationImageType.
        /// </summary>
        public async Task DownloadPhoto(Photo photo, Action<float?> progressAction,
            Action<IPhotoDownloadComplete> completeAction)
        {
            await DownloadPhoto(photo._id, $"{photo._id}{photo.FileExtension}", progressAction, completeAction);
        }

        /// <summary>
        /// Each local photo gets at most one callback: completeAction after its file is written, or
        /// failedAction. Requested IDs with no local record get no callback unless the lookup phase
        /// fails.
        /// </summary>
        public async Task DownloadThumbnails(List<int> photoIDs, Action<int> completeAction, Action<int> failedAction)
        {
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

            try
            {
                var allPhotos =
                    await _photoRepository.WhereAsync(photo => photoIDs.Contains(photo._id));
                // Photos are split by whether a thumbnail URL is already stored; the missing ones
                // are fetched from the server in one request.
                var photosWithURLs = allPhotos.Where(photo => !string.IsNullOrWhiteSpace(photo.ThumbnailURL))
                    .ToList();
                var photosNeedingURLs = allPhotos.Where(photo => string.IsNullOrWhiteSpace(photo.ThumbnailURL))
                    .Select(photo => photo._id).ToList();

                var photos = await fullSyncService.GetPhotosWithURLs(photosNeedingURLs);

                foreach (var photo in photos)
                {
                    // The server's URLs are copied onto the local record and saved, and the
                    // server's copy is what goes on to be downloaded.
                    var photoToUpdate = allPhotos.Find(p => p._id == photo._id);

                    photoToUpdate.URL = photo.URL;
                    photoToUpdate.ThumbnailURL = photo.ThumbnailURL;

                    await _photoRepository.InsertOrUpdateAsync(photoToUpdate, false);

                    photosWithURLs.Add(photo);
                }

                foreach (var photo in photosWithURLs)
                {
                    try
                    {
                        // fall through mechanism
                        if (string.IsNullOrWhiteSpace(photo.ThumbnailURL))
                        {
                            await _logService.AddLog(LogLevel.Important, nameof(PhotoService),
                                $"Failed to determine url for Photo ID: {photo._id}");

                            failedAction?.Invoke(photo._id);

                            continue;
                        }

                        // Because of ConfigureAwait(false), the rest of this loop, callbacks
                        // included, can run off the calling thread.
                        var stream = await _httpClient.GetStreamAsync(photo.ThumbnailURL)
                            .ConfigureAwait(false);

                        var filename = $"{photo._id}{photo.FileExtension}";
                        var path = _fileService.GetImagePath(ImageType.Thumbnails, filename);

                        // Clears any earlier thumbnail so a shorter new file leaves no trailing
                        // bytes; deleting a file that is not there does not throw.
                        _fileSystem.File.Delete(path);

                        using (var fileStream = _fileSystem.File.Create(path))
                        {
                            // Copies in 30 KB chunks (30 × 1024 = 30720, the same count passed to
                            // Read) until Read returns 0 at the end of the stream.
                            var bytes = new byte[30 * 1024];
                            int read = stream.Read(bytes, 0, 30720);
                            while (read > 0)
                            {
                                fileStream.Write(bytes, 0, read);
                                read = stream.Read(bytes, 0, 30720);
                            }

                            fileStream.Close();

                            // Called after Close, so the thumbnail is fully on disk before the
                            // caller is told it is ready.
                            completeAction?.Invoke(photo._id);

                        }
                    }
                    catch (Exception e)
                    {
                        failedAction?.Invoke(photo._id);

                        await _logService.AddServerAndLocalLog(
                            LogLevel.Critical, nameof(PhotoService),
                            $"Failed to download thumbnail for photo {photo._id}", e,
                            fullSyncService.LastUsedHost);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the query, the URL lookup or saving the URLs fails; every requested
                // ID is reported as failed, including IDs with no local record.
                photoIDs.ForEach(photoID => { failedAction?.Invoke(photoID); });

                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(PhotoService),
                    $"Failed to get thumbnail data for photos with IDs: {string.Join(",", photoIDs)}", e,
                    fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Makes a thumbnail only when none exists, by resizing the full-size file to the job
        /// thumbnail size and creating the folder first; errors are logged and swallowed so callers
        /// continue.
        /// </summary>
        private async Task CreateThumbnailAsNecessary(string filename)
        {
            try
            {
                var thumbnailPath = _fileService.GetImagePath(ImageType.Thumbnails, filename);

                if (!_fileSystem.File.Exists(thumbnailPath))
                {
                    var bytes = await _imageService.ResizeImage(
                        _fileService.GetImagePath(ImageType.FullSize, filename),
                        Constants.ThumbJobImageWidth, Constants.ThumbJobImageHeight);

                    _fileSystem.Directory.CreateDirectory(Path.GetDirectoryName(thumbnailPath));
                    _fileSystem.File.WriteAllBytes(thumbnailPath, bytes);
                }
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(PhotoService),
                    $"Unable to create thumbnail from existing (?) full size image. {filename};", e);
            }
        }

        /// <summary>
        /// Photos are saved one at a time in input order, one record each; if one throws, the
        /// photos before it stay saved and the exception reaches the caller. Each save lambda
        /// captures its own byte array.
        /// </summary>
        public async Task<List<IPhoto>> SavePhotos(List<byte[]> bytesList, string sourceTable, int sourceId,
            string sourceUniqueId, bool cameraIsSource, DatabaseValue.PhotoType imageType = DatabaseValue.PhotoType.Before, Func<IPhoto, Task> preSave = null, bool saveToTemp = false, bool tryExtractLocation = true)
        {
            var records = new List<IPhoto>();

            foreach (var bytes in bytesList)
            {
                var photoInfo = GetPhotoInfo(bytes, cameraIsSource, tryExtractLocation);

                records.Add(await SavePhotoAndRecord(
                    (fullSizePath, thumbnailPath) => _imageService.SaveImageAndThumbnail(fullSizePath, thumbnailPath, bytes),
                    (fileName) => _mediaService.SaveImageFromByte(bytes, fileName), 
                    sourceTable, sourceId,
                    sourceUniqueId,
                    cameraIsSource,
                    photoInfo,
                    imageType, preSave, saveToTemp));
            }

            return records;
        }

        /// <summary>
        /// Each stream is read for EXIF before saving, so both save lambdas seek back to the start
        /// first; the streams must therefore be seekable.
        /// </summary>
        public async Task<List<IPhoto>> SavePhotos(List<Stream> streams, string sourceTable, int sourceId,
            string sourceUniqueId, bool cameraIsSource,
            DatabaseValue.PhotoType imageType = DatabaseValue.PhotoType.Before, Func<IPhoto, Task> preSave = null, bool saveToTemp = false, bool tryExtractLocation = true)
        {
            var records = new List<IPhoto>();

            foreach (var stream in streams)
            {
                var photoInfo = GetPhotoInfo(stream, cameraIsSource, tryExtractLocation);

                records.Add(await SavePhotoAndRecord(
                    async (fullSizePath, thumbnailPath) =>
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        await _imageService.SaveImageAndThumbnail(fullSizePath, thumbnailPath, stream);
                    },
                    (fileName) =>
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        _mediaService.SaveImageFromStream(stream, fileName);
                    },
                    sourceTable, sourceId,
                    sourceUniqueId,
                    cameraIsSource,
                    photoInfo,
                    imageType, preSave, saveToTemp));
            }

            return records;
        }

        private PhotoInfo GetPhotoInfo(byte[] bytes, bool cameraIsSource, bool tryExtractLocation)
        {
            // The MemoryStream is only for the metadata read; the save lambdas write from the
            // original array.
            using (var ms = new MemoryStream(bytes))
            {
                return GetPhotoInfo(ms, cameraIsSource, tryExtractLocation);
            }
        }

        /// <summary>
        /// Camera photos take the device's current location and the current time; picked photos
        /// take EXIF data when tryExtractLocation is set. A camera photo taken with no known
        /// location gets an empty result and EXIF is not tried.
        /// </summary>
        private PhotoInfo GetPhotoInfo(Stream stream, bool cameraIsSource, bool tryExtractLocation)
        {
            var photoInfo = new PhotoInfo();

            if (cameraIsSource && _locationTrackingService.CurrentLocation?.Coordinates is MvxCoordinates coordinates)
            {
                // Point takes X then Y, so longitude comes first, the same order used for EXIF
                // below.
                photoInfo.Location = new Point(coordinates.Longitude, coordinates.Latitude);
                photoInfo.OriginalDate = DateTime.Now;
            }
            else if (!cameraIsSource && tryExtractLocation)
            {
                photoInfo = GetExifDataFromStream(stream);
            }

            return photoInfo;
        }

        private PhotoInfo GetExifDataFromStream(Stream stream)
        {
            var result = new PhotoInfo();

            try
            {
                ExifReader reader = new ExifReader(stream);
                // The single & runs all four tag reads, and the result is true only when every tag
                // was found; only then does && check that each array holds degrees, minutes and
                // seconds.
                if (reader.GetTagValue(ExifTags.GPSLatitude, out double[] latitudeConverted) &
                    reader.GetTagValue(ExifTags.GPSLongitude, out double[] longitudeConverted) &
                    reader.GetTagValue(ExifTags.GPSLatitudeRef, out string latitudeRef) &
                    reader.GetTagValue(ExifTags.GPSLongitudeRef, out string longitudeRef) &&
                    latitudeConverted.Length >= 3 && longitudeConverted.Length >= 3)
                {
                    // For example 51°, 30′, 36″ gives 51 + 30/60 + 36/3600 = 51.51; a reference of
                    // "S" makes it −51.51, and likewise "W" for longitude.
                    var latitude = ConvertDegreesMinutesSecondsToDecimal(latitudeConverted[0], latitudeConverted[1],
                        latitudeConverted[2]) * (latitudeRef == "S" ? -1 : 1);
                    var longitude = ConvertDegreesMinutesSecondsToDecimal(longitudeConverted[0], longitudeConverted[1],
                        longitudeConverted[2]) * (longitudeRef == "W" ? -1 : 1);

                    result.Location = new Point(longitude, latitude);
                }

                // The capture date is read apart from GPS, so a photo with no GPS data can still
                // keep its original date.
                if (reader.GetTagValue(ExifTags.DateTimeOriginal, out DateTime dateTimeOriginal))
                {
                    result.OriginalDate = dateTimeOriginal;
                }
            }
            catch (Exception e)
            {
                // Any EXIF error is logged and swallowed, and whatever was set before it is kept,
                // so saving goes on with partial or empty info.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(PhotoService), "", e,
                    fullSyncService.LastUsedHost);
            }

            return result;
        }

        /// <summary>
        /// Minutes are sixtieths and seconds are 3600ths of a degree, e.g. 10°, 15′, 0″ gives
        /// 10.25.
        /// </summary>
        private double ConvertDegreesMinutesSecondsToDecimal(double degrees, double minutes, double seconds)
        {
            return degrees + minutes / 60 + seconds / 3600;
        }

        /// <summary>
        /// Builds the record, lets the caller adjust it, then takes one of two paths: a temp save
        /// with no database insert, or an insert followed by saving files under the new _id. The
        /// camera roll copy comes last and is named by UniqueID on both paths.
        /// </summary>
        private async Task<IPhoto> SavePhotoAndRecord(Func<string, string, Task> saveImageAndThumbnail, Action<string> mediaServiceSave,
            string sourceTable, int sourceId, string sourceUniqueId, bool cameraIsSource, PhotoInfo photoInfo,
            DatabaseValue.PhotoType imageType = DatabaseValue.PhotoType.Before, Func<IPhoto, Task> preSave = null, bool saveToTemp = false)
        {
            var record = new PhotoWithWktIgnored
            {
                CreatedDate = photoInfo?.OriginalDate != null ? photoInfo.OriginalDate.Value.ToLong() : TimeUtility.UnixTimeLocal,
                CreatedUserID = App.UserID,
                FileExtension = ".jpg",
                ImageType = (int)imageType,
                Modified = TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                SourceTableID = sourceId,  // This is why needs to save record first to get Id
                SourceTableUniqueID = sourceUniqueId,
                SourceTableName = sourceTable,
                Status = 0,
                UniqueID = Guid.NewGuid().ToString(),
            };

            // Runs before the WKT is set and before any insert, so on the non-temp path its
            // changes to the record are saved.
            if (preSave != null)
            {
                await preSave(record);
            }

            if (photoInfo?.Location != null)
            {
                var wktSerializer = new WKTWriter();
                record.LocationWkt = wktSerializer.Write(photoInfo.Location);
            }

            // On this path nothing is inserted; the files are named by UniqueID because no _id
            // exists yet, and the record is returned unsaved.
            if (saveToTemp) // When witnessing, we want it to try downloading it immediately, in case we're offline mid-way through...
            {
                var name = record.UniqueID + record.FileExtension;

                // Need to save new calendar event photo to temp directory so it is not removed.
                var fullSizePath =
                    _fileService.GetImagePath(ImageType.FullSizeTemp, name);
                var thumbnailPath =
                    _fileService.GetImagePath(ImageType.ThumbnailsTemp, name);

                await saveImageAndThumbnail(fullSizePath, thumbnailPath);
            }
            else
            {
                // Ensure the record exists, before saving the image, for simplicity's sake
                var result = await _photoRepository.InsertOrUpdateAsync(record, true);
                // A result of 0 is taken as a failed insert: no files are written, yet the record
                // is still returned and may still be copied to the camera roll.
                if (result > 0)
                {
                    var name = $"{record._id}{record.FileExtension}";

                    var fullSizePath =
                        _fileService.GetImagePath(ImageType.FullSize, name);
                    var thumbnailPath =
                        _fileService.GetImagePath(ImageType.Thumbnails, name);

                    await saveImageAndThumbnail(fullSizePath, thumbnailPath);

                    // Only need to set location if we've removed it previously
                    if (photoInfo?.Location != null)
                    {
                        // The location is written by a separate command after the insert, keyed on
                        // the _id the insert assigned, using the WKT made above.
                        await _photoRepository.ExecuteCommandAsync(
                            $"update Photo set Location=GeomFromText('{record.LocationWkt}') where _id={record._id}");
                    }
                }
            }

            // The setting is read on each save; only camera photos are copied, whichever save path
            // was taken.
            if (await _dbSettingService.GetBooleanValue("Save Photos To Camera Roll") && cameraIsSource)
            {
                mediaServiceSave($"{record.UniqueID}{record.FileExtension}");
            }

            return record;
        }

        /// <summary>
        /// Both values stay null unless a device location or EXIF data supplies them; null values
        /// leave the record without a location and with the current time as its creation date.
        /// </summary>
        private class PhotoInfo
        {
            public Point Location { get; set; }

            public DateTime? OriginalDate { get; set; }
        }
    }
}
