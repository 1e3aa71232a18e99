/*
 * Declares the inspection data contract. It covers lookups by group, by parent and by completion
 * time, and a count of modified inspections. It builds route inspections per inspection type,
 * including child types, and saves inspections against chainage ranges and allowed council and
 * contract IDs. It also records status changes with optional coordinates and date. Two nested
 * interfaces describe the location passed into route creation and the result handed back by the
 * create-for-other-direction and save calls. A caller can therefore read Success, the chosen start
 * and end points and the applied chainage ranges from one object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels;
using MvvmCross.Plugin.Location;

namespace NormeTix.Data.DataServices.Inspections
{
    public interface IInspectionService
    {
        IWritableRepositoryAsync<Inspection> Repository { get; }
        /// <summary>
        /// Takes both a numeric group ID and a string unique ID together; the signature has no
        /// overload that uses either one alone.
        /// </summary>
        Task<List<Inspection>> InspectionsWithGroupIdOrUniqueId(int inspectionGroupId, string inspectionGroupUniqueId);
        Task<List<Inspection>> ChildAndOtherDirectionInspections(int inspectionID);
        Task<List<Inspection>> CompletedBefore(DateTime completedBefore);
        Task<int> GetModifiedInspectionCount();
        /// <summary>
        /// Both chainage overrides, allPoints and preferredPointTypeIds default to null. A call can
        /// therefore supply just the inspection, the two chainage range lists and the two
        /// allowed-ID lists.
        /// </summary>
        Task<PointsAndChainage> GetPointsAndTdisForOtherDirection(Inspection inspection, List<ChainageRange> applicableCouncilChainageRanges, List<ChainageRange> applicableContractChainageRanges, List<int> allowedCouncilIds, List<int> allowedContractIds, int? chainageFromOverride = null, int? chainageToOverride = null, List<Point> allPoints = null, List<int> preferredPointTypeIds = null);
        /// <summary>
        /// Takes a parent Inspection, one inspection type ID and a list of child inspection type
        /// IDs, and returns a list. contractId and assignedUserId are nullable.
        /// </summary>
        Task<List<Inspection>> CreateRouteInspectionsForInspectionTypes(Inspection inspection, InspectionRouteRoad routeRoad, IInspectionLocationDetails inspectionLocation, int inspectionTypeId, int? contractId, List<int> childInspectionTypeIds, int? assignedUserId);
        /// <summary>
        /// Singular form: it takes a nullable parentInspectionID plus a parentInspectionUniqueID
        /// string instead of a parent Inspection object, and returns one Inspection.
        /// </summary>
        Task<Inspection> CreateRouteInspectionForInspectionType(InspectionRouteRoad routeRoad, IInspectionLocationDetails inspectionLocation, int inspectionTypeID, int? contractID, int? parentInspectionID, string parentInspectionUniqueID, int? assignedUserId);
        /// <summary>
        /// Returns the nested IInspectionResult, so the success flag, the asset road, the points
        /// and both range lists come back in one object.
        /// </summary>
        Task<IInspectionResult> CreateInspectionForOtherDirection(Inspection inspection, AssetWithContractRoad assetWithContractRoad, List<ChainageRange> contractChainageRanges, List<ChainageRange> councilChainageRanges, List<int> allowedCouncilIds);
        /// <summary>
        /// inspectionTypeID and preload are optional and default to null. jobId and capitalWorkId
        /// are nullable but must still be passed. applyContractReferenceValues is a required bool
        /// with no default.
        /// </summary>
        Task<IInspectionResult> SaveInspection(InspectionWithRouteRoad inspectionWithRouteRoad, AssetWithContractRoad assetWithContractRoad, InspectionGroup inspectionGroup, int contractId, SystemUser currentUser, int? jobId, string jobUniqueId, int? capitalWorkId, List<int> allowedCouncilIds, bool applyContractReferenceValues, int? inspectionTypeID = null, SaveInspectionPreload preload = null);
        /// <summary>
        /// Besides the primary inspectionWithRouteRoad, it takes lists of other inspection type IDs
        /// and non-primary inspections. As in SaveInspection, preload defaults to null.
        /// </summary>
        Task<IInspectionResult> SaveNewInspectionAndChildren(InspectionWithRouteRoad inspectionWithRouteRoad, InspectionGroup inspectionGroup, List<int> otherInspectionTypeIDs, int contractID, int? jobID, string jobUniqueID, int? capitalWorkID, List<Inspection> nonPrimaryInspections, int? assignedUserId, SaveInspectionPreload preload = null);
        /// <summary>
        /// otherInspections, currentLocation and statusDate all default to null, so the minimal
        /// call passes only the inspection and a DatabaseValue.InspectionStatus value.
        /// </summary>
        Task AddStatusForInspectionAndChildren(Inspection inspection, DatabaseValue.InspectionStatus newStatus, List<Inspection> otherInspections = null, MvxCoordinates currentLocation = null, DateTime? statusDate = null);
        Task UpdateLastLocationInspectionStatus(MvxCoordinates coordinates, int? inspectionID);
        /// <summary>
        /// Needs both the int ID and the string unique ID of the inspection. Unlike
        /// AddStatusForInspectionAndChildren, currentLocation has no default, so every call must
        /// pass it, even if only as null.
        /// </summary>
        Task<InspectionStatus_> CreateStatus(int inspectionId, string inspectionUniqueId, DatabaseValue.InspectionStatus newStatus, MvxCoordinates currentLocation, DateTime? statusDate = null);

        /// <summary>
        /// Nested in IInspectionService, so outside code names it
        /// IInspectionService.IInspectionLocationDetails. Carriageway and both chainages are
        /// nullable, while BothDirections and EntireRoad are plain bools that always hold true or
        /// false.
        /// </summary>
        public interface IInspectionLocationDetails
        {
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
        /// Every property has a public setter, so any holder of the result can change it.
        /// </summary>
        public interface IInspectionResult
        {
            public bool Success { get; set; }
            public Inspection Inspection { get; set; }
            public AssetWithContractRoad AssetWithContractRoad { get; set; }
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }
            public List<ChainageRange> ContractChainageRanges { get; set; }
            public List<ChainageRange> CouncilChainageRanges { get; set; }
        }
    }
}
