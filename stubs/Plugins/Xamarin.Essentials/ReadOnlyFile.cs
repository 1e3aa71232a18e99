// Stand-in for Xamarin.Essentials: a file handed to another app.
namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
