/*
 * Declares the intervention data contract. It has a writable Intervention repository,
 * expression-filtered queries with an optional ordering, and queries driven by IInterventionFilter
 * that return interventions or interventions paired with activities.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace NormeTix.Data.DataServices.Interventions
{
    public interface IInterventionService
    {
        IWritableRepositoryAsync<Intervention> Repository { get; }

        Task<List<Intervention>> WhereAsync(Expression<Func<Intervention, bool>> filter);
        
        /// <summary>
        /// When orderBy is omitted, TValue can't be inferred, so a one-argument call binds to the
        /// non-generic overload unless TValue is written explicitly.
        /// </summary>
        Task<List<Intervention>> WhereAsync<TValue>(Expression<Func<Intervention, bool>> filter, Expression<Func<Intervention, TValue>> orderBy = null);

        Task<List<Intervention>> GetInterventions(IInterventionFilter filter);

        /// <summary>
        /// includeArchived is a required bool, so every caller must choose explicitly.
        /// </summary>
        Task<List<InterventionAndActivity>> GetInterventionAndActivities(IInterventionFilter filter, bool includeArchived);
    }
}
