/*
 * Builds, saves and stamps road inspections in the local SQLite store, together with their
 * opposite-carriageway copies, child inspections of other types and status rows.
 * SaveNewInspectionAndChildren drives the main flow. It stores the group and saves the primary
 * inspection through SaveInspection. It then pairs or creates an other-direction inspection via
 * CreateInspectionForOtherDirection and GetPointsAndTdisForOtherDirection, and builds per-type
 * children with CreateRouteInspectionsForInspectionTypes, saving each through SaveInspection
 * again. SaveInspection resolves the asset and contract road, derives chainage ranges and points,
 * and fills contract reference values before writing. Status rows go through CreateStatus, which a
 * static semaphore shared by all instances serialises.
 */
using MvvmCross;
using System.Linq.Expressions;
using SQLite;
using NormeTix.Models;
using NormeTix.Data.Repository;
using System.Linq;
using System.Collections.Generic;
using MvvmCross.Plugin.Location;
using System;
using NormeTix.Extras;
using System.Threading.Tasks;
using NormeTix.Models.Composite;
using System.Threading;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Extensions;
using NormeTix.Services;
using NormeTix.LocalModels;

namespace NormeTix.Data.DataServices.Inspections
{
    public class InspectionService : IInspectionService
    {
        /// <summary>
        /// Carries where an inspection lies (asset and contract road, carriageway, direction flags,
        /// chainage span and end points) so child inspections can be built with the same location
        /// as their parent.
        /// </summary>
        public class InspectionLocationDetails : IInspectionService.IInspectionLocationDetails
        {
            /// <summary>
            /// Copies the location straight from a saved inspection; the int carriageway column is
            /// cast to the enum, and null stays null.
            /// </summary>
            public static InspectionLocationDetails FromInspection(Inspection inspection, AssetWithContractRoad assetWithContractRoad, Point startPoint, Point endPoint)
            {
                return new InspectionLocationDetails
                {
                    AssetWithContractRoad = assetWithContractRoad,
                    Carriageway = inspection.Carriageway == null ? (DatabaseValue.Carriageway?)null : (DatabaseValue.Carriageway)inspection.Carriageway,
                    BothDirections = inspection.BothDirections,
                    EntireRoad = inspection.EntireRoad,
                    ChainageFrom = inspection.ChainageFrom,
                    ChainageTo = inspection.ChainageTo,
                    StartPoint = startPoint,
                    EndPoint = endPoint
                };
            }

            /// <summary>
            /// Builds location details from a route road. Missing direction flags default to one
            /// direction only (BothDirections false) over the entire road (EntireRoad true).
            /// Chainages come from the arguments rather than the route road.
            /// </summary>
            public static InspectionLocationDetails FromInspectionRouteRoad(InspectionRouteRoad inspectionRouteRoad, AssetWithContractRoad assetWithContractRoad, Point startPoint, Point endPoint, int? chainageFrom, int? chainageTo)
            {
                return new InspectionLocationDetails
                {
                    AssetWithContractRoad = assetWithContractRoad,
                    Carriageway = inspectionRouteRoad.Carriageway == null ? (DatabaseValue.Carriageway?)null : (DatabaseValue.Carriageway)inspectionRouteRoad.Carriageway,
                    BothDirections = inspectionRouteRoad.BothDirections ?? false,
                    EntireRoad = inspectionRouteRoad.EntireRoad ?? true,
                    ChainageFrom = chainageFrom,
                    ChainageTo = chainageTo,
                    StartPoint = startPoint,
                    EndPoint = endPoint
                };
            }

            public AssetWithContractRoad AssetWithContractRoad { get; set; }

            public DatabaseValue.Carriageway? Carriageway { get; set; }

            public bool BothDirections { get; set; }

            public bool EntireRoad { get; set; }

            public int? ChainageFrom { get; set; }

            public int? ChainageTo { get; set; }

            public Point StartPoint { get; set; }

            public Point EndPoint { get; set; }
        }

        /// <summary>
        /// Outcome of a save or other-direction build. Besides the inspection, it hands back the
        /// resolved asset, any recomputed end points and the chainage ranges, so follow-up saves
        /// can reuse them without querying again.
        /// </summary>
        public class InspectionResult : IInspectionService.IInspectionResult
        {
            public bool Success { get; set; }

            public Inspection Inspection { get; set; }

            public AssetWithContractRoad AssetWithContractRoad { get; set; }

            public Point StartPoint { get; set; }

            public Point EndPoint { get; set; }

            /// <summary>
            /// SaveInspection fills this with a single element, which is null when the asset has no
            /// contract road.
            /// </summary>
            public List<ChainageRange> ContractChainageRanges { get; set; }

            /// <summary>
            /// Null when the asset has no contract road; otherwise one range per matching council
            /// road, possibly empty.
            /// </summary>
            public List<ChainageRange> CouncilChainageRanges { get; set; }
        }

        /// <summary>
        /// Static, so status inserts from every instance of this service run one at a time; a count
        /// of 1 makes it a mutual-exclusion lock.
        /// </summary>
        private static readonly SemaphoreSlim _createStatusLocker = new SemaphoreSlim(1, 1);

        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IClassificationService _classificationService;
        private readonly IContractReferenceService _contractReferenceService;
        private readonly IReadableRepositoryAsync<ContractRoad> _contractRoadRepository;
        private readonly IReadableRepositoryAsync<CouncilRoad> _councilRoadRepository;
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionGroupRepository;
        private readonly IWritableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
        private readonly IReadableRepositoryAsync<Job> _jobRepository;
        private readonly IPointService _pointService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;

