/*
 * Declares permission checks and lookups. It returns allowed items for one or many source table
 * IDs, answers yes or no checks at company and user level with caller-supplied defaults, and lists
 * inter-company permissions for one action or for a set chosen by an action filter. It also
 * returns string ACL item names from inspection type names.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.Permissions
{
    public interface IPermissionsService
    {
        /// <summary>
        /// actions defaults to null; the overload below takes a list of source table IDs instead of
        /// one.
        /// </summary>
        Task<List<Permission>> GetAllowedItems(string sourceTableName, int sourceTableID, List<string> actions = null);
        Task<List<Permission>> GetAllowedItems(string sourceTableName, List<int> sourceTableIds, List<string> actions = null);
        /// <summary>
        /// Takes two defaults, one for the inter-company check and one for the user check, with no
        /// fallback values set.
        /// </summary>
        Task<bool> IsCompanyAndUserAllowed(int ownerCompany, int? contractId, string item, string action, bool defaultInterCompany, bool defaultUser, string sourceTableName = null, int? sourceTableId = null);
        /// <summary>
        /// defaultValue is false here but true in IsUsersCompanyAllowedByCompany and both
        /// GetInterCompanyPermissions methods.
        /// </summary>
        Task<bool> IsUserAllowedByUsersCompany(string item, string action, bool defaultValue = false, string sourceTableName = null, int? sourceTableId = null);
        Task<bool> IsUsersCompanyAllowedByCompany(int ownerCompanyId, int? contractId, string item, string action, bool defaultValue = true, string sourceTableName = null, int? sourceTableId = null);
        Task<List<IInterCompanyPermission>> GetInterCompanyPermissionsForAction(int companyId, int? contractId, string item, string action, bool defaultValue = true, string sourceTableName = null, int? sourceTableId = null);
        /// <summary>
        /// actionFilter is a function that takes a list of ints and returns an expression over
        /// ACLItemAction, so the caller builds the action predicate from that list.
        /// </summary>
        Task<List<IInterCompanyPermission>> GetInterCompanyPermissionsForActions(int rootCompanyId, int? contractId, string item, System.Func<List<int>, Expression<System.Func<ACLItemAction, bool>>> actionFilter, bool defaultValue = true, string sourceTableName = null, int? sourceTableId = null);
        string GetInspectionFormAclItem(string inspectionTypeName);
        string GetSurveillanceInspectionAclItem(string inspectionTypeName);
    }
}
