/*
 * Serves asset type lookups by building SQL text that keeps only active rows and passing it to the
 * injected repositories. GetAssetTypePermissions turns access-control rows into per-action lists
 * of asset type IDs. The job and inspection lookups first ask the permissions service which
 * contracts deny the action for App.CompanyID and exclude those contracts with a 'not in' clause.
 * They then drop contracts whose preferred-contracts setting entry is '0'. Parent and child
 * lookups join AssetType to itself through AssetTypeParent. The service holds no state beyond its
 * constructor-set dependencies, so its methods can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.AssetTypes
{
    /// <summary>
    /// Every query here treats the Active status value as the only live state and applies it to
    /// each joined table, either in the join condition or in the where clause.
    /// </summary>
    public class AssetTypeService : IAssetTypeService
    {
        /// <summary>
        /// Reads rows shaped by the aliased columns of the two child/parent queries; it is not a
        /// plain table.
        /// </summary>
        readonly IReadableRepositoryAsync<ChildAndParentAssetType> _childAndParentRepository;
        readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        readonly IPermissionsService _permissionsService;

        /// <summary>
        /// The writable AssetType repository is public so callers can save through it; this class
        /// only reads from it.
        /// </summary>
        public IWritableRepositoryAsync<AssetType> Repository { get; }

        public AssetTypeService(IWritableRepositoryAsync<AssetType> repository,
                                IReadableRepositoryAsync<ChildAndParentAssetType> childAndParentRepository,
                                IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
                                IPermissionsService permissionsService)
        {
            Repository = repository;
            _childAndParentRepository = childAndParentRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _permissionsService = permissionsService;
        }

        /// <summary>
        /// Passes the expression through unchanged and adds no Status filter, so inactive asset
        /// types come back unless the caller's expression excludes them.
        /// </summary>
        public async Task<List<AssetType>> WhereAsync(Expression<System.Func<AssetType, bool>> expression)
        {
            return await Repository.WhereAsync(expression);
        }

        public async Task<List<AssetType>> GetList(int? contractId)
        {
            //If we're passed in contract id filter by contract also
            var contractFilter = contractId == null ? "" : $" and ContractAssetType.ContractId={contractId}";
            // The join to ContractAssetType returns only asset types linked to at least one active
            // contract. Distinct is needed because an asset type on three contracts would
            // otherwise appear three times. A null contractId leaves contractFilter empty, so
            // every contract counts.
            return await Repository.ExecuteQuery($@"select distinct AssetType.* from AssetType
                                                    inner join ContractAssetType on ContractAssetType.AssetTypeID = AssetType._id and ContractAssetType.Status={(int)Status.Active}
                                                    where AssetType.Status={(int)Status.Active} {contractFilter}
                                                    order by AssetType.Name");
        }

        /// <summary>
        /// Gets all child and parent asset type details for child asset types.  Note that this includes parents from different asset type chains, EG:
        /// Equipment
        ///     Combo Core
        ///        Combo Core - Ground Line
        ///        Combo Core - Structural
        ///     Single Core
        ///        Single Core - Structural
        /// Requesting info for Single Core - Structural will return BOTH Single Core and Combo Core as rows for Single Core - Structural.
        /// </summary>
        public async Task<List<ChildAndParentAssetType>> GetChildAndParentAssetTypeDetails(List<int> childAssetTypeIDs)
        {
            // The left outer joins keep a child that has no active parent link as one row with
            // null parent columns. A child with two active parents yields two rows, as the summary
            // above shows. The ids are written into the 'in' list comma-separated, so [3,8]
            // becomes 'in (3,8)'.
            string query = $@"select distinct ChildAssetType._id as ChildAssetTypeID, ChildAssetType.Name as ChildAssetTypeName,
                              ParentAssetType._id as ParentAssetTypeID, ParentAssetType.Name as ParentAssetTypeName, ChildAssetType.MustHaveParent, ChildAssetType.CompanyID as ChildCompanyID
                              from AssetType ChildAssetType
                              left outer join AssetTypeParent on ChildAssetType._id = AssetTypeParent.ChildAssetTypeID and AssetTypeParent.Status={(int)Status.Active}
                              left outer join AssetType ParentAssetType on AssetTypeParent.ParentAssetTypeID = ParentAssetType._id and ParentAssetType.Status={(int)Status.Active}
                              where ChildAssetType.Status={(int)Status.Active}
                              and ChildAssetType._id in ({string.Join(",", childAssetTypeIDs)})
                              order by ParentAssetType.Name";

            // Column aliases such as ChildAssetTypeID and ChildCompanyID must match the
            // ChildAndParentAssetType properties for the repository to fill them.
            return await _childAndParentRepository.ExecuteQuery(query);
        }

        public async Task<List<ChildAndParentAssetType>> GetAllChildAndParentAssetTypeDetails()
        {
            // Uses the same select and joins as GetChildAndParentAssetTypeDetails but has no id
            // filter, so it returns every active child asset type together with its active
            // parents.
            string query = $@"select distinct ChildAssetType._id as ChildAssetTypeID, ChildAssetType.Name as ChildAssetTypeName, ParentAssetType._id as ParentAssetTypeID,
                              ParentAssetType.Name as ParentAssetTypeName, ChildAssetType.MustHaveParent, ChildAssetType.CompanyID as ChildCompanyID
                              from AssetType ChildAssetType
                              left outer join AssetTypeParent on ChildAssetType._id = AssetTypeParent.ChildAssetTypeID and AssetTypeParent.Status={(int)Status.Active}
                              left outer join AssetType ParentAssetType on AssetTypeParent.ParentAssetTypeID = ParentAssetType._id and ParentAssetType.Status={(int)Status.Active}
                              where ChildAssetType.Status={(int)Status.Active}
                              order by ParentAssetType.Name";

            return await _childAndParentRepository.ExecuteQuery(query);
        }

        public async Task<List<AssetType>> GetImmediateParentAssetTypes(int childAssetTypeId)
        {
            // Inner joins mean that only parents reached through an active AssetTypeParent link
            // and that are themselves active are returned. An inactive or unlinked child gives an
            // empty list.
            string query = $@"select distinct ParentAssetType.*
                              from AssetType ChildAssetType
                              inner join AssetTypeParent on ChildAssetType._id = AssetTypeParent.ChildAssetTypeID and AssetTypeParent.Status={(int)Status.Active}
                              inner join AssetType ParentAssetType on AssetTypeParent.ParentAssetTypeID = ParentAssetType._id and ParentAssetType.Status={(int)Status.Active}
                              where ChildAssetType.Status={(int)Status.Active}
                              and ChildAssetType._id = {childAssetTypeId}
                              order by ParentAssetType.Name";

            return await Repository.ExecuteQuery(query);
        }

        public async Task<List<AssetType>> GetChildAssetTypesOfCategory(int assetTypeID, AssetTypeCategory category)
        {
            // Although the joins are left outer, the condition ParentAssetType._id = assetTypeID
            // discards rows that have no parent. The result is therefore only the active direct
            // children of assetTypeID whose Category equals the given category.
            string query = $@"select distinct ChildAssetType.*
                              from AssetType ChildAssetType
                              left outer join AssetTypeParent on ChildAssetType._id = AssetTypeParent.ChildAssetTypeID and AssetTypeParent.Status={(int)Status.Active}
                              left outer join AssetType ParentAssetType on AssetTypeParent.ParentAssetTypeID = ParentAssetType._id and ParentAssetType.Status={(int)Status.Active}
                              where ChildAssetType.Status={(int)Status.Active}
                              and ParentAssetType._id = {assetTypeID}
                              and ChildAssetType.Category = {(int)category}
                              order by ParentAssetType.Name";

            return await Repository.ExecuteQuery(query);
        }

        public async Task<List<AssetType>> AssetTypesForCreatingJobs(int? contractId, string aclItemName = null, string aclItemActionName = null)
        {
            // Null arguments fall back to the job item and the create action, so a call with only
            // a contract id checks permission to create jobs.
            if (aclItemName == null) { aclItemName = PermissionsService.AclItemJob; }
            if (aclItemActionName == null) { aclItemActionName = PermissionsService.AclItemActionCreate; }

            // Collects the ContractId of every inter-company entry whose Allowed is false. For
            // example, entries for contracts 4 (allowed), 9 (denied) and 12 (denied) give [9, 12].
            var deniedContracts = (await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID,
                                                                                                 contractId,
                                                                                                 aclItemName,
                                                                                                 aclItemActionName))
                                                            .Where(branch => branch.Allowed == false)
                                                            .ToList()
                                                            .ConvertAll(branch => branch.ContractId);

            var contractFilter = contractId == null ? "" : $" and ContractAssetType.ContractId={contractId}";
            // With [9, 12] and contractId 5, contractFilter becomes ' and
            // ContractAssetType.ContractId=5 and ContractAssetType.ContractID not in (9,12)'. An
            // empty denied list adds nothing.
            if (deniedContracts.Any()) { contractFilter += " and ContractAssetType.ContractID not in (" + string.Join(",", deniedContracts) + ")"; }

            // CompanyContract must have no ParentCompanyID and must belong to the same company as
            // the asset type. The left joins to Setting and SettingList find this contract's
            // preferred-contracts entry. A missing entry (null) keeps the row, and only a value of
            // '0' drops it. AllowJobs must also be non-zero.
            return await Repository.ExecuteQuery($@"select distinct AssetType.*
                                                                from AssetType
                                                                inner join ContractAssetType on ContractAssetType.AssetTypeID = AssetType._id and ContractAssetType.Status={(int)Status.Active}
                                                                inner join CompanyContract on CompanyContract.ContractID = ContractAssetType.ContractID and CompanyContract.ParentCompanyID is null and CompanyContract.Status = {(int)Status.Active} and CompanyContract.CompanyID = AssetType.CompanyID
                                                                inner join Contract on CompanyContract.ContractID = Contract._id and Contract.Status = {(int)Status.Active}
                                                                left outer join Setting on Setting.Name='{DbSettingService.PreferredContracts}' and Setting.Status={(int)Status.Active}
                                                                left outer join SettingList on SettingList.SettingID=Setting._id and SettingList.Status={(int)Status.Active} and SettingList.RecordID=Contract._id
                                                                where AssetType.Status={(int)Status.Active} and AssetType.AllowJobs <> 0
                                                                and (SettingList.Value is null or SettingList.Value <> '0')
                                                                {contractFilter}
                                                                order by AssetType.Name");

        }

        /// <summary>
        /// Works like AssetTypesForCreatingJobs, but the permission check can be skipped and the
        /// default ACL item is inspection rather than job.
        /// </summary>
        public async Task<List<AssetType>> AssetTypesForCreatingAssetInspections(int? contractId = null,
                                                                                 bool filterByPermission = true,
                                                                                 string aclItemName = null,
                                                                                 string aclItemActionName = null)
        {
            //If we're passed in contract id filter by contract also
            var contractFilter = contractId == null ? "" : $" and ContractAssetType.ContractId={contractId}";

            // When filterByPermission is false, no permissions call is made, so the only contract
            // restriction is the optional contractId.
            if (filterByPermission)
            {
                if (aclItemName == null) { aclItemName = PermissionsService.AclItemInspection; }
                if (aclItemActionName == null)
                {
                    aclItemActionName = PermissionsService.AclItemActionCreate;
                }

                // Gathers the ContractId of each denied inter-company entry in the same way as the
                // job lookup.
                var deniedContracts = (await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID,
                                                                                                     contractId,
                                                                                                     aclItemName,
                                                                                                     aclItemActionName))
                                                                .Where(branch => branch.Allowed == false)
                                                                .ToList()
                                                                .ConvertAll(branch => branch.ContractId);

                if (deniedContracts.Any()) { contractFilter += " and ContractAssetType.ContractID not in (" + string.Join(",", deniedContracts) + ")"; }
            }

            // Adds two requirements to the job query's joins. There must be an active
            // asset-category InspectionType that is either generic (null AssetTypeID) or specific
            // to this asset type. That inspection type must also be enabled for the same contract
            // through an active ContractInspectionType. AllowInspections replaces AllowJobs.
            string query = $@"select distinct AssetType.*
                                                                from AssetType
                                                                inner join ContractAssetType on ContractAssetType.AssetTypeID = AssetType._id and ContractAssetType.Status={(int)Status.Active}
                                                                inner join CompanyContract on CompanyContract.ContractID = ContractAssetType.ContractID and CompanyContract.ParentCompanyID is null and CompanyContract.Status = {(int)Status.Active} and CompanyContract.CompanyID = AssetType.CompanyID
                                                                inner join Contract on CompanyContract.ContractID = Contract._id and Contract.Status = {(int)Status.Active}
                                                                inner join InspectionType on InspectionType.Category = {(int)InspectionTypeCategory.Asset} and (InspectionType.AssetTypeID is null or InspectionType.AssetTypeID=AssetType._id) and InspectionType.Status = {(int)Status.Active}
                                                                inner join ContractInspectionType on ContractInspectionType.ContractID = Contract._id and ContractInspectionType.InspectionTypeID = InspectionType._id and ContractInspectionType.Status = {(int)Status.Active}
                                                                left outer join Setting on Setting.Name='{DbSettingService.PreferredContracts}' and Setting.Status={(int)Status.Active}
                                                                left outer join SettingList on SettingList.SettingID=Setting._id and SettingList.Status={(int)Status.Active} and SettingList.RecordID=Contract._id
                                                                where AssetType.Status={(int)Status.Active} and AssetType.AllowInspections <> 0
                                                                and (SettingList.Value is null or SettingList.Value <> '0')
                                                                {contractFilter}
                                                                order by AssetType.Name";

            return await Repository.ExecuteQuery(query);
        }

        /// <summary>
        /// Holds the result of GetAssetTypePermissions as one list of asset type IDs per action.
        /// The method fills all six lists, leaving a list empty when nothing qualifies.
        /// </summary>
        public class AssetTypePermissions : IAssetTypeService.IAssetTypePermissions
        {
            public List<int> AllowedViewAssetTypeIds { get; set; }
            public List<int> AllowedCreateAssetTypeIds { get; set; }
            public List<int> AllowedEditAssetTypeIds { get; set; }
            public List<int> AllowedDeleteAssetTypeIds { get; set; }
            public List<int> AllowedEditStageAssetTypeIds { get; set; }
            public List<int> AllowedEditLocationAssetTypeIds { get; set; }
        }

        /// <summary>
        /// Both arguments are optional. Null assetTypes loads every active asset type, and null
        /// actions requests all six actions listed below.
        /// </summary>
        public async Task<IAssetTypeService.IAssetTypePermissions> GetAssetTypePermissions(List<AssetType> assetTypes = null, List<string> actions = null)
        {
            List<int> assetTypeIDsToView = new List<int>();
            List<int> assetTypeIDsToCreate = new List<int>();
            List<int> assetTypeIDsToEdit = new List<int>();
            List<int> assetTypeIDsToDelete = new List<int>();
            List<int> assetTypeIDsToEditStage = new List<int>();
            List<int> assetTypeIDsToEditLocation = new List<int>();

            if (assetTypes == null)
            {
                assetTypes = await Repository.WhereAsync(at => at.Status == (int)Status.Active);
            }

            var assetTypeIds = assetTypes.ConvertAll(at => at._id);

            if (actions == null)
            {
                actions = new List<string>() { PermissionsService.AclItemActionView,
                                               PermissionsService.AclItemActionCreate,
                                               PermissionsService.AclItemActionEdit,
                                               PermissionsService.AclItemActionDelete,
                                               PermissionsService.AclItemActionEditStage,
                                               PermissionsService.AclItemActionEditLocation
                };
            }

            // Fetches all permission rows for the chosen asset types and actions in one call. The
            // loop below then filters them by SourceTableID for each asset type.
            var allPermissions = await _permissionsService.GetAllowedItems("AssetType", assetTypeIds, actions);

            // Loads the active contract links for all the asset types once, so the loop can test
            // membership without a query per type.
            var contractAssetTypes = await _contractAssetTypeRepository.WhereAsync(cat => assetTypeIds.Contains(cat.AssetTypeID) && cat.Status == (int)Status.Active);

            foreach (var assetType in assetTypes)
            {
                // A lazy Where over allPermissions; it is enumerated again for each asset type,
                // with no extra query.
                var permissions = allPermissions.Where(p => p.SourceTableID == assetType._id);

                //If the asset type is assigned to any contract...
                if (contractAssetTypes.FirstOrDefault(cat => cat.AssetTypeID == assetType._id) != null)
                {
                    List<IInterCompanyPermission> interCompanyPermissions = null;
                    // Only asset types owned by another company need inter-company rules. This
                    // awaited call runs once for each such asset type. It is limited to actions
                    // whose names start with "Device".
                    if (assetType.CompanyID != App.CompanyID)
                    {
                        interCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForActions(App.CompanyID, null, null, (List<int> itemIds) => action => itemIds.Contains(action.AclItemID) && action.Name.StartsWith("Device"), true, "AssetType", assetType._id);
                    }

                    foreach (var permission in permissions.Where(p => p.Allowed))
                    {
                        // Starts from the row's own Allowed value, which is always true here
                        // because of the Where above. The inter-company lookup may then override
                        // it.
                        bool allowed = permission.Allowed;
                        // Only actions whose name starts with "Device" (compared ordinally) can
                        // reach the switch, so allowed rows for other actions add nothing.
                        if (permission.ActionName.StartsWith("Device", System.StringComparison.Ordinal))
                        {

                            //If we do not own the asset type definition check the inter-company permissions for the asset type
                            if (assetType.CompanyID != App.CompanyID)
                            {
                                // The inter-company entry that matches this company, this asset
                                // type and this action replaces the value. If there is no entry or
                                // no list, the ?? makes it true. For asset type 7 with an entry
                                // whose Allowed is false, 7 is not added. With no entry, 7 is
                                // added.
                                allowed = interCompanyPermissions?.FirstOrDefault(p => p.CompanyId == App.CompanyID && p.SourceTableId == assetType._id && p.AclItemAction == permission.ActionName)?.Allowed ?? true;
                            }

                            if (allowed)
                            {
                                // Maps the action name to its list. A name that matches none of
                                // the six constants falls through the switch and is ignored.
                                switch (permission.ActionName)
                                {
                                    case PermissionsService.AclItemActionView:
                                        assetTypeIDsToView.Add(assetType._id);
                                        break;
                                    case PermissionsService.AclItemActionCreate:
                                        assetTypeIDsToCreate.Add(assetType._id);
                                        break;
                                    case PermissionsService.AclItemActionEdit:
                                        assetTypeIDsToEdit.Add(assetType._id);
                                        break;
                                    case PermissionsService.AclItemActionDelete:
                                        assetTypeIDsToDelete.Add(assetType._id);
                                        break;
                                    case PermissionsService.AclItemActionEditStage:
                                        assetTypeIDsToEditStage.Add(assetType._id);
                                        break;
                                    case PermissionsService.AclItemActionEditLocation:
                                        assetTypeIDsToEditLocation.Add(assetType._id);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // Returns the lists in the order asset types were processed; the method does no
            // sorting.
            return new AssetTypePermissions()
            {
                AllowedViewAssetTypeIds = assetTypeIDsToView,
                AllowedCreateAssetTypeIds = assetTypeIDsToCreate,
                AllowedEditAssetTypeIds = assetTypeIDsToEdit,
                AllowedDeleteAssetTypeIds = assetTypeIDsToDelete,
                AllowedEditStageAssetTypeIds = assetTypeIDsToEditStage,
                AllowedEditLocationAssetTypeIds = assetTypeIDsToEditLocation
            };
        }
    }
}
