/*
 * Saves images into the public Pictures directory, overwriting any file of the same name. It then
 * asks the media scanner, through a broadcast from the current activity, to index the new file so
 * that galleries list it. Both save methods share the path building and the scan step.
 */
using System.IO;
using Android.Content;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public class MediaService : IMediaService
    {
        Context CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        public void SaveImageFromByte(byte[] imageByte, string fileName)
        {
            var path = GetPath(fileName);
            File.WriteAllBytes(path, imageByte);

            ScanFile(path);
        }

        public void SaveImageFromStream(Stream stream, string fileName)
        {
            var path = GetPath(fileName);

            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                stream.CopyTo(fileStream);
                // Closing before the scan lets the scanner read the complete file.
                fileStream.Close();

                ScanFile(path);
            }
        }

        string GetPath(string fileName)
        {
            return Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).ToString(), fileName);
        }

        void ScanFile(string path)
        {
            var scanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            scanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
            CurrentContext.SendBroadcast(scanIntent);
        }
    }
}
