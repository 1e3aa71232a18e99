/*
 * Recomputes a job's start or end point after a chainage value changes, then optionally
 * reclassifies the job, validates it, sets the job device GPS to the current location, may create
 * automatic linked assets, and reloads asset locations and job lines on the map.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using NormeTix.Models;
using MvvmCross.Commands;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using Acr.UserDialogs;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task ReloadPointsAndMapAfterChainageChange(
            MapMarkerType markerType,
            int? oldValue,
            int? newValue,
            bool createAutomaticJobAssets = false,
            bool resetBoundsForLinearJob = false)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - ReloadPointsAndMapAfterChainageChange", nameof(EditJobViewModel));
            // Nothing runs unless both an asset and a carriageway are selected.
            if (SelectedAsset == null || SelectedCarriageway == null)
                return;

            // Only LineEnd updates the end point; every other marker type updates the start point.
            if (markerType == MapMarkerType.LineEnd)
            {
                await UpdateEndPointAndDistancePast(false, false);
            }
            else
            {
                await UpdateStartPointAndDistancePast(false, false);
            }

            if (!_dontDetermineClassification)
                await SetClassificationResponseAndDueDate();

            Validate();
            SetJobDeviceGpsToCurrentLocation();

            // Needs the caller's opt-in, the linked-asset flag, and a real change from a non-null
            // old value, so 120→150 qualifies but null→120 never does.
            if (SelectedAsset?.AssetID != null && _alterLinkedAssetsOnAssetChange && oldValue != newValue && createAutomaticJobAssets && oldValue != null)
                await CreateAutomaticJobAssets(SelectedAsset.AssetID);

            // Map reloads run last, after the point and asset updates above.
            await LoadAssetLocationsOntoMap();
            await LoadJobLinesOnMap(resetBoundsForLinearJob);
        }

    }
}
