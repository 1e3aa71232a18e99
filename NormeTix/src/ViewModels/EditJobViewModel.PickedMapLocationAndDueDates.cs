/*
 * Two private async helpers for the job editor. One reacts to a dragged map marker: for point
 * asset types it reloads asset locations and takes the job GPS from the marker, otherwise it fills
 * asset details from the coordinate and falls back to GPS from asset details. The other recomputes
 * the assigned and due dates.
 */
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task tryGetAssetTypeAndTryDetermineIntervention(MapViewModelMarkerDraggedCommandEventArgs e)
        {
            using (_userDialogService.LoadingWithCatch("Determining location..."))
            {
                // Set before any lookup; only the non-point branch resets it, after the asset
                // details are filled.
                _dontAdjustJobGps = true;
                Asset asset = null;

                // The selected asset is fetched only when it has an ID, and is passed as
                // forceAsset below; otherwise forceAsset is null.
                if (SelectedAsset?.AssetID != null)
                {
                    asset = await _assetService.Repository.FindAsync(SelectedAsset.AssetID);
                }

                if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point)
                {
                    await LoadAssetLocationsOntoMap();
                    SetJobGps(e.Coordinate.Y, e.Coordinate.X);
                }
                else
                {
                    var locationUsed = await UseLocationToFillAssetDetails(e.Coordinate.Y, e.Coordinate.X, true, forceAsset: asset, mapMarkerType: e.ViewModel.MarkerType);
                    _dontAdjustJobGps = false;
                    // If the coordinate filled no asset details, the job GPS comes from the asset
                    // details instead.
                    if (!locationUsed)
                        await SetJobGpsFromAssetDetails(0);
                }
            }
        }

        private async Task AdjustAssignedDateAndDueDate()
        {
            var changeDate = await ShouldJobChangeAssignedAndDueDates();

            if (changeDate.Assigned)
            {
                // New jobs use their created date; existing jobs use the current local Unix time.
                if (NewJob)
                    Job.AssignedDate = Job.CreatedDate;
                else
                    Job.AssignedDate = TimeUtility.UnixTimeLocal;
            }

            if (changeDate.Due && DeterminedResponse != null)
            {
                long startDate = Job.AssignedDate;
                // An approved date replaces the assigned date as the start, but only when the job
                // can be approved.
                if (CanApproveJob && Job.ApprovedDate.HasValue)
                    startDate = Job.ApprovedDate.Value;

                var responseTime = ResponseUtility.ResponseTimeFromDate(DeterminedResponse, startDate, PublicHolidays, true);

                // A duration is added to the start (start 1000, duration 3600 gives 4600);
                // otherwise an absolute response date is used; otherwise the due date is cleared.
                if (responseTime?.ResponseDuration != null)
                    Job.DueDate = startDate + responseTime.ResponseDuration.Value;
                else if (responseTime?.ResponseDate != null)
                    Job.DueDate = responseTime.ResponseDate.Value;
                else
                    Job.DueDate = null;

                SetConfirmResponseTime();
            }
        }
    }
}