        /// <summary>
        /// Dependencies are stored once; the inspection repository is exposed publicly as
        /// Repository instead of a private field.
        /// </summary>
        public InspectionService(
            IAssetWithContractRoadService assetWithContractRoadService,
            IClassificationService classificationService,
            IContractReferenceService contractReferenceService,
            IReadableRepositoryAsync<ContractRoad> contractRoadRepository,
            IReadableRepositoryAsync<CouncilRoad> councilRoadRepository,
            IWritableRepositoryAsync<Inspection> inspectionRepository,
            IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
            IWritableRepositoryAsync<InspectionStatus_> inspectionStatusRepository,
            IReadableRepositoryAsync<Job> jobRepository,
            IPointService pointService,
            IReadableRepositoryAsync<SystemUser> systemUserRepository)
        {
            _assetWithContractRoadService = assetWithContractRoadService;
            _classificationService = classificationService;
            _contractReferenceService = contractReferenceService;
            _contractRoadRepository = contractRoadRepository;
            _councilRoadRepository = councilRoadRepository;
            _inspectionGroupRepository = inspectionGroupRepository;
            _inspectionStatusRepository = inspectionStatusRepository;
            _jobRepository = jobRepository;
            _pointService = pointService;
            _systemUserRepository = systemUserRepository;
            Repository = inspectionRepository;
        }

        public IWritableRepositoryAsync<Inspection> Repository { get; }

        /// <summary>
        /// Returns the active (Status 0) inspections of a group, matched by numeric group id or,
        /// when given, by group UniqueID, oldest ActualModified first.
        /// </summary>
        public async Task<List<Inspection>> InspectionsWithGroupIdOrUniqueId(int inspectionGroupId, string inspectionGroupUniqueId)
        {
            // The UniqueID clause is added only for a non-null id and binds it through the ?
            // placeholder. The numeric id is an int, so it is interpolated directly.
            var orForUniqueId = inspectionGroupUniqueId == null ? "" : "(Inspection.InspectionGroupUniqueID is not null and Inspection.InspectionGroupUniqueID=?) or ";
            // LastRunningTime is the StatusDate of the newest status row with InspectionStatus 1
            // or 3. Ties on StatusDate fall back to the latest Modified, then the highest _id, so
            // exactly one row is chosen.
            var sqlQuery = $@"select Inspection.*,
                              (select StatusDate
                                from InspectionStatus
                                where InspectionID = Inspection._id
                                and (InspectionStatus.InspectionStatus = 1 or InspectionStatus.InspectionStatus = 3)
                                order by StatusDate desc, Modified desc, _id desc limit 1) as LastRunningTime
                              from Inspection
                              where ({orForUniqueId} Inspection.InspectionGroupID = {inspectionGroupId})
                              and Inspection.Status = 0
                              order by Inspection.ActualModified";

            // The argument array must match the placeholders: empty when the UniqueID clause was
            // left out, one value when it was included.
            var args = inspectionGroupUniqueId == null ? new object[0] : new object[] { inspectionGroupUniqueId };
            return await Repository.ExecuteQuery(sqlQuery, args);
        }

        public async Task<List<Inspection>> CompletedBefore(DateTime completedBefore)
        {
            // Joins each inspection to a single status row picked by the scalar subquery (Status
            // 0, InspectionStatus 5). It keeps those whose StatusDate is earlier than the cutoff,
            // which is converted with ToLong to compare with the stored value.
            return await Repository.ExecuteQuery(string.Format(@"select Inspection.* 
                                                    from Inspection
                                                    inner join InspectionStatus on InspectionStatus._id=(select _id from InspectionStatus where InspectionID=Inspection._id and InspectionStatus.Status={0} and InspectionStatus.InspectionStatus={1})
                                                    where InspectionStatus.StatusDate < {2}",
                                                            0,
                                                            5,
                                                            completedBefore.ToLong()));
        }

        /// <summary>
        /// Finds the active inspection that points back at the given id as its other-direction
        /// partner; null when there is none.
        /// </summary>
        public async Task<Inspection> OtherDirectionInspection(int inspectionID)
        {
            return (await Repository.WhereAsync(inspection => inspection.OtherDirectionInspectionID == inspectionID && inspection.Status == (int)DatabaseValue.Status.Active)).FirstOrDefault();
        }

        /// <summary>
        /// Collects the active inspections whose parent or other-direction link is the given id,
        /// plus each one's own other-direction partner, one level deep. For example, with parent
        /// 10, child 11, other-direction 12 of 10, and 13 as the partner of 11, the result holds
        /// 11, 12 and 13 once each.
        /// </summary>
        public async Task<List<Inspection>> ChildAndOtherDirectionInspections(int inspectionID)
        {
            var childInspections = await Repository.WhereAsync(inspection => (inspection.ParentInspectionID == inspectionID || inspection.OtherDirectionInspectionID == inspectionID) && inspection.Status == (int)DatabaseValue.Status.Active);
            var allChildInspections = new List<Inspection>();
            foreach (var childInspection in childInspections)
            {
                // Skips a row that refers to itself, so the starting inspection never appears in
                // its own list.
                if (childInspection._id != inspectionID)
                {
                    // Deduplicates by _id, because a row can arrive both directly and as another
                    // child's partner.
                    if (!allChildInspections.Any(i => i._id == childInspection._id))
                    {
                        allChildInspections.Add(childInspection);
                    }
                    var otherDirectionInspection = await OtherDirectionInspection(childInspection._id);
                    if (otherDirectionInspection != null && !allChildInspections.Any(i => i._id == otherDirectionInspection._id))
                    {
                        allChildInspections.Add(otherDirectionInspection);
                    }
                }
            }
            return allChildInspections;
        }

