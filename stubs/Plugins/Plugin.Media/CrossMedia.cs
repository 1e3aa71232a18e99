// Stand-in for Plugin.Media: its shared instance; the photo is a file whose path the device's user
// gives.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugins;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new FileMedia();

        private class FileMedia : IMedia
        {
            /// <summary>
            /// In this stub, options is ignored, unlike Plugin.Media, which uses it to choose the
            /// saved photo's folder, name, size and quality.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var path = Device.AskForFile("Photo from the camera");
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }

            public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null, MultiPickerOptions multiOptions = null)
            {
                var photos = new List<MediaFile>();
                string path;
                while (photos.Count < (multiOptions?.MaximumImagesCount ?? 1) && (path = Device.AskForFile($"Photo {photos.Count + 1} from the gallery (empty: done)")) != null)
                    photos.Add(new MediaFile(path));
                return Task.FromResult(photos.Any() ? photos : null);
            }
        }
    }
}
