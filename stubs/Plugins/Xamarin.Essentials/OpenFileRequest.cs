// Stand-in for Xamarin.Essentials: a file to open in another app.
namespace Xamarin.Essentials
{
    public class OpenFileRequest
    {
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }
}
