/*
 * Provides the Android paths for app data and creates and unpacks zip archives with the Java zip
 * classes. The public Extract and Compress methods call private helpers that return false on any
 * exception, and turn that false into an IOException. The Compress overloads first delete the old
 * archive if asked and create its parent folder. They then hand a callback to one shared writer,
 * which opens the output file, lets the callback add each entry, and finishes the archive.
 * Extraction walks the archive's entries, resolving each name through GetEntryPath, which rejects
 * names that would land outside the destination folder.
 */
using Android.App;
using Android.OS;
using NormeTix.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Java.Util;
using Java.IO;
using Java.Util.Zip;
using Path = System.IO.Path;
using File = System.IO.File;
using InvalidDataException = System.IO.InvalidDataException;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace NormeTix.Droid.Services
{
    public class FileService : FileServiceCore
    {
        public override string BaseFolder => Xamarin.Essentials.FileSystem.AppDataDirectory;
        /// <summary>
        /// Combining with an empty segment gives BaseFolder itself, so images sit directly in the
        /// app data directory.
        /// </summary>
        public override string ImagesFolder => Path.Combine(BaseFolder, "");
        public override string AutoPilotPendingPhotosFolder => Path.Combine(BaseFolder, "auto-pilot", "pending");
        /// <summary>
        /// Like ImagesFolder, this resolves to BaseFolder, so the database file lives in the app
        /// data directory root.
        /// </summary>
        public override string DatabaseFolder => Path.Combine(BaseFolder, "");
        /// <summary>
        /// Unlike the other folders, this is not under BaseFolder; it is the app-specific external
        /// Downloads directory, looked up on each read.
        /// </summary>
        public override string TempFolder => Android.App.Application.Context.ApplicationContext.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        public override string DocumentsFolder => Path.Combine(BaseFolder, "Documents");
        public override string LayersFolder => Path.Combine(BaseFolder, "Layers");
	    public override string DatabasePath => Path.Combine(DatabaseFolder, "NormeTix.db3"); // for android
	    /// <summary>
	    /// Checked against the disk on every read, not cached.
	    /// </summary>
	    public override bool DatabaseExists => File.Exists(DatabasePath);

        public FileService(IFileSystem fileSystem, IUserDialogs userDialogService) : base(fileSystem, userDialogService)
        {
        }

        public override void Extract(string zipFile, string destinationFolder = null)
        {
            // Only null is replaced; an empty string is passed on, and GetEntryPath then resolves
            // it to the current directory.
            if (destinationFolder == null)
                destinationFolder = BaseFolder;
            // Every extraction exception, including a rejected entry path, arrives here as false,
            // so the caller sees only this IOException with the archive path.
            if (!ExtractFilesFromZip(zipFile, destinationFolder))
                throw new System.IO.IOException("Could not extract archive: " + zipFile);
        }

        public override void Compress(string destinationZipFilePath, string filePath, bool deleteExisting = true)
        {
            var fileExist = File.Exists(destinationZipFilePath);

            // Delete existing file if requested.
            if (deleteExisting && fileExist)
            {
                File.Delete(destinationZipFilePath);
            }

            // The parent folder has to exist before the FileStream in the shared writer can create
            // the archive.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationZipFilePath));
            // With deleteExisting false the old archive is not deleted, but the writer still opens
            // it with FileMode.Create, so its contents are replaced, not appended to.
            if (!AddFilesToZip(new[] { filePath }, destinationZipFilePath, deleteExisting))
                throw new System.IO.IOException("Could not write archive: " + destinationZipFilePath);
        }

        public override void CompressFiles(string destinationZipFilePath, string[] filePaths, bool deleteExisting = true)
        {
            // Same preparation as in Compress: optional delete, then create the parent folder.
            this.CreateDirectoryOrDeleteFile(destinationZipFilePath, deleteExisting);

            if (!AddFilesToZip(filePaths, destinationZipFilePath, deleteExisting))
                throw new System.IO.IOException("Could not write archive: " + destinationZipFilePath);
        }

        public override void CompressFiles(string destinationZipFilePath, List<ZipFileEntry> entries, bool deleteExisting = true)
        {
            this.CreateDirectoryOrDeleteFile(destinationZipFilePath, deleteExisting);

            if (!AddFilesToZip(entries, destinationZipFilePath, deleteExisting))
                throw new System.IO.IOException("Could not write archive: " + destinationZipFilePath);
        }

        /// <summary>
        /// Shared by both CompressFiles overloads.
        /// </summary>
        private void CreateDirectoryOrDeleteFile(string destinationZipFilePath, bool deleteExisting = true)
        {
            var fileExist = File.Exists(destinationZipFilePath);

            // Delete existing file if requested.
            if (deleteExisting && fileExist)
            {
                File.Delete(destinationZipFilePath);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(destinationZipFilePath));
        }

        private static bool AddFilesToZip(string[] files, string zipFile, bool createNew)
        {
            return AddFilesToZip(zipOutputStream =>
            {
                foreach (var file in files)
                {
                    // Index just after the last '/'; for "/data/files/a.jpg" the entry name
                    // becomes "a.jpg", and a path with no '/' gives -1 + 1 = 0, so the whole
                    // string is used.
                    var fileInfo = file.LastIndexOf("/") + 1;

                    // Only the file name is kept, so two files with the same name in different
                    // folders give duplicate entry names, which the Java zip stream rejects; the
                    // whole call then returns false.
                    ZipEntry entry = new ZipEntry(file.Substring(fileInfo, file.Length - fileInfo));
                    zipOutputStream.PutNextEntry(entry);

                    // Each file is read fully into memory before it is written to the entry.
                    var contents = File.ReadAllBytes(file);
                    zipOutputStream.Write(contents);
                    zipOutputStream.CloseEntry();
                }
            }, zipFile, createNew);
        }

        private static bool AddFilesToZip(List<ZipFileEntry> entries, string zipFile, bool createNew)
        {
            return AddFilesToZip(zipOutputStream =>
            {
                foreach (var zipFileInfo in entries)
                {
                    // The name is used as given, so it can contain folder parts that become
                    // subfolders when extracted.
                    ZipEntry entry = new ZipEntry(zipFileInfo.Name);
                    zipOutputStream.PutNextEntry(entry);

                    zipOutputStream.Write(zipFileInfo.Bytes);
                    zipOutputStream.CloseEntry();
                }
            }, zipFile, createNew);
        }

        /// <summary>
        /// createNew picks File.Create over a truncating FileStream. Any exception while writing is reported
        /// only as a false result.
        /// </summary>
        private static bool AddFilesToZip(Action<ZipOutputStream> addFilesToStream, string zipFile, bool createNew)
        {
            try
            {
                FileStream fileStreamOut;

                if (createNew)
                {
                    fileStreamOut = File.Create(zipFile);
                }
                else
                {
                    fileStreamOut = new FileStream(zipFile, FileMode.Create, FileAccess.Write);
                }

                // Every entry the callback adds goes through this one stream, which writes into
                // fileStreamOut.
                var zipOutputStream = new ZipOutputStream(fileStreamOut);
                addFilesToStream(zipOutputStream);

                // Finish writes the archive's central directory; without it readers cannot list
                // the entries.
                zipOutputStream.Finish();
                zipOutputStream.Close();
                fileStreamOut.Close();

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        private static string GetEntryPath(string destinationFolder, string entryName)
        {
            // A null or empty folder means the current directory; the path is made absolute so the
            // prefix check below compares like with like.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(destinationFolder) ? "." : destinationFolder);
            // The trailing separator stops a sibling folder from passing the prefix test: without
            // it, base "/data/out" would accept "/data/out2/x".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;

            var entryPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            // Example: entry "../x.txt" with base "/data/out/" resolves to "/data/x.txt", which
            // does not start with the base and is rejected.
            if (!entryPath.StartsWith(basePath, StringComparison.Ordinal))
                throw new InvalidDataException("Zip entry is outside of the destination folder: " + entryName);

            return entryPath;
        }

        private static bool ExtractFilesFromZip(string zipFilePath, string destinationFolder)
        {
            try
            {
                var zipFile = new ZipFile(zipFilePath);

                // Converts the Java enumeration to a list and keeps only ZipEntry items so they
                // can be looped over in C#.
                var entries = Collections.List(zipFile.Entries()).OfType<ZipEntry>();
                foreach (ZipEntry entry in entries) {
                    if (entry.IsDirectory) {
                        // Directory entries only create folders; nothing is written for them.
                        Directory.CreateDirectory(GetEntryPath(destinationFolder, entry.Name));
                    }
                    else
                    {
                        var inputStream = zipFile.GetInputStream(entry);
                        // FileMode.Create overwrites existing files. The parent folder is
                        // created first if it does not exist yet.
                        var entryPath = GetEntryPath(destinationFolder, entry.Name);
                        // Entries are not guaranteed to follow their folder entries, so each file
                        // makes its own parent folder.
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        var fileStreamOut = new FileStream(entryPath, FileMode.Create, FileAccess.ReadWrite);
                        inputStream.CopyTo(fileStreamOut);
                        fileStreamOut.Close();
                        inputStream.Close();
                    }
                }

                zipFile.Close();

                return true;
            }
            catch (Exception)
            {
                // Files already written before the failure stay on disk.
                return false;
            }
        }
    }
}
