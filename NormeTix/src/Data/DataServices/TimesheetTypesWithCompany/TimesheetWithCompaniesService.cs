/*
 * Reads timesheets together with the company IDs of their creator and company rate, and works out
 * which company owns the record a timesheet was logged against. GetList wraps the filter's joins
 * and conditions in a query over active timesheets, newest first. GetOwnerCompanyId follows the
 * join chain for the given source table to the company ID held on that record's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public class TimesheetWithCompaniesService : ITimesheetWithCompaniesService
    {
        public IReadableRepositoryAsync<TimesheetWithCompanies> Repository { get; set; }
        /// <summary>
        /// The repository is stored through the read-only interface, and only queries are run with
        /// it.
        /// </summary>
        public TimesheetWithCompaniesService(IWritableRepositoryAsync<TimesheetWithCompanies> repository)
        {
            Repository = repository;
        }

        public async Task<List<TimesheetWithCompanies>> GetList(ITimesheetWithCompaniesFilter filter)
        {
            // The filter's Where() text is appended directly after the status check, which relies
            // on each of its conditions starting with " and ".
            var list = await Repository.ExecuteQuery($"select {TableNames.Timesheets}.*, CreatedUser.{ColumnNames.CompanyID} as {AliasNames.CreatedUserCompanyID}, CompanyRate.{ColumnNames.CompanyID} as {AliasNames.CompanyRateCompanyID} from {TableNames.Timesheets} {filter.Joins()} where {TableNames.Timesheets}.{ColumnNames.Status}={(int)DatabaseValue.Status.Active}{filter.Where()} order by {TableNames.Timesheets}.{ColumnNames.CreatedDate} desc");

            return list;
        }

        public async Task<int?> GetOwnerCompanyId(string sourceTableName, int sourceTableId)
        {
            // Each case walks from the record to its type: a job goes through its asset to the
            // asset type, a capital work task goes through its capital work to the capital work
            // type, and an inspection goes straight to its inspection type.
            switch (sourceTableName)
            {
                case TableNames.Jobs:
                    var jobOwnerCompanyId = await Repository.ScalarAsync<int>(
                        $"select {TableNames.AssetTypes}.{ColumnNames.CompanyID} " +
                        $"from {TableNames.Jobs} " +
                        $"inner join {TableNames.Assets} on {TableNames.Jobs}.{ColumnNames.AssetID}={TableNames.Assets}.{ColumnNames.SQLiteID} " +
                        $"inner join {TableNames.AssetTypes} on {TableNames.Assets}.{ColumnNames.AssetTypeID} = {TableNames.AssetTypes}.{ColumnNames.SQLiteID} " +
                        $"where {TableNames.Jobs}.{ColumnNames.SQLiteID}={sourceTableId}");

                    // 0 means no result found
                    if (jobOwnerCompanyId != 0)
                        return jobOwnerCompanyId;

                    break;
                case TableNames.CapitalWorkTasks:
                    var capitalWorkTaskOwnerCompanyId = await Repository.ScalarAsync<int>(
                        $"select {TableNames.CapitalWorkTypes}.{ColumnNames.CompanyID} " +
                        $"from {TableNames.CapitalWorkTasks} " +
                        $"inner join {TableNames.CapitalWorks} on {TableNames.CapitalWorkTasks}.{ColumnNames.CapitalWorkID}={TableNames.CapitalWorks}.{ColumnNames.SQLiteID} " +
                        $"inner join {TableNames.CapitalWorkTypes} on {TableNames.CapitalWorks}.{ColumnNames.CapitalWorkTypeID}={TableNames.CapitalWorkTypes}.{ColumnNames.SQLiteID} " +
                        $"where {TableNames.CapitalWorkTasks}.{ColumnNames.SQLiteID}={sourceTableId}");

                    // 0 means no result found
                    if (capitalWorkTaskOwnerCompanyId != 0)
                        return capitalWorkTaskOwnerCompanyId;

                    break;
                case TableNames.Inspections:
                    var inspectionOwnerCompanyId = await Repository.ScalarAsync<int>(
                        $"select {TableNames.InspectionTypes}.{ColumnNames.CompanyID} " +
                        $"from {TableNames.Inspections} " +
                        $"inner join {TableNames.InspectionTypes} on {TableNames.Inspections}.{ColumnNames.InspectionTypeID}={TableNames.InspectionTypes}.{ColumnNames.SQLiteID} " +
                        $"where {TableNames.Inspections}.{ColumnNames.SQLiteID}={sourceTableId}");

                    // 0 means no result found
                    if (inspectionOwnerCompanyId != 0)
                        return inspectionOwnerCompanyId;

                    break;
            }

            // Reached for any other table name, or when a lookup gave 0, so a stored company ID of
            // 0 is also returned as null.
            return null;
        }
    }
}
