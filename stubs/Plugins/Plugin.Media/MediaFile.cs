// Stand-in for Plugin.Media: a photo taken or picked, here a file on this machine.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
    }
}