        /// <summary>
        /// Counts inspections changed since their last sync, or never synced at all, as pending
        /// uploads.
        /// </summary>
        public async Task<int> GetModifiedInspectionCount()
        {
            return await Repository.ExecuteScalarAsync<int>("select count(*) from Inspection where Modified > LastSync or LastSync is null");
        }

        /// <summary>
        /// Records a location-update status for one inspection; does nothing when no row matches
        /// the id.
        /// </summary>
        public async Task UpdateLastLocationInspectionStatus(MvxCoordinates coordinates, int? inspectionID)
        {
            var inspection = await Repository.FindAsync(i => i._id == inspectionID);
            if (inspection == null)
            {
                return;
            }
            await this.CreateStatus(inspection._id, inspection.UniqueID, DatabaseValue.InspectionStatus.LocationUpdated, coordinates);
        }

        /// <summary>
        /// Inserts one status row. It stamps the current user, the modified time and a fresh
        /// UniqueID. StatusDate defaults to now when no date is given.
        /// </summary>
        public async Task<InspectionStatus_> CreateStatus(int inspectionId, string inspectionUniqueId, DatabaseValue.InspectionStatus inspectionStatus, MvxCoordinates currentLocation, DateTime? statusDate = null)
        {
            var statusDateUnix = TimeUtility.UnixTimeFromDate(statusDate);
            var status = new InspectionStatus_
            {
                Modified = TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                InspectionID = inspectionId,
                InspectionUniqueID = inspectionUniqueId,
                InspectionStatus = (int)inspectionStatus,
                GPSLat = currentLocation?.Latitude == null ? (decimal?)null : (decimal)currentLocation.Latitude,
                GPSLong = currentLocation?.Longitude == null ? (decimal?)null : (decimal)currentLocation.Longitude,
                StatusDate = statusDateUnix ?? TimeUtility.UnixTime,
                UniqueID = Guid.NewGuid().ToString()
            };
            var success = false;
            try
            {
                // Waiting inside the try means the finally always releases. An exception from
                // WaitAsync would also trigger a release, though.
                await _createStatusLocker.WaitAsync();

                success = await _inspectionStatusRepository.InsertOrUpdateAsync(status) != 0;
            }
            catch (Exception e) 
            { 
                throw e; 
            }
            finally
            {
                _createStatusLocker.Release();
            }

            // A zero row count from the repository turns into a null return rather than an
            // exception, so callers must check for null.
            return success ? status : null;
        }

        /// <summary>
        /// Finds start and end points and chainages on the carriageway opposite to the
        /// inspection's. It returns null when there is no contract road for a partial-road
        /// inspection, or when neither end yields a point or a chainage. The override parameters
        /// replace the inspection's own chainage span.
        /// </summary>
        public async Task<PointsAndChainage> GetPointsAndTdisForOtherDirection(Inspection inspection, List<ChainageRange> applicableCouncilChainageRanges, List<ChainageRange> applicableContractChainageRanges, List<int> allowedCouncilIds, List<int> allowedContractIds, int? chainageFromOverride = null, int? chainageToOverride = null, List<Point> allPoints = null, List<int> preferredPointTypeIds = null)
        {
            var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();
            var pointsAndChainage = new PointsAndChainage();
            ContractRoad applicableContractRoad = null;

            var chainageFrom = chainageFromOverride ?? inspection.ChainageFrom;
            var chainageTo = chainageToOverride ?? inspection.ChainageTo;

            if (inspection.ContractID != null)
            {
                // Keeps the contract roads on the same contract and road that overlap the span.
                // Forward (0) compares against FromForward..ToForward, while reverse (1) compares
                // against ToReverse..FromReverse. For forward 200–500, roads 0–300 and 200–800
                // both overlap.
                var contractRoads = await _contractRoadRepository.WhereAsync(cr => cr.ContractID == inspection.ContractID && cr.RoadID == inspection.RoadID && ((inspection.Carriageway == 0 && chainageFrom < cr.ChainageToForward && cr.ChainageFromForward <= chainageTo) || (inspection.Carriageway == 1 && chainageFrom < cr.ChainageFromReverse && cr.ChainageToReverse <= chainageTo)));
                if (contractRoads != null && contractRoads.Count > 0)
                {
                    // Prefers the road whose start equals chainageFrom exactly; in the forward
                    // 200–500 example that is the 200–800 road. Otherwise the first overlapping
                    // row is used.
                    var contractRoad = inspection.Carriageway == 0 ? contractRoads.FirstOrDefault(cr => chainageFrom == cr.ChainageFromForward) : contractRoads.FirstOrDefault(cr => chainageFrom == cr.ChainageToReverse);
                    applicableContractRoad = contractRoad ?? contractRoads[0];
                }
            }

            // Entire-road inspections can fall back to the whole road when no contract road
            // matched. Partial ones need a contract road to anchor their points.
            if (inspection.EntireRoad)
            {
                if (applicableContractRoad != null)
                {
                    pointsAndChainage = await pointAndChainageService.GetPointsAndChainageForOtherDirectionUsingContractRoad((DatabaseValue.Carriageway)inspection.Carriageway, applicableContractRoad, preferredPointTypeIds);
                }
                else
                {
                    pointsAndChainage = await pointAndChainageService.GetPointsAndChainageForOtherDirectionUsingFullRoad(inspection.RoadID.GetValueOrDefault(), (DatabaseValue.Carriageway)inspection.Carriageway, inspection.ContractID);
                }
            }
            else if (applicableContractRoad != null)
            {
                pointsAndChainage = await pointAndChainageService.GetPointsAndChainageForOtherDirectionUsingPoints(inspection.StartPointID.GetValueOrDefault(), inspection.EndPointID.GetValueOrDefault(), chainageFrom, chainageTo, (DatabaseValue.Carriageway)inspection.Carriageway, applicableContractRoad, applicableCouncilChainageRanges, applicableContractChainageRanges, allowedCouncilIds, allowedContractIds, allPoints);
            }
            else
            {
                return null;
            }

            // Rejects a result with no end points and no chainages at either end, or no result at
            // all, so callers only see usable locations.
            if (pointsAndChainage?.StartPointAndChainage?.Point == null && pointsAndChainage?.EndPointAndChainage?.Point == null && (pointsAndChainage?.StartPointAndChainage?.Chainage == null && pointsAndChainage?.EndPointAndChainage?.Chainage == null || (pointsAndChainage == null)))
            {
                return null;
            }
            
            return pointsAndChainage;
        }

