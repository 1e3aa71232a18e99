/*
 * Resizes images from a path or a stream, and saves images with or without thumbnails.
 */
using System.IO;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IImageService
    {
        /// <summary>
        /// Path input is async and stream input is synchronous; both take float width and height
        /// and return the resized bytes.
        /// </summary>
        Task<byte[]> ResizeImage(string imagePath, float width, float height);
        byte[] ResizeImage(Stream imageStream, float width, float height);
        Task SaveImage(string imagePath, byte[] imageBytes);
        Task SaveImageAndThumbnail(string imagePath, string thumbnailPath, Stream imageStream);
        Task SaveImageAndThumbnail(string imagePath, string thumbnailPath, byte[] imageBytes);
    }
}
