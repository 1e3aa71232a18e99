// Stand-in for Xamarin.Essentials: what a file picker shows.
namespace Xamarin.Essentials
{
    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }
}
