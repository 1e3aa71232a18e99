/*
 * Closes the inspection editing tab through one of four exit paths, after an optional upload of an
 * AutoPilot GPX track. The path depends on the group view model: it may be showing the jobs list,
 * hold a parented module or a locked workflow; a running inspection may have unsaved changes; the
 * inspection may be new; otherwise the default save path runs. Each path that reaches the close
 * calls CleanUpForClose and DocumentListViewModel.ClearForClosing before closing through the
 * navigation service. The EditInspectionTabViewModelResult passed back carries Changed, Cancelled
 * and the first inspection's identifiers. Declining a confirmation returns early and the tab stays
 * open.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using NormeTix.Extensions;
using SkiaSharp;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.Models;
using NormeTix.LocalModels;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;
using NormeTix.Data.Repository;
using MvvmCross.Plugin.Location;
using MvvmCross.Navigation;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Every branch returns as soon as it has handled its case, so later branches only see
        /// states that earlier conditions rejected.
        /// </summary>
        public async Task CloseCommandAction()
        {
            // The changed flag is interpolated with a null-conditional, so it prints as empty text
            // when there is no group view model.
            _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(CloseCommandAction)} - changed {EditInspectionGroupViewModel?.Changed}", nameof(EditInspectionTabViewModel));

            // The GPX upload runs before any confirmation, so it happens even if the user later
            // declines to leave the screen.
            if (_createGpxFromAutoPilot)
            {
                using (_userDialogService.LoadingWithCatch("Uploading GPX data"))
                {
                    try
                    {
                        // Each track point becomes one trkpt element holding lat, lon and a time,
                        // written in the invariant culture whatever the device's.
                        // The Replace turns the space in the formatted timestamp into the "T"
                        // separator, so "2020-01-02 10:00:00" becomes "2020-01-02T10:00:00". An
                        // empty location list still produces a valid gpx document with an empty
                        // trkseg.
                        var gpxString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><gpx version=\"1.1\" creator=\"AssetVision\">" +
                            "<trk><trkseg>" + string.Join("", _locationsForGpx.Select(location => $"<trkpt lat=\"{location.Coordinates.Latitude.ToString(CultureInfo.InvariantCulture)}\" lon=\"{location.Coordinates.Longitude.ToString(CultureInfo.InvariantCulture)}\"><time>{location.Timestamp.ToString(Constants.IsoDateFormat, CultureInfo.InvariantCulture).Replace(" ", "T")}</time></trkpt>\n")) + "</trkseg></trk></gpx>";
                            
                        // The whole document is sent as a single Critical server log entry to the
                        // host last used by the full sync service.
                        await _logService.AddServerLog(LogLevel.Critical, "AutoPilot GPX", gpxString, _fullSyncService.LastUsedHost);
                    }
                    catch (Exception exception)
                    {
                        // A failed upload is logged both on the server and locally and reported to
                        // the user, but the close continues afterwards.
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilot GPX", "Failed to upload data", exception, _fullSyncService.LastUsedHost);
                        await _userDialogService.AlertAsync("Failed to upload GPX data");
                    }
                }
            }
            
            // "!= false" is true when ShowingInspectionJobsList is true or when either side is
            // null. This branch covers the jobs list view, parented modules, and workflows that
            // are editable while the inspection itself cannot be edited.
            if (EditInspectionGroupViewModel?.ShowingInspectionJobsList != false ||
                (EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule) ||
                (EditInspectionGroupViewModel?.IsWorkflowEditable() == true && EditInspectionGroupViewModel?.CanEditInspection == false))
            {
                // Cleanup runs before the confirmation dialog below, so it has already happened if
                // the user then declines.
                CleanUpForClose();
                DocumentListViewModel?.ClearForClosing();

                //Since we're not on the page, need to handle reverting changes.
                var confirmString = "";
                var cancelled = false;
                // For a new inspection the wording warns of cancellation, and Cancelled is
                // reported as true in the result.
                if (EditInspectionGroupViewModel.NewInspection)
                {
                    confirmString = $"Leaving this screen will cancel this {EditInspectionGroupViewModel.SelectedInspectionType.Name}.  Are you sure?";
                    cancelled = true;
                }
                else
                {
                    confirmString = $"Your changes to this {EditInspectionGroupViewModel?.SelectedInspectionType.Name} will be lost, are you sure you want to exit?";
                }

                // The dialog is shown when Changed is true or the group view model is null. An
                // unchanged tab skips the prompt and behaves as if the user confirmed.
                bool result = EditInspectionGroupViewModel?.Changed != false ? await _userDialogService.ConfirmAsync(confirmString, "Are you sure?") : true;
                
                if (result)
                {
                    // Surveillance, Form and Container categories mark the inspection for reload,
                    // and for these the result reports Changed as false.
                    var isReactive = (EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance);
                    var isCalculation = (EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form);
                    var isDefect = (EditInspectionGroupViewModel?.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container);
                    var reloadInspection = (isReactive || isCalculation || isDefect);

                    ContainerContentListViewModel?.ClearTemporaryItemData();

                    // For example, Changed true with a Form category gives Changed false, while
                    // Changed true with any other category gives true.
                    await _navigationService.Close(this, new EditInspectionTabViewModelResult
                    {
                        Changed = (EditInspectionGroupViewModel?.Changed ?? false) && !reloadInspection,
                        Cancelled = cancelled
                    });
                }
                return;
            }

            // A run counts as active if any inspection or any route header is in the Running
            // state.
            var runningInspectionExists = EditInspectionGroupViewModel.Inspections.Any(i => i.UIInspectionStatus == InspectionStatus.Running) ||
                                          EditInspectionGroupViewModel.InspectionHeaders.Any(h => h.InspectionStatusForView == InspectionStatus.Running);


            string inspectionUniqueID = null;
            Nullable<int> inspectionID = null;
            // Only the first inspection supplies the identifiers. With no inspections both stay
            // null and are passed as null in the close result.
            if (!EditInspectionGroupViewModel.Inspections.IsNullOrEmpty() && EditInspectionGroupViewModel.Inspections.Count > 0)
            {
                inspectionUniqueID = EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID;
                inspectionID = EditInspectionGroupViewModel.Inspections[0].Inspection._id;
            }

            // This branch needs both a running inspection and unsaved changes; a running
            // inspection with no changes falls through to the later paths.
            if (runningInspectionExists && EditInspectionGroupViewModel.Changed)
            {
                var confirmString = ""; 
                var cancelled = false;
                // Form, Surveillance and Container set cancelled, which later skips SaveWorkflow.
                // For other categories, if either list has more than one entry, for example two
                // inspections, the route-wide pause message is used.
                switch (EditInspectionGroupViewModel.SelectedInspectionType?.Category)
                {
                    case (int)DatabaseValue.InspectionTypeCategory.Form:
                        confirmString = $"Your changes to this form will be lost, are you sure you want to exit?";
                        cancelled = true;
                        break;
                    case (int)DatabaseValue.InspectionTypeCategory.Surveillance:
                    case (int)DatabaseValue.InspectionTypeCategory.Container:
                        confirmString = $"Your changes to this {EditInspectionGroupViewModel.SelectedInspectionType.Name} will be lost, are you sure you want to exit?";
                        cancelled = true;
                        break;
                    default:
                        confirmString = (EditInspectionGroupViewModel.Inspections.Count > 1 || EditInspectionGroupViewModel.InspectionHeaders.Count > 1) ? 
                            "This will pause all running inspections, are you sure you want to exit this route?" : 
                            "This will pause this inspection, are you sure you want to exit?";
                        break;
                }

                var exitConfirmation = await _userDialogService.ConfirmAsync(confirmString, "Are you sure?");

                // If the user declines, the method returns at the end of this branch without
                // saving or closing.
                if (exitConfirmation)
                {
                    using (_userDialogService.LoadingWithCatch("Saving..."))
                    {
                        // Running inspections are stopped and headers paused for every category
                        // except Surveillance and Container, so Form is included.
                        if (EditInspectionGroupViewModel.SelectedInspectionType?.Category != (int)DatabaseValue.InspectionTypeCategory.Surveillance && 
                            EditInspectionGroupViewModel.SelectedInspectionType?.Category != (int)DatabaseValue.InspectionTypeCategory.Container)
                        {
                            foreach (var inspection in EditInspectionGroupViewModel.Inspections)
                            {
                                if (inspection.UIInspectionStatus == InspectionStatus.Running)
                                {
                                    var stopInspectionResult = await inspection.StopInspection(false, true);

                                    // A cancelled timesheet ends the method at once. Comments are
                                    // not saved, nothing is cleaned up, and the tab stays open.
                                    if (stopInspectionResult == EditInspectionViewModel.StopInspectionResult.TimesheetCancelled) return;
                                }
                            }

                            foreach (var inspectionHeader in EditInspectionGroupViewModel.InspectionHeaders)
                            {
                                if (inspectionHeader.InspectionStatusForView == InspectionStatus.Running)
                                {
                                    var inspection = inspectionHeader.InspectionWithRouteRoad.Inspection;
                                    // The current coordinates are recorded with the paused status
                                    // and are null when the tracking service or its location is
                                    // missing.
                                    var inspectionCoordinates = _locationTrackingService?.CurrentLocation?.Coordinates;

                                    var latesestInspectionStatus = await _inspectionStatusRepository.WhereAsync(
                                        iStatus => iStatus.InspectionID == inspection._id && iStatus.InspectionStatus != (int)InspectionStatus.Completed,
                                        iStatus => iStatus.StatusDate);

                                    var firstLatestInspectionStatus = latesestInspectionStatus?.FirstOrDefault();

                                    // The Paused status is applied to the header's inspection and
                                    // its children, with no extra value in the third argument.
                                    await _inspectionService.AddStatusForInspectionAndChildren(inspection, DatabaseValue.InspectionStatus.Paused, null, inspectionCoordinates);

                                }
                            }
                        }

                        // Comments are saved for every inspection, but the workflow only when the
                        // category did not set cancelled.
                        foreach (var inspection in EditInspectionGroupViewModel.Inspections)
                        {
                            await inspection.SaveComments();

                            if (!cancelled)
                            {
                                await inspection.SaveWorkflow();
                            }
                        }

                        CleanUpForClose();
                        DocumentListViewModel?.ClearForClosing();

                        if (TrackingButtonEnabled)
                        {
                            // The tracking preference is saved only when the tracking button is
                            // enabled. The write is not awaited, so the close does not wait for
                            // it.
                            _dbSettingService.Save("TrackingInspections", TrackingEnabled ? DatabaseValue.TrueString : DatabaseValue.FalseString).DoNotAwait();
                        }

                        var isReactive = (EditInspectionGroupViewModel.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance);
                        var isCalculation = (EditInspectionGroupViewModel.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form);
                        var isDefect = (EditInspectionGroupViewModel.SelectedInspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container);
                        var reloadInspection = (isReactive || isCalculation || isDefect);

                        ContainerContentListViewModel?.ClearTemporaryItemData();
                        // The container list's Changed flag is read after ClearTemporaryItemData.
                        // For example, an unchanged group with a changed container list, or a
                        // newly created tab, still reports Changed true.
                        await _navigationService.Close(this, new EditInspectionTabViewModelResult
                        {
                            Changed = (EditInspectionGroupViewModel.Changed && !reloadInspection) || (ContainerContentListViewModel?.Changed ?? false) || _newlyCreated,
                            InspectionUniqueID = inspectionUniqueID,
                            InspectionID = inspectionID
                        });
                    }
                }
                return;
            }

            // This branch is reached by a new inspection with no running-and-changed state. The
            // wording depends on the category, and a confirmed exit always reports Cancelled true.
            if (EditInspectionGroupViewModel.NewInspection)
            {
                //Since we're not on the page, need to handle deleting things.
                var confirmString = "";
                switch (EditInspectionGroupViewModel.SelectedInspectionType?.Category)
                {
                    case (int)DatabaseValue.InspectionTypeCategory.Form:
                        confirmString = $"Leaving this screen will cancel this form.  Are you sure?";
                        break;
                    case (int)DatabaseValue.InspectionTypeCategory.Surveillance:
                    case (int)DatabaseValue.InspectionTypeCategory.Container:
                        confirmString = $"Leaving this screen will cancel this {EditInspectionGroupViewModel.SelectedInspectionType.Name}.  Are you sure?";
                        break;
                    default:
                        confirmString = $"Leaving this screen will cancel this inspection.  Are you sure?";
                        break;
                }

                // Declining returns without cleanup, leaving the new inspection open for further
                // editing.
                bool exitConfirmation = await _userDialogService.ConfirmAsync(confirmString, "Are you sure?");

                if (exitConfirmation)
                {
                    CleanUpForClose();
                    DocumentListViewModel?.ClearForClosing();

                    await _navigationService.Close(this, new EditInspectionTabViewModelResult
                    {
                        Changed = EditInspectionGroupViewModel.Changed,
                        Cancelled = true
                    });
                }

                return;
            }

            // The null-conditional Count makes this block skip both a null and an empty
            // Inspections list, while the cleanup and close below still run.
            if (EditInspectionGroupViewModel.Inspections?.Count > 0)
            {
                // Statuses are looked up for the first inspection's id, keeping only active,
                // non-completed ones ordered by StatusDate. The first entry in that order decides
                // which save path follows.
                var inspectionStatusResult = await _inspectionStatusRepository.WhereAsync(
                    iStatus => iStatus.InspectionID == inspectionID &&
                               iStatus.InspectionStatus != (int)InspectionStatus.Completed &&
                               iStatus.Status == (int)DatabaseValue.Status.Active,
                    iStatus => iStatus.StatusDate);

                var latesestInspectionStatus = inspectionStatusResult?.FirstOrDefault();

                // With no status, or a latest status other than Running, a full save runs under a
                // loading indicator: comments, then actions, then the workflow with false passed.
                if (latesestInspectionStatus == null || latesestInspectionStatus.InspectionStatus != (int)InspectionStatus.Running)
                {
                    using (_userDialogService.LoadingWithCatch("Saving..."))
                    {
                        foreach (var inspection in EditInspectionGroupViewModel.Inspections)
                        {
                            await inspection.SaveComments();

                            await inspection.SaveActions(inspection.Inspection._id, inspection.Inspection.UniqueID);

                            await inspection.SaveWorkflow(false);
                        }
                    }
                }
                else if (latesestInspectionStatus.InspectionStatus == (int)InspectionStatus.Running)
                {
                    // A Running latest status saves only the workflow, using SaveWorkflow's
                    // default arguments.
                    foreach (var inspection in EditInspectionGroupViewModel.Inspections)
                    {
                        await inspection.SaveWorkflow();
                    }
                }
            }

            CleanUpForClose();
            DocumentListViewModel?.ClearForClosing();
            
            if (TrackingButtonEnabled)
            {
                _dbSettingService.Save("TrackingInspections", TrackingEnabled ? DatabaseValue.TrueString : DatabaseValue.FalseString).DoNotAwait();
            }

            // Changed is true if the group changed, the container list changed, or the tab was
            // newly created; unlike the earlier paths, no category forces it false here.
            await _navigationService.Close(this, new EditInspectionTabViewModelResult
            {
                Changed = (EditInspectionGroupViewModel.Changed || (ContainerContentListViewModel?.Changed ?? false)) || _newlyCreated,
                InspectionUniqueID = inspectionUniqueID,
                InspectionID = inspectionID
            });
        }
    }
}