        /// <summary>
        /// Stamps ownership, group, contract and job data on the inspection and resolves its asset
        /// and contract road. It derives chainage ranges and, for entire-road route inspections,
        /// start and end points, then inserts or updates the row. The returned StartPoint and
        /// EndPoint are null unless they were recomputed here.
        /// </summary>
        public async Task<IInspectionService.IInspectionResult> SaveInspection(InspectionWithRouteRoad inspectionWithRouteRoad, AssetWithContractRoad assetWithContractRoad, InspectionGroup inspectionGroup, int contractId, SystemUser currentUser, int? jobId, string jobUniqueId, int? capitalWorkId, List<int> allowedCouncilIds, bool applyContractReferenceValues, int? inspectionTypeID = null, SaveInspectionPreload preload = null)
        {
            Job job = null;
            // A job found by UniqueID overrides the passed jobId; when no job is found, the passed
            // id and UniqueID are kept as given.
            if (!String.IsNullOrWhiteSpace(jobUniqueId))
            {
                job = await _jobRepository.FindAsync(j => j.UniqueID == jobUniqueId);
            }
            var inspection = inspectionWithRouteRoad.Inspection;
            try
            {
                // For contract 90, when an already-stored inspection with a negative group id is
                // being moved to the new group, a critical log entry is written. Any failure while
                // logging is swallowed so the save still goes ahead.
                if (inspection.ContractID == 90 && inspection._id > 0 && inspection.InspectionGroupID < 0)
                {
                    var logService = Mvx.IoCProvider.Resolve<ILogService>();
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await logService.AddServerAndLocalLog(LogLevel.Critical, "DEBUG", $"Inspection {inspection._id} is having its InspectionGroupID set to {inspectionGroup._id} in InspectionService.SaveInspection", fullSyncService.LastUsedHost);
                }
            }
            catch { }
            
            inspection.ActualModified = TimeUtility.UnixTime;
            inspection.Modified = TimeUtility.UnixTime;
            inspection.ModifiedUserID = App.UserID;
            inspection.InspectedByFirstName = currentUser.Firstname;
            inspection.InspectedByLastName = currentUser.Lastname;
            inspection.InspectionGroupID = inspectionGroup._id;
            inspection.InspectionGroupUniqueID = inspectionGroup.UniqueID;
            inspection.ContractID = contractId;
            inspection.JobID = job?._id ?? jobId;
            inspection.JobUniqueID = job?.UniqueID ?? jobUniqueId;
            inspection.CapitalWorkID = capitalWorkId;
            // An existing UniqueID is kept; only inspections without one get a new GUID.
            inspection.UniqueID = inspection.UniqueID ?? Guid.NewGuid().ToString();

            // Asset lookup falls through three levels: the route road's contract road (this
            // replaces any asset passed in), then asset plus carriageway and start chainage, then
            // the asset id alone.
            if (inspectionWithRouteRoad.InspectionRouteRoad?.ContractRoadID != null)
            {
                assetWithContractRoad = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(inspection.AssetID.GetValueOrDefault(), inspectionWithRouteRoad.InspectionRouteRoad.ContractRoadID, true);
            }

            var carriageway = inspection.Carriageway == null ? (DatabaseValue.Carriageway?)null : (DatabaseValue.Carriageway)inspection.Carriageway;
            if ((assetWithContractRoad == null && inspection.Carriageway != null && inspection.ChainageFrom != null))
            {
                assetWithContractRoad = await _assetWithContractRoadService.WithAssetIdAndChainage(inspection.AssetID.GetValueOrDefault(), contractId, (DatabaseValue.Carriageway)carriageway, (int)inspection.ChainageFrom, true);
            }

            if (assetWithContractRoad == null)
            {
                assetWithContractRoad = await _assetWithContractRoadService.WithAssetId(inspection.AssetID.GetValueOrDefault());
            }

            // When chainage is missing or the whole road is covered, the route span comes from the
            // asset's contract road for the carriageway. Forward uses FromForward→ToForward;
            // otherwise ToReverse→FromReverse. For example, forward with FromForward 0 and
            // ToForward 1200 gives a span of 0 to 1200.
            var routeFrom = (inspection.ChainageFrom == null || inspection.EntireRoad) ? (inspection.Carriageway == 0 ? assetWithContractRoad.ChainageFromForward : assetWithContractRoad.ChainageToReverse) : (int?)inspection.ChainageFrom;
            var routeTo = (inspection.ChainageTo == null || inspection.EntireRoad) ? (inspection.Carriageway == 0 ? assetWithContractRoad.ChainageToForward : assetWithContractRoad.ChainageFromReverse) : (int?)inspection.ChainageTo;

            // A null carriageway becomes the enum's default value when building both range lists.
            var councilChainageRanges = await this.CouncilRangeForAsset(assetWithContractRoad, allowedCouncilIds, carriageway.GetValueOrDefault());
            var contractChainageRanges = new List<ChainageRange>();
            contractChainageRanges.Add(this.ContractRangeForAsset(assetWithContractRoad, carriageway.GetValueOrDefault()));

            Point startPoint = null;
            Point endPoint = null;

            // Points are recomputed only for entire-road inspections tied to a route-road contract
            // road with a known carriageway and both span ends; other inspections keep their
            // stored point ids.
            if (inspection.EntireRoad && inspectionWithRouteRoad.InspectionRouteRoad?.ContractRoadID != null && inspection.Carriageway != null && routeFrom != null && routeTo != null)
            {
                //when entire road of an existing inspection turned on by the user - get the existing items of the inspection
                var contractRoad = await _contractRoadRepository.FindAsync(inspectionWithRouteRoad.InspectionRouteRoad.ContractRoadID);

                int? roadId = contractRoad?.RoadID;

                startPoint = await _pointService.GetStartPoint(roadId.GetValueOrDefault(), (DatabaseValue.Carriageway)inspection.Carriageway, (int)routeFrom, (int)routeTo, councilChainageRanges, contractChainageRanges, inspection.ContractID);
                // A point that is not found clears the stored id and UniqueID rather than leaving
                // the old ones.
                inspection.StartPointID = startPoint?._id;
                inspection.StartPointUniqueID = startPoint?.UniqueID;

                endPoint = await _pointService.GetEndPoint(roadId.GetValueOrDefault(), (DatabaseValue.Carriageway)inspection.Carriageway, (int)routeFrom, (int)routeTo, councilChainageRanges, contractChainageRanges, inspection.ContractID);
                inspection.EndPointID = endPoint?._id;
                inspection.EndPointUniqueID = endPoint?.UniqueID;
            }

            if (applyContractReferenceValues)
            {
                // A preloaded classification id skips the classification lookup. That lookup uses
                // the asset, road, start point, carriageway and chainages resolved above.
                var classificationId = preload?.ClassificationId ?? (await _classificationService.GetClassification(assetWithContractRoad.AssetID, inspection.ContractID.GetValueOrDefault(), assetWithContractRoad.AssetTypeID, (int?)assetWithContractRoad.RoadID, inspection.StartPointID, carriageway, inspection.ChainageFrom, inspection.ChainageTo))?._id;
                await ApplyContractReferenceValues(inspection, assetWithContractRoad?.ContractRoadID, classificationId, preload?.ContractReferences);
            }

            var result = await Repository.InsertOrUpdateAsync(inspection);
            
            // Success reflects a non-zero repository result; the ranges are returned so
            // other-direction and child saves can reuse them.
            return new InspectionResult { Success = result == 0 ? false : true, AssetWithContractRoad = assetWithContractRoad, Inspection = inspection, StartPoint = startPoint, EndPoint = endPoint, ContractChainageRanges = contractChainageRanges, CouncilChainageRanges = councilChainageRanges };
        }

