/*
 * Serves inspection groups from an injected writable async repository, either the whole set or
 * only those matching an expression predicate; both methods simply await the repository call and
 * return its list.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.InspectionGroups
{
    public class InspectionGroupService : IInspectionGroupService
    {
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionRepository;

        public InspectionGroupService(IWritableRepositoryAsync<InspectionGroup> inspectionRepository)
        {
            _inspectionRepository = inspectionRepository;
        }

        /// <summary>
        /// Returns every group whatever its status, as no filter is applied.
        /// </summary>
        public async Task<List<InspectionGroup>> GetAllInspectionGroupsAsync()
        {
            return await _inspectionRepository.GetAllAsync();
        }
        /// <summary>
        /// The predicate defaults to null and is handed on unchanged, so the repository's
        /// WhereAsync decides what a missing predicate returns.
        /// </summary>
        public async Task<List<InspectionGroup>> WhereAsync(Expression<System.Func<InspectionGroup, bool>> predicate = null)
        {
            return await _inspectionRepository.WhereAsync(predicate);
        }
    }
}
