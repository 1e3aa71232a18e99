// Stand-in for Plugin.FilePicker: its shared instance.
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();

        /// <summary>
        /// This picker has no members in this stub, unlike Plugin.FilePicker, which opens the
        /// platform's file chooser.
        /// </summary>
        private class FilePickerImplementation : IFilePicker
        {
        }
    }
}
