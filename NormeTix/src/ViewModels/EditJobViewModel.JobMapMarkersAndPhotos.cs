 /*
  * Keeps the job's map markers, location display text and photo lists in step with the edited job.
  * Map changes go through the shared _jobLocations list, which is pushed to MapViewModel under
  * JobLocationKey. Linear asset types also get start and end markers. Photos are loaded for the
  * job, its similar child jobs and any linked parent job, then split into before, during and after
  * lists that feed the count text. New photos (those with an _id of 0) stay in temporary files
  * until SaveAllJobPhotos stores them and moves their files, or CleanupPhotos deletes them.
  */
 using Acr.UserDialogs;
 using MvvmCross;
 using MvvmCross.Commands;
 using MvvmCross.ViewModels;
 using NormeTix.Data;
 using NormeTix.Data.DataServices.Settings;
 using NormeTix.Data.Repository;
 using NormeTix.Extensions;
 using NormeTix.Extras;
 using NormeTix.LocalModels;
 using NormeTix.Models;
 using NormeTix.Models.Composite;
 using NormeTix.Services;
 using Newtonsoft.Json;
 using NetTopologySuite.Geometries;
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Threading.Tasks;
 using System.Windows.Input;
 using System.IO;
 using NormeTix.ViewLogic.Enumerations;
 using static NormeTix.DatabaseValue;
 
 namespace NormeTix.ViewModels
 {
     public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
     {
         /// <summary>
         /// Runs only for linear asset types. Among the job locations on the job's carriageway, the
         /// start marker comes from the first coordinate of the first line and the end marker from
         /// the last coordinate of the last line. The start coordinate also becomes the job GPS,
         /// with Y as latitude and X as longitude.
         /// </summary>
         private async Task AddLineEndPoints()
         {
             // No asset type, no locations, or a non-linear spatial type leaves the map untouched.
             if (AssetType == null || _jobLocations.Count == 0 || AssetType.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear)
             {
                 return;
             }
 
             // Only locations whose carriageway equals the job's count towards the end points.
             var jobLines = _jobLocations.Where(il => (int?)il.Carriageway == Job.Carriageway).ToList();
             if (jobLines.Count == 0)
             {
                 return;
             }
 
             // A geometry that is not a LineString yields null here and no start marker is
             // created.
             var jobLine = jobLines[0].LocationGeometry as LineString;
             if (jobLine != null)
             {
                 _jobStartMarker = CreateLineEndPointForGPS(jobLine[0].Y, jobLine[0].X, MapMarkerType.LineStart);
                 SetJobGps(jobLine[0].Y, jobLine[0].X);
             }
 
             var jobEndLine = jobLines[jobLines.Count - 1].LocationGeometry as LineString;
             if (jobEndLine != null)
             {
                 // The end marker uses the last coordinate, at index Coordinates.Length - 1. For a
                 // three-point line that is index 2.
                 _jobEndMarker = CreateLineEndPointForGPS(jobEndLine[jobEndLine.Coordinates.Length - 1].Y, jobEndLine[jobEndLine.Coordinates.Length - 1].X, MapMarkerType.LineEnd);
             }
 
             // The end-point layer is shown only when both markers exist and the location can
             // still be edited.
             if (_jobStartMarker != null && _jobEndMarker != null && NewJobOrLocationEditable)
             {
                 // resetBounds false keeps the user's current map view instead of zooming to the
                 // new markers.
                 await this.MapViewModel.SetItemsForKey(MapJobEndPointsKey, new List<AssetMapItemViewModel> { _jobStartMarker, _jobEndMarker }, resetBounds: false);
             }
 
             // Every job location, not only those on the matching carriageway, is switched into
             // edit mode and republished.
             _jobLocations.ForEach(i => i.EditMode = true);
             await this.MapViewModel.SetItemsForKey(JobLocationKey, _jobLocations, resetBounds: false);
         }
 
         /// <summary>
         /// Undoes AddLineEndPoints. It clears both markers, drops the end-point layer and
         /// republishes the locations with edit mode off.
         /// </summary>
         private async Task RemoveLineEndPoints()
         {
             _jobStartMarker = null;
             _jobEndMarker = null;
             this.MapViewModel.RemoveItems(MapJobEndPointsKey);
             _jobLocations.ForEach(i => i.EditMode = false);
             await this.MapViewModel.SetItemsForKey(JobLocationKey, _jobLocations, resetBounds: false);
         }
 
         /// <summary>
         /// Replaces all job locations with a single point marker. Because RemoveLineEndPoints
         /// republishes the current _jobLocations, null coordinates return with the previous
         /// locations still shown and out of edit mode.
         /// </summary>
         private async Task AddJobMarkerToMap(double? latitude, double? longitude, bool determineTaggedAssets = false)
         {
             MapViewModel.RemoveItems(JobLocationKey);
             await RemoveLineEndPoints();
 
             if (!latitude.HasValue || !longitude.HasValue)
             {
                 return;
             }
 
             // NetTopologySuite points take X then Y, so longitude goes first. Marker text and
             // colours come from the selected intervention and fall back to the selected activity.
             var marker = new EditJobMapItemViewModel
             {
                 LocationGeometry = new NetTopologySuite.Geometries.Point(longitude.Value, latitude.Value),
                 Draggable = CanEditJob && (!DistancePastLocked || CanEditLocationDetails),
                 MarkerType = MapMarkerType.Point,
                 ActivityType = (JobType == null ? JobActivityType.Activity : JobActivityType.ActivityType),
                 JobType = JobType,
                 ActivityMarkerText = SelectedIntervention?.MarkerText ?? SelectedActivity?.MarkerText,
                 ActivityMarkerBackColour = SelectedIntervention?.MarkerBackColour ?? SelectedActivity?.MarkerBackColour,
                 ActivityMarkerForeColour = SelectedIntervention?.MarkerForeColour ?? SelectedActivity?.MarkerForeColour
             };
 
             SetJobGps(latitude, longitude);
            
             _jobLocations.Clear();
             _jobLocations.Add(marker);
             // Replacing the list's contents before publishing means the map receives exactly this
             // one marker.
             await MapViewModel.SetItemsForKey(JobLocationKey, _jobLocations, false, true, null, null, false);
 
             if (determineTaggedAssets)
             {
                 // Reads SelectedAsset.AssetID, so a selected asset must exist whenever
                 // determineTaggedAssets is true.
                 await this.CreateAutomaticJobAssets(SelectedAsset.AssetID, true, 2000);
             }
 
         }
 
         /// <summary>
         /// Appends to, or with clearJobLines replaces, the job locations and republishes the whole
         /// list, so the map always mirrors _jobLocations.
         /// </summary>
         private async Task AddJobMapItems(List<EditJobMapItemViewModel> mapItems, bool resetBounds, bool clearJobLines)
         {
             if (clearJobLines)
             {
                 _jobLocations.Clear();
             }
 
             _jobLocations.AddRange(mapItems);
             await this.MapViewModel.SetItemsForKey(JobLocationKey, _jobLocations, resetBounds: resetBounds);
         }
 
         /// <summary>
         /// Builds the value, unit, short term and point name for the start. For example, with unit
         /// U and short term S, a start of 150 at point A gives "150U S A". When an end point is
         /// selected the result becomes "Between 150U S A and 300U S B". A missing distance leaves
         /// that side empty.
         /// </summary>
         public string DistancePastPoint
         {
             get
             {
                 string distanceUnit = _termService.GetTerminology(TerminologyKey.DistancePastUnit);
                 string distancePastShort = _termService.GetTerminology(TerminologyKey.DistancePastShort);
                 string start = !_startDistancePast.HasValue ? "" : _startDistancePast + distanceUnit + " " + distancePastShort + " " + SelectedStartPointName;
                 if (SelectedEndPoint == null)
                 {
                     return start;
                 }
                 string end = !_endDistancePast.HasValue ? "" : _endDistancePast + distanceUnit + " " + distancePastShort + " " + SelectedEndPointName;
                 return "Between " + start + " and " + end;
             }
         }
         /// <summary>
         /// Gives the chainage term followed by "10 to 20" when both values are set, or just "10"
         /// when only the start is set. Without a start value it is empty, even if an end value
         /// exists.
         /// </summary>
         public string ChainageFromToDisplay
         {
             get
             {
                 if (_chainageFrom.HasValue)
                 {
                     if (_chainageTo.HasValue)
                     {
                         return $"{_termService.GetTerminology(TerminologyKey.Chainage)} {_chainageFrom} to {_chainageTo}";
                     }
                     else
                     {
                         return $"{_termService.GetTerminology(TerminologyKey.Chainage)} {_chainageFrom}";
                     }
 
                 }
                 return string.Empty;
             }
         }
 
         public bool LoadingLocation
         {
             get => _loadingLocation;
             set => SetProperty(ref _loadingLocation, value);
         }
 
         public string LiteralAddress
         {
             get => _literalAddress;
             set => SetProperty(ref _literalAddress, value);
         }
         public double? JobGpsLat
         {
             get => _jobGpsLat;
             set
             {
                 SetProperty(ref _jobGpsLat, value);
             }
         }
         public double? JobGpsLong
         {
             get => _jobGpsLong;
             set
             {
                 SetProperty(ref _jobGpsLong, value);
             }
         }
 
         /// <summary>
         /// With a real spatial type the location is shown. With no asset type or a spatial type of
         /// -1, it is shown only if the group's asset types all lack -1. All on an empty list gives
         /// true, while a null group or list gives false.
         /// </summary>
         public bool ShowLocation => AssetType == null || AssetType.SpatialType == -1
                 ? SelectedAssetTypeGroup?.AssetTypes?.All(at => at.SpatialType != -1) == true
                 : true;
         /// <summary>
         /// Each read creates a new command instance.
         /// </summary>
         public ICommand AddPhotoCommand => new MvxAsyncCommand(AddPhotoCommandAction);
         public ICommand ViewPhotosCommand => new MvxAsyncCommand(ViewPhotosCommandAction);
 
         public string PhotoCount
         {
             get
             {
                 return _photoCount;
             }
             set
             {
                 SetProperty(ref _photoCount, value);
             }
         }
         public string ParentPhotoCount
         {
             get
             {
                 return _parentPhotoCount;
             }
             set
             {
                 SetProperty(ref _parentPhotoCount, value);
             }
         }
         public bool ShowParentPhotoCount
         {
             get
             {
                 return _showParentPhotoCount;
             }
             set
             {
                 SetProperty(ref _showParentPhotoCount, value);
             }
         }
         public bool ShowingAddPhoto
         {
             get
             {
                 return _showingAddPhoto;
             }
             set
             {
                 SetProperty(ref _showingAddPhoto, value);
             }
         }
 
         /// <summary>
         /// Gathers active photos stored against JobLocationKey for this job and its similar child
         /// jobs in one query. It sorts them by image type, so a photo of any other type lands in
         /// no list. Parent photos are loaded before the counts are refreshed, so both count
         /// strings use current lists.
         /// </summary>
         private async Task LoadPhotoCardFromJob()
         {
             var idList = new List<int> { Job._id };
             if (!_childSimilarJobs.IsNullOrEmpty())
             {
                 idList.AddRange(_childSimilarJobs.ConvertAll(job => job._id));
             }
             // Contains on the id list makes the query match any of the collected job ids.
             var combinedPhotos = await _photoService.Repository.WhereAsync(p => idList.Contains(p.SourceTableID) && p.SourceTableName == JobLocationKey && p.Status == (int)Status.Active);
 
             _photosBefore.Clear();
             _photosBefore.AddRange(combinedPhotos.Where(photo => photo.ImageType == (int)PhotoType.Before));
 
             _photosDuring.Clear();
             _photosDuring.AddRange(combinedPhotos.Where(photo => photo.ImageType == (int)PhotoType.During));
 
             _photosAfter.Clear();
             _photosAfter.AddRange(combinedPhotos.Where(photo => photo.ImageType == (int)PhotoType.After));
 
             await LoadParentPhotosPhotoCardFromJob();
 
             UpdatePhotoCounts();
         }
 
         /// <summary>
         /// Collects photos from the linked job and from every active job whose parent is that
         /// linked job. Without a linked job it returns early and leaves the parent lists as they
         /// were.
         /// </summary>
         private async Task LoadParentPhotosPhotoCardFromJob()
         {
             if (!Job.LinkedJobID.HasValue)
             {
                 return;
             }
 
             var parentIdList = new List<int> { Job.LinkedJobID.Value };
             var childParentJobs = await _jobRepository
                     .WhereAsync(job => job.ParentJobID == Job.LinkedJobID && job.Status == (int)Status.Active);
             if (!childParentJobs.IsNullOrEmpty())
             {
                 parentIdList.AddRange(childParentJobs.ConvertAll(job => job._id));
             }
             var combinedPhotos = await _photoService.Repository.WhereAsync(p => parentIdList.Contains(p.SourceTableID) && p.SourceTableName == JobLocationKey && p.Status == (int)Status.Active);
 
             _photosBeforeFromParent.Clear();
             _photosBeforeFromParent.AddRange(combinedPhotos.Where(photo => photo.ImageType == (int)PhotoType.Before));
 
             _photosDuringFromParent.Clear();
             _photosDuringFromParent.AddRange(combinedPhotos.Where(photo => photo.ImageType == (int)PhotoType.During));
 
             _photosAfterFromParent.Clear();
             _photosAfterFromParent.AddRange(combinedPhotos.Where(photo => photo.ImageType == (int)PhotoType.After));
         }
 
         /// <summary>
         /// The count text is "No" for zero, otherwise the number, followed by the noun that
         /// WordsForNumber chooses for that count. The parent line is produced only for a linked
         /// job. It says "available" when the job can be edited and "viewable" otherwise.
         /// ShowParentPhotoCount is only ever set to true here.
         /// </summary>
         private void UpdatePhotoCounts()
         {
             _crashReportingService.RecordAction("EditJobViewModel - UpdatePhotoCounts", nameof(EditJobViewModel));
 
             int numberOfPhotos = _photosBefore.Count + _photosDuring.Count + _photosAfter.Count;
             var numberOfPhotosStr = numberOfPhotos == 0 ? "No" : numberOfPhotos.ToString();
             Extras.StringUtility.Words words = StringUtility.WordsForNumber(numberOfPhotos, "photo", "s");
             PhotoCount = numberOfPhotosStr + " " + words.Noun + " attached to this job";
 
             if (Job?.LinkedJobID != null)
             {
                 numberOfPhotos = _photosBeforeFromParent.Count + _photosDuringFromParent.Count + _photosAfterFromParent.Count;
                 numberOfPhotosStr = numberOfPhotos == 0 ? "No" : numberOfPhotos.ToString();
                 words = StringUtility.WordsForNumber(numberOfPhotos, "photo", "s");
                 var viewableWord = CanEditJob ? "available" : "viewable";
                 ParentPhotoCount = numberOfPhotosStr + " " + words.Noun + " " + viewableWord + " in linked job";
                 ShowParentPhotoCount = true;
             }
         }
 
         /// <summary>
         /// Saves only photos with an _id of 0, stage by stage. A failed stage returns false at
         /// once, so later stages are not attempted.
         /// </summary>
         private async Task<bool> SaveAllJobPhotos()
         {
             var success = true;
             success &= await SaveAndMoveJobPhotos(_photosBefore.Where(photo => photo._id == 0));
             if (!success)
             {
                 return false;
             }
             success &= await SaveAndMoveJobPhotos(_photosDuring.Where(photo => photo._id == 0));
             if (!success)
             {
                 return false;
             }
             success &= await SaveAndMoveJobPhotos(_photosAfter.Where(photo => photo._id == 0));
             return success;
         }
 
         /// <summary>
         /// Each photo is tied to the current job id, then inserted. A zero result from
         /// InsertOrUpdateAsync counts as failure, but the loop still goes on to the remaining
         /// photos.
         /// </summary>
         private async Task<bool> SaveAndMoveJobPhotos(IEnumerable<IPhoto> photos)
         {
             var success = true;
             foreach (var iPhoto in photos)
             {
                 var photo = iPhoto as Photo;
                 photo.SourceTableID = Job._id;
 
                 // The camera-roll setting is read again for every photo.
                 var savePhotosToCameraRoll = await _dbSettingService.GetBooleanValue("Save Photos To Camera Roll");
 
                 success &= await _photoService.Repository.InsertOrUpdateAsync(photo) != 0;
                 if (iPhoto is PhotoWithWktIgnored photoWithWktIgnored && photoWithWktIgnored.LocationWkt != null)
                 {
                     // Single quotes in the WKT are doubled so the text stays one SQL string
                     // literal inside GeomFromText.
                     await _photoService.Repository.ExecuteCommandAsync($"update Photo set Location=GeomFromText('{photoWithWktIgnored.LocationWkt.Replace("'", "''")}') where _id={photo._id}");
                 }
 
 
                 // Temp files are named by UniqueID and extension. Permanent files are named by
                 // the database _id, which is known only after the insert, so files can be moved
                 // only once saving has succeeded.
                 string sourceFilename = photo.UniqueID + photo.FileExtension;
                 string fullSizeSource = _fileService.GetImagePath(ImageType.FullSizeTemp, sourceFilename);
                 string thumbnailSource = _fileService.GetImagePath(ImageType.ThumbnailsTemp, sourceFilename);
 
                 string destinationFilename = $"{photo._id}{photo.FileExtension}";
                 string fullSizeDestination = _fileService.GetImagePath(ImageType.FullSize, destinationFilename);
                 string thumbnailDestination = _fileService.GetImagePath(ImageType.Thumbnails, destinationFilename);
 
                 // File work runs off the calling thread. Only the camera-roll save is sent back
                 // to the main thread.
                 await Task.Run(() =>
                 {
                     File.Move(fullSizeSource, fullSizeDestination);
 
                     if (photo.TakenFromCamera && savePhotosToCameraRoll)
                     {
                         base.InvokeOnMainThread(() =>
                         {
                             var picFileStream = System.IO.File.ReadAllBytes(fullSizeDestination);
                             _mediaService.SaveImageFromByte(picFileStream, sourceFilename);
                         });
                     }
                     var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
 
                     // An existing thumbnail with the destination name is deleted first and logged
                     // as critical, so the move below does not collide with it.
                     if (File.Exists(thumbnailDestination))
                     {
                         File.Delete(thumbnailDestination);
                         _logService.AddServerAndLocalLog(LogLevel.Critical, "Thumbnail Replaced", $"Deleted the thumbnail: {destinationFilename} before saving a new photo and thumbnail of the same name", fullSyncService.LastUsedHost);
                     }
 
                     // A missing temp thumbnail is logged instead of thrown, so the full-size
                     // image stays moved.
                     if (File.Exists(thumbnailSource))
                     {
                         File.Move(thumbnailSource, thumbnailDestination);
                     }
                     else
                     {
                         _logService.AddServerAndLocalLog(LogLevel.Critical, "Failed Save Thumbnail", $"Unable to create thumbnail for: {destinationFilename} as the file {sourceFilename} couldn't be found in the temp folder", fullSyncService.LastUsedHost);
                     }
                 });
             }
             return success;
         }
         /// <summary>
         /// Deletes the temp files of unsaved photos in all three stages, then asks each task group
         /// to clean up its own photos.
         /// </summary>
         public void CleanupPhotos()
         {
             DeleteTempPhotos(_photosBefore.Where(photo => photo._id == 0));
             DeleteTempPhotos(_photosDuring.Where(photo => photo._id == 0));
             DeleteTempPhotos(_photosAfter.Where(photo => photo._id == 0));
             foreach (var tg in _taskGroups)
             {
                 tg.CleanupPhotos();
             }
         }
 
         private void DeleteTempPhotos(IEnumerable<IPhoto> photos)
         {
             // ForAll does not await the async lambda, so this method can return before the files
             // are deleted.
             photos.AsParallel().ForAll(async photo =>
             {
                 var sourceFilename = photo.UniqueID + photo.FileExtension;
                 var fullSizeSource = _fileService.GetImagePath(ImageType.FullSizeTemp, sourceFilename);
                 var thumbnailSource = _fileService.GetImagePath(ImageType.ThumbnailsTemp, sourceFilename);
                 await Task.Run(() =>
                 {
                     File.Delete(fullSizeSource);
                     File.Delete(thumbnailSource);
                 });
             });
         }
 
         /// <summary>
         /// The picker callback asks for a stage only when none was given, and returns false if the
         /// user cancels. An unrecognised stage falls back to Before.
         /// </summary>
         private async Task AddPhotoFromSource(string jobStage = null, bool forceTakeFromCamera = false)
         {
             var result = await _imagePickerService.GetImage(80, async () =>
             {
                 if (string.IsNullOrEmpty(jobStage))
                 {
                     var jobStagePicked = await _userDialogService.ActionSheetAsync("What stage of the job is this photo?", "Cancel", null, null, BeforeOption, DuringOption, AfterOption);
                     jobStage = jobStagePicked;
                 }
                 // Comparing against ActionSheetCancel turns the user's Cancel choice into a
                 // cancelled pick.
                 return jobStage != ActionSheetCancel;
             }, forceTakeFromCamera: forceTakeFromCamera);
 
             if (result.Cancelled)
             {
                 return;
             }
 
             // No image streams without a cancel counts as a failure. It is logged, and the user
             // is told to reopen the job.
             if (result.ImageStreams.IsNullOrEmpty())
             {
                 await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), "Failed to add image, but not cancelled.");
                 _userDialogService.Alert("We weren't able to add your image.  Please reopen the job and try again.", "Unable to add image");
                 return;
             }
 
             var photoType = jobStage == BeforeOption ? PhotoType.Before : jobStage == DuringOption ? PhotoType.During : jobStage == AfterOption ? PhotoType.After : PhotoType.Before;
             // The callback puts each saved photo into the list that matches its image type.
             // saveToTemp follows _newJob, so a new job's photos go to the temp paths that
             // SaveAndMoveJobPhotos later moves from.
             await _photoService.SavePhotos(result.ImageStreams, JobLocationKey, Job._id, Job.UniqueID, result.TakenFromCamera, photoType, async photo =>
             {
                 switch (photo.ImageType)
                 {
                     case (int)PhotoType.Before:
                         _photosBefore.Add(photo);
                         break;
                     case (int)PhotoType.During:
                         _photosDuring.Add(photo);
                         break;
                     case (int)PhotoType.After:
                         _photosAfter.Add(photo);
                         break;
                     default:
                         break;
                 }
             },
             saveToTemp: _newJob);
 
             UpdatePhotoCounts();
 
             // Asking for more photos applies only to camera shots, and only when the setting is
             // on.
             var promptToTakeMultiple = await _dbSettingService.GetBooleanValue("Prompt To Take Multiple Photos") && result.TakenFromCamera;
             if (promptToTakeMultiple)
             {
                 promptToTakeMultiple = await _userDialogService.ConfirmAsync("Do you want to take another photo?");
             }
 
             if (promptToTakeMultiple)
             {
                 // Recursion keeps the chosen stage and forces the camera, so the stage question
                 // is not asked again.
                 await AddPhotoFromSource(jobStage, result.TakenFromCamera);
             }
         }
 
         /// <summary>
         /// Any exception while adding a photo is logged locally and to the server with the last
         /// used host, then shown to the user as an alert.
         /// </summary>
         private async Task AddPhotoCommandAction()
         {
             try
             {
                 _crashReportingService.RecordAction("EditJobViewModel - AddPhotoCommandAction", nameof(EditJobViewModel));
 
                 await AddPhotoFromSource();
             }
             catch (Exception e)
             {
                 var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                 await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to save image.", e, fullSyncService.LastUsedHost);
                 _userDialogService.Alert("We weren't able to save your image.  Please reopen the job and try again.", "Unable to save image");
             }
         }
     }
 }
