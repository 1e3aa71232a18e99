/*
 * Location feed contract using MvvmCross location types: callers set the update interval and
 * accuracy, start and stop the feed, and read the latest location. It also declares an async
 * inspection coverage calculation over one coordinate and the running inspection's view models,
 * tracking records and asset locations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;

namespace NormeTix.Services
{
    public interface ILocationTrackingService
    {
        MvxGeoLocation CurrentLocation { get; }
        int SecondsBetweenUpdates { get; set; }
        MvxLocationAccuracy Accuracy { get; set; }
        void Start();
        void Stop();

        /// <summary>
        /// previousChainages maps string keys to nullable ints, so a key may be present with no
        /// chainage; the result is a bool.
        /// </summary>
        Task<bool> CalculateInspectionCoverage(
            string runningInspectionUniqueID,
            List<InspectionMapItemViewModel> inspectionMapItemViewModels,
            double latitude,
            double longitude,
            Dictionary<string, int?> previousChainages,
            Dictionary<string, Models.InspectionTracking> inspectionTracking,
            MvxObservableCollection<EditInspectionHeaderViewModel> inspectionHeaders,
            MvxObservableCollection<EditInspectionViewModel> inspectionViewModels,
            List<Models.Inspection> allInspectionsInGroup,
            List<AssetLocationWithWkb> allAssetLocations);
    }
}
