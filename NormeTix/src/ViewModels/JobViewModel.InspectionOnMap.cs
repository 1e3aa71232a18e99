/*
 * Finds one inspection by its unique id, or by its numeric id when no unique id is given, and
 * shows its stretch of road on the job map. It builds chainage ranges for the inspection's
 * carriageway, and for the opposite carriageway when the inspection covers both directions. It
 * then loads the asset's map items inside those ranges and hands them to the map under the
 * inspection-marker key. A missing inspection or any exception is logged, and the map is left
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data;
using MvvmCross.ViewModels;
using System.Linq.Expressions;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using NormeTix.Models;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Location;
using MvvmCross.Plugin.Visibility;
using NormeTix.Services;
using System.Drawing.Drawing2D;

using NetTopologySuite.Features;
using NetTopologySuite.IO.Converters;
using Newtonsoft.Json;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using System.Runtime.CompilerServices;
using NormeTix.Data.Repository;
using Acr.UserDialogs;

namespace NormeTix.ViewModels
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        private async Task ShowInspectionOnMap(string inspectionUniqueId, int? inspectionId)
        {
            try
            {
                // With both identifiers null the method returns at once without logging.
                if (inspectionUniqueId != null || inspectionId != null)
                {
                    inspectionId ??= 0;

                    Inspection inspection = null;
                    // When both identifiers are supplied, the unique id decides the lookup and the
                    // numeric id is ignored.
                    if (inspectionUniqueId != null)
                    {
                        var inspections = await _inspectionService.Repository.WhereAsync(i => i.UniqueID == inspectionUniqueId);
                        inspection = inspections?.FirstOrDefault();
                    }
                    else
                    {
                        var inspections = await _inspectionService.Repository.WhereAsync(i => i._id == inspectionId);
                        inspection = inspections?.FirstOrDefault();
                    }

                    if (inspection == null)
                    {
                        _logService.AddLog(LogLevel.Critical, "JobViewModel", $"Unable to find inspection with unique id {inspectionUniqueId} to show on job map.").DoNotAwait();
                        return;
                    }

                    // The primary range takes the inspection's own carriageway and its stored
                    // start and end chainages unchanged.
                    ChainageRange primaryRange = new ChainageRange()
                    {
                        Carriageway = (DatabaseValue.Carriageway?)inspection.Carriageway,
                        MinChainage = inspection.ChainageFrom,
                        MaxChainage = inspection.ChainageTo
                    };

                    ChainageRange secondaryRange = null;
                    if (inspection.BothDirections)
                    {
                        // Get end chainage
                        var chainages = await _inspectionService.GetPointsAndTdisForOtherDirection(inspection, null, null, null, null);
                        // The second direction is added only when both end chainages resolve;
                        // otherwise the map shows the primary range alone.
                        if (chainages != null && chainages?.StartPointAndChainage?.Chainage != null && chainages?.EndPointAndChainage?.Chainage != null)
                        {
                            secondaryRange = new ChainageRange()
                            {
                                Carriageway = primaryRange.Carriageway == DatabaseValue.Carriageway.Forward ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward,
                                MinChainage = Math.Min(chainages.StartPointAndChainage.Chainage.Value, chainages.EndPointAndChainage.Chainage.Value),
                                MaxChainage = Math.Max(chainages.StartPointAndChainage.Chainage.Value, chainages.EndPointAndChainage.Chainage.Value)
                            };
                        }
                    }

                    List<ChainageRange> chainageRanges = new List<ChainageRange>()
                {
                    primaryRange
                };
                    if (secondaryRange != null)
                    {
                        chainageRanges.Add(secondaryRange);
                    }
                    // A null AssetID makes Value throw here, which lands in the catch below and is
                    // logged.
                    var items = await _locationService.GetMapItemsForRanges<AssetMapItemViewModel>(inspection.AssetID.Value, chainageRanges, false);

                    // The items are grouped under MapInspectionMarkersKey, which keeps them
                    // separate from other marker sets on the same map.
                    await MapViewModel.SetItemsForKey(MapInspectionMarkersKey, items);
                }
            }
            catch (Exception ex)
            {
                // The log call is not awaited, and the exception is swallowed, so callers always
                // see the task complete normally.
                _logService.AddLog(LogLevel.Critical, "JobViewModel", "Unable to show inspection on map when in jobs from inspections.", ex).DoNotAwait();
            }
        }
    }
}
