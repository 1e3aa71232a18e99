/*
 * Handles a task's photos, its signature, its reference-item dropdowns, its custom bit, date and
 * specialist values, and jobs linked to it. Every method resolves its services from the MvvmCross
 * IoC container when it is called, so nothing here holds onto a service between calls. Images for
 * the task's Action are kept in ActionPhotos, and entries whose _id is 0 count as not yet in the
 * database. CommitPhotos inserts those entries and moves their files from temp folders named by
 * UniqueID to folders named by _id, while CleanupPhotos deletes the same temp files instead. Most
 * edits raise ValueChanged, and several also start SaveAfterDelay(10) without awaiting it.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        
        /// <summary>
        /// Builds the file name from TaskPhoto's _id and extension and opens the single-photo
        /// viewer only if the full-size file is already on disk; returning false lets the caller
        /// fall back to downloading it.
        /// </summary>
        private async Task<bool> OpenSingleImage()
        {
            var fileService = Mvx.IoCProvider.Resolve<IFileService>();
            var fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>();
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var filename = $"{TaskPhoto?._id}{TaskPhoto?.FileExtension}";
            if (fileSystem.File.Exists(fileService.GetImagePath(ImageType.FullSize, filename)))
            {
                await navigationService.Navigate<PhotoSingleViewModel, PhotoSingleViewModelArguments>(new PhotoSingleViewModelArguments() { FileName = filename });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks for a connection before setting any state, so the offline alert leaves
        /// _currentlyDownloadingImage untouched. Progress reports go straight into DownloadProgress
        /// for binding, and the outcome is passed to downloadCompleteAction, whose signature
        /// DownloadComplete matches.
        /// </summary>
        private async Task DownloadImage(Action<IPhotoDownloadComplete> downloadCompleteAction)
        {
            var connectivityService = Mvx.IoCProvider.Resolve<IConnectivityService>();
            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var photoService = Mvx.IoCProvider.Resolve<IPhotoService>();

            if (!await connectivityService.IsInternetAvailable())
            {
                await userDialogService.AlertAsync("The image can not be downloaded as it appears that you have no Internet connection.", "Asset Vision");
                return;
            }

            // Set before the download starts; DownloadComplete clears it again on both success and
            // failure.
            _currentlyDownloadingImage = true;
            var filename = $"{TaskPhoto._id}{TaskPhoto.FileExtension}";
            
            await photoService.DownloadPhoto(TaskPhoto._id, filename,progress => DownloadProgress = progress, downloadCompleteAction);
        }

        /// <summary>
        /// Resets the flag and the progress value whatever the outcome. On failure it shows the
        /// service's message, or a generic one when that is null. On success it calls
        /// OpenSingleImage again, which should now find the file, and does not wait for it.
        /// </summary>
        private void DownloadComplete(IPhotoDownloadComplete complete)
        {
            if (!complete.Success)
            {
                _currentlyDownloadingImage = false;
                DownloadProgress = null;
                var message = complete.Message ?? "We were unable to download your image. Please check your Internet connection and try again.";
                Mvx.IoCProvider.Resolve<IUserDialogs>().Alert(message, "Unable to download");
            }
            else
            {
                _currentlyDownloadingImage = false;
                DownloadProgress = null;
                OpenSingleImage().DoNotAwait();
            }
        }

        /// <summary>
        /// Looks up the photo row whose SourceTableName and SourceTableID match the current Action,
        /// and downloads it only when no full-size file exists locally. If there is no Action, no
        /// row, or the file is already present, it does nothing.
        /// </summary>
        public async Task DownloadSignature()
        {
            if (Action == null)
            {
                return;
            }

            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var crashReportingService = Mvx.IoCProvider.Resolve<ICrashReportingService>();
            var connectivityService = Mvx.IoCProvider.Resolve<IConnectivityService>();
            var photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
            var fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>();
            var fileService = Mvx.IoCProvider.Resolve<IFileService>();

            // The signature is stored as an ordinary Photo row attached to the Action's table and
            // _id, so this lookup finds it without relying on ActionPhotos.
            var photo = await photoService.Repository.FindAsync(p =>
                p.SourceTableName == Action.TableName &&
                p.SourceTableID == Action._id);

            if (photo != null)
            {
                var imageFilename = $"{photo._id}{photo.FileExtension}";
                if (!fileSystem.File.Exists(fileService.GetImagePath(ImageType.FullSize, imageFilename)))
                {
                    // Leaves a breadcrumb for crash reporting that names the photo _id before any
                    // network work starts.
                    crashReportingService.RecordAction($"{nameof(TaskViewModel)} - {nameof(DownloadSignature)} - {photo._id}", nameof(TaskViewModel));
                    if (!await connectivityService.IsInternetAvailable())
                    {
                        await userDialogService.AlertAsync(
                            "The signature image can not be downloaded as it appears that you have no Internet connection.", "Asset Vision");
                        return;
                    }

                    // Task handles updating the files so don't need progress and completion handlers.
                    await photoService.DownloadPhoto(photo._id, imageFilename, null, null);
                }
            }
        }

        /// <summary>
        /// The signature is taken to be the first entry in ActionPhotos. The record is deleted only
        /// after the user confirms, and the list is cleared after that.
        /// </summary>
        public async Task DeleteSignature()
        {
            if(ActionPhotos.Count == 0)
            {
                return;
            }

            if (await Mvx.IoCProvider.Resolve<IUserDialogs>().ConfirmAsync("Are you sure you want to delete this signature?"))
            {
                await DeletePhotoRecord(ActionPhotos[0]._id);

                ActionPhotos.Clear();

                ValueChanged?.Invoke(this, new EventArgs());
            }
            // Raised in both branches, so the bound signature file name is refreshed even when the
            // user declines.
            await RaisePropertyChanged(() => SignatureFilename);
        }

        /// <summary>
        /// Rows with a negative _id are removed outright. Any other row is soft-deleted by setting
        /// Status to Deleted and saving it. An id with no matching row is ignored.
        /// </summary>
        private static async Task DeletePhotoRecord(int photoId)
        {
            var photoRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Photo>>();
            var photo = await photoRepository.FindAsync(photoId);

            if (photo != null)
            {
                if (photo._id < 0)
                {
                    await photoRepository.DeleteAsync(photo);
                }
                else
                {
                    photo.Status = (int)DatabaseValue.Status.Deleted;
                    await photoRepository.InsertOrUpdateAsync(photo);
                }
            }
        }

        /// <summary>
        /// Opens the image editor on a blank canvas titled "Signature" and acts only when the
        /// editor reports Changed as true, so a cancel or a null result leaves the current
        /// signature in place.
        /// </summary>
        public async Task CreateSignature()
        {
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var signature = await navigationService.Navigate<ImageEditViewModel, ImageEditViewModelArguments, ImageEditViewModelResult>(
                new ImageEditViewModelArguments()
                {
                    BlankCanvas = true,
                    Title = "Signature",
                });
            if(signature?.Changed == true)
            {
                Photo existingSignature = null;
                if(ActionPhotos.Count > 0)
                {
                    // The first photo becomes the one to replace; if it is not a Photo the cast
                    // gives null, and the new signature is added without removing the old one.
                    existingSignature = ActionPhotos[0] as Photo;
                }

                // The drawn image reaches AddActionPhoto as a supplied stream, which skips the
                // image picker and marks it as not taken from the camera.
                var stream = signature.ImageData.AsStream();
                await AddActionPhoto(stream, existingSignature);
                await RaisePropertyChanged(()=>SignatureFilename);
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fires change notifications for the three signature-related bindings without awaiting
        /// them.
        /// </summary>
        private void RaiseSignatureProperties()
        {
            RaisePropertyChanged(()=>ShowDeleteSignatureButton);
            RaisePropertyChanged(()=>SignatureAddButtonTitle);
            RaisePropertyChanged(()=>SignatureAddButtonColour);
        }

        /// <summary>
        /// Single-select path. DropdownChanged carries the task's TaskID and a one-element list
        /// with the chosen item's _id, or null when the selection is cleared.
        /// </summary>
        public async Task ReferenceItemSelected(ReferenceItem referenceItem)
        {
            SelectedReferenceItem = referenceItem;

            ValueChanged?.Invoke(this, new EventArgs());
            DropdownChanged?.Invoke(this, new DropdownChangedEventArgs
            {
                ContainerID = _task.TaskID,
                SelectedDropdownIDs = referenceItem == null ? null : new List<int> { referenceItem._id }
            });
            
            // Not awaited, so the method returns before the delayed save runs.
            SaveAfterDelay(10).DoNotAwait();
        }
		
        /// <summary>
        /// Multi-select path. Every item is unchecked first, so anything not passed in ends up
        /// unchecked. The reported ID list is read back from ReferenceItems, so only items that are
        /// the same instances held in ReferenceItems appear in it.
        /// </summary>
        public async Task ReferenceItemsSet(ICheckableViewModel[] items)
        {
            // Clear first
            ReferenceItems.ToList().ForEach(ri => ri.Checked = false);

            // Set checked
            items.ToList().ForEach(item => item.Checked = true);

            ValueChanged?.Invoke(this, new EventArgs());
            DropdownChanged?.Invoke(this, new DropdownChangedEventArgs
            {
                ContainerID = _task.TaskID,
                SelectedDropdownIDs = ReferenceItems.Where(ri => ri.Checked).Select(ri => ri.ID).ToList()
            });

            await RaisePropertyChanged(()=>CustomReferenceItemNames);
            await RaisePropertyChanged(()=>SelectedReferenceItems);
            
            await RaisePropertyChanged(()=>TaskVisible);

            SaveAfterDelay(10).DoNotAwait();
            // Set after the delayed save has been started.
            Changed = true;
        }

        /// <summary>
        /// Rebuilds the selectable items from AllReferenceItems. If the task has no ReferenceID,
        /// every item is kept. Otherwise an item must share the task's ReferenceID and, when a
        /// parent is given, its ReferenceItemParentID (null read as 0) must be among the parent's
        /// selected IDs. Results are sorted by SortOrder, then Value.
        /// </summary>
        public void UpdateReferenceItemsFromParents(TaskViewModel parentTask)
        {
            ReferenceItemParentIDs = new List<int>();
            if(parentTask != null)
            {
                // Example: parent selections with IDs 5 and 7 keep items whose parent ID is 5 or
                // 7, and drop items with a null parent ID unless 0 is also selected.
                ReferenceItemParentIDs.AddRange(parentTask.SelectedReferenceItems.ConvertAll<int>(ri => ri.ID));
            }
            ReferenceItemModels = new MvxObservableCollection<ReferenceItem>(AllReferenceItems
                                                                                .Where(ri => _task.ReferenceID == null || (ri.ReferenceID == _task.ReferenceID && 
                                                                                             (parentTask == null || ReferenceItemParentIDs.Contains(ri.ReferenceItemParentID ?? 0))))
                                                                                .OrderBy(ri => ri.SortOrder)
                                                                                .ThenBy(ri => ri.Value));
            
            
            ReferenceItems.Clear();
            
            // Each kept model becomes a CheckableViewModel that starts checked only if its _id
            // appears in _selectedReferenceItems; a null selection leaves every item unchecked.
            ReferenceItems.AddRange(ReferenceItemModels.Select(ri =>
                new CheckableViewModel()
                {
                    Name = ri.Value,
                    ID = ri._id,
                    Checked = _selectedReferenceItems?.Any(sri => sri._id == ri._id) ?? false
                }));
        }

        public void RaiseCheckedChanged()
        {
            RaisePropertyChanged(()=>ReferenceItemsChecked);
        }
        
        public void CustomBitChecked()
        {
            // A null value counts as false, so the first tap sets it to true.
            CustomBit = !(CustomBit ?? false);
        }

        /// <summary>
        /// Both prompts are pre-filled from the current CustomDate. The value changes only if both
        /// the date and the time are confirmed, but ValueChanged is raised as soon as the date is
        /// confirmed, even if the time prompt is cancelled.
        /// </summary>
        private async Task CustomDatePickerOpen()
        {
            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var result = await userDialogService.DatePromptAsync(TaskName, CustomDate?.Date);
            if (result.Ok)
            {
                var date = result.Value.Date;
                var timeResult = await userDialogService.TimePromptAsync(TaskName, CustomDate?.TimeOfDay);
                if (timeResult.Ok)
                {
                    CustomDate = date.Add(timeResult.Value);
                }

                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        public void ExpertChecked()
        {
            // Toggles the flag, raises ValueChanged and schedules a save 10 units later without
            // awaiting it.
            SpecialistWorkRequired = !SpecialistWorkRequired;
            ValueChanged?.Invoke(this, new EventArgs());
            SaveAfterDelay(10).DoNotAwait();
        }

        public void NullableBitValueSelected(EnumerationModel selectedOption)
        {
            SelectedNullableBit = selectedOption;
        }

        /// <summary>
        /// With no photos it goes straight to adding one. With photos, the choice to add is offered
        /// only when the parent is not a completed inspection, capital work or capital work task
        /// and CanEdit is true; otherwise photos can only be viewed.
        /// </summary>
        public async Task ViewOrAddTaskPhotos()
        {
            if(HasPhotos)
            {
                // Results in the work to the ESL being read only so can't add photos.
                if (!(_parentViewModel is IInspectionTasksHandler { UIInspectionStatus: InspectionStatus.Completed }) &&
                    !(_parentViewModel is CapitalWorkDetailViewModel { Completed: true }) &&
                    !(_parentViewModel is CapitalWorkTaskDetailViewModel { Completed: true }) &&
                    CanEdit)
                {
                    var result = await Mvx.IoCProvider.Resolve<IUserDialogs>().ActionSheetAsync(
                        "Add or View Photos", "Cancel",
                        null, null, "Add Photo", "View Photos");
                    // Cancel or dismissing the sheet matches neither case, so nothing happens.
                    switch (result)
                    {
                        case "Add Photo":
                            await AddActionPhoto();
                            break;
                        case "View Photos":
                            await ViewActionPhotos();
                            break;
                    }
                }
                else
                {
                    await ViewActionPhotos();
                }
            }
            else
            {
                await AddActionPhoto();
            }
        }

        /// <summary>
        /// Creates the Action first when missing, so saved photos have a source table, _id and
        /// UniqueID to attach to. A supplied stream (the signature path) skips the picker;
        /// otherwise a cancelled pick returns silently, and an empty pick is logged and reported to
        /// the user.
        /// </summary>
        private async Task AddActionPhoto(Stream stream = null, Photo photo = null)
        {
            var imagePickerService = Mvx.IoCProvider.Resolve<IImagePickerService>();
            var photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
            var fileService = Mvx.IoCProvider.Resolve<IFileService>();
            var imageService = Mvx.IoCProvider.Resolve<IImageService>();
            var logService = Mvx.IoCProvider.Resolve<ILogService>();
            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            try
            {
                if(Action == null)
                {
                    Action = CreateAction();
                }

                var allFromCamera = false;
                var streams = new List<Stream>();
                if(stream == null)
                {
                    var result = await imagePickerService.GetImage();
                    if (result.Cancelled)
                    {
                        return;
                    }
                    if (result.ImageStreams.IsNullOrEmpty())
                    {
                        await logService.AddLog(LogLevel.Critical, nameof(EditInspectionViewModel), "Failed to add image, but not cancelled.");
                        userDialogService.Alert(
                            "We weren't able to add your image.  Please reopen the job and try again.",
                            "Unable to add image");
                        return;
                    }

                    allFromCamera = result.TakenFromCamera;
                    streams = result.ImageStreams;
                }
                else
                {
                    streams.Add(stream);
                }

                // Each saved photo is appended to ActionPhotos through the callback. The last
                // argument is true when photos are not committed immediately, which matches
                // CommitPhotos and CleanupPhotos later handling entries whose _id is 0.
                await photoService.SavePhotos(streams, Action?.TableName, Action._id, Action.UniqueID,
                    allFromCamera, DatabaseValue.PhotoType.Before, async photo =>
                    {
                        ActionPhotos.Add(photo as Photo);
                    }, !CommitPhotosImmediately);

                // The photo it replaces (an existing signature) leaves the list and is deleted.
                if (photo != null)
                {
                    // Runs only after the new photo has been saved, so an exception during saving
                    // leaves the old signature in the list and in the database.
                    ActionPhotos.Remove(photo);
                    await DeletePhotoRecord(photo._id);
                }
            }
            catch (Exception ex)
            {
                // Any exception from picking, saving or deleting ends here and is logged and
                // shown, not rethrown.
                await logService.AddLog(LogLevel.Critical, nameof(EditInspectionViewModel),
                    "Unable to save image.", ex);
                userDialogService.Alert(
                    "We weren't able to save your image.  Please try again.",
                    "Unable to save image");
            }
        }

        private async Task ViewActionPhotos()
        {
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            // When photos are not committed immediately, the gallery gets the in-memory list and
            // works in the temp folders; otherwise it loads from storage by source table and IDs.
            var photoServiceArguments = new PhotoGalleryArguments()
            {
                LoadAndSaveToTemp = !CommitPhotosImmediately,
                SourceTable = Action.TableName,
                SourceIds = new List<int>{Action._id},
                SourceUniqueIds = new List<string> { Action.UniqueID },
                CanEditPhotos = _canEditPhotos, 
                Photos = CommitPhotosImmediately ? null : ActionPhotos.ToList().ConvertAll(p => p as Photo)
            };
            var result = await navigationService.Navigate<PhotoGalleryViewModel, PhotoGalleryArguments, PhotoGalleryResult>(photoServiceArguments);

            // Only removals are copied back: a photo stays only if the result still contains it.
            // Unsaved photos (_id 0) are matched by UniqueID and saved ones by _id.
            if(result?.Changed == true)
            {
                // Iterates over a copy, so removing from ActionPhotos inside the loop is allowed.
                // Example: existing [_id 12, _id 0 with UniqueID "a"] and result [_id 12] removes
                // only the "a" photo.
                var existingPhotos = ActionPhotos.ToList().ConvertAll(p => p as IPhoto);
                var newPhotoIds = result.Photos.ConvertAll(photo => photo._id);
                var newPhotoUniqueIds = result.Photos.ConvertAll(photo => (photo as Photo)?.UniqueID);
                foreach (var existingPhoto in existingPhotos)
                {
                    if(existingPhoto._id == 0
                        ? !newPhotoUniqueIds.Contains((existingPhoto as Photo)?.UniqueID)
                        : !newPhotoIds.Contains(existingPhoto._id))
                    {
                        ActionPhotos.Remove(existingPhoto);
                    }
                }
            }
        }

        public async Task<bool> CommitPhotos()
        {
            var dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            var fileService = Mvx.IoCProvider.Resolve<IFileService>();
            var mediaService = Mvx.IoCProvider.Resolve<IMediaService>();
            var photoRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Photo>>();

            // Read once per commit; it controls whether camera photos are also written to the
            // device's camera roll.
            var savePhotosToCameraRoll = await dbSettingService.GetBooleanValue("Save Photos To Camera Roll", false);

            // Photos whose _id is 0 have not been inserted yet; the query is lazy and is evaluated
            // by the loop below.
            var newPhotos = ActionPhotos.Where(p => p._id == 0);

            var success = true;
            foreach (var aphoto in newPhotos)
            {
                var photo = aphoto as Photo;
                // Ensure the adding of signatures works.
                if (photo.SourceTableID == 0)
                {
                    photo.SourceTableID = Action._id;
                }

                // One failed insert makes the result false, but the loop still goes on to the
                // remaining photos.
                success &= await photoRepository.InsertOrUpdateAsync(photo) != 0;

                if (aphoto is PhotoWithWktIgnored photoWkt && photoWkt.LocationWkt != null)
                {
                    // The location is written with a separate SQL update; single quotes inside the
                    // WKT text are doubled so the value stays inside the string literal.
                    await photoRepository.ExecuteCommandAsync($"update Photo set Location=GeomFromText('{photoWkt.LocationWkt.Replace("'", "''")}') where _id={photo._id}");
                }
                
                

                var sourceFilename = photo.UniqueID + photo.FileExtension;
                var fullSizeSource = fileService.GetImagePath(ImageType.FullSizeTemp, sourceFilename);
                var thumbnailSource = fileService.GetImagePath(ImageType.ThumbnailsTemp, sourceFilename);
                // Uses the _id the photo has after the insert, so the moved files are named after
                // the database row rather than the UniqueID used in temp.
                var filename = $"{photo._id}{photo.FileExtension}";
                var fullSizeDestination = fileService.GetImagePath(ImageType.FullSize, filename);
                var thumbnailDestination = fileService.GetImagePath(ImageType.Thumbnails, filename);

                // File moves run off the calling thread; an exception from a move is not caught
                // here and reaches the caller.
                await Task.Run(() =>
                {
                    File.Move(fullSizeSource, fullSizeDestination);
                    if(photo.TakenFromCamera && savePhotosToCameraRoll)
                    {
                        // Reading the moved file and saving it to media happen inside
                        // InvokeOnMainThread, between the full-size move and the thumbnail move.
                        InvokeOnMainThread(() =>
                        {
                            var data = File.ReadAllBytes(fullSizeDestination);
                            mediaService.SaveImageFromByte(data, sourceFilename);
                        });
                        
                    }
                    File.Move(thumbnailSource, thumbnailDestination);
                });
            }

            return success;
        }

        /// <summary>
        /// Deletes the temp full-size and thumbnail files for every uncommitted photo. The list is
        /// copied first, and each deletion runs in the background without being awaited, so the
        /// method returns before the files are gone.
        /// </summary>
        public void CleanupPhotos()
        {
            var fileService = Mvx.IoCProvider.Resolve<IFileService>();
            var newPhotos = ActionPhotos.Where(photo => photo._id == 0).ToList();
            newPhotos.ForEach(async photo =>
            {
                var sourceFilename = photo.UniqueID + photo.FileExtension;
                var fullSizeSource = fileService.GetImagePath(ImageType.FullSizeTemp, sourceFilename);
                var thumbnailSource = fileService.GetImagePath(ImageType.ThumbnailsTemp, sourceFilename);

                await Task.Run(() =>
                {
                    File.Delete(fullSizeSource);
                    File.Delete(thumbnailSource);
                });
            });
        }

        /// <summary>
        /// Follows a chain of edit-job results. A request for a linked job opens a new linked job
        /// that copies from the returned job, and an OpenJobUniqueID opens that job. Either branch
        /// recurses on the new result, so the value returned is the last one in the chain, or null
        /// if the input was null.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result?.CreateLinkedJob ?? false)
            {
                // The returned job's UniqueID is passed both as the job to link to and as the job
                // to copy from; a missing AssetTypeID becomes 0.
                var linkedResult = await AddLinkedJob(new List<int>{result?.AssetTypeID ?? 0}, true, result?.JobID,
                        result?.JobUniqueID, result?.JobUniqueID,result?.MadeSafe ?? false);
                return await HandleAddEditJobResult(linkedResult);
            }

            if (result?.OpenJobUniqueID is { } jobUniqueId)
            {
                var editJobArguments = new EditJobTabViewModelArguments
                {
                    JobUniqueID = jobUniqueId,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };
                var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                var editResult = await navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(editJobArguments);
                // An unchanged or null result from the opened job ends the chain, and the result
                // that opened it is returned.
                if (editResult?.Changed == true)
                {
                    //Recursively loop back so that if the new job required a new job to be created it can be handled.
                    return await HandleAddEditJobResult(editResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Always marks the arguments as creating a linked job and returns whatever the edit-job
        /// screen returns, which may be null.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true, int? jobIdLinkedJob = null, 
            string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var addJobArguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe
            };
            
            var result = await navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(addJobArguments);
            return result;
        }
        
        public async Task AddNewJobForAssetType(AssetTypeGroupedByName selectedAssetType)
        {
            // Passes the _id of every asset type in the named group, keeps hazards allowed by
            // default, then handles any follow-up jobs the result asks for.
            var result = await AddLinkedJob(selectedAssetType.AssetTypes.ConvertAll(at => at._id));
            await HandleAddEditJobResult(result);
        }
    }
}
