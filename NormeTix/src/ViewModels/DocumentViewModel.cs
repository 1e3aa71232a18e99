/*
 * Wraps a stored document for display: it picks a display name, checks whether the local file and
 * thumbnail are on disk, and records which actions are offered. The creator passes each action in
 * as a callback. Each command awaits its callback with this view model, and the matching Can flag
 * only says whether that callback was given. FileExists drives CanCopy, so any later change to
 * whether the file is present also updates the copy flag. The constructor assigns Document first
 * because FileName and ThumbnailPath are read from it.
 */
using NormeTix.Models;
using System;
using System.Windows.Input;
using NormeTix.Services;
using System.IO;
using MvvmCross.Commands;
using System.Linq;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System.IO.Abstractions;

namespace NormeTix.ViewModels
{
    public class DocumentViewModel : MvxViewModel
    {
        /// <summary>
        /// Action callbacks supplied by the creator; a null one turns the matching command into a
        /// no-op.
        /// </summary>
        private readonly Func<DocumentViewModel, Task> _deleteFunction;
        private readonly Func<DocumentViewModel, Task> _changeSharingFunction;
        private readonly Func<DocumentViewModel, Task> _copyFunction;
        private readonly Func<DocumentViewModel, Task> _openFunction;
        private readonly IFileService _fileService;
        private string _name;
        private bool _thumbnailExists;
        private bool _fileExists;
        private string _fileDownloadPercentage;
        /// <summary>
        /// Not set anywhere in this class, so it stays false until a holder of the view model sets
        /// it.
        /// </summary>
        private bool _canEdit;
        private bool _canDelete;
        private bool _canChangeSharing;
        private bool _canCopy;

        public DocumentViewModel(
            IFileService fileService, 
            IFileSystem fileSystem, 
            Document document, 
            Func<DocumentViewModel, Task> deleteFunction,
            Func<DocumentViewModel, Task> changeSharingFunction,
            Func<DocumentViewModel, Task> copyFunction,
            Func<DocumentViewModel, Task> openFunction)
        {
            _fileService = fileService;
            Document = document;
            // Falls back to the URL when the name is null, empty or whitespace; a name of "  "
            // with URL "x" shows "x".
            Name = string.IsNullOrWhiteSpace(document.Name) ? document.URL : document.Name;
            // A file waiting to upload, or that failed to, sits in the Upload folder; any other
            // sits in the Document folder. FileName must be usable here because Document is
            // assigned on the line above.
            string filePath = new[] { (int?)DatabaseValue.DocumentFileStatus.PendingUpload, (int)DatabaseValue.DocumentFileStatus.ErrorUploading }.Contains(document.LocalFileStatus) ? fileService.GetDocumentPath(DocumentFolder.Upload, FileName) : fileService.GetDocumentPath(DocumentFolder.Document, FileName);
            // The setter also recomputes CanCopy, but _copyFunction is still unassigned here, so
            // CanCopy is set again below once the callback is known.
            FileExists = fileSystem.File.Exists(filePath);

            // The setter also raises a change for ThumbnailPath, so bound images re-read the path.
            ThumbnailExists = fileSystem.File.Exists(ThumbnailPath);
                        
            _deleteFunction = deleteFunction;
            CanDelete = deleteFunction != null;

            CanChangeSharing = changeSharingFunction != null;
            _changeSharingFunction = changeSharingFunction;

            CanCopy = FileExists && copyFunction != null;
            _copyFunction = copyFunction;

            _openFunction = openFunction;
        }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand DeleteCommand => new MvxAsyncCommand(async () =>
        {
            if (_deleteFunction != null)
            {
                await _deleteFunction(this);
            }
        });

        public ICommand ChangeSharingCommand => new MvxAsyncCommand(async () =>
        {
            if (_changeSharingFunction != null)
            {
                await _changeSharingFunction(this);
            }
        });

        public ICommand CopyCommand => new MvxAsyncCommand(async () =>
        {
            if (_copyFunction != null)
            {
                await _copyFunction(this);
            }
        });

        public ICommand OpenCommand => new MvxAsyncCommand(async () =>
        {
            if (_openFunction != null)
            {
                await _openFunction(this);
            }
        });

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Document id plus its extension, e.g. id 42 with ".pdf" gives "42.pdf"; a null Document
        /// yields an empty string.
        /// </summary>
        public string FileName => $"{Document?._id}{Document?.FileExtension}";

        /// <summary>
        /// Thumbnails are JPEGs named by document id, so id 42 maps to "42.jpg" in the Thumbnail
        /// folder.
        /// </summary>
        public string ThumbnailPath => _fileService.GetDocumentPath(DocumentFolder.Thumbnail, $"{Document._id}.jpg");

        public bool ThumbnailExists
        {
            get => _thumbnailExists;
            set
            {
                SetProperty(ref _thumbnailExists, value);
                // ThumbnailPath depends only on Document, but announcing it here makes views
                // reload the image once the thumbnail file appears.
                RaisePropertyChanged(() => ThumbnailPath);
            }
        }

        public bool FileExists
        {
            get => _fileExists;
            set
            {
                SetProperty(ref _fileExists, value);
                // Keeps CanCopy true only while the file is on disk and a copy callback was given.
                CanCopy = FileExists && _copyFunction != null;
            }
        }

        public string FileDownloadPercentage
        {
            get => _fileDownloadPercentage;
            set => SetProperty(ref _fileDownloadPercentage, value);
        }

        public bool CanEdit
        {
            get => _canEdit;
            set => SetProperty(ref _canEdit, value);
        }

        public bool CanDelete
        {
            get => _canDelete; 
            set => SetProperty(ref _canDelete, value);
        }

        public bool CanChangeSharing
        {
            get => _canChangeSharing;
            set => SetProperty(ref _canChangeSharing, value);
        }

        public bool CanCopy
        {
            get => _canCopy;
            set => SetProperty(ref _canCopy, value);
        }

        public Document Document { get; set; }

        /// <summary>
        /// Returns the raw document name, not the URL fallback used by Name.
        /// </summary>
        public override string ToString() => Document.Name;
    }
}