        /// <summary>
        /// Saves a primary inspection, then its other-direction partner, then one child per extra
        /// inspection type and each child's partner. Rows in nonPrimaryInspections that already
        /// link to the primary or a child are reused rather than created. Only the primary's result
        /// is returned.
        /// </summary>
        public async Task<IInspectionService.IInspectionResult> SaveNewInspectionAndChildren(InspectionWithRouteRoad inspectionWithRouteRoad, InspectionGroup inspectionGroup, List<int> otherInspectionTypeIDs, int contractID, int? jobID, string jobUniqueID, int? capitalWorkID, List<Inspection> nonPrimaryInspections, int? assignedUserId, SaveInspectionPreload preload = null)
        {
            var currentUser = await _systemUserRepository.FindAsync(App.UserID);
            var allowedCouncilIds = (await Extras.UserValues.CouncilIds(filterOutNotPreferred: true)).ToList();

            // A group without a Modified value is stored first, so the inspections saved below
            // take its _id and UniqueID.
            if (!inspectionGroup.Modified.HasValue)
            {
                await _inspectionGroupRepository.InsertOrUpdateAsync(inspectionGroup);
            }

            var mainSaveResult = await SaveInspection(inspectionWithRouteRoad, null, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, true, preload: preload);
            var inspectionLocation = InspectionLocationDetails.FromInspection(mainSaveResult.Inspection, mainSaveResult.AssetWithContractRoad, mainSaveResult.StartPoint, mainSaveResult.EndPoint);

            // SaveInspection returns points only when it recomputed them, so in every other case
            // they are read back by the stored ids. End is reloaded together with start.
            if (inspectionLocation.StartPoint == null)
            {
                inspectionLocation.StartPoint = await _pointService.Repository.FindAsync(mainSaveResult.Inspection.StartPointID);
                inspectionLocation.EndPoint = await _pointService.Repository.FindAsync(mainSaveResult.Inspection.EndPointID);
            }

            if (mainSaveResult.Inspection.BothDirections)
            {
                // An existing partner matches by the primary's UniqueID or by its _id; the
                // UniqueID check is skipped when the candidate has none.
                var nonPrimary = nonPrimaryInspections?.FirstOrDefault(candidate => (candidate.OtherDirectionInspectionUniqueID != null && candidate.OtherDirectionInspectionUniqueID == mainSaveResult.Inspection.UniqueID) || candidate.OtherDirectionInspectionID == mainSaveResult.Inspection._id);
                if (nonPrimary != null)
                {
                    nonPrimary.OtherDirectionInspectionID = mainSaveResult.Inspection._id;
                    nonPrimary.Reference1 = mainSaveResult.Inspection.Reference1;
                    nonPrimary.Reference2 = mainSaveResult.Inspection.Reference2;
                    nonPrimary.EstimatedDuration = mainSaveResult.Inspection.EstimatedDuration;
                    // The partner takes the primary's references and duration, and is saved with
                    // contract reference values off so those copied values are not replaced.
                    await SaveInspection(new InspectionWithRouteRoad { Inspection = nonPrimary, InspectionRouteRoad = inspectionWithRouteRoad.InspectionRouteRoad }, mainSaveResult.AssetWithContractRoad, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, false);
                }
                else
                {
                    var otherDirectionInspection = await CreateInspectionForOtherDirection(mainSaveResult.Inspection, mainSaveResult.AssetWithContractRoad, mainSaveResult.ContractChainageRanges, mainSaveResult.CouncilChainageRanges, allowedCouncilIds);
                    otherDirectionInspection.Inspection.Reference1 = mainSaveResult.Inspection.Reference1;
                    otherDirectionInspection.Inspection.Reference2 = mainSaveResult.Inspection.Reference2;
                    otherDirectionInspection.Inspection.EstimatedDuration = mainSaveResult.Inspection.EstimatedDuration;
                    await SaveInspection(new InspectionWithRouteRoad { Inspection = otherDirectionInspection.Inspection, InspectionRouteRoad = inspectionWithRouteRoad.InspectionRouteRoad }, mainSaveResult.AssetWithContractRoad, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, false);
                    // Newly created partners are added to the caller's list, so later matching and
                    // the caller see them.
                    nonPrimaryInspections?.Add(otherDirectionInspection.Inspection);
                }
            }

            // Child objects are always built. When an existing child of the same type is found
            // below, the built one is discarded.
            var otherInspectionTypeInspections = await CreateRouteInspectionsForInspectionTypes(mainSaveResult.Inspection, inspectionWithRouteRoad.InspectionRouteRoad, inspectionLocation, mainSaveResult.Inspection.InspectionTypeID, mainSaveResult.Inspection.ContractID, otherInspectionTypeIDs, assignedUserId);

            foreach (var otherInspectionTypeInspection in otherInspectionTypeInspections)
            {
                var nonPrimary = nonPrimaryInspections?.FirstOrDefault(candidate => candidate.InspectionTypeID == otherInspectionTypeInspection.InspectionTypeID && ((candidate.ParentInspectionUniqueID != null && candidate.ParentInspectionUniqueID == mainSaveResult.Inspection.UniqueID) || candidate.ParentInspectionID == mainSaveResult.Inspection._id));
                if (nonPrimary != null)
                {
                    nonPrimary.ParentInspectionID = mainSaveResult.Inspection._id;
                }
                
                // Children are saved with contract reference values on, so a fresh child takes the
                // references for its own inspection type.
                var otherTypeResult = nonPrimary != null
                    ? await SaveInspection(new InspectionWithRouteRoad { Inspection = nonPrimary, InspectionRouteRoad = inspectionWithRouteRoad.InspectionRouteRoad }, mainSaveResult.AssetWithContractRoad, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, true)
                    : await SaveInspection(new InspectionWithRouteRoad { Inspection = otherInspectionTypeInspection, InspectionRouteRoad = inspectionWithRouteRoad.InspectionRouteRoad }, mainSaveResult.AssetWithContractRoad, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, true);

                if (mainSaveResult.Inspection.BothDirections)
                {
                    // Each child's partner is matched against that child's UniqueID or _id, not
                    // the primary's.
                    var nonPrimary2 = nonPrimaryInspections?.FirstOrDefault(candidate => (candidate.OtherDirectionInspectionUniqueID != null && candidate.OtherDirectionInspectionUniqueID == otherTypeResult.Inspection.UniqueID) || candidate.OtherDirectionInspectionID == otherTypeResult.Inspection._id);
                    if (nonPrimary2 != null)
                    {
                        nonPrimary2.OtherDirectionInspectionID = otherTypeResult.Inspection._id;
                        nonPrimary2.Reference1 = mainSaveResult.Inspection.Reference1;
                        nonPrimary2.Reference2 = mainSaveResult.Inspection.Reference2;
                        nonPrimary2.EstimatedDuration = mainSaveResult.Inspection.EstimatedDuration;
                        await SaveInspection(new InspectionWithRouteRoad { Inspection = nonPrimary2, InspectionRouteRoad = inspectionWithRouteRoad.InspectionRouteRoad }, otherTypeResult.AssetWithContractRoad, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, false);
                    }
                    else
                    {
                        // The child's partner is built from the child's own asset but reuses the
                        // primary's ranges.
                        var otherDirectionInspection2 = await CreateInspectionForOtherDirection(otherTypeResult.Inspection, otherTypeResult.AssetWithContractRoad, mainSaveResult.ContractChainageRanges, mainSaveResult.CouncilChainageRanges, allowedCouncilIds);
                        otherDirectionInspection2.Inspection.Reference1 = mainSaveResult.Inspection.Reference1;
                        otherDirectionInspection2.Inspection.Reference2 = mainSaveResult.Inspection.Reference2;
                        otherDirectionInspection2.Inspection.EstimatedDuration = mainSaveResult.Inspection.EstimatedDuration;
                        await SaveInspection(new InspectionWithRouteRoad { Inspection = otherDirectionInspection2.Inspection, InspectionRouteRoad = inspectionWithRouteRoad.InspectionRouteRoad }, otherDirectionInspection2.AssetWithContractRoad, inspectionGroup, contractID, currentUser, jobID, jobUniqueID, capitalWorkID, allowedCouncilIds, false);
                        nonPrimaryInspections?.Add(otherDirectionInspection2.Inspection);
                    }
                }
            }

            return mainSaveResult;
        }

