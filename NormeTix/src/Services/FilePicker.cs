/*
 * Holds one file picker for the app, taken lazily from CrossFilePicker.Current on first read
 * unless a value was assigned first.
 */
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace NormeTix.Services
{
    public static class FilePicker
    {
        private static IFilePicker _filePicker;

        public static IFilePicker Instance
        {
            get => _filePicker ?? (_filePicker = CrossFilePicker.Current);
            set => _filePicker = value;
        }
    }
}
