/*
 * Starts an inspection so that jobs can be added to it, as one method of the edit-inspection tab
 * view model. StartInspection stops early when there is no group view model or when the repository
 * already holds an active Running status row for the given IDs. Otherwise it asks the user to
 * confirm, unless prompting is turned off. It then finds the inspection among the group's loaded
 * inspections and while-digging children, among headers it saves on the spot, or in the
 * repository, and looks up its other-direction partner. It finishes by starting the header (after
 * PauseAndCompleteRunningInspection) or the first inspection view model, and refreshes the map
 * entries for both directions, filtered by the requested carriageway.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

using Acr.UserDialogs;

using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Data.DataServices.Inspections;

using NormeTix.Extensions;

using NormeTix.Models;
using NormeTix.Models.Composite;

using NormeTix.ViewLogic.Enumerations;

using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// The inspection is matched by runningInspectionUniqueID or by runningInspectionID, and a
        /// numeric ID of 0 is treated as "not saved yet" in most lookups. When runningCarriageway
        /// is given, only inspections on that carriageway are refreshed on the map. When prompt is
        /// false, the confirmation dialog is skipped. afterStatusChange is awaited once the status
        /// has changed, so the caller can reload status from the database.
        /// </summary>
        public async Task StartInspection(string runningInspectionUniqueID, int runningInspectionID, DatabaseValue.Carriageway? runningCarriageway, bool showMapIfApplicable = true, bool prompt = true, Func<Task> afterStatusChange = null)
        {
            // Headers, inspections and the inspection group all come from this view model, so
            // without it there is nothing to save or start.
            if (EditInspectionGroupViewModel == null)
                return;

            // first, check if there is not currently a running inspection
            var hasRunningInspection = await _inspectionStatusRepository.FindAsync(iss => ((runningInspectionUniqueID != null && iss.InspectionUniqueID == runningInspectionUniqueID) || iss.InspectionID == runningInspectionID) && iss.InspectionStatus == (int)NormeTix.ViewLogic.Enumerations.InspectionStatus.Running && iss.Status == (int)DatabaseValue.Status.Active) != null;

            // A matching Running and Active status row means the inspection is already started, so
            // a repeated call returns here instead of starting it a second time. The unique-ID
            // test is applied only when a unique ID is given, but the numeric InspectionID
            // comparison is always part of the query.
            if (hasRunningInspection)
                return;

            // This message is used when the group has no headers, for example when an existing
            // inspection is opened rather than a new one being created.
            var displayMessage = "You will need to start this inspection to start adding jobs. Do you want to do this?";

            // When headers exist, the prompt names the asset of the matching header. That header
            // is found by unique ID, or by _id when the _id is non-zero. If no header matches, the
            // asset text is left out of the message.
            if (EditInspectionGroupViewModel.InspectionHeaders?.Any() ?? false)
            {
                // Only use the unsaved header
                var header = EditInspectionGroupViewModel.InspectionHeaders.ToList().Find(i => (i.InspectionWithRouteRoad?.Inspection.UniqueID == runningInspectionUniqueID || (i.InspectionWithRouteRoad?.Inspection._id != 0 && i.InspectionWithRouteRoad?.Inspection._id == runningInspectionID)));

                displayMessage = $"There must be a running inspection to add jobs.  The inspection on {header?.SelectedAsset} will be started. Do you want to continue?";
            }

            // The || short-circuits, so the dialog is shown only when prompt is true. If the user
            // declines, the method ends with nothing saved or started.
            if (!prompt || await _userDialogService.ConfirmAsync(displayMessage))
            {
                // grab all the inspections, this is so we can check the other direction
                var allInspections = EditInspectionGroupViewModel.Inspections
                                                                 .Where(i => i.Inspection != null)
                                                                 .Select(i => i.Inspection).ToList();

                // figure out if we're looking while digging
                var whileDigging = EditInspectionGroupViewModel.Inspections?.FirstOrDefault()?.ChildInspections;

                // if while digging, add child inspections to list
                if (whileDigging != null)
                    allInspections.AddRange(whileDigging);

                // find the running inspection
                var runningInspection = allInspections.Find(i => i.UniqueID == runningInspectionUniqueID ||
                                                                (i._id != 0 && i._id == runningInspectionID && i._id != null));

                // This stays null when neither lookup below finds a partner, and the map refresh
                // at the end then covers only the running inspection.
                Inspection otherDirInspection = null;

                // If the running inspection stores a partner link, the partner is fetched by that
                // link. Otherwise the repository is searched for an inspection whose own
                // other-direction link points back at this one. That reverse search also runs when
                // runningInspection is null.
                if (runningInspection?.OtherDirectionInspectionID != null)
                {
                    // grab the other direction inspection
                    otherDirInspection = await _inspectionService.Repository.FindAsync(i => 
                                                                                      (
                                                                                        runningInspection.OtherDirectionInspectionUniqueID != null
                                                                                        && i.UniqueID == runningInspection.OtherDirectionInspectionUniqueID
                                                                                      )
                                                                                      || 
                                                                                      (
                                                                                        runningInspectionID != 0 && 
                                                                                        i._id == runningInspection.OtherDirectionInspectionID
                                                                                      ));
                }
                else
                {
                    // need to look through db for the inspection in the other direction
                    otherDirInspection = await _inspectionService.Repository.FindAsync(i => 
                                                                                      i.OtherDirectionInspectionUniqueID == runningInspectionUniqueID || 
                                                                                      (
                                                                                        runningInspectionID != 0 && 
                                                                                        i.OtherDirectionInspectionID == runningInspectionID
                                                                                      ));
                }

                // Null here means the inspection is not in the loaded lists. It then exists only
                // as a header that may still need saving, or only in the database.
                if (runningInspection == null)
                {
                    // Headers without an InspectionWithRouteRoad add null entries to this list,
                    // which is harmless for the Contains query below.
                    var allInspectionUniqueIDs = EditInspectionGroupViewModel.InspectionHeaders?.Select(i => i.InspectionWithRouteRoad?.Inspection.UniqueID)?.ToList() ?? new List<string>();
                    // If any header's inspection is already stored, the headers are not saved
                    // again, and the else branch looks the inspection up instead.
                    var existingInspections = await _inspectionService.Repository.WhereAsync(i => allInspectionUniqueIDs.Contains(i.UniqueID));

                    // create inspection from header(s) (while digging if applicable)
                    if (EditInspectionGroupViewModel?.NewInspection == true && existingInspections.IsNullOrEmpty())
                    {
                        // The loading indicator is disposed when the using block ends, so it stays
                        // up across every header save in the loop.
                        using (_userDialogService.LoadingWithCatch("Creating Inspections..."))
                        {
                            // find selected inspection type ids from the inspection groups collection in the view model
                            var inspectionTypeIDs = EditInspectionGroupViewModel.SelectedChildInspectionTypes.ToList().ConvertAll(it => it.ID);

                            // The stored RoleID setting is used when it exists, and App.UserID is
                            // used when the setting comes back null.
                            var roleID = (await _dbSettingService.GetIntValue("RoleID") ?? App.UserID);

                            // Each header is saved on its own, and headers that carry no
                            // inspection are skipped.
                            foreach (EditInspectionHeaderViewModel header in EditInspectionGroupViewModel?.InspectionHeaders ?? new MvxObservableCollection<EditInspectionHeaderViewModel>())
                            {
                                var headerInspection = header.InspectionWithRouteRoad?.Inspection;

                                if (headerInspection == null)
                                    continue;

                                // This looks on the map for an inspection whose other-direction
                                // link points at this header's inspection, so it can be saved as a
                                // non-primary inspection in the same route.
                                var foundOtherDirectionInspection = InspectionMapViewModel?.InspectionViewModelList.FirstOrDefault(i => i.OtherDirectionInspectionUniqueID == headerInspection.UniqueID || (headerInspection._id != 0 && i.OtherDirectionInspectionID == headerInspection._id))?.Inspection;

                                if (foundOtherDirectionInspection != null)
                                {
                                    // The check by unique ID keeps the partner from being added
                                    // twice when StartInspection runs again over the same header.
                                    if (!header.NonPrimaryInspectionsInRoute.Any(i => i.UniqueID == foundOtherDirectionInspection.UniqueID))
                                    {
                                        header.NonPrimaryInspectionsInRoute.Add(foundOtherDirectionInspection);
                                    }
                                }

                                // use the encoded list in the header if it has one
                                if (!header.InspectionTypeIDs.IsNullOrEmpty())
                                {
                                    // Type IDs of zero or below are dropped. Because this
                                    // reassigns the shared variable, any later header without its
                                    // own list reuses this header's list rather than the group
                                    // selection.
                                    inspectionTypeIDs = header.InspectionTypeIDs.Where(it => it > 0).ToList();
                                }

                                // save inspection and ALL contained jobs/actions, return running inspection
                                var inspectionResult = await _inspectionService.SaveNewInspectionAndChildren(header.InspectionWithRouteRoad, EditInspectionGroupViewModel.InspectionGroup, inspectionTypeIDs, EditInspectionGroupViewModel.SelectedContract?._id ?? 0, EditInspectionGroupViewModel.JobID, EditInspectionGroupViewModel.JobUniqueId, EditInspectionGroupViewModel.CapitalWorkID, header.NonPrimaryInspectionsInRoute, roleID);

                                // This picks out the header that is the inspection being started,
                                // matched by unique ID or by a non-zero _id.
                                if (header.InspectionWithRouteRoad.Inspection.UniqueID == runningInspectionUniqueID || (runningInspectionID != 0 && header.InspectionWithRouteRoad.Inspection._id == runningInspectionID))
                                {
                                    runningInspection = header.InspectionWithRouteRoad.Inspection;

                                    // If the running inspection is the one just saved, apply the saved _id to it
                                    if (runningInspection != null && inspectionResult.Inspection != null && runningInspection.UniqueID == inspectionResult.Inspection.UniqueID)
                                    {
                                        // The saved row's _id is copied onto the in-memory object,
                                        // so the later _id-based lookups and map refreshes see the
                                        // stored ID.
                                        runningInspection._id = inspectionResult.Inspection._id;
                                    }
                                        
                                }

                                // Set the header new inspection to false
                                header.SetNewInspection(false);

                                // Save the number of lengths to an action
                                await EditInspectionGroupViewModel.CreateAndSaveNewActions(header, inspectionResult.Inspection);
                            }
                        }

                        // reset
                        EditInspectionGroupViewModel.NewInspection = false;
                    }
                    else
                    {
                        // now find the inspection to use
                        runningInspection = EditInspectionGroupViewModel.InspectionHeaders?.FirstOrDefault(i => runningInspectionUniqueID == i.InspectionWithRouteRoad?.Inspection.UniqueID)?.InspectionWithRouteRoad?.Inspection ?? null;

                        // A last lookup in the database. If it also finds nothing,
                        // runningInspection stays null and the later start and refresh steps that
                        // need it are skipped.
                        if (runningInspection == null)
                        {
                            // last chance, check the repo
                            runningInspection = await _inspectionService.Repository.FindAsync(i => runningInspectionUniqueID == i.UniqueID || (runningInspectionID != 0 && i._id == runningInspectionID));
                        }
                    }
                }
                else
                {
                    // An _id of 0 means the inspection was loaded in the group but never stored,
                    // so it has to be saved before its status can change.
                    if (runningInspection._id == 0)
                    {
                        // not saved yet, save it now
                        var resultInspection = await SaveInspection(EditInspectionGroupViewModel.InspectionGroup, new InspectionWithRouteRoad() { Inspection = runningInspection });

                        // The ID and the partner links are copied back so the loaded object
                        // matches the stored row. otherDirInspection was already looked up above
                        // and is not looked up again with these new links.
                        if (resultInspection.Inspection != null)
                        {
                            runningInspection._id = resultInspection.Inspection._id;
                            runningInspection.OtherDirectionInspectionID = resultInspection.Inspection.OtherDirectionInspectionID;
                            runningInspection.OtherDirectionInspectionUniqueID = resultInspection.Inspection.OtherDirectionInspectionUniqueID;
                        }
                    }
                }

                // update map if necessary
                var mapItem = InspectionMapViewModel?.InspectionViewModelList.Find(im => im.OtherDirectionInspectionUniqueID == runningInspectionUniqueID || (im.OtherDirectionInspectionID == runningInspectionID && runningInspectionID != 0));
                // The map item chosen is the one whose other-direction link points at the running
                // inspection, and that item is the one marked Running.
                if (mapItem != null)
                    mapItem.InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus.Running;

                // check if there is a header (new inspection)
                if (EditInspectionGroupViewModel.InspectionHeaders?.Any() == true)
                {
                    // need to pause existing inspection
                    await PauseAndCompleteRunningInspection();

                    // start the new header
                    await EditInspectionGroupViewModel.StartOrResumeInspection(runningInspectionUniqueID);

                    // make sure status is being refreshed from db
                    if (afterStatusChange != null)
                        await afterStatusChange();

                    // find the header of the started inspection
                    var runningHeader = EditInspectionGroupViewModel.InspectionHeaders.ToList().Find(i => i.InspectionWithRouteRoad?.Inspection.UniqueID == runningInspectionUniqueID || (i.InspectionWithRouteRoad?.Inspection._id != 0 && i.InspectionWithRouteRoad?.Inspection._id == runningInspectionID));

                    // If the header or the inspection cannot be found, the map is left unchanged
                    // even though the inspection has been started.
                    if (runningHeader != null && runningInspection != null)
                    {
                        // Every status other than Paused is shown as Started, so the map marks a
                        // previously paused inspection differently from a fresh one.
                        DatabaseValue.InspectionStatus headerStatus = runningHeader.InspectionStatus == DatabaseValue.InspectionStatus.Paused ? DatabaseValue.InspectionStatus.Paused : DatabaseValue.InspectionStatus.Started;

                        // Refresh new inspection
                        if (!runningCarriageway.HasValue || runningInspection.Carriageway == (int)runningCarriageway.Value)
                            InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus() { Inspection = runningInspection, InspectionStatus = headerStatus });

                        // also the other direction
                        if (otherDirInspection != null)
                        {
                            // With no carriageway filter both directions are refreshed. For
                            // example, if the running inspection is on carriageway 1, its partner
                            // is on 2, and runningCarriageway is 1, only the running inspection is
                            // refreshed.
                            if (!runningCarriageway.HasValue || otherDirInspection.Carriageway == (int)runningCarriageway.Value)
                            {
                                InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus() { Inspection = otherDirInspection, InspectionStatus = headerStatus });
                            }
                        }
                    }
                }
                else
                {
                    // now find the inspection to use
                    var newInspectionViewModel = EditInspectionGroupViewModel.Inspections?.FirstOrDefault();

                    // With no headers, the first inspection view model in the group is started,
                    // and showMapIfApplicable is passed through to it.
                    if (newInspectionViewModel != null && runningInspection != null)
                    {
                        // let start function handle all this
                        await newInspectionViewModel.StartOrResumeInspection(false, showMapIfApplicable, true, true, true);

                        // This uses the same Paused-or-Started mapping as the header path, but it
                        // reads the status from the inspection view model after it has started.
                        DatabaseValue.InspectionStatus pausedStatus = newInspectionViewModel.CurrentInspectionStatus == DatabaseValue.InspectionStatus.Paused ? DatabaseValue.InspectionStatus.Paused : DatabaseValue.InspectionStatus.Started;
                        // This applies the same carriageway filter as the header path: a null
                        // runningCarriageway refreshes the inspection regardless of its
                        // Carriageway value.
                        if (!runningCarriageway.HasValue || runningInspection.Carriageway == (int)runningCarriageway.Value)
                            InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus() { Inspection = runningInspection, InspectionStatus = pausedStatus });

                        // Unlike the header path, afterStatusChange runs here only after the map
                        // refreshes, not before them.
                        if (otherDirInspection != null)
                            if (!runningCarriageway.HasValue || otherDirInspection.Carriageway == (int)runningCarriageway.Value)
                                InspectionMapViewModel?.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus() { Inspection = otherDirInspection, InspectionStatus = pausedStatus });

                        // make sure status is being refreshed from db
                        if (afterStatusChange != null)
                            await afterStatusChange();
                    }
                    else
                    {
                        // Reached when there is no inspection view model or the inspection could
                        // not be found. The user is shown no message, and only a debug line is
                        // written.
                        Debug.WriteLine("Nothing to start!!");
                    }
                }
            }
        }
    }
}