        /// <summary>
        /// Fills references and estimated duration only when at least one of the three is missing.
        /// It then overwrites all three from the first contract reference. A passed-in list skips
        /// the service lookup; an empty list leaves the inspection unchanged.
        /// </summary>
        private async Task ApplyContractReferenceValues(Inspection inspection, int? contractRoadId, int? classificationId, List<ContractReference> contractReferences = null)
        {
            if (inspection.Reference1 == null || inspection.Reference2 == null || inspection.EstimatedDuration == null)
            {
                contractReferences = contractReferences ?? await _contractReferenceService.ForInspection(inspection.ContractID.GetValueOrDefault(), inspection.AssetID, contractRoadId, classificationId, inspection.InspectionTypeID);
                if (!contractReferences.IsNullOrEmpty())
                {
                    inspection.Reference1 = contractReferences[0].Reference1;
                    inspection.Reference2 = contractReferences[0].Reference2;
                    inspection.EstimatedDuration = contractReferences[0].EstimatedDuration;
                }
            }
        }

        /// <summary>
        /// Without a contract road there is no contract range; otherwise the asset's four chainage
        /// bounds are combined for the carriageway.
        /// </summary>
        private ChainageRange ContractRangeForAsset(AssetWithContractRoad assetWithContractRoad, DatabaseValue.Carriageway carriageway)
        {
            if (assetWithContractRoad?.ContractRoadID == null)
            {
                return null;
            }
            return ChainageRange.CreateFromChainage(carriageway, assetWithContractRoad.ChainageFromForward, assetWithContractRoad.ChainageToForward, assetWithContractRoad.ChainageFromReverse, assetWithContractRoad.ChainageToReverse);
        }

