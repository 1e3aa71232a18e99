/*
 * Completes every inspection header in the group and returns their inspections for upload. Each
 * header gets the given comment if its own is blank, and is then either saved as a new inspection
 * with its other inspection types or updated if the comment was just filled in. It then gets an
 * earlier started or paused status where needed, followed by a completed status, a change event
 * and new actions. All of this runs inside a loading dialog, and ShowCompleteAllChanged is raised
 * once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.ViewModels;
using Acr.UserDialogs;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel
        : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        /// <summary>
        /// The returned list holds the inspection of every header, including headers that were
        /// already completed before this call.
        /// </summary>
        private async Task<List<ITableUploadable>> CreateNonPrimaryInspections(string comment, bool combineCompleteAction = false)
        {
            // Fetched once before the loop and passed to every new-inspection save.
            var currentUserId = await GetCurrentUserId();
            List<int> otherInspectionTypeIDs = null;

            Func<Task<List<ITableUploadable>>> completeAll =
                    async () =>
                    {
                        // The loading dialog is disposed when the using block ends, whether the
                        // loop finishes or throws.
                        using (_userDialogService.Loading("Completing all inspections"))
                        {
                            foreach (var header in InspectionHeaders)
                            {
                                var added = false;
                                // An existing comment is kept. The added flag records whether the
                                // blank one was filled, so that an already-saved inspection gets
                                // an update.
                                if (string.IsNullOrWhiteSpace(header.InspectionWithRouteRoad.Inspection.Comments))
                                {
                                    header.InspectionWithRouteRoad.Inspection.Comments = comment;
                                    added = true;
                                }
                                // An _id of 0 takes the new-save path, and any other _id takes the
                                // update path.
                                if (header.InspectionWithRouteRoad.Inspection._id == 0)
                                {
                                    // Reset for each new header so that a previous header's type
                                    // list is never passed on.
                                    otherInspectionTypeIDs = null;
                                    if (!header.InspectionTypeIDs.IsNullOrEmpty())
                                    {
                                        // Every type except the primary one. For example, types
                                        // {3, 5, 7} with primary type 5 give {3, 7}.
                                        otherInspectionTypeIDs = (from id in header.InspectionTypeIDs
                                                                  where id != header.InspectionWithRouteRoad.Inspection.InspectionTypeID
                                                                  select id).ToList();
                                    }

                                    // A contract id of 0 is passed when no contract is selected.
                                    await _inspectionService.SaveNewInspectionAndChildren(header.InspectionWithRouteRoad,
                                        InspectionGroup, otherInspectionTypeIDs, SelectedContract?._id ?? 0,
                                        JobID, JobUniqueId, CapitalWorkID,
                                        header.NonPrimaryInspectionsInRoute, currentUserId);
                                }
                                else if (added)
                                {
                                    // A saved inspection is written here only when its comment was
                                    // just filled in.
                                    await _inspectionService.Repository.UpdateAsync(header.InspectionWithRouteRoad.Inspection, true);
                                }

                                // Headers that are new, planned, unknown or paused first get a
                                // started status, or paused for Paused. It is dated one second
                                // before now, so it falls earlier than the completed status added
                                // next.
                                if (new[] {InspectionStatus.NewInspection, InspectionStatus.Planned, InspectionStatus.Unknown, InspectionStatus.Paused}.Contains(header.InspectionStatusForView))
                                {
                                    await _inspectionService.AddStatusForInspectionAndChildren(header.InspectionWithRouteRoad.Inspection, (header.InspectionStatusForView == InspectionStatus.Paused) ? DatabaseValue.InspectionStatus.Paused : DatabaseValue.InspectionStatus.Started, null, _locationTrackingService?.CurrentLocation?.Coordinates, DateTime.UtcNow.AddSeconds(-1));
                                    header.Changed = true;
                                }

                                // Headers already completed are skipped. All others get the
                                // completed status stored and set on the header with the current
                                // Unix time.
                                if (header.InspectionStatusForView != InspectionStatus.Completed)
                                {
                                    await _inspectionService.AddStatusForInspectionAndChildren(header.InspectionWithRouteRoad.Inspection,
                                        DatabaseValue.InspectionStatus.Completed,  null, _locationTrackingService?.CurrentLocation?.Coordinates);
                                    header.SetCurrentInspectionStatus(DatabaseValue.InspectionStatus.Completed,
                                        TimeUtility.UnixTime.AsUnixTime());
                                    header.Changed = true;
                                }

                                if (header.Changed)
                                {
                                    // DoNotRepopulateMap is set, so the event carries a status
                                    // change without asking for a map rebuild.
                                    InspectionHeaderChanged?.Invoke(this, new InspectionHeaderChangedEventArgs(header)
                                    {
                                        InspectionStatus = DatabaseValue.InspectionStatus.Completed,
                                        DoNotRepopulateMap = true
                                    });
                                }
                                // From here on the header is no longer treated as a new
                                // inspection.
                                header.SetNewInspection(false);

                                await CreateAndSaveNewActions(header, header.InspectionWithRouteRoad.Inspection);

                            }
                            ShowCompleteAllChanged?.Invoke(this, new EventArgs());
                            return InspectionHeaders.Select<EditInspectionHeaderViewModel, ITableUploadable>(header => header.InspectionWithRouteRoad.Inspection).ToList();
                        }
                    };

            var inspectionsCreated = await completeAll();

            return inspectionsCreated;
        }
        private async Task<int> GetCurrentUserId()
        {
            // A stored RoleID setting is used as the user id when present, otherwise App.UserID.
            return await _dbSettingService.GetIntValue("RoleID") ?? App.UserID;
        }
    }
}
