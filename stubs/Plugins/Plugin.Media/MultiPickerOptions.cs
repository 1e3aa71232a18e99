// Stand-in for Plugin.Media: how many photos may be picked at once.
namespace Plugin.Media.Abstractions
{
    public class MultiPickerOptions
    {
        public int MaximumImagesCount { get; set; } = 1;
    }
}
