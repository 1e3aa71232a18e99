/*
 * Saves image data under a file name, from a byte array or a stream.
 */
using System.IO;

namespace NormeTix.Services
{
    public interface IMediaService
    {
        void SaveImageFromByte(byte[] imageByte, string filename);
        void SaveImageFromStream(Stream stream, string fileName);
    }
}
