// Stand-in for Plugin.Media: the camera and the photo gallery.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null, MultiPickerOptions multiOptions = null);
    }
}
