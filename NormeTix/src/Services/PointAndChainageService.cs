/*
 * Maps a stretch of road measured on one carriageway onto the opposite carriageway, giving start
 * and end points with chainages there. Callers choose the source: a contract road's stored
 * chainage bounds, the road's first and last points, or two chosen points whose opposite-side
 * values come from GetOppositeCarriagewayValues. That method tries three things in order: the
 * point's own opposite-side chainage, then a GPS match on the opposite carriageway clipped to
 * council and contract ranges, then the point after the dual carriageway. Only the point service
 * is injected; the asset, location and repository services are resolved from the MvvmCross
 * container on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using MvvmCross;

namespace NormeTix.Services
{
	public class PointAndChainageService : IPointAndChainageService
	{
		/// <summary>
		/// Used for all point lookups and for the repository reads of points by id.
		/// </summary>
		private readonly IPointService _pointService;

		public PointAndChainageService(IPointService pointService)
		{
			_pointService = pointService;
		}

		/// <summary>
		/// Builds the opposite-direction extent purely from the contract road's stored bounds for
		/// the other carriageway, and returns null when either bound is missing. Any carriageway
		/// other than Forward is treated as Reverse and mapped to the forward bounds.
		/// </summary>
		public async Task<PointsAndChainage> GetPointsAndChainageForOtherDirectionUsingContractRoad(
			DatabaseValue.Carriageway carriageway, ContractRoad contractRoad, List<int> preferredPointTypeIds = null)
		{
			var oppositeCarriageway = DatabaseValue.Carriageway.Reverse;
			var tdiRange = new ChainageRange();
			int to;
			int from;
			Point pointTo;
			Point pointFrom;
			// On the reverse side the range minimum is ChainageToReverse and the maximum is
			// ChainageFromReverse. For example, with FromReverse=900 and ToReverse=100 the range
			// is 100..900, the start chainage is 100 and the end chainage is 900.
			if (carriageway == DatabaseValue.Carriageway.Forward)
			{
				if (contractRoad.ChainageToReverse == null || contractRoad.ChainageFromReverse == null) return null;
				tdiRange.Carriageway = oppositeCarriageway;
				tdiRange.MinChainage = contractRoad.ChainageToReverse;
				tdiRange.MaxChainage = contractRoad.ChainageFromReverse;
				to = contractRoad.ChainageFromReverse.Value;
				from = contractRoad.ChainageToReverse.Value;
				// Both lookups are limited to tdiRange, so the points are looked for only within
				// the contract's extent on the opposite side.
				pointTo = await _pointService.GetUsablePoint(contractRoad.RoadID, to, oppositeCarriageway, true, true,
					tdiRange, true, contractRoad?.ContractID);
				pointFrom = await _pointService.GetUsablePoint(contractRoad.RoadID, from, oppositeCarriageway, true, true,
					tdiRange, true, contractRoad?.ContractID);

				return new PointsAndChainage
				{
					StartPointAndChainage = new PointAndChainage {Point = pointFrom, Chainage = from},
					EndPointAndChainage = new PointAndChainage {Point = pointTo, Chainage = to}
				};
			}

			// Forward bounds keep their natural order: From is the minimum and the start chainage,
			// and To is the maximum and the end chainage.
			if (contractRoad.ChainageFromForward == null || contractRoad.ChainageToForward == null) return null;
			oppositeCarriageway = DatabaseValue.Carriageway.Forward;
			tdiRange.Carriageway = oppositeCarriageway;
			tdiRange.MinChainage = contractRoad.ChainageFromForward;
			tdiRange.MaxChainage = contractRoad.ChainageToForward;
			from = contractRoad.ChainageFromForward.Value;
			to = contractRoad.ChainageToForward.Value;
			pointTo = await _pointService.GetUsablePoint(contractRoad.RoadID, to, oppositeCarriageway, true, true,
				tdiRange, true, contractRoad?.ContractID);
			pointFrom = await _pointService.GetUsablePoint(contractRoad.RoadID, from, oppositeCarriageway, true, true,
				tdiRange, true, contractRoad?.ContractID);

			return new PointsAndChainage
			{
				StartPointAndChainage = new PointAndChainage {Point = pointFrom, Chainage = from},
				EndPointAndChainage = new PointAndChainage {Point = pointTo, Chainage = to}
			};
		}

		/// <summary>
		/// Takes the whole road on the opposite carriageway, using its first and last points with
		/// no chainage or range filter, only the contract id. A side whose point is not found is
		/// left null instead of making the whole result null.
		/// </summary>
		public async Task<PointsAndChainage> GetPointsAndChainageForOtherDirectionUsingFullRoad(int roadId,
			DatabaseValue.Carriageway carriageway, int? contractId)
		{
			var pointsAndChainage = new PointsAndChainage();
			var oppositeCarriageway = carriageway == DatabaseValue.Carriageway.Forward
				? DatabaseValue.Carriageway.Reverse
				: DatabaseValue.Carriageway.Forward;

			var startPoint =
				await _pointService.GetStartPoint(roadId, oppositeCarriageway, null, null, null, null, contractId);
			var endPoint =
				await _pointService.GetEndPoint(roadId, oppositeCarriageway, null, null, null, null, contractId);

			// The chainage is read from the opposite side, the same carriageway the point was
			// looked up on.
			pointsAndChainage.StartPointAndChainage = startPoint != null
				? new PointAndChainage
				{
					Point = startPoint,
					Chainage = oppositeCarriageway == DatabaseValue.Carriageway.Forward
						? startPoint.Forward
						: startPoint.Reverse
				}
				: null;
			pointsAndChainage.EndPointAndChainage = endPoint != null
				? new PointAndChainage
				{
					Point = endPoint,
					Chainage = oppositeCarriageway == DatabaseValue.Carriageway.Forward
						? endPoint.Forward
						: endPoint.Reverse
				}
				: null;

			return pointsAndChainage;
		}

		/// <summary>
		/// The ends are swapped: the opposite-side value of the given end point becomes the start,
		/// and the given start point becomes the end, because the opposite carriageway runs the
		/// other way. contractRoad must not be null, since its RoadID is read directly.
		/// </summary>
		public async Task<PointsAndChainage> GetPointsAndChainageForOtherDirectionUsingPoints(int startPointId,
			int endPointId, int? chainageFrom, int? chainageTo, DatabaseValue.Carriageway carriageway,
			ContractRoad contractRoad,
			List<ChainageRange> applicableCouncilChainageRanges, List<ChainageRange> applicableContractChainageRanges,
			List<int> allowedCouncilIds, List<int> allowedContractIds, List<Point> allPoints = null)
		{
			var pointsAndChainage = new PointsAndChainage();

			var oppositeCarriageway = carriageway == DatabaseValue.Carriageway.Forward
				? DatabaseValue.Carriageway.Reverse
				: DatabaseValue.Carriageway.Forward;

			// The end point is processed even when chainageTo is null, in which case chainage 0 is
			// used.
			var endPoint = await _pointService.Repository.FindAsync(endPointId);
			if (endPoint != null)
			{
				var oppoCarriagewayValues = await GetOppositeCarriagewayValues(contractRoad.RoadID, carriageway,
					endPoint, chainageTo.GetValueOrDefault(), applicableCouncilChainageRanges,
					applicableContractChainageRanges, allowedCouncilIds, allowedContractIds, allPoints);
				// With no mapped point, the start falls back to the first point of the road on the
				// opposite carriageway, and its chainage is read from the opposite-side field.
				if (oppoCarriagewayValues?.Point != null)
				{
					pointsAndChainage.StartPointAndChainage = new PointAndChainage
					{
						Point = oppoCarriagewayValues.Point,
						Chainage = oppoCarriagewayValues.Chainage
					};
				}
				else
				{
					var startOppoPoint =
						await _pointService.GetStartPoint(contractRoad.RoadID, oppositeCarriageway,
							null, null, null, null, contractRoad?.ContractID);
					if (startOppoPoint == null)
					{
						startOppoPoint = await _pointService.GetStartPoint(contractRoad.RoadID, oppositeCarriageway,
							null, null, null, null, contractRoad?.ContractID);
					}

					if (startOppoPoint != null)
					{
						pointsAndChainage.StartPointAndChainage = new PointAndChainage
						{
							Point = startOppoPoint,
							Chainage = oppositeCarriageway == DatabaseValue.Carriageway.Forward
								? startOppoPoint.Forward
								: startOppoPoint.Reverse
						};
					}
				}

				// This may clear the Point of a result that lies outside the contract road, while
				// its Chainage is kept.
				VerifyContractBoundaries(pointsAndChainage, contractRoad, oppositeCarriageway);
			}


			var startPoint = await _pointService.Repository.FindAsync(startPointId);
			// Unlike the end point, the start point is mapped only when chainageFrom has a value,
			// and it has no fallback to the road's last point.
			if (startPoint != null && chainageFrom != null)
			{
				var oppoCarriagewayValues = await GetOppositeCarriagewayValues(contractRoad.RoadID, carriageway,
					startPoint, chainageFrom.GetValueOrDefault(), applicableCouncilChainageRanges,
					applicableContractChainageRanges, allowedCouncilIds, allowedContractIds, allPoints);
				if (oppoCarriagewayValues?.Point != null)
				{
					pointsAndChainage.EndPointAndChainage = new PointAndChainage
					{
						Point = oppoCarriagewayValues.Point,
						Chainage = oppoCarriagewayValues.Chainage
					};
				}

				// The start result is checked again here along with the new end result.
				VerifyContractBoundaries(pointsAndChainage, contractRoad, oppositeCarriageway);
			}

			return pointsAndChainage;
		}

		/// <summary>
		/// Returns only the mapped chainage, with no council or contract range limits. It is null
		/// when no usable point is found at the given chainage or when every mapping attempt fails.
		/// </summary>
		public async Task<int?> GetOppositeCarriagewayChainage(int roadId, DatabaseValue.Carriageway carriageway,
			int chainage, List<Point> allPoints = null)
		{
			var usablePoint = await _pointService.GetUsablePoint(roadId, chainage, carriageway, true, true, null, true, null);
			if (usablePoint == null) return null;
			var oppoCarriagewayValues = await GetOppositeCarriagewayValues(roadId, carriageway, usablePoint, chainage,
				null, null, null, null, allPoints);
			return oppoCarriagewayValues?.Chainage;
		}

		/// <summary>
		/// 1st attempt:
		/// uses the point's own chainage on the opposite carriageway
		/// if it has none, 2nd attempt:
		/// finds the location on the opposite carriageway within range of the point's position
		/// checks it against the allowed chainages for all roads of the councils/contracts
		/// if outside and not near a boundary, returns nothing, otherwise a real, usable point at that chainage
		/// if nothing found, 3rd attempt:
		/// uses the point after the dual carriageway
		/// </summary>
		/// <returns></returns>
		public async Task<PointAndChainage> GetOppositeCarriagewayValues(int roadID,
			DatabaseValue.Carriageway carriageway, Point point, int chainage,
			List<ChainageRange> applicableCouncilChainageRanges = null,
			List<ChainageRange> applicableContractChainageRanges = null,
			List<int> councilIds = null, List<int> contractIds = null, List<Point> allPoints = null)
		{
			// Each attempt returns as soon as it succeeds, so later attempts run only when the
			// earlier ones produce nothing.
			var oppositeCarriageway = carriageway == DatabaseValue.Carriageway.Forward
				? DatabaseValue.Carriageway.Reverse
				: DatabaseValue.Carriageway.Forward;

			// 1st attempt
			var tdiDistancePast = 0;
			// If the own-side chainage is null, the subtraction gives null and ?? sets the
			// distance to 0, so the opposite value is used as it is.
			if ((oppositeCarriageway == DatabaseValue.Carriageway.Forward ? point?.Forward : point?.Reverse) != null)
			{
				// For example, with point Forward=500 and Reverse=1500, carriageway Forward and
				// chainage 520, the distance past is 20 and the result is 1500-20=1480.
				tdiDistancePast = chainage - (carriageway == DatabaseValue.Carriageway.Forward
					          ? point.Forward
					          : point.Reverse) ?? 0;
				return GetOppositeCarriagewayValuesForPointWithBothDirections(point, tdiDistancePast,
					oppositeCarriageway);
			}

			// 2nd attempt
			if (point?.GPSLat != null && point.GPSLong != null)
			{
				// These ranges come from every council or contract road with the given ids and set
				// bounds on the opposite carriageway; they are not filtered by roadID.
				var allReplacementRoadInfo = new List<ChainageRange>();

				if (!councilIds.IsNullOrEmpty())
				{
					var councilRoadRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CouncilRoad>>();
					IEnumerable<CouncilRoad> councilRoads;

					if (oppositeCarriageway == DatabaseValue.Carriageway.Forward)
					{
						councilRoads =
							await councilRoadRepository
								.WhereAsync(councilRoad => councilIds.Contains(councilRoad.CouncilID)
								                           &&
								                           councilRoad.ChainageFromForward != null
								                           && councilRoad.ChainageToForward != null);
					}
					else
					{
						councilRoads =
							await councilRoadRepository
								.WhereAsync(councilRoad => councilIds.Contains(councilRoad.CouncilID)
								                           &&
								                           councilRoad.ChainageFromReverse != null
								                           && councilRoad.ChainageToReverse != null);
					}

					// Reverse ranges take ChainageToReverse as the minimum and ChainageFromReverse
					// as the maximum, so every range has Min <= Max in the same way as the forward
					// ones.
					allReplacementRoadInfo.AddRange(councilRoads.Select(councilRoad => new ChainageRange
					{
						Carriageway = oppositeCarriageway,
						MinChainage = oppositeCarriageway== DatabaseValue.Carriageway.Forward ? councilRoad.ChainageFromForward : councilRoad.ChainageToReverse,
						MaxChainage = oppositeCarriageway== DatabaseValue.Carriageway.Forward ? councilRoad.ChainageToForward : councilRoad.ChainageFromReverse
					}));
				}

				if (!contractIds.IsNullOrEmpty())
				{
					var contractRoadRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractRoad>>();
					IEnumerable<ContractRoad> contractRoads;

					if (oppositeCarriageway == DatabaseValue.Carriageway.Forward)
					{
						contractRoads =
							await contractRoadRepository
								.WhereAsync(contractRoad => contractIds.Contains(contractRoad.ContractID) &&
								                           contractRoad.ChainageFromForward != null
								                           && contractRoad.ChainageToForward != null);
					}
					else
					{
						contractRoads =
							await contractRoadRepository
								.WhereAsync(contractRoad => contractIds.Contains(contractRoad.ContractID) &&
								                           contractRoad.ChainageFromReverse != null
								                           && contractRoad.ChainageToReverse != null);
					}

					allReplacementRoadInfo.AddRange(contractRoads.Select(contractRoad => new ChainageRange
					{
						Carriageway = oppositeCarriageway,
						MinChainage = oppositeCarriageway == DatabaseValue.Carriageway.Forward? contractRoad.ChainageFromForward : contractRoad.ChainageToReverse,
						MaxChainage = oppositeCarriageway == DatabaseValue.Carriageway.Forward? contractRoad.ChainageToForward : contractRoad.ChainageFromReverse
					}));
					
					// Merging runs only in this branch, but it covers the council ranges already
					// added as well.
					allReplacementRoadInfo = ChainageRange.MergeChainageRanges(allReplacementRoadInfo);
				}

				// An empty list becomes null, which GetOppositeCarriagewayValuesUsingLocation
				// treats as no restriction.
				if (allReplacementRoadInfo.Count == 0)
					allReplacementRoadInfo = null;

				var locationValues = await GetOppositeCarriagewayValuesUsingLocation(roadID, allPoints, carriageway,
					chainage, allReplacementRoadInfo);

				if (locationValues != null)
					return locationValues;
			}

			// 3rd attempt
			var newPoint = await _pointService.GetPointAfterDualCarriageway(roadID, chainage, carriageway,
				applicableCouncilChainageRanges, applicableContractChainageRanges);
			if (newPoint != null)
			{
				// A null chainage on the new point's own side counts as 0, so the full input
				// chainage is subtracted from its opposite value.
				var distancePast = chainage - (carriageway == DatabaseValue.Carriageway.Forward
					             ? (newPoint.Forward ?? 0)
					             : (newPoint.Reverse ?? 0));

				return GetOppositeCarriagewayValuesForPointWithBothDirections(newPoint, distancePast,
					oppositeCarriageway);
			}

			return null;
		}

		/// <summary>
		/// Opposite chainages run the other way, so the distance past the point on the source side
		/// is subtracted, not added. A null opposite value counts as 0.
		/// </summary>
		private PointAndChainage GetOppositeCarriagewayValuesForPointWithBothDirections(Point point,
			int tdiDistancePast, DatabaseValue.Carriageway oppositeCarriageway)
		{
			var expectedChainage = ((oppositeCarriageway == DatabaseValue.Carriageway.Forward
				                       ? point.Forward
				                       : point.Reverse) ?? 0) - tdiDistancePast;
			return new PointAndChainage {Point = point, Chainage = expectedChainage};
		}

		/// <summary>
		/// Converts the chainage to a map coordinate, finds the nearest location on the opposite
		/// carriageway within range 100 of that coordinate, and clips its chainage to
		/// allowedChainages. It returns null at any step that finds nothing.
		/// </summary>
		private async Task<PointAndChainage> GetOppositeCarriagewayValuesUsingLocation(int roadID, List<Point> allPoints,
			DatabaseValue.Carriageway carriageway, int chainage, List<ChainageRange> allowedChainages)
		{
			var oppoCw = carriageway == DatabaseValue.Carriageway.Forward
				? DatabaseValue.Carriageway.Reverse
				: DatabaseValue.Carriageway.Forward;
			var assetService = Mvx.IoCProvider.Resolve<IAssetService>();
			var road = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Road>>().FindAsync(roadID);
			// The location lookups work on the road's asset, so a road without an asset, or an
			// asset that cannot be found, ends this attempt.
			if (road?.AssetID == null) return null;

			var asset = await assetService.FindAssetCore(road.AssetID.Value);
			if (asset == null) return null;

			var locationService = Mvx.IoCProvider.Resolve<ILocationService>();
			var filter = new LocationFilter
				{Asset = asset, Carriageway = carriageway, Chainage = chainage, AllowArchived = true};

			// allPoints is passed through as preloaded points for both location lookups.
			var sourceLocation = await locationService.GetLocationDetail(filter, preloadedPoints: allPoints);
			if (sourceLocation?.Coordinate == null) return null;
			filter = new LocationFilter
			{
				Asset = asset,
				Carriageway = oppoCw,
				Location = sourceLocation.Coordinate,
				LocationWithinRange = 100,
				AllowArchived = true
			};

			sourceLocation = await locationService.GetLocationDetail(filter, preloadedPoints: allPoints);
			if (sourceLocation?.Chainage == null)
				return null;

			// The step is skipped when no ranges are given. A chainage inside any range, including
			// exactly on a bound, is kept unchanged.
			if (!allowedChainages.IsNullOrEmpty() &&
			    // the matched point is outside of the applicable extents
			    !allowedChainages.Any(range => range.MinChainage <= sourceLocation.Chainage &&
			                                  range.MaxChainage >= sourceLocation.Chainage))
			{
				// The .Value reads rely on every range having both bounds, which the repository
				// queries that build them ensure.
				var nearestChainage = allowedChainages.OrderBy(range =>
					Math.Min(Math.Abs(range.MaxChainage.Value - sourceLocation.Chainage.Value),
						Math.Abs(range.MinChainage.Value - sourceLocation.Chainage.Value))).FirstOrDefault();
				var distance = Math.Abs(nearestChainage.MaxChainage.Value - sourceLocation.Chainage.Value);
				var distance2 = Math.Abs(nearestChainage.MinChainage.Value - sourceLocation.Chainage.Value);

				// The chainage snaps to the nearer end of the nearest range if that end is within
				// 200. For example, for range 1000..2000, chainage 2150 becomes 2000 while 2300
				// gives null. Equal distances to both ends also give null.
				if (distance2 < distance && distance2 <= 200)
				{
					sourceLocation.Chainage = nearestChainage.MinChainage.Value;
				}
				else if (distance < distance2 && distance <= 200)
				{
					sourceLocation.Chainage = nearestChainage.MaxChainage.Value;
				}
				else
				{
					return null;
				}
			}

			// The returned chainage is the matched or snapped chainage, not the chainage stored on
			// the usable point found here.
			var realPoint = await _pointService.GetUsablePoint(roadID, sourceLocation.Chainage.Value, oppoCw, true,
				false, null, false, null);
			if (realPoint == null)
				return null;

			return new PointAndChainage {Point = realPoint, Chainage = sourceLocation.Chainage.Value};
		}

		/// <summary>
		/// checks the boundaries and drops the point if it is outside them
		/// </summary>
		/// <param name="pointsAndTdi"></param>
		/// <param name="contractRoad"></param>
		/// <param name="carriageway"></param>
		private void VerifyContractBoundaries(PointsAndChainage pointsAndTdi, ContractRoad contractRoad,
			DatabaseValue.Carriageway carriageway)
		{
			// carriageway is the side being checked, and callers pass the opposite carriageway. A
			// missing point value or missing contract bound also drops the point. Only Point is
			// cleared; Chainage and the wrapper stay.
			if (pointsAndTdi.StartPointAndChainage != null && contractRoad != null)
			{
				// Forward keeps a point whose Forward value lies between FromForward and ToForward
				// inclusive.
				if (carriageway == DatabaseValue.Carriageway.Forward)
				{
					if (!(pointsAndTdi.StartPointAndChainage.Point?.Forward != null &&
					      contractRoad.ChainageFromForward != null && contractRoad.ChainageToForward != null &&
					      pointsAndTdi.StartPointAndChainage.Point.Forward >= contractRoad.ChainageFromForward &&
					      pointsAndTdi.StartPointAndChainage.Point.Forward <= contractRoad.ChainageToForward))
					{
						pointsAndTdi.StartPointAndChainage.Point = null;
					}
				}
				else
				{
					// Reverse bounds run high to low: the point is kept when ChainageToReverse <=
					// Reverse <= ChainageFromReverse.
					if (!(pointsAndTdi.StartPointAndChainage.Point?.Reverse != null &&
					      contractRoad.ChainageFromReverse != null && contractRoad.ChainageToReverse != null &&
					      pointsAndTdi.StartPointAndChainage.Point.Reverse <= contractRoad.ChainageFromReverse &&
					      pointsAndTdi.StartPointAndChainage.Point.Reverse >= contractRoad.ChainageToReverse))
					{
						pointsAndTdi.StartPointAndChainage.Point = null;
					}
				}
			}

			// The end result is checked by the same rules as the start.
			if (pointsAndTdi.EndPointAndChainage != null && contractRoad != null)
			{
				if (carriageway == DatabaseValue.Carriageway.Forward)
				{
					if (!(pointsAndTdi.EndPointAndChainage.Point?.Forward != null &&
					      contractRoad.ChainageFromForward != null && contractRoad.ChainageToForward != null &&
					      pointsAndTdi.EndPointAndChainage.Point.Forward >= contractRoad.ChainageFromForward &&
					      pointsAndTdi.EndPointAndChainage.Point.Forward <= contractRoad.ChainageToForward))
					{
						pointsAndTdi.EndPointAndChainage.Point = null;
					}
				}
				else
				{
					if (!(pointsAndTdi.EndPointAndChainage.Point?.Reverse != null &&
					      contractRoad.ChainageFromReverse != null && contractRoad.ChainageToReverse != null &&
					      pointsAndTdi.EndPointAndChainage.Point.Reverse <= contractRoad.ChainageFromReverse &&
					      pointsAndTdi.EndPointAndChainage.Point.Reverse >= contractRoad.ChainageToReverse))
					{
						pointsAndTdi.EndPointAndChainage.Point = null;
					}
				}
			}
		}
	}
}
