/*
 * Shows one thumbnail image. `Prepare` takes a file name and a flag that picks the temporary or
 * regular thumbnails folder, resolves the full path through the file service, and exposes it as
 * `FilePath` for the view to bind. A missing argument, a missing file or a zero-byte file is
 * logged and reported to the user. `CloseCommand` closes the view.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// `LoadFromTemp` selects the temporary thumbnails location instead of the regular one.
    /// </summary>
    public class PhotoSingleViewModelArguments
    {
        public string FileName { get; set; }
        public bool LoadFromTemp { get; set; }
    }

    public class PhotoSingleViewModel : MvxViewModel<PhotoSingleViewModelArguments>
    {
        public ICommand CloseCommand => new MvxCommand(CloseCommandAction);
        /// <summary>
        /// This closes the view through the navigation service. The returned task is not awaited.
        /// </summary>
        void CloseCommandAction()
        {
            _navigationService.Close(this);
        }

        private readonly ILogService _logService;
        private readonly IFileService _pathService;
        private readonly IUserDialogs _userDialogService;
        private readonly IMvxNavigationService _navigationService;

        public PhotoSingleViewModel(ILogService logService, IMvxNavigationService navigationService, IFileService pathService, IUserDialogs userDialogService)
        {
            _logService = logService;
            _pathService = pathService;
            _userDialogService = userDialogService;
            _navigationService = navigationService;
        }
        /// <summary>
        /// On a null argument or file name, this returns before `FilePath` is set, so `FilePath`
        /// stays null.
        /// </summary>
        public override void Prepare(PhotoSingleViewModelArguments parameter)
        {
            //Validate filename
            if (parameter == null || parameter.FileName == null)
            {
                _logService.AddLog(LogLevel.Critical, GetType().Name, "Parameter or file name null.");
                _userDialogService.Alert("We weren't able to show your image.  Please try again!", "Unable to load image");
                return;
            }

            FilePath = _pathService.GetImagePath(parameter.LoadFromTemp ? ImageType.ThumbnailsTemp : ImageType.Thumbnails, parameter.FileName);

            var fileExists = System.IO.File.Exists(FilePath);
            //Confirm file exists and is not corrupt
            if (!fileExists || new System.IO.FileInfo(FilePath).Length == 0)
            {
                if (!fileExists)
                {
                    _logService.AddLog(LogLevel.Critical, GetType().Name, $"{FilePath} doesn't exist.");
                }
                else
                {
                    _logService.AddLog(LogLevel.Critical, GetType().Name, $"{FilePath} is zero bytes.");
                }
                _userDialogService.Alert("That image can't be opened and may be broken. Please confirm that it's a valid image via the website or another device and try again.", "Unable to open image");
            }

        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set { SetProperty(ref _filePath, value); }
        }
    }
}
