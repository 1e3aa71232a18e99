// Stand-in for Plugin.FilePicker: the file picker (the app calls none of its members; it picks
// files through Xamarin.Essentials).
namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
    }
}
