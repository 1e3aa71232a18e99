using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using Acr.UserDialogs;

namespace NormeTix.Services
{
    /// <summary>
    /// An in-memory item for CompressFiles: Name labels it and Bytes holds its content.
    /// </summary>
    public class ZipFileEntry
    {
        public byte[] Bytes { get; set; }

        public string Name { get; set; }
    }

    public class GetImageResult
    {
        /// <summary>
        /// partially due to Android and iOS's conflicting ideas of what should be disposed, we'll close ourselves and expect callers to close.
        /// this is note optimal but some notes for the future: https://stackoverflow.com/questions/1344725/who-should-call-close-in-a-using-statement/7258336#7258336
        /// https://stackoverflow.com/a/1345101/1844209
        /// ideally iOS should perform .close() and the dispose will happen in the Android "owner" of the objects/streams.
        /// This would be simple since IDisposable is shared between platforms.
        /// </summary>
        public List<Stream> ImageStreams { get; set; }

        /// <summary>
        /// Set alongside ImageStreams. Cancelled and TakenFromCamera describe how the pick ended.
        /// </summary>
        public List<string> ImageFileExtensions { get; set; }

        public bool Cancelled { get; set; }

        public bool TakenFromCamera { get; set; }
    }

    /// <summary>
    /// Adds a value of type T. Its setter is internal, so only this assembly can fill it.
    /// </summary>
    public class GetImageResult<T> : GetImageResult
    {
        public T PostSourceFunctionResult { get; internal set; }
    }
}
