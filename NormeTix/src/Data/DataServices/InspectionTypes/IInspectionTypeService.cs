/*
 * Declares the inspection type data contract. It has a writable InspectionType repository, a
 * filtered query, and a child-type lookup under a parent for one contract. It also has
 * surveillance and module queries over lists of contract IDs, one of which pairs each type with
 * its contract.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.InspectionTypes
{
    public interface IInspectionTypeService
    {
        IWritableRepositoryAsync<InspectionType> Repository { get; }
        /// <summary>
        /// This takes the concrete InspectionTypeFilter class, not IInspectionTypeFilter, so
        /// another implementation of that interface can't be passed here.
        /// </summary>
        Task<List<InspectionType>> GetInspectionTypes(InspectionTypeFilter filter);
        Task<List<InspectionType>> GetChildInspectionTypes(int parentInspectionType, int contractID, int? assetTypeID);
        Task<List<InspectionType>> GetSurveillanceInspectionTypes(List<int> contractIDs);
        Task<List<InspectionTypeAndContract>> GetSurveillanceInspectionTypesWithContract(List<int> contractIds);
        /// <summary>
        /// category defaults to null, so callers can query by contract IDs alone.
        /// </summary>
        Task<List<InspectionType>> GetModuleInspectionTypes(List<int> contractIds, int? category = null);
    }
}
