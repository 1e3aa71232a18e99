/*
 * Builds map geometries for one asset from a list of chainage ranges, returning one MapLocation
 * per geometry found. The asset's locations and its road are loaded once, then each range is
 * resolved on its own. A range with a maximum chainage becomes line substrings along the matching
 * carriageway; a range without one becomes a single point. When no location exists on the
 * requested carriageway, the opposite carriageway's data is used, either by flipping its
 * directions or by recomputing the point's chainage against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;
using NormeTix.Data.DataServices.Location;

namespace NormeTix.ViewModels
{
	public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
	{
		
		public async Task<List<MapLocation>> GetLocationsForAsset(int assetID, List<ChainageRange> ranges)
		{
			// The filter selects by asset ID only; carriageway matching happens per range below.
			List<AssetLocationWithWkb> assetLocations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter
			{
				AssetID = assetID
			}, true);

			// The road may be null, which turns off both opposite-carriageway fallbacks below.
			Road road = await _roadRepository.FindAsync(road => road.AssetID == assetID);

			List<MapLocation> mapLocations = new List<MapLocation>();

			// If the locations are null the result is an empty list, not null.
			if (assetLocations != null)
			{
				foreach (ChainageRange range in ranges)
				{
					bool flipped = false;

					// A range with no carriageway accepts every location.
					var validAssetLocations = assetLocations.Where(assetLocation => range.Carriageway == null || assetLocation.Carriageway == (int)range.Carriageway).ToList();
					if (validAssetLocations.Count == 0)
					{
						var oppositeDirection = range.Carriageway == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;
						validAssetLocations = assetLocations.Where(assetLocation => assetLocation.Carriageway == (int)oppositeDirection).ToList();

						if (range.Carriageway != null && road != null)
						{
							// Flipping needs both a requested carriageway and a road; without them
							// the opposite locations are used unflipped and "R" is not passed.
							await _locationService.FlipAssetLocationDirections(validAssetLocations, road._id, (Carriageway)range.Carriageway);
							flipped =  true;
						}
					}

					List<Geometry> geometries;
					// Only a range with a MaxChainage is turned into a substring lookup.
					if (range.MaxChainage != null)
					{
						// A missing MinChainage is treated as 0.
						geometries = (await _assetLocationService.GetSubstringsForChainage(validAssetLocations, range.MinChainage ?? 0, range.MaxChainage ?? 0, flipped ? "R" : null)).ConvertAll(lineString => (Geometry)lineString);
					}
					else
					{
						// Single point

						AssetLocationWithWkb nonNullAssetLocation = assetLocations.Find(assetLocation => assetLocation.LocationWkb != null && (range.Carriageway == null || assetLocation.Carriageway == (int)range.Carriageway));

						int singleChainage = range.MinChainage ?? 0;

						// If the point is on the opposite carriageway

						NetTopologySuite.Geometries.Point geometry;
						if (nonNullAssetLocation == null && range.Carriageway != null && road != null)
						{
							Carriageway otherCarriageway = range.Carriageway == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;

							NormeTix.Models.Point roadStartPoint = await _pointService.GetStartPoint(road._id, otherCarriageway);
							NormeTix.Models.Point roadEndPoint = await _pointService.GetEndPoint(road._id, otherCarriageway);

							int? roadLength = otherCarriageway == Carriageway.Forward ? roadStartPoint?.Forward : roadStartPoint?.Reverse;
							int? endChainage = otherCarriageway == Carriageway.Forward ? roadEndPoint?.Forward : roadEndPoint?.Reverse;

							// Since ?? binds looser than arithmetic, any null operand makes the
							// whole result 0; e.g. end 1000, MinChainage 200, roadLength 0 gives
							// 800.
							singleChainage = endChainage - range.MinChainage + roadLength ?? 0;
							nonNullAssetLocation = assetLocations.Find(assetLocation => assetLocation.LocationWkb != null && assetLocation.Carriageway == (int)otherCarriageway);
						}

						geometry = await _assetLocationService.GetPointForChainage(nonNullAssetLocation, singleChainage);

						geometries = new List<Geometry>() { geometry };
					}

					foreach (Geometry geometry in geometries)
					{
						// Each geometry gets a fresh GUID, so even the pieces of one range are
						// told apart.
						MapLocation mapLocation = new MapLocation()
						{
							Geometry = geometry,
							UniqueID = Guid.NewGuid().ToString()
						};

						mapLocations.Add(mapLocation);
					}
				}
			}

			return mapLocations;
		}
	}
}