        private async Task<List<ChainageRange>> CouncilRangeForAsset(AssetWithContractRoad assetWithContractRoad, List<int> allowedCouncilIds, DatabaseValue.Carriageway carriageway)
        {
            // Null here, as opposed to an empty list, tells callers the asset has no contract road
            // at all.
            if (assetWithContractRoad?.ContractRoadID == null)
            {
                return null;
            }

            var chainageRanges = new List<ChainageRange>();
            // Filters council roads on the same road whose council is in allowedCouncilIds, and
            // only live rows with Status 0.
            var councilRoads = await _councilRoadRepository.WhereAsync(cr => allowedCouncilIds.Contains(cr.CouncilID) && assetWithContractRoad.RoadID == cr.RoadID && cr.Status == (int)DatabaseValue.Status.Active);
            // Each matching council road contributes exactly one range, so no matches yields an
            // empty list.
            foreach (var councilRoad in councilRoads)
            {
                var chainageRange = ChainageRange.CreateFromChainage(carriageway, councilRoad.ChainageFromForward, councilRoad.ChainageToForward, councilRoad.ChainageFromReverse, councilRoad.ChainageToReverse);
                chainageRanges.Add(chainageRange);
            }

            return chainageRanges;
        }

        /// <summary>
        /// Builds, without saving, one child inspection per requested type id in list order. Each
        /// is linked to the parent by id and UniqueID. An empty type list yields an empty list.
        /// </summary>
        public async Task<List<Inspection>> CreateRouteInspectionsForInspectionTypes(Inspection inspection, InspectionRouteRoad routeRoad, IInspectionService.IInspectionLocationDetails inspectionLocation, int inspectionTypeId, int? contractId, List<int> childInspectionTypeIds, int? assignedUserId)
        {
            var childInspections = new List<Inspection>();
            foreach (var childInspectionTypeId in childInspectionTypeIds)
            {
                childInspections.Add(await CreateRouteInspectionForInspectionType(routeRoad, inspectionLocation, childInspectionTypeId, contractId, parentInspectionID: inspection._id, parentInspectionUniqueID: inspection.UniqueID, assignedUserId));
            }

            // A parent covering both directions forces the flag on every child, whatever the route
            // road says.
            if (inspection?.BothDirections == true)
            {
                foreach (var childInspection in childInspections)
                {
                    childInspection.BothDirections = true;
                }
            }

            return childInspections;
        }

        /// <summary>
        /// Builds, without saving, an entire-road inspection for one type at the given location.
        /// The caller must persist it, usually through SaveInspection.
        /// </summary>
        public async Task<Inspection> CreateRouteInspectionForInspectionType(InspectionRouteRoad routeRoad, IInspectionService.IInspectionLocationDetails inspectionLocation, int inspectionTypeID, int? contractID, int? parentInspectionID, string parentInspectionUniqueID, int? assignedUserId)
        {
            // The location's asset is used when present; otherwise the service is asked with the
            // location's ids, each defaulting to 0.
            var assetWithContractRoad = inspectionLocation.AssetWithContractRoad ?? await _assetWithContractRoadService.WithAssetIdAndContractRoadId(inspectionLocation?.AssetWithContractRoad?.AssetID ?? 0, inspectionLocation?.AssetWithContractRoad?.ContractRoadID ?? 0, false);
            var inspection = new Inspection()
            {
                CreatedDate = TimeUtility.UnixTimeLocal,
                CreatedUserID = App.UserID,
                ActualModified = TimeUtility.UnixTime,
                ContractID = contractID,
                InspectionTypeID = inspectionTypeID,
                AssetID = assetWithContractRoad?.AssetID,
                AssetUniqueID = assetWithContractRoad?.AssetUniqueID,
                ContractRoadID = assetWithContractRoad?.ContractRoadID,
                ContractRoadUniqueID = assetWithContractRoad?.ContractRoadUniqueID,
                RoadID = assetWithContractRoad?.RoadID,
                RoadUniqueID = assetWithContractRoad?.RoadUniqueID,
                Carriageway = routeRoad?.Carriageway ?? (inspectionLocation?.Carriageway == null ? (int?)null : (int?)inspectionLocation.Carriageway),
                BothDirections = routeRoad?.BothDirections ?? inspectionLocation?.BothDirections ?? false,
                EntireRoad = true,
                ChainageFrom = inspectionLocation?.ChainageFrom,
                ChainageTo = inspectionLocation?.ChainageTo,
                StartPointID = inspectionLocation?.StartPoint?._id,
                StartPointUniqueID = inspectionLocation?.StartPoint?.UniqueID,
                EndPointID = inspectionLocation?.EndPoint?._id,
                EndPointUniqueID = inspectionLocation?.EndPoint?.UniqueID,
                ParentInspectionID = parentInspectionID,
                ParentInspectionUniqueID = parentInspectionUniqueID,
                AssignedUserID = assignedUserId,
                AutoPilot = false,
                NotificationSent = false,
                UniqueID = Guid.NewGuid().ToString()
            };

            return inspection;
        }

