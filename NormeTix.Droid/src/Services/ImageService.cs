/*
 * Resizes, saves and thumbnails images on local storage. The path-based resize first reads only
 * the image bounds and picks a power-of-two sample size from them. It then decodes the downsampled
 * bitmap and re-encodes it as JPEG at quality 80. The save methods write the full image first and
 * then build its thumbnail from the saved file by path. Failures are logged locally and to the
 * server with the last used sync host, and the save methods swallow exceptions rather than
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using NormeTix.Droid.Services;
using NormeTix.LocalModels;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public class ImageService : IImageService
    {
        private readonly IFullSyncService _fullSyncService;
        private readonly ILogService _logService;

        public ImageService(IFullSyncService fullSyncService, ILogService logService)
        {
            _fullSyncService = fullSyncService;
            _logService = logService;
        }

        /// <summary>
        /// Scales to exactly width by height without keeping aspect ratio; fractional sizes are
        /// truncated by the int casts.
        /// </summary>
        public byte[] ResizeImage(Stream imageStream, float width, float height)
        {
            // The input is copied into memory because decoding here works from a byte array; the
            // copy starts at the stream's current position.
            var originalImageStream = new MemoryStream();
            imageStream.CopyTo(originalImageStream);

            var data = originalImageStream.ToArray();
            
            using (var sourceImage = BitmapFactory.DecodeByteArray(data, 0, data.Length))
            using (var bitmapImage = Bitmap.CreateScaledBitmap(sourceImage, (int)width, (int)height, false))

            using (var ms = new MemoryStream())
            {
                // Output is JPEG at quality 80 whatever the input format was, so any transparency
                // is lost.
                bitmapImage.Compress(Bitmap.CompressFormat.Jpeg, 80, ms);

                var resizedImagebyteArray = ms.ToArray();

                ms.Close();
                        
                return resizedImagebyteArray;
            }
        }

        /// <summary>
        /// Unlike the stream overload, this only downsamples by a power of two. The result keeps
        /// the aspect ratio and is not scaled to the exact requested size.
        /// </summary>
        public async Task<byte[]> ResizeImage(string imagePath, float width, float height)
        {
            // With InJustDecodeBounds set, the decode only fills OutWidth and OutHeight and
            // returns no bitmap, so its result is ignored.
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};

            await BitmapFactory.DecodeFileAsync(imagePath,options);
            options.InSampleSize = CalculateInSampleSize(options, (int) width, (int) height);
            options.InJustDecodeBounds = false;

            var originalImage = await BitmapFactory.DecodeFileAsync(imagePath, options);

            // A null bitmap means the file could not be read or decoded; callers get null after a
            // critical log entry.
            if (originalImage == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ImageService",
                    $"Unable to resize image {imagePath}, resized image is null",
                    _fullSyncService.LastUsedHost);

                return null;
            }

            using (originalImage)
            using (var ms = new MemoryStream())
            {
                originalImage.Compress(Bitmap.CompressFormat.Jpeg, 80, ms);

                var resizedImagebyteArray = ms.ToArray();

                ms.Close();
                
                return resizedImagebyteArray;
            }
        }

        private async Task<Bitmap> BitmapFromPath(string imagePath)
        {
            if (imagePath == null)
            {
                return null;
            }

            Bitmap image;

            try
            {
                image = await BitmapFactory.DecodeFileAsync(imagePath);
            }
            catch (Exception exc)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ImageService",
                    $"Unable to create Bitmap from file {imagePath}",
                    exc,
                    _fullSyncService.LastUsedHost);

                return null;
            }

            return image;
        }

        /// <summary>
        /// Directories for both files are created first. The stream is then copied to imagePath,
        /// and the thumbnail is decoded from that saved file. A thumbnail that cannot be produced
        /// is simply not written.
        /// </summary>
        public async Task SaveImageAndThumbnail(string imagePath, string thumbnailPath, Stream imageStream)
        {
            try
            {
                var fileInfo = new FileInfo(imagePath);

                if (!Directory.Exists(fileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }
                
                var thumbFileInfo = new FileInfo(thumbnailPath);

                if (!Directory.Exists(thumbFileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(thumbFileInfo.DirectoryName);
                }

                using (var photoFile = File.Create(imagePath))
                {
                    await imageStream.CopyToAsync(photoFile);
                    // The file must be flushed and closed here so that the following decode by
                    // path sees the complete image.
                    photoFile.Close();

                    var thumbBytes = await ResizeImage(imagePath, Constants.ThumbJobImageWidth,
                        Constants.ThumbJobImageHeight);

                    if (thumbBytes != null)
                    {
                        File.WriteAllBytes(thumbnailPath, thumbBytes);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged as critical and swallowed, so callers cannot tell whether
                // either file was written.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ImageService",
                    $"Failed in SaveImageAndThumbnail (stream version) {imagePath}",
                    exc,
                    _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Follows the same sequence as the stream overload, but writes the bytes asynchronously.
        /// </summary>
        public async Task SaveImageAndThumbnail(string imagePath, string thumbnailPath, byte[] imageBytes)
        {
            try
            {
                var fileInfo = new FileInfo(imagePath);

                if (!Directory.Exists(fileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }

                var thumbFileInfo = new FileInfo(thumbnailPath);

                if (!Directory.Exists(thumbFileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(thumbFileInfo.DirectoryName);
                }

                await File.WriteAllBytesAsync(imagePath, imageBytes);

                var thumbBytes = await ResizeImage(imagePath, Constants.ThumbJobImageWidth,
                        Constants.ThumbJobImageHeight);

                if (thumbBytes != null)
                {
                    await File.WriteAllBytesAsync(thumbnailPath, thumbBytes);
                }
            }
            catch (Exception exc)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ImageService",
                    $"Failed in SaveImageAndThumbnail (byte array version) {imagePath}",
                    exc,
                    _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Writes only the full image, creating its directory if needed; errors are logged and
        /// swallowed.
        /// </summary>
        public async Task SaveImage(string imagePath, byte[] imageBytes)
        {
            try
            {
                var fileInfo = new FileInfo(imagePath);

                if (!Directory.Exists(fileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }
                
                await File.WriteAllBytesAsync(imagePath, imageBytes);
            }
            catch (Exception exc)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ImageService",
                    $"Failed in SaveImageAndThumbnail (byte array version) {imagePath}",
                    exc,
                    _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Doubles the sample size while half of each side, divided by it, still meets the
        /// requested size. The decoded bitmap therefore never shrinks below the request. Example: a
        /// 4000 by 3000 image requested at 200 by 150 halves to 2000 by 1500. The loop passes at 1,
        /// 2, 4 and 8, making the size 16. It then stops because 2000 / 16 = 125 is below 200, so
        /// 16 is returned and the decode is about 250 by 187. An image already within the request
        /// keeps 1.
        /// </summary>
        private int CalculateInSampleSize(BitmapFactory.Options options, int requiredWidth, int requiredHeight)
        {
            var outputImageHeight = options.OutHeight;
            var outputImageWidth = options.OutWidth;

            var sampleSize = 1;

            if (outputImageHeight > requiredHeight || outputImageWidth > requiredWidth)
            {
                var scaledHalfImageHeight = outputImageHeight / 2;
                var scaledHalfImageWidth = outputImageWidth / 2;

                while (scaledHalfImageHeight / sampleSize >= requiredHeight && scaledHalfImageWidth / sampleSize >= requiredWidth)
                {
                    sampleSize *= 2;
                }
            }

            return sampleSize;
        }

        private async Task<Bitmap> DecodeSampledBitmapFromImagePath(string imagePath, int requiredWidth, int requiredHeight)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeFileAsync(imagePath, options);

            options.InSampleSize = CalculateInSampleSize(options, requiredWidth, requiredHeight);
            options.InJustDecodeBounds = false;

            return await BitmapFactory.DecodeFileAsync(imagePath, options);
        }
    }
}
