/*
 * Photo contract over a writable Photo repository. It covers a local existence check and downloads
 * that report through progress and completion callbacks rather than return values. It adds a batch
 * thumbnail download with int callbacks, and saving from byte arrays or streams, which returns the
 * created IPhoto list.
 */
using static NormeTix.DatabaseValue;
using System;
using System.IO;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using System.Collections.Generic;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;

namespace NormeTix.Services
{
    public interface IPhotoService
    {
        IWritableRepositoryAsync<Photo> Repository { get; }
        bool PhotoExists(Photo photo);

        /// <param name="progressAction">Percent of the download done between 0 and 1, 0 or null means an indeterminate download</param>
        Task DownloadPhoto(
            int photoId,
            string filename,
            Action<float?> progressAction,
            Action<IPhotoDownloadComplete> completeAction,
            PhotoType? imageType = null);

        /// <summary>
        /// Overload that takes a Photo object; unlike the id-based one, it takes no filename or
        /// imageType.
        /// </summary>
        Task DownloadPhoto(
            Photo photo,
            Action<float?> progressAction,
            Action<IPhotoDownloadComplete> completeAction);

        /// <summary>
        /// Both callbacks take an int rather than an IPhotoDownloadComplete.
        /// </summary>
        Task DownloadThumbnails(
           List<int> photoIDs,
           Action<int> completeAction,
           Action<int> failedAction);

        /// <summary>
        /// Defaults are PhotoType.Before, no preSave hook, saveToTemp false and tryExtractLocation
        /// true; preSave is async and receives an IPhoto.
        /// </summary>
        Task<List<IPhoto>> SavePhotos(
            List<byte[]> bytesList,
            string sourceTable,
            int sourceId,
            string sourceUniqueId,
            bool cameraIsSource,
            PhotoType imageType = PhotoType.Before,
            Func<IPhoto, Task> preSave = null,
            bool saveToTemp = false,
            bool tryExtractLocation = true);

        /// <summary>
        /// Stream version of the byte-array overload, with the same defaults.
        /// </summary>
        Task<List<IPhoto>> SavePhotos(
            List<Stream> streams,
            string sourceTable,
            int sourceId,
            string sourceUniqueId,
            bool cameraIsSource,
            PhotoType imageType = PhotoType.Before,
            Func<IPhoto, Task> preSave = null,
            bool saveToTemp = false,
            bool tryExtractLocation = true);
    }
}
