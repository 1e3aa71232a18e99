/*
 * Declares a service that reads inspection list items and locations from an InspectionFilter. It
 * returns sorted lists, single inspections, and one item by group, inspection or container. It
 * also gives counts overall or per inspection type, and surveillance or inspection locations.
 */
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace NormeTix.Data.DataServices.InspectionList
{
    /// <summary>
    /// The values run from 4 to 7, so default(InspectionForListSortOrder), which is 0, matches no
    /// member.
    /// </summary>
    public enum InspectionForListSortOrder
    {
        ChainageForward = 4,
        ChainageReverse = 5,
        ModifiedDate = 6,
        ScheduledDate = 7,
    }

    public interface IInspectionForListService
    {
        Task<List<InspectionListItem>> GetListData(InspectionFilter filter, InspectionForListSortOrder sortOrder);
        Task<List<InspectionListItem>> GetSingleInspections(InspectionFilter filter, bool onlyReturnCoreFields = true, InspectionForListSortOrder? sortOrder = null);
        Task<InspectionListItem> GetInspectionItem(int? inspectionGroupId, int? inspectionId, int? inspectionContainerID = null);

        /// <summary>
        /// countIndividualRouteInspections defaults to false, and GetCountGroupedByInspectionType
        /// returns a count per inspection type for the same filter.
        /// </summary>
        Task<int> GetCount(InspectionFilter filter, bool countIndividualRouteInspections = false);
        Task<List<GroupInspectionCount>> GetCountGroupedByInspectionType(InspectionFilter filter);

        Task<List<InspectionLocation>> GetSurveillanceLocations(InspectionFilter filter);
        /// <summary>
        /// This overload takes optional inspection IDs and three flags, all defaulting to false,
        /// named for excluding the group from the query, including route inspections and including
        /// other directions. The overload below takes only lists of group and inspection IDs.
        /// </summary>
        Task<List<InspectionLocation>> GetInspectionLocations(InspectionFilter filter, List<int> inspectionIDs = null, bool excludeGroupFromQuery = false, bool includeInspectionsInRoutes = false, bool includeOtherDirections = false);
        Task<List<InspectionLocation>> GetInspectionLocations(List<int> inspectionGroupIds, List<int> inspectionIds);
        Task<List<InspectionLocation>> GetLocationsForInspectionID(int inspectionID);
    }


}
