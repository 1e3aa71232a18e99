// Stand-in for Xamarin.Essentials: the camera and the photo gallery; the photo is a file whose path
// the device's user gives.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => FileSystem.AskForFile("Photo from the camera");

        public static Task<FileResult> PickPhotoAsync() => FileSystem.AskForFile("Photo from the gallery");
    }
}