        /// <summary>
        /// Clones the inspection onto the opposite carriageway and links the copy back to the
        /// source. It fills the copy's chainages and points from GetPointsAndTdisForOtherDirection.
        /// The copy is not saved here and Success is always true.
        /// </summary>
        public async Task<IInspectionService.IInspectionResult> CreateInspectionForOtherDirection(Inspection inspection, AssetWithContractRoad assetWithContractRoad, List<ChainageRange> contractChainageRanges, List<ChainageRange> councilChainageRanges, List<int> allowedCouncilIds)
        {
            // Carriageway 0 becomes 1 and any other value becomes 0. A null carriageway counts as
            // 0, so it becomes 1.
            var otherDirection = inspection.Carriageway.GetValueOrDefault() == 0 ? 1 : 0;
            var otherDirectionInspection = inspection.Clone() as Inspection;
            // Clearing _id and issuing a new UniqueID keeps the copy distinct from the source row.
            otherDirectionInspection._id = 0;
            otherDirectionInspection.UniqueID = Guid.NewGuid().ToString();
            otherDirectionInspection.Carriageway = otherDirection;
            otherDirectionInspection.OtherDirectionInspectionID = inspection._id;
            otherDirectionInspection.OtherDirectionInspectionUniqueID = inspection.UniqueID;

            // Only the inspection's own contract is allowed when searching for points.
            var pointsAndChainage = await this.GetPointsAndTdisForOtherDirection(inspection, councilChainageRanges, contractChainageRanges, allowedCouncilIds, new List<int> { inspection.ContractID.GetValueOrDefault() });
            // The smaller chainage becomes ChainageFrom, and the points follow the same order.
            // Start 900 and end 300 give From 300, To 900, with the start point taken from the
            // end. If either chainage is null the comparison is false, so the end values fill the
            // start fields. No result clears all six fields.
            otherDirectionInspection.ChainageFrom = pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage ? pointsAndChainage?.StartPointAndChainage?.Chainage : pointsAndChainage?.EndPointAndChainage?.Chainage;
            otherDirectionInspection.ChainageTo = pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage ? pointsAndChainage?.EndPointAndChainage?.Chainage : pointsAndChainage?.StartPointAndChainage?.Chainage;
            otherDirectionInspection.StartPointID = pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage ? pointsAndChainage?.StartPointAndChainage?.Point?._id : pointsAndChainage?.EndPointAndChainage?.Point?._id;
            otherDirectionInspection.StartPointUniqueID = pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage ? pointsAndChainage?.StartPointAndChainage?.Point?.UniqueID : pointsAndChainage?.EndPointAndChainage?.Point?.UniqueID;
            otherDirectionInspection.EndPointID = pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage ? pointsAndChainage?.EndPointAndChainage?.Point?._id : pointsAndChainage?.StartPointAndChainage?.Point?._id;
            otherDirectionInspection.EndPointUniqueID = pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage ? pointsAndChainage?.EndPointAndChainage?.Point?.UniqueID : pointsAndChainage?.StartPointAndChainage?.Point?.UniqueID;

            // StartPoint and EndPoint keep the service's order, which can differ from the sorted
            // ids stored on the inspection.
            var startPoint = pointsAndChainage?.StartPointAndChainage?.Point;
            var endPoint = pointsAndChainage?.EndPointAndChainage?.Point;

            return new InspectionResult
            {
                Inspection = otherDirectionInspection,
                AssetWithContractRoad = assetWithContractRoad,
                StartPoint = startPoint,
                EndPoint = endPoint,
                Success = true,
                ContractChainageRanges = contractChainageRanges,
                CouncilChainageRanges = councilChainageRanges
            };
        }

        /// <summary>
        /// Writes the same status, location and date for the inspection first and then for each
        /// related inspection. Each write goes through CreateStatus separately, so an exception
        /// stops the remaining ones.
        /// </summary>
        public async Task AddStatusForInspectionAndChildren(Inspection inspection, DatabaseValue.InspectionStatus newStatus, List<Inspection> otherInspections = null, MvxCoordinates currentLocation = null, DateTime? statusDate = null)
        {
            await this.CreateStatus(inspection._id, inspection.UniqueID, newStatus, currentLocation, statusDate);
            // Without a supplied list, the children and other-direction partners are looked up,
            // one level deep as described in ChildAndOtherDirectionInspections.
            if (otherInspections == null)
            {
                otherInspections = await ChildAndOtherDirectionInspections(inspection._id);
            }

            foreach (var otherInspection in otherInspections)
            {
                await this.CreateStatus(otherInspection._id, otherInspection.UniqueID, newStatus, currentLocation, statusDate);
            }
        }
    }
}
