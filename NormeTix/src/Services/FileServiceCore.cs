/*
 * Manages the app's on-device storage. An abstract base leaves compression and the platform folder
 * and database paths to subclasses, and builds on them to delete folders, copy or delete the
 * database, resolve image and document paths, measure folder and drive sizes, ask the user when
 * free space is short, and open files with the system launcher. Folder deletion and database copy
 * and delete go through the injected IFileSystem, while the image, document and size helpers
 * mostly call System.IO directly. Many methods catch exceptions and report failure as false, -1 or
 * a fallback value instead of throwing.
 */
using Acr.UserDialogs;
using NormeTix.Extensions;
using NormeTix.Extras;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.Services
{
    public abstract class FileServiceCore : IFileService
    {
        /// <summary>
        /// Protected so subclasses can do their own file work through the same injected file
        /// system.
        /// </summary>
        protected readonly IFileSystem _fileSystem;
        private readonly IUserDialogs _userDialogService;

        #region Compression

        public abstract void Compress(string destinationZipFilePath, string filePath, bool deleteExisting = true);

        public abstract void CompressFiles(string destinationZipFilePath, string[] filePaths, bool deleteExisting = true);

        public abstract void CompressFiles(string destinationZipFilePath, List<ZipFileEntry> entries, bool deleteExisting = true);

        public abstract void Extract(string zipFile, string destinationFolder);

        #endregion

        #region File Paths & Exist info

        public abstract string BaseFolder { get; }

        public abstract string ImagesFolder { get; }

        public abstract string DatabaseFolder { get; }

        public abstract string TempFolder { get; }

        public abstract string DocumentsFolder { get; }

        public abstract string LayersFolder { get; }

        public abstract string AutoPilotPendingPhotosFolder { get; }

        public abstract string DatabasePath { get; }

        public abstract bool DatabaseExists { get; }

        #endregion

        public FileServiceCore(IFileSystem fileSystem, IUserDialogs userDialogService)
        {
            _fileSystem = fileSystem;
            _userDialogService = userDialogService;
        }

        #region Directory/File Manipulation

        /// <summary>
        /// Runs on a worker thread; the non-short-circuiting &amp;= means every folder is still
        /// attempted after an earlier one fails, and the result is true only if all five succeeded.
        /// BaseFolder and AutoPilotPendingPhotosFolder are not deleted here.
        /// </summary>
        public async Task<bool> DeleteAllFolders()
        {
            bool success = true;
            await Task.Run(() =>
            {
                success &= DeleteFolder(ImagesFolder);
                success &= DeleteFolder(DatabaseFolder);
                success &= DeleteFolder(TempFolder);
                success &= DeleteFolder(DocumentsFolder);
                success &= DeleteFolder(LayersFolder);
            });
            return success;
        }

        /// <summary>
        /// A folder that does not exist counts as success; an existing one is deleted with its
        /// contents, and any exception gives false.
        /// </summary>
        private bool DeleteFolder(string folder)
        {
            try
            {
                if (_fileSystem.Directory.Exists(folder))
                    _fileSystem.Directory.Delete(folder, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false without copying when there is no database. The filename must differ from
        /// the database's own, because the target is deleted before the copy reads the source.
        /// </summary>
        public async Task<bool> CopyDatabaseAsync(string filename)
        {
            bool success = true;

            await Task.Run(() =>
            {
                if (!DatabaseExists)
                {
                    success = false;
                    return;
                }
                try
                {
                    string path = _fileSystem.Path.Combine(DatabaseFolder, filename);
                    if (_fileSystem.File.Exists(path))
                    {
                        _fileSystem.File.Delete(path);
                    }
                    _fileSystem.File.Copy(DatabasePath, path, true);
                }
                catch (Exception)
                {
                    success = false;
                }
            });

            return success;
        }

        /// <summary>
        /// Deletes the database file and its "-wal" companion, then every file directly in
        /// BaseFolder, without recursing into subfolders. Always returns true; exceptions are not
        /// caught and reach the caller.
        /// </summary>
        public bool DeleteDatabase()
        {
            if (DatabaseExists)
            {
                string databaseJournalPath = DatabasePath + "-wal";
                _fileSystem.File.Delete(DatabasePath);
                _fileSystem.File.Delete(databaseJournalPath);
            }

            var files = _fileSystem.Directory.GetFiles(BaseFolder);

            foreach (var file in files)
            {
                if (!_fileSystem.File.GetAttributes(file).HasFlag(FileAttributes.Directory))
                {
                    _fileSystem.File.Delete(file);
                }
            }
            return true;
        }

        public long GetDatabaseSize()
        {
            // Uses System.IO directly, so it throws if the database file does not exist.
            var fileInfo = new FileInfo(DatabasePath);
            return fileInfo.Length;
        }

        public string GetDatabaseSizeString()
        {
            return FileUtility.GetFileSizeString(GetDatabaseSize());
        }        
        
        #endregion

        #region Images



        /// <summary>
        /// Maps each image type to a subfolder of ImagesFolder or TempFolder, with unmatched types
        /// falling back to ImagesFolder itself. The folder is created if missing, so every path
        /// lookup may touch the disk.
        /// </summary>
        public string GetImagesPath(ImageType imageType)
        {
            string path = imageType switch
            {
                ImageType.FullSize => Path.Combine(ImagesFolder, "Photos"),
                ImageType.Thumbnails => Path.Combine(ImagesFolder, "Thumbs"),
                ImageType.Markers => Path.Combine(ImagesFolder, "Markers"),
                ImageType.FullSizeTemp => Path.Combine(TempFolder, "Photos"),
                ImageType.ThumbnailsTemp => Path.Combine(TempFolder, "Thumbs"),
                _ => ImagesFolder,
            };
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public string GetImagePath(ImageType imageType, string fileName)
        {
            // For example, Thumbnails with "a.jpg" gives ImagesFolder/Thumbs/a.jpg.
            return Path.Combine(GetImagesPath(imageType), fileName);
        }

        public byte[] GetImageBytes(ImageType imageType, string fileName)
        {
            string filePath = GetImagePath(imageType, fileName);

            // A missing file gives null; read errors are not caught.
            if (!File.Exists(filePath))
                return null;

            return File.ReadAllBytes(filePath);
        }

        public string GetImageBase64(ImageType imageType, string fileName)
        {
            byte[] bytes = GetImageBytes(imageType, fileName);
            if (bytes != null)
            {
                return Convert.ToBase64String(bytes);
            }
            return null;
        }

        /// <summary>
        /// Moves or renames within one image type's folder. A missing source or an existing
        /// destination makes File.Move throw, which turns into false.
        /// </summary>
        public bool MoveImage(ImageType imageType, string sourceFileName, string destinationFileName)
        {
            try
            {
                File.Move(GetImagePath(imageType, sourceFileName), GetImagePath(imageType, destinationFileName));
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool DeleteImage(ImageType imageType, string fileName)
        {
            try
            {
                // File.Delete does not throw for a missing file, and the folder was just created
                // by the path lookup, so a missing image still returns true.
                File.Delete(GetImagePath(imageType, fileName));
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region Documents

        /// <summary>
        /// Like the image paths, the folder is created on demand; unmatched values use
        /// DocumentsFolder.
        /// </summary>
        public string GetDocumentsPath(DocumentFolder folder)
        {
            var path = folder switch
            {
                DocumentFolder.Document => DocumentsFolder,
                DocumentFolder.Upload => Path.Combine(DocumentsFolder, "Upload"),
                DocumentFolder.Thumbnail => Path.Combine(DocumentsFolder, "Thumbs"),
                _ => DocumentsFolder,
            };

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public string GetDocumentPath(DocumentFolder folder, string fileName)
        {
            // Thumbnails are always stored as jpg whatever the document's type, so "report.pdf"
            // resolves to Thumbs/report.jpg.
            if (folder == DocumentFolder.Thumbnail)
            {
                fileName = _fileSystem.Path.ChangeExtension(fileName, "jpg");
            }
            return Path.Combine(GetDocumentsPath(folder), fileName);
        }

        public bool MoveDocument(DocumentFolder folder, string sourceFileName, string destinationFileName)
        {
            try
            {
                // For the Thumbnail folder both names are rewritten to .jpg before the move.
                File.Move(GetDocumentPath(folder, sourceFileName), GetDocumentPath(folder, destinationFileName));
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool DeleteDocument(DocumentFolder folder, string fileName)
        {
            try
            {
                string filePath = GetDocumentPath(folder, fileName);
                if (File.Exists(filePath))
                    File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region Files
        public async Task<string> GetImagesSizeString()
        {
            long imageFolderSize = await GetFolderSize(ImagesFolder);
            return FileUtility.GetFileSizeString(imageFolderSize);
        }

        public async Task<string> GetDocumentsSizeString()
        {
            long docFolderSize = await GetFolderSize(DocumentsFolder);
            return FileUtility.GetFileSizeString(docFolderSize);
        }

        /// <summary>
        /// Sums the lengths of all files in the folder and every subfolder on a worker thread.
        /// Because the task is awaited inside the try, a missing folder or an access error in the
        /// enumeration is caught and yields -1.
        /// </summary>
        private async Task<long> GetFolderSize(string folder)
        {
            try
            {
                var d = new DirectoryInfo(folder);
                return await Task.Run(() =>
                {
                    return d.EnumerateFiles("*", SearchOption.AllDirectories)
                                    .Sum(file => file.Length);
                });
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// With a null or empty list every drive is summed; otherwise only drives whose Name
        /// exactly matches an entry count, and none matching gives 0. Any exception returns
        /// int.MaxValue, so callers treat an unreadable drive as having about 2 GB free.
        /// </summary>
        public long GetAvailableSpace(List<string> drives = null)
        {
            try
            {
                var driveInfos = drives.IsNullOrEmpty() == false ?
                    DriveInfo.GetDrives().Where(drive => drives.Contains(drive.Name)) :
                    DriveInfo.GetDrives();
                return driveInfos.Sum(d => d.AvailableFreeSpace);
            }
            catch (Exception)
            {
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Builds entries of the form "Name: size" joined by ", ", using "?" for a drive with no
        /// DriveFormat; on failure the exception message itself is returned.
        /// </summary>
        public string GetAvailableSpaceString(List<string> drives = null)
        {
            try
            {
                var driveInfos = drives.IsNullOrEmpty() == false ?
                    DriveInfo.GetDrives().Where(drive => drives.Contains(drive.Name)) :
                    DriveInfo.GetDrives();
                return string.Join(", ", driveInfos.Select(d => d.Name + ": " + (d.DriveFormat == null ? "?" : FileUtility.GetFileSizeString(d.AvailableFreeSpace))));
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Only the drives named "/" and "/data" are counted. requiredMb is multiplied by a long,
        /// so the byte total cannot overflow int. For example, 100 MB needs 104857600 bytes; with
        /// 512000 bytes free the text is "500.00 kB" and the user's answer is returned. If the
        /// drive lookup fails, the int.MaxValue fallback (about 2047.99 MB) still prompts for 2048
        /// MB or more.
        /// </summary>
        public async Task<bool> ConfirmSufficientAvailableSpace(int requiredMb, Func<string, string> getConfirmationMessage)
        {
            long availableSpaceBytes = GetAvailableSpace(new List<string> { "/", "/data" });
            // check if required amount of MB is available
            long KB = 1024;
            long MB = KB * 1024;
            if (availableSpaceBytes < requiredMb * MB)
            {
                string availableSpaceText;
                if (availableSpaceBytes / (double)MB >= 1)
                    availableSpaceText = $"{availableSpaceBytes / (double)MB:N2} MB";
                else if (availableSpaceBytes / (double)KB >= 1)
                    availableSpaceText = $"{availableSpaceBytes / (double)KB:N2} kB";
                else
                    availableSpaceText = $"{availableSpaceBytes} bytes";

                return await _userDialogService.ConfirmAsync(getConfirmationMessage(availableSpaceText));
            }
            return true;
        }

        /// <summary>
        /// Hands the file to the system launcher, titled with name; any exception, such as no app
        /// to open it, gives false.
        /// </summary>
        public async Task<bool> OpenFile(string name, string filePath)
        {
            try
            {
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    Title = name,
                    File = new ReadOnlyFile(filePath)
                });

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
