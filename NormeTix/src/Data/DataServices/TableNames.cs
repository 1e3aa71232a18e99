/*
 * Re-exports each model's TableNameConst under a plural name, so query text refers to tables
 * through one class. Because both sides are const, a changed model table name reaches every query
 * when the code is compiled.
 */
using NormeTix.Models;

namespace NormeTix.Data.DataServices
{
    /// <summary>
    /// Table names for hand-written SQL, taken from the models' TableNameConst.
    /// </summary>
    public static class TableNames
    {
        public const string Assets = Asset.TableNameConst;
        public const string AssetTypes = AssetType.TableNameConst;
        public const string CapitalWorks = CapitalWork.TableNameConst;
        public const string CapitalWorkTasks = CapitalWorkTask.TableNameConst;
        public const string CapitalWorkTypes = CapitalWorkType.TableNameConst;
        public const string Companies = Company.TableNameConst;
        public const string CompanyRates = CompanyRate.TableNameConst;
        /// <summary>
        /// Inspection and Inspections resolve to the same constant, and either can appear in a
        /// query.
        /// </summary>
        public const string Inspection = Models.Inspection.TableNameConst;
        public const string Inspections = Models.Inspection.TableNameConst;
        public const string InspectionTypes = InspectionType.TableNameConst;
        public const string Jobs = Job.TableNameConst;
        public const string SystemUsers = SystemUser.TableNameConst;
        public const string TimesheetItems = TimesheetItem.TableNameConst;
        public const string Timesheets = Timesheet.TableNameConst;
        public const string TimesheetTypes = TimesheetType.TableNameConst;
        public const string Units = Unit.TableNameConst;
    }
}
