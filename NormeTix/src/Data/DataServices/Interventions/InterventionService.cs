/*
 * Reads interventions from the local database, either by passing expression filters to the
 * intervention repository or by running SQL built from an IInterventionFilter. The SQL path places
 * the filter's distinct keyword, join text and extra conditions around a fixed status test and a
 * fixed ordering. The joined view with activity and unit columns runs on the separate composite
 * repository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.Interventions
{
    public class InterventionService : IInterventionService
    {
        /// <summary>
        /// Used only for the joined intervention, activity and unit query; plain Intervention rows
        /// go through Repository.
        /// </summary>
        private IReadableRepositoryAsync<InterventionAndActivity> _interventionAndActivityRepository;

        public IWritableRepositoryAsync<Intervention> Repository { get; }

        public InterventionService(IWritableRepositoryAsync<Intervention> repository,
            IReadableRepositoryAsync<InterventionAndActivity> interventionAndActivityRepository)
        {
            Repository = repository;
            _interventionAndActivityRepository = interventionAndActivityRepository;
        }

        public async Task<List<Intervention>> WhereAsync(System.Linq.Expressions.Expression<System.Func<Intervention, bool>> filter)
        {
            return await Repository.WhereAsync(filter);
        }

        public async Task<List<Intervention>> WhereAsync<TValue>(System.Linq.Expressions.Expression<System.Func<Intervention, bool>> filter, System.Linq.Expressions.Expression<System.Func<Intervention, TValue>> orderBy = null)
        {
            return await Repository.WhereAsync(filter, orderBy);
        }

        public async Task<List<Intervention>> GetInterventions(IInterventionFilter filter)
        {
            // filter.Where() is pasted straight after the status test with no separator, so it
            // must be empty or begin with its own connective such as "and". Rows come back sorted
            // by code, then name.
            string sql = $@"select {filter.Distinct()} Intervention.* from Intervention {filter.Joins(false)} where Intervention.Status={(int) DatabaseValue.Status.Active}{filter.Where()} order by Intervention.Code, Intervention.Name";
            return await Repository.ExecuteQuery(sql);
        }

        public async Task<List<InterventionAndActivity>> GetInterventionAndActivities(IInterventionFilter filter, bool includeArchived)
        {
            var statusWhere = $"Intervention.Status={(int) DatabaseValue.Status.Active}";
            // Without includeArchived only active interventions qualify; with it, any status
            // except archived does.
            if (includeArchived)
            {
                statusWhere = $"Intervention.Status<>{(int) DatabaseValue.Status.Archived}";
            }
            // Activity columns are selected but no Activity join is written here, so that table
            // has to come from filter.Joins(true). Unit is inner-joined, so an intervention whose
            // UnitID matches no unit row is left out.
            string sql = $@"select {filter.Distinct()} Intervention._id as InterventionID, Activity._id as ActivityID, Intervention.Code as InterventionCode, Activity.Code as ActivityCode, Intervention.Name as InterventionName, Activity.Name as ActivityName,Intervention.JobTypeID as JobTypeID, Intervention.UnitID as UnitID, Unit.Name as UnitName, Unit.Type as UnitType, Intervention.MinimumQuantity, Intervention.QuantityIncrement, Intervention.QuantityRounding, Intervention.EnforceQuantityRules from Intervention {filter.Joins(true)} inner join Unit on Intervention.UnitID = Unit._id where {statusWhere}{filter.Where()} order by Intervention.Code, Intervention.Name";
            return await _interventionAndActivityRepository.ExecuteQuery(sql);
        }
    }
}
