/*
 * Flips location tracking for the running inspection after the user confirms. It then persists the
 * choice, clears that inspection's cached chainage and tracking entries, and raises
 * TrackingToggled. Any exception shows an alert, forces tracking off and logs a critical entry
 * both locally and to the server.
 */
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using Dropbox.Api;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Plugin.Media.Abstractions;
using Plugin.SecureStorage;
using Statements;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using SkiaSharp;
using NetTopologySuite.Algorithm;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        public async Task ToggleTracking()
        {
            try
            {
                // The prompt names the action away from the current state, so an enabled tracker
                // asks "Disable".
                var promptMessage = TrackingEnabled ? "Disable" : "Enable";

                if (await _userDialogService.ConfirmAsync($"{promptMessage} CoPilot Location Tracking for this inspection?", "Asset Vision", "Yes", "No"))
                {
                    // The flag is flipped first so that the follow-me check and the saved setting
                    // both see the new value.
                    TrackingEnabled = !TrackingEnabled;

                    // Follow-me is only switched on when enabling; disabling leaves the map's
                    // follow state as it is.
                    if(InspectionMapViewModel?.MapViewModel != null && TrackingEnabled)
                        await InspectionMapViewModel.MapViewModel.SetFollowMeActive(true);

                    await _dbSettingService.Save("TrackingInspections", TrackingEnabled ? DatabaseValue.TrueString : DatabaseValue.FalseString);

                    var inspection = GetRunningInspection();
                    if(inspection != null && inspection.Carriageway != null)
                    {
                        // Existing entries are set to null rather than removed, and keys that are
                        // absent are not added.
                        if (_previousChainages.ContainsKey(inspection.UniqueID))
                            _previousChainages[inspection.UniqueID] = null;

                        if (_inspectionTracking.ContainsKey(inspection.UniqueID))
                            _inspectionTracking[inspection.UniqueID] = null;
                    }

                    // The event fires only after a "Yes"; answering "No" leaves everything
                    // unchanged.
                    TrackingToggled?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                await _userDialogService.AlertAsync("An error has occurred, disabling location tracking");

                // in the event of an exception when attempting to disable tracking, force disable it with TrackingEnabled = false
                try
                { TrackingEnabled = false; }
                catch { }

                // The message reports TrackingEnabled after the forced reset, so it reads false
                // unless that setter itself threw.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionTabViewModel), $"Failed to toggle tracking, TrackingEnabled is now disabled - {TrackingEnabled}", ex, _fullSyncService.LastUsedHost);
            }
        }
    }
}
