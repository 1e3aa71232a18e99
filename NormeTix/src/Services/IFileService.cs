/*
 * Sets out the app's on-disk layout: folders for the database, images, pending auto-pilot photos,
 * temp files, documents and layers, plus zip extract and compress helpers. Images are addressed by
 * ImageType and file name, documents by DocumentFolder and file name, each with path, move and
 * delete operations. Size, free-space and confirmation helpers guard storage use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IFileService
    {
        string BaseFolder { get; }
        string ImagesFolder { get; }
        string AutoPilotPendingPhotosFolder { get; }
        string DatabaseFolder { get; }
        string TempFolder { get; }
        string DocumentsFolder { get; }
        string LayersFolder { get; }
        string DatabasePath { get; }
        bool DatabaseExists { get; }

        void Extract(string zipFile, string destinationFolder);
        /// <summary>
        /// deleteExisting defaults to true in all three compress overloads.
        /// </summary>
        void Compress(string destinationZipFilePath, string filePath, bool deleteExisting = true);
        void CompressFiles(string destinationZipFilePath, string[] filePaths, bool deleteExisting = true);
        /// <summary>
        /// This overload takes ZipFileEntry items instead of plain file paths.
        /// </summary>
        void CompressFiles(string destinationZipFilePath, List<ZipFileEntry> entries, bool deleteExisting = true);
        Task<bool> DeleteAllFolders();
        Task<bool> CopyDatabaseAsync(string filename);
        bool DeleteDatabase();
        long GetDatabaseSize();
        string GetDatabaseSizeString();
        string GetImagesPath(ImageType imageType);
        string GetImagePath(ImageType imageType, string fileName);
        byte[] GetImageBytes(ImageType imageType, string fileName);
        string GetImageBase64(ImageType imageType, string fileName);
        bool MoveImage(ImageType imageType, string sourceFileName, string destinationFileName);
        bool DeleteImage(ImageType imageType, string fileName);
        string GetDocumentsPath(DocumentFolder folder);
        string GetDocumentPath(DocumentFolder folder, string fileName);
        bool MoveDocument(DocumentFolder folder, string sourceFileName, string destinationFileName);
        bool DeleteDocument(DocumentFolder folder, string fileName);
        Task<string> GetImagesSizeString();
        Task<string> GetDocumentsSizeString();
        Task<bool> OpenFile(string name, string filePath);
        string GetAvailableSpaceString(List<string> drives = null);
        long GetAvailableSpace(List<string> drives = null);
        /// <summary>
        /// requiredMb is in megabytes; the Func maps one string to the confirmation message text.
        /// </summary>
        Task<bool> ConfirmSufficientAvailableSpace(int requiredMb, System.Func<string, string> getConfirmationMessage);
    }
}
