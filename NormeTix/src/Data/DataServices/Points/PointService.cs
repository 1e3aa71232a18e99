/*
 * Finds active Point rows by composing one SQL statement from a PointFilter and running it through
 * the repository, or, for GetNearbyPointFromPoints, by scanning a list already in memory. Each
 * lookup sets the filter's properties, and then GetPoints asks the filter for its joins, its
 * awaited where clauses and its sort. Where must be awaited, because it can read the contract's
 * preferred point type setting first. GetUsablePoint layers fallbacks over GetNextPoint: preferred
 * types before any type, and the backward search before the forward one. Single-point lookups set
 * SelectFirst and take the first row, so a missing result comes back as null.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using MvvmCross;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Text;
using NormeTix.Extensions;
using Point = NormeTix.Models.Point;

namespace NormeTix.Data.DataServices.Points
{
    /// <summary>
    /// Every query method sets up a new PointFilter, so calls share no state apart from the
    /// repository.
    /// </summary>
    public class PointService : IPointService
    {
        /// <summary>
        /// Both the raw SQL in GetPoints and the predicate queries in WhereAsync go through this
        /// repository.
        /// </summary>
        public IWritableRepositoryAsync<Point> Repository { get; private set; }

        public PointService(IWritableRepositoryAsync<Point> repository)
        {
            this.Repository = repository;
        }

        /// <summary>
        /// The predicate, including a null, is passed on to the repository as it is.
        /// </summary>
        public async Task<List<Point>> WhereAsync(Expression<Func<Point, bool>> predicate = null)
        {
            return await this.Repository.WhereAsync(predicate);
        }

        /// <summary>
        /// SelectFirst appends "limit 1", so callers get at most one row after sorting.
        /// </summary>
        public async Task<List<Point>> GetPoints(PointFilter filter)
        {
            // The leading space keeps "limit" apart from the sort expression, e.g. "order by
            // Point.Forward DESC limit 1".
            var limit1 = filter.SelectFirst ? " limit 1" : string.Empty;
            // Joins must come before "where", and every clause from Where starts with " and ", so
            // it can follow the Status condition directly. Sort always returns a column, so "order
            // by" is never left empty.
            var query = $"select Point.* from Point {filter.Joins()} " +
                        $"where Point.Status={(int)DatabaseValue.Status.Active} {await filter.Where()} order by {filter.Sort()}{limit1}";

            // Callers read the result through "?.", so a null list is treated the same as no
            // match.
            return await this.Repository.ExecuteQuery(query);
        }

        /// <summary>
        /// Tries the preferred point types first; when nothing is found and other types are
        /// allowed, it searches again with no type preference.
        /// </summary>
        public async Task<Point> GetUsablePoint(
            int roadID,
            int chainage,
            DatabaseValue.Carriageway carriageway,
            bool allowedBefore = true,
            bool allowedAfter = true,
            ChainageRange applicableRange = null,
            bool allowedOtherType = true,
            int? contractID = null,
            List<int> preferredPointTypeIds = null)
        {
            // The first pass narrows by the contract's preferred types or by the explicit id list,
            // whichever GetNextPoint chooses.
            var point = await GetUsablePoint(roadID, chainage, carriageway, contractID, preferredPointTypeIds, allowedBefore, allowedAfter, applicableRange);
            if (allowedOtherType && point == null)
            {
                // Passing null for both the contract and the id list leaves out the PointType join
                // and any type clause, so any active point on the road qualifies.
                point = await GetUsablePoint(roadID, chainage, carriageway, null, null, allowedBefore, allowedAfter, applicableRange);
            }

            return point;
        }

        /// <summary>
        /// Looks backwards from the chainage first; the forward search runs only when the backward
        /// one is off or finds nothing.
        /// </summary>
        private async Task<Point> GetUsablePoint(
            int roadID,
            int chainage,
            DatabaseValue.Carriageway carriageway,
            int? preferredPointTypeContractID,
            List<int> preferredPointTypeIds,
            bool allowedBefore,
            bool allowedAfter,
            ChainageRange applicableRange)
        {
            // This one variable holds the result of whichever direction found a point, despite its
            // name.
            Point beforePoint = null;
            if (allowedBefore)
            {
                // The chainage is the upper bound and sorting is descending, so this gives the
                // closest point at or before it, e.g. 950 for chainage 1000.
                beforePoint = await GetNextPoint(roadID, carriageway, null, chainage, applicableRange,
                    preferredPointTypeContractID, preferredPointTypeIds, true);

            }
            // The chainage becomes the lower bound, and the sort stays ascending on that
            // carriageway's column, so this gives the closest point at or after it. For example,
            // with points at 950 and 1020 and backward search off, chainage 1000 gives 1020. Both
            // bounds are inclusive, so a point exactly at the chainage is already found by the
            // backward search.
            if (allowedAfter && beforePoint == null)
            {
                beforePoint = await GetNextPoint(roadID, carriageway, chainage, null, applicableRange,
                    preferredPointTypeContractID, preferredPointTypeIds, false);
            }

            return beforePoint;
        }

        /// <summary>
        /// An explicit list of point type ids takes precedence; the contract's preferred-type
        /// setting is used only when that list is null or empty.
        /// </summary>
        private async Task<Point> GetNextPoint(int roadID, DatabaseValue.Carriageway carriageway, int? chainageFrom, int? chainageTo, ChainageRange applicableRange, int? preferredPointTypeContractID, List<int> preferredPointTypeIds, bool reverseSort)
        {
            // A single applicable range is checked as a contract range. With no range,
            // ContractRanges stays null and adds no clause.
            List<ChainageRange> ranges = null;
            if (applicableRange != null)
            {
                ranges = new List<ChainageRange> { applicableRange };
            }
            // OrderBy keeps its default of Chainage, so Sort orders by the Forward or Reverse
            // column that matches the carriageway given.
            var filter = new PointFilter
            {
                RoadId = roadID,
                Carriageway = carriageway,
                ContractRanges = ranges,
                SelectFirst = true,
                ChainageFrom = chainageFrom,
                ChainageTo = chainageTo,
                ReverseSortOrder = reverseSort
            };
            // IsNullOrEmpty is the project's extension; it lets a null or empty list fall through
            // to the contract setting.
            if (!preferredPointTypeIds.IsNullOrEmpty())
            {
                filter.PreferredPointTypeIds = preferredPointTypeIds;
            }
            else
            {
                // When the contract id is also null, neither type restriction applies and the
                // PointType join is left out.
                filter.PreferredPointTypeSettingContractID = preferredPointTypeContractID;
            }

            return (await GetPoints(filter))?.FirstOrDefault();
        }

        /// <summary>
        /// Searches the opposite carriageway's column being set, e.g. a Forward search requires
        /// Reverse not null, so the point lies where both carriageways exist.
        /// </summary>
        public async Task<Point> GetPointAfterDualCarriageway(int roadID, int chainage, DatabaseValue.Carriageway carriageway, List<ChainageRange> applicableCouncilChainageRanges, List<ChainageRange> applicableContractChainageRanges)
        {
            // ChainageFrom is set and no sort direction is given, so this returns the
            // lowest-chainage point at or after the chainage on the carriageway given. Carriageway
            // also makes Where require that carriageway's own column to be set.
            var filter = new PointFilter{
                RoadId = roadID,
                Carriageway = carriageway,
                CouncilRanges = applicableCouncilChainageRanges,
                ContractRanges = applicableContractChainageRanges,
                SelectFirst = true,
                ChainageFrom = chainage,
                ForwardNotNull = carriageway == DatabaseValue.Carriageway.Reverse,
                ReverseNotNull = carriageway == DatabaseValue.Carriageway.Forward
            };
            return (await GetPoints(filter))?.FirstOrDefault();
        }
        /// <summary>
        /// Sorting ascending on the carriageway's column gives the lowest chainage within the
        /// optional bounds and ranges. The NotNull flags repeat the condition that Carriageway
        /// already adds.
        /// </summary>
        public async Task<Point> GetStartPoint(int roadID, DatabaseValue.Carriageway carriageway, int? chainageFrom = null, int? chainageTo = null, List<ChainageRange> applicableCouncilChainageRanges = null, List<ChainageRange> applicableContractChainageRanges = null, int? contractID = null)
        {
            var filter = new PointFilter{
                RoadId = roadID,
                Carriageway = carriageway,
                CouncilRanges = applicableCouncilChainageRanges,
                ContractRanges = applicableContractChainageRanges,
                PreferredPointTypeSettingContractID = contractID,
                SelectFirst = true,
                ChainageFrom = chainageFrom,
                ChainageTo = chainageTo,
                ForwardNotNull = carriageway == DatabaseValue.Carriageway.Forward,
                ReverseNotNull = carriageway == DatabaseValue.Carriageway.Reverse
            };
            return (await GetPoints(filter))?.FirstOrDefault();
        }
        /// <summary>
        /// Same filter as GetStartPoint but sorted descending, so the highest chainage in range
        /// comes first.
        /// </summary>
        public async Task<Point> GetEndPoint(int roadID, DatabaseValue.Carriageway carriageway, int? chainageFrom = null, int? chainageTo = null, List<ChainageRange> applicableCouncilChainageRanges = null, List<ChainageRange> applicableContractChainageRanges = null, int? contractID = null)
        {
            var filter = new PointFilter{
                RoadId = roadID,
                Carriageway = carriageway,
                CouncilRanges = applicableCouncilChainageRanges,
                ContractRanges = applicableContractChainageRanges,
                PreferredPointTypeSettingContractID = contractID,
                SelectFirst = true,
                ChainageFrom = chainageFrom,
                ChainageTo = chainageTo,
                ForwardNotNull = carriageway == DatabaseValue.Carriageway.Forward,
                ReverseNotNull = carriageway == DatabaseValue.Carriageway.Reverse,
                ReverseSortOrder = true
            };
            // A null list from the repository and an empty one both give null.
            return (await GetPoints(filter))?.FirstOrDefault();
        }

        /// <summary>
        /// Picks the in-memory point on this road and carriageway closest in raw lon/lat degrees;
        /// returns null when none has GPS coordinates.
        /// </summary>
        public async Task<Point> GetNearbyPointFromPoints(List<Point> points, int roadID, double latitude, double longitude, DatabaseValue.Carriageway carriageway)
        {
            // Task.Run moves the scan off the calling thread. The list must not be null, because
            // Where is called on it directly.
            return await Task.Run(() =>
            {
                //Standard proximity check 
                var nearbyPoints = points.Where(p => p.RoadID == roadID &&
                                                     ((carriageway == DatabaseValue.Carriageway.Forward &&
                                                       p.Forward != null) || (carriageway == DatabaseValue.Carriageway.Reverse &&
                                                                              p.Reverse != null)));
                // Starting at MaxValue means any point with coordinates beats it, even a very
                // distant one.
                var minDistance = Double.MaxValue;
                Point nearbyPoint = null;
                foreach (var point in nearbyPoints)
                {
                    // Points without coordinates get MaxValue, which never beats the starting
                    // minimum, so they are never chosen.
                    var dist = point.GPSLat != null && point.GPSLong != null ? DistanceOp.Distance(new NetTopologySuite.Geometries.Point((double)point.GPSLong, (double)point.GPSLat), new NetTopologySuite.Geometries.Point(longitude, latitude)) : Double.MaxValue;
                    // Strict less-than keeps the earlier point on a tie. For example, two points
                    // both 0.001 away leave the first one in list order chosen.
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        nearbyPoint = point;
                    }
                }

                // This is null when no point matches the road and carriageway, or none has both
                // GPS values.
                return nearbyPoint;
            });
        }

        /// <summary>
        /// Orders by spatial distance from the given position; without a carriageway-specific
        /// chainage column the filter still requires that carriageway's column to be set.
        /// </summary>
        public async Task<Point> GetNearbyPoint(int roadID, double latitude, double longitude,
            DatabaseValue.Carriageway carriageway, int? preferredPointTypeContractID = null)
        {
            //Standard proximity check 
            var filter = new PointFilter
            {
                RoadId = roadID,
                Carriageway = carriageway,
                PreferredPointTypeSettingContractID = preferredPointTypeContractID,
                SelectFirst = true,
                ReverseSortOrder = false,
                OrderBy = PointFilter.SortField.Proximity,
                OrderByRelativeTo = new NetTopologySuite.Geometries.Point(longitude, latitude)
            };
            // Sort orders by distance ascending, so the first row is the nearest point that still
            // meets the carriageway and preferred-type conditions.
            return (await GetPoints(filter))?.FirstOrDefault();
        }
    }

    /// <summary>
    /// Builds SQL fragments for Point queries; Joins must add PointType whenever Where refers to
    /// it.
    /// </summary>
    public class PointFilter : IPointFilter
    {
        /// <summary>
        /// Only Where reads this, and only when PreferredPointTypeSettingContractID is set.
        /// </summary>
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;


        public int? RoadId { get; set; }
        /// <summary>
        /// This is ANDed with RoadId when both are set, so a RoadId outside the list matches
        /// nothing.
        /// </summary>
        public List<int> RoadIds { get; set; }
        public DatabaseValue.Carriageway? Carriageway { get; set; }
        /// <summary>
        /// Both chainage bounds are inclusive, and Where ignores them unless Carriageway is Forward
        /// or Reverse.
        /// </summary>
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        /// <summary>
        /// Within each list the ranges are ORed; the council and contract lists are then ANDed
        /// together.
        /// </summary>
        public List<ChainageRange> CouncilRanges { get; set; }
        public List<ChainageRange> ContractRanges { get; set; }
        /// <summary>
        /// This is escaped with ForSql and quoted in Where; it also forces the PointType join.
        /// </summary>
        public string PointTypeCode { get; set; }
        public int? PreferredPointTypeSettingContractID { get; set; }
        /// <summary>
        /// Each id is written into the SQL as a number; a non-empty list also forces the PointType
        /// join.
        /// </summary>
        public List<int> PreferredPointTypeIds { get; set; }

        /// <summary>
        /// The four flags add independent clauses, so setting both IsNull and NotNull for one
        /// column matches no row.
        /// </summary>
        public bool ForwardIsNull { get; set; }
        public bool ReverseIsNull { get; set; }
        public bool ForwardNotNull { get; set; }
        public bool ReverseNotNull { get; set; }

        /// <summary>
        /// This is used only when OrderBy is Proximity; when it is null, Sort falls back to the
        /// default order.
        /// </summary>
        public Geometry OrderByRelativeTo { get; set; }

        /// <summary>
        /// GetPoints reads this flag to append "limit 1"; the filter itself never uses it.
        /// </summary>
        public bool SelectFirst { get; set; }

        public bool ReverseSortOrder { get; set; }

        /// <summary>
        /// When it is not set, this is Chainage, the first member of the enum.
        /// </summary>
        public SortField OrderBy { get; set; }

        /// <summary>
        /// Resolves the setting repository from the container, so this constructor needs the IoC
        /// provider set up.
        /// </summary>
        public PointFilter()
        {
            _contractSettingRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractSetting>>();
        }

        /// <summary>
        /// This lets a caller supply the repository directly, without the container.
        /// </summary>
        public PointFilter(IReadableRepositoryAsync<ContractSetting> contractSettingRepository)
        {
            _contractSettingRepository = contractSettingRepository;
        }


        public string Joins()
        {
            string sql = "";
            // The condition matches exactly the Where clauses that refer to PointType columns; any
            // new clause that refers to PointType must be added here too.
            if (PointTypeCode != null || PreferredPointTypeSettingContractID != null || !PreferredPointTypeIds.IsNullOrEmpty())
            {
                sql += @" inner join PointType on Point.PointTypeID = PointType._id";
            }

            return sql;
        }

        /// <summary>
        /// Async because the preferred point type setting is read from the database; each clause
        /// starts with " and ".
        /// </summary>
        public async Task<string> Where()
        {
            // With no criteria set, this returns "", and the query keeps only the active-status
            // condition.
            var where = "";
            if (RoadId != null)
            {
                where += " and Point.RoadID=" + RoadId;
            }

            // For example, RoadIds [3, 7] gives " and Point.RoadID in (3,7)".
            if (!RoadIds.IsNullOrEmpty())
            {
                where += " and Point.RoadID in (" + string.Join(",", RoadIds) + ")";
            }

            // ChainageFrom and ChainageTo apply only when a carriageway is set, against that
            // carriageway's column and both inclusive.
            if (Carriageway != null)
            {
                // Any other carriageway value adds no clause, and the chainage bounds are then
                // dropped.
                switch (Carriageway)
                {
                    case DatabaseValue.Carriageway.Forward:
                        where += " and Point.Forward is not null";
                        // For example, Forward with ChainageFrom 100 and ChainageTo 200 gives "
                        // and Point.Forward is not null and Point.Forward >= 100 and Point.Forward
                        // <= 200".
                        if (ChainageFrom != null)
                        {
                            where += " and Point.Forward >= " + ChainageFrom;
                        }

                        if (ChainageTo != null)
                        {
                            where += " and Point.Forward <= " + ChainageTo;
                        }

                        break;
                    case DatabaseValue.Carriageway.Reverse:
                        where += " and Point.Reverse is not null";
                        if (ChainageFrom != null)
                        {
                            where += " and Point.Reverse >= " + ChainageFrom;
                        }

                        if (ChainageTo != null)
                        {
                            where += " and Point.Reverse <= " + ChainageTo;
                        }

                        break;
                }
            }

            // A non-empty list can still give null when no range has usable bounds, so the result
            // is checked before it is wrapped.
            if (CouncilRanges?.Any() ?? false)
            {
                var rangeString = GetOrStringForRanges(CouncilRanges);
                if (rangeString != null)
                {
                    where += " and (" + rangeString + ")";
                }
            }

            // This is built the same way as the council ranges and appended as its own AND group,
            // so a point must fall within both sets.
            if (ContractRanges?.Any() ?? false)
            {
                var rangeString = GetOrStringForRanges(ContractRanges);
                if (rangeString != null)
                {
                    where += " and (" + rangeString + ")";
                }
            }

            if (PointTypeCode != null)
            {
                where += " and PointType.Code='" + PointTypeCode.ForSql() + "'";
            }

            if (PreferredPointTypeSettingContractID != null)
            {
                // Every active row with this name for the contract adds its Value to the list of
                // ids.
                var preferredPointTypeSettings = await _contractSettingRepository.WhereAsync(cs => cs.Name == "Preferred_PointType" && cs.Status == (int)DatabaseValue.Status.Active && cs.ContractID == PreferredPointTypeSettingContractID);
                string preferredPointTypes = string.Empty;
                // For example, setting values 4 and 9 give " and (Point.PointTypeID in (4,9) or
                // PointType.AssetTypeID is not null)". With no rows, only the AssetTypeID
                // condition remains.
                if (preferredPointTypeSettings != null && preferredPointTypeSettings.Any())
                {
                    // The setting values are inserted as they are, so each must be a numeric point
                    // type id.
                    preferredPointTypes = "Point.PointTypeID in (" + string.Join(",", preferredPointTypeSettings.ConvertAll(pt => pt.Value)) + ") or ";
                }

                where += " and (" + preferredPointTypes + "PointType.AssetTypeID is not null)";
            }

            // This clause refers to PointType, which Joins adds for PointTypeCode,
            // PreferredPointTypeSettingContractID or PreferredPointTypeIds.
            if (!PreferredPointTypeIds.IsNullOrEmpty())
            {
                where += " and (Point.PointTypeID in (" + string.Join(",", PreferredPointTypeIds) + ") or PointType.AssetTypeID is not null)";
            }

            // These can repeat the clause added by Carriageway, which does not change the result.
            if (ForwardNotNull)
            {
                where += " and Point.Forward is not null";
            }

            if (ForwardIsNull)
            {
                where += " and Point.Forward is null";
            }

            if (ReverseNotNull)
            {
                where += " and Point.Reverse is not null";
            }

            if (ReverseIsNull)
            {
                where += " and Point.Reverse is null";
            }

            return where;
        }

        /// <summary>
        /// ORs each range together; returns null when no range gives a condition, so the caller
        /// adds nothing.
        /// </summary>
        private string GetOrStringForRanges(List<ChainageRange> ranges)
        {
            // Each range adds one parenthesised group, and the groups are joined with " or ".
            var sbBetweenRanges = new StringBuilder();

            foreach (var range in ranges)
            {
                // A new builder per range keeps one range's bounds from running into the next.
                var sbWithCarriageway = new StringBuilder();
                // A range without a carriageway matches either column, e.g. 100–200 gives (Forward
                // between) or (Reverse between), both inclusive.
                if (range.Carriageway == null)
                {
                    // For example, Min 100 and Max 200 give "((Point.Forward >= 100 and
                    // Point.Forward <= 200) or (Point.Reverse >= 100 and Point.Reverse <= 200))".
                    if (range.MinChainage != null && range.MaxChainage != null)
                    {
                        sbWithCarriageway.Append("(");
                        sbWithCarriageway.Append("Point.Forward >= ").Append(range.MinChainage);
                        sbWithCarriageway.Append(" and ");
                        sbWithCarriageway.Append("Point.Forward <= ").Append(range.MaxChainage);
                        sbWithCarriageway.Append(")");

                        sbWithCarriageway.Append(" or ");

                        sbWithCarriageway.Append("(");
                        sbWithCarriageway.Append("Point.Reverse >= ").Append(range.MinChainage);
                        sbWithCarriageway.Append(" and ");
                        sbWithCarriageway.Append("Point.Reverse <= ").Append(range.MaxChainage);
                        sbWithCarriageway.Append(")");
                    }
                    else if (range.MinChainage != null)
                    {
                        // With only a minimum, either column may meet it, e.g. "(Point.Forward >=
                        // 100 or Point.Reverse >= 100)".
                        sbWithCarriageway.Append("Point.Forward >= ").Append(range.MinChainage);
                        sbWithCarriageway.Append(" or ");
                        sbWithCarriageway.Append("Point.Reverse >= ").Append(range.MinChainage);
                    }
                    else if (range.MaxChainage != null)
                    {
                        sbWithCarriageway.Append("Point.Forward <= ").Append(range.MaxChainage);
                        sbWithCarriageway.Append(" or ");
                        sbWithCarriageway.Append("Point.Reverse <= ").Append(range.MaxChainage);
                    }

                    // A range with neither bound builds nothing and is skipped, so it does not
                    // widen the OR.
                    if (sbWithCarriageway.Length > 0)
                    {
                        if (sbBetweenRanges.Length > 0)
                        {
                            sbBetweenRanges.Append(" or ");
                        }

                        sbBetweenRanges.Append("(");
                        sbBetweenRanges.Append(sbWithCarriageway.ToString());
                        sbBetweenRanges.Append(")");
                    }
                }
                else
                {
                    string column = null;

                    switch (range.Carriageway)
                    {
                        case DatabaseValue.Carriageway.Forward:
                            column = "Point.Forward";
                            break;
                        case DatabaseValue.Carriageway.Reverse:
                            column = "Point.Reverse";
                            break;
                    }

                    // A range whose carriageway is neither Forward nor Reverse produces no
                    // condition and is skipped.
                    if (column != null)
                    {
                        // The first bound opens the parenthesis and the second adds " and ". For
                        // example, Forward 100 to 200 gives "(Point.Forward >= 100 and
                        // Point.Forward <= 200)".
                        if (range.MinChainage != null)
                        {
                            if (sbWithCarriageway.Length == 0)
                            {
                                sbWithCarriageway.Append("(");
                            }
                            else
                            {
                                sbWithCarriageway.Append(" and ");
                            }
                            sbWithCarriageway.Append(column + " >= ").Append(range.MinChainage);
                        }
                        if (range.MaxChainage != null)
                        {
                            if (sbWithCarriageway.Length == 0)
                            {
                                sbWithCarriageway.Append("(");
                            }
                            else
                            {
                                sbWithCarriageway.Append(" and ");
                            }
                            sbWithCarriageway.Append(column + " <= ").Append(range.MaxChainage);
                        }
                    }

                    // The closing parenthesis is added only when a bound was written; the opening
                    // one was added together with that first bound.
                    if (sbWithCarriageway.Length > 0)
                    {
                        sbWithCarriageway.Append(")");
                        if (sbBetweenRanges.Length > 0)
                        {
                            sbBetweenRanges.Append(" or ");
                        }

                        sbBetweenRanges.Append(sbWithCarriageway.ToString());
                    }
                }
            }

            // Returning null lets Where leave out the whole "and (...)" group, not emit "and ()".
            if (sbBetweenRanges.Length == 0)
            {
                return null;
            }

            return sbBetweenRanges.ToString();
        }

        /// <summary>
        /// Default order is Forward then Reverse; chainage ordering without a carriageway falls
        /// back to it, as does proximity without a reference geometry.
        /// </summary>
        public string Sort()
        {
            // This order is used for Chainage without a Forward or Reverse carriageway, and for
            // Proximity without a reference geometry.
            string column = "Point.Forward, Point.Reverse";
            switch (OrderBy)
            {
                // The "when" guards send Chainage with no carriageway to the default order.
                case SortField.Chainage when (this.Carriageway == DatabaseValue.Carriageway.Forward):
                    column = "Point.Forward";
                    break;
                case SortField.Chainage when (this.Carriageway == DatabaseValue.Carriageway.Reverse):
                    column = "Point.Reverse";
                    break;
                case SortField.Proximity when OrderByRelativeTo != null:
                    // The distance is worked out in SQL from the GPSLong and GPSLat columns, in
                    // the database's SRID.
                    column = SpatialQueryUtility.Distance(
                        "ST_PointFromText('POINT(' || GPSLong || ' ' || GPSLat || ')', " + DatabaseValue.SRID + ")",
                        OrderByRelativeTo);
                    break;
            }

            // In the default two-column order, DESC attaches only to Point.Reverse, so
            // Point.Forward is still sorted ascending.
            return column + (ReverseSortOrder ? " DESC" : string.Empty);
        }

        /// <summary>
        /// Chainage is listed first, so it is the value of an OrderBy that was never set.
        /// </summary>
        public enum SortField
        {
            Chainage, Proximity
        }
    }
}
