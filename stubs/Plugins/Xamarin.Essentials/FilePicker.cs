// Stand-in for Xamarin.Essentials: picks a file whose path the device's user gives.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null) => FileSystem.AskForFile(options?.PickerTitle ?? "Pick a file");
    }
}
