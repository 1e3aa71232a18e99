/*
 * Answers access questions for the signed-in user and company by building SQL over the AclItem,
 * AclItemAction and permission tables, and by walking CompanyContract links from child companies
 * to parent companies. The user check matches permission rows granted to the user directly or to
 * any group the user is an active member of. The company checks gather per-company grants from the
 * companies that own the items and resolve them along the contract hierarchy.
 * IsCompanyAndUserAllowed runs the user check first and runs the company check only when the
 * record belongs to another company. The public string constants hold item and action names of the
 * kind the queries compare against AclItem.Name and AclItemAction.Name.
 */
using System.Linq.Expressions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace NormeTix.Data.DataServices.Permissions
{
    /// <summary>
    /// Every query reads App.UserID and App.CompanyID when it is built, so a result depends on who
    /// is signed in when the method runs, not on who was signed in when the service was created.
    /// </summary>
    public class PermissionsService : IPermissionsService
    {
        /// <summary>
        /// Item names; the queries compare them with AclItem.Name by equality, unless a call pins
        /// the item by both source table name and source table id.
        /// </summary>
        public const string AclItemJob = "Job";
        public const string AclItemInspection = "Inspection";
        public const string AclItemAsset = "Asset Administration";
        public const string AclItemCapitalWork = "Capital Work";
        public const string AclItemCapitalWorkTask = "Capital Work Task";
        public const string AclItemContract = "Contract Administration";
        public const string AclItemUsers = "User Administration";

        /// <summary>
        /// Action names, compared with AclItemAction.Name by equality. AclItemActionCoPilotOld and
        /// AclItemActionCoPilot differ only by a space, as do the AutoPilot pair, so a row stored
        /// under one spelling is not found by the other.
        /// </summary>
        public const string AclItemActionView = "Device - View";
        public const string AclItemActionCreate = "Device - Create";
        public const string AclItemActionEdit = "Device - Edit";
        public const string AclItemActionEditStage = "Device - Edit Stage";
        public const string AclItemActionEditWorkflow = "Device - Edit Workflow";
        public const string AclItemActionEditPriority = "Device - Edit Priority";
        public const string AclItemActionEditLocation = "Device - Edit Location";
        public const string AclItemActionDelete = "Device - Delete";
        public const string AclItemActionAudit = "Device - Audit";
        public const string AclItemActionAddItems = "Device - Add Items";
        public const string AclItemActionRemoveItems = "Device - Remove Items";
        public const string AclItemActionNoContract = "Device - No Contract Required";
        public const string AclItemActionChangeDefaultContract = "Device - Change Default Contract";
        public const string AclItemActionAddJob = "Device - Add Job";
        public const string AclItemActionCompleteJob = "Device - Complete Job";
        public const string AclItemActionApproveJob = "Device - Approval";
        public const string AclItemActionManageHoldPoint = "Device - Manage Hold Point";
        public const string AclItemActionSrsJobCard = "Device - SRS Job Card";
        public const string AclItemActionUpload = "Device - Upload";
        public const string AclItemActionViewJobsAssignedToOthers = "Device - View Jobs Assigned To Others";
        public const string AclItemActionViewJobsAssignedToOtherCompanies = "Device - View Jobs Assigned To Other Companies";
        public const string AclItemActionViewInspectionsAssignedToOthers = "Device - View Inspections Assigned To Others";
        public const string AclItemActionViewInspectionsAssignedToOtherCompanies = "Device - View Inspections Assigned To Other Companies";
        public const string AclItemActionViewCapitalWorksAssignedToOthers = "Device - View Capital Work Assigned To Others";
        public const string AclItemActionViewCapitalWorksAssignedToOtherCompanies = "Device - View Capital Work Assigned To Other Companies";
        public const string AclItemActionViewCapitalWorkTasksAssignedToOthers = "Device - View Capital Work Tasks Assigned To Others";
        public const string AclItemActionViewCapitalWorkTasksAssignedToOtherCompanies = "Device - View Capital Work Tasks Assigned To Other Companies";
        public const string AclItemActionCreateTimesheets = "Device - Create Timesheets";
        public const string AclItemActionEditTimesheets = "Device - Edit Timesheets";
        public const string AclItemActionCreatePlannedResources = "Device - Create Planned Resources";
        public const string AclItemActionEditPlannedResources = "Device - Edit Planned Resources";
        public const string AclItemActionEditTimesheetDate = "Device - Edit Timesheet Date";
        public const string AclItemActionReopenCompleted = "Device - Reopen Completed";
        public const string AclItemActionChangeActivity = "Device - Change Activity";
        public const string AclItemActionChangeIntervention = "Device - Change Intervention";
        public const string AclItemActionCoPilotOld = "Device - Co Pilot";
        public const string AclItemActionCoPilot = "Device - CoPilot";
        public const string AclItemActionAutoPilotOld = "Device - Auto Pilot";
        public const string AclItemActionAutoPilot = "Device - AutoPilot";
        public const string AclItemActionViewDocuments = "Device - View Documents";
        public const string AclItemActionManageDocuments = "Device - Manage Documents";
        public const string AclItemActionDeleteDocuments = "Device - Delete Documents";
        public const string AclItemActionEditPhotos = "Device - Edit Photos";
        public const string AclItemActionAddToTimesheet = "Device - Add to Timesheet";
        public const string AclItemActionEditMarkerLocation = "Device - Edit Marker Location";
        public const string AclItemActionAssignment = "Device - Edit Assignment";
        public const string AclItemActionScheduling = "Device - Edit Schedule";
        public const string AclItemActionManage = "Device - Manage";
        public const string AclItemActionUpdateAssetAttributesByLinkedFormFields = "Device - Update Asset Attributes by Linked Form Fields";
        private readonly IReadableRepositoryAsync<ACLItem> _aclItemRepository;
        private readonly IReadableRepositoryAsync<ACLItemAction> _aclItemActionRepository;
        /// <summary>
        /// The only writable repository; in this class it is used only to run the select-exists
        /// probes through ScalarAsync.
        /// </summary>
        private readonly IWritableRepositoryAsync<ACLItemActionPermission> _aclItemActionPermissionRepository;
        /// <summary>
        /// Typed by the nested row class further down; the column aliases in the company grant
        /// query are spelled to match that class's property names.
        /// </summary>
        private readonly IReadableRepositoryAsync<AclItemActionPermissionCompanyWithDetails> _aclItemActionPermissionCompanyWithDetailsRepository;
        /// <summary>
        /// Typed by the nested row class used for the user permission query, whose select list
        /// aliases its columns to match that class's properties.
        /// </summary>
        private readonly IReadableRepositoryAsync<AclItemActionPermissionAndDetails> _aclItemActionPermissionAndDetailsRepository;
        /// <summary>
        /// Child-to-parent company links, one per contract; every hierarchy walk in this class
        /// starts from these rows.
        /// </summary>
        private readonly IReadableRepositoryAsync<CompanyContract> _companyContractRepository;
        private readonly IReadableRepositoryAsync<Models.Composite.Permission> _permissionRepository;
        /// <summary>
        /// Used only to build the surveillance inspection item name.
        /// </summary>
        private readonly ITerminologyService _termService;

        public PermissionsService(IReadableRepositoryAsync<Models.Composite.Permission> permissionRepository,
                                    IReadableRepositoryAsync<ACLItem> aclItemRepository,
                                    IReadableRepositoryAsync<ACLItemAction> aclItemActionRepository,
                                    IWritableRepositoryAsync<ACLItemActionPermission> aclItemActionPermissionRepository,
                                    IReadableRepositoryAsync<AclItemActionPermissionCompanyWithDetails> aclItemActionPermissionCompanyWithDetailsRepository,
                                    IReadableRepositoryAsync<AclItemActionPermissionAndDetails> aclItemActionPermissionAndDetailsRepository,
                                    IReadableRepositoryAsync<CompanyContract> companyContractRepository,
                                    ITerminologyService termService)
        {
            _permissionRepository = permissionRepository;
            _aclItemRepository = aclItemRepository;
            _aclItemActionRepository = aclItemActionRepository;
            _aclItemActionPermissionRepository = aclItemActionPermissionRepository;
            _aclItemActionPermissionCompanyWithDetailsRepository = aclItemActionPermissionCompanyWithDetailsRepository;
            _aclItemActionPermissionAndDetailsRepository = aclItemActionPermissionAndDetailsRepository;
            _companyContractRepository = companyContractRepository;
            _termService = termService;
        }
        /// <summary>
        /// Stops at a user denial, so the company check can never override it. When ownerCompanyId
        /// equals App.CompanyID, only the user check counts. Example: the user is allowed, the
        /// owner is company 7 and the current company is 3, so the result is whatever
        /// IsUsersCompanyAllowedByCompany gives for 7 versus 3, falling back to
        /// defaultInterCompany.
        /// </summary>
        public async Task<bool> IsCompanyAndUserAllowed(int ownerCompanyId, int? contractId, string item, string action, bool defaultInterCompany, bool defaultUser,
                                                          string sourceTableName = null, int? sourceTableId = null)
        {
            var allowed = await IsUserAllowedByUsersCompany(item, action, defaultUser, sourceTableName, sourceTableId);
            if (allowed && ownerCompanyId != App.CompanyID)
            {
                allowed = await IsUsersCompanyAllowedByCompany(ownerCompanyId, contractId, item, action, defaultInterCompany, sourceTableName, sourceTableId);
            }

            return allowed;
        }
        /// <summary>
        /// Looks only at items owned by the current company. It returns defaultValue when the item
        /// and action are not defined at all, and otherwise returns true if at least one group's
        /// chosen permission row allows the action.
        /// </summary>
        public async Task<bool> IsUserAllowedByUsersCompany(string item, string action, bool defaultValue=false,
                                                              string sourceTableName = null, int? sourceTableId = null)
        {
            try
            {
                var query = new StringBuilder();
                // When both sourceTableName and sourceTableId are given, the item name is left out
                // and the item is matched by its source table instead.
                AppendItemAndAction(query, item, action, sourceTableName, sourceTableId);
                // The left joins keep every matching action even when it has no permission row.
                // The exists probe below therefore tests that the action is defined, not that it
                // is granted.
                var q = $@"from AclItemAction
                            inner join AclItem on AclItemAction.AclItemId = AclItem._id
                            left outer join ACLGroupMembership on ACLGroupMembership.SystemUserID = {App.UserID} and ACLGroupMembership.Status = 0
                            left outer join ACLItemActionPermission on ACLItemActionPermission.ACLItemActionID = ACLItemAction._id and
                                (ACLItemActionPermission.ACLGroupID = ACLGroupMembership.ACLGroupID or ACLItemActionPermission.SystemUserID = {App.UserID}) and ACLItemActionPermission.Status = 0
                            where AclItem.Status = 0 and ACLItem.CompanyID={App.CompanyID} and AclItemAction.Status = 0 {query}";

                // Returns defaultValue early when no active action matches, before the heavier row
                // query runs.
                var exists = await _aclItemActionPermissionRepository.ScalarAsync<bool>($"select exists (select AclItemAction._id {q});");
                if (!exists)
                    return defaultValue;

                // Reuses the same FROM/WHERE tail with a select list in front of it. Ordering by
                // permission id decides which row the GroupBy below keeps for each group.
                q = @"select AclItem.Name as AclItemName, AclItemAction._id as AclItemActionId, AclItemAction.Name as AclItemActionName, AclItemActionPermission.Allowed, AclItemActionPermission._id as AclItemActionPermissionId, AclItemActionPermission.AclGroupId as AclGroupId " + q;
                q += $@" order by AclItemActionPermissionId";
                var permissionsResult = await _aclItemActionPermissionAndDetailsRepository.ExecuteQuery(q);
                // This guards the case where the rows disappear between the probe and this query.
                if (permissionsResult.Count == 0)
                    return defaultValue;

                // Keeps only the first row, the lowest permission id, for each AclGroupId value.
                // Example: group 5 has rows 10 (denied) and 12 (allowed), so only row 10 is kept
                // and group 5 counts as denied.
                permissionsResult = permissionsResult.GroupBy(p => p.AclGroupId).Select(p => p.First()).ToList();

                // A grant kept for any one group outweighs denials kept for other groups. Example:
                // group 5 denies and group 8 allows, so the result is true.
                return permissionsResult.Any(p => p.Allowed);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// The requesting company is always App.CompanyID. Unlike the user check, defaultValue is
        /// true here, so a missing company grant allows the action.
        /// </summary>
        public async Task<bool> IsUsersCompanyAllowedByCompany(int ownerCompanyId, int? contractId, string item, string action, bool defaultValue = true,
                                                                 string sourceTableName = null, int? sourceTableId = null)
        {
            return await IsCompanyAllowedByCompany(ownerCompanyId, App.CompanyID, contractId, item, action, defaultValue, sourceTableName, sourceTableId);
        }
        /// <summary>
        /// The same company is always allowed. An ownerCompanyId of 0 skips the lookup and returns
        /// defaultValue. Otherwise the whole permission list seen from the requesting company is
        /// built, and the first entry for the owner decides.
        /// </summary>
        private async Task<bool> IsCompanyAllowedByCompany(int ownerCompanyId, int requestingCompanyId, int? contractId, string item, string action, bool defaultValue,
                                                             string sourceTableName = null, int? sourceTableId = null)
        {
            if (ownerCompanyId == requestingCompanyId)
                return true;

            if (ownerCompanyId == 0)
                return defaultValue;

            var permissions = await GetInterCompanyPermissionsForAction(requestingCompanyId, contractId, item, action, defaultValue, sourceTableName, sourceTableId);
            // The list can hold several entries for the owner, one per contract. FirstOrDefault
            // takes the earliest in build order: the requesting company's own links, then its
            // descendants, then the ancestors and their siblings. With no entry, defaultValue
            // applies.
            var permission = permissions?.FirstOrDefault(b => b.CompanyId == ownerCompanyId);
            return permission?.Allowed ?? defaultValue;
        }
        /// <summary>
        /// Builds the trailing AND clauses for the shared WHERE. Each filter that is given adds one
        /// clause, and when none is given the WHERE keeps only its fixed conditions. Strings pass
        /// through ForSql and are then quoted, while integer lists are joined as they are. A null
        /// or empty list adds nothing. Example: sourceTableIds [4, 9] gives " and
        /// AclItem.SourceTableId in (4,9)".
        /// </summary>
        private void AppendItemAndAction(StringBuilder query, string item, string action,
                                           string sourceTableName = null, int? sourceTableId = null, List<int> sourceTableIds = null, List<string> actions = null,
                                           List<int> actionIds = null)
        {
            // The item name is dropped only when both source table fields are set. With just one
            // of them set, the name clause is still added alongside the source table clause.
            if (item != null && (sourceTableName == null || sourceTableId == null))
                query.Append(" and AclItem.Name='" + item.ForSql() + "'");

            if (action != null)
                query.Append(" and AclItemAction.Name='" + action.ForSql() + "'");

            // Narrows to a set of action names. This can be combined with the single action
            // clause, in which case both must match.
            if (!actions.IsNullOrEmpty())
                query.Append(" and AclItemAction.Name in (" + string.Join(",", actions.ConvertAll(a => "'" + a.ForSql() + "'")) + ")");

            if (sourceTableName != null)
                query.Append(" and AclItem.SourceTableName='" + sourceTableName.ForSql() + "'");

            if (sourceTableId != null)
                query.Append($" and AclItem.SourceTableId={sourceTableId}");

            if (!sourceTableIds.IsNullOrEmpty())
                query.Append(" and AclItem.SourceTableId in (" + string.Join(",", sourceTableIds) + ")");

            // Used by the company-to-company grant query to limit a parent's item to specific
            // action ids.
            if (!actionIds.IsNullOrEmpty())
                query.Append(" and AclItemAction._id in (" + string.Join(",", actionIds) + ")");
        }

        /// <summary>
        /// Returns only the FROM/WHERE tail, with the same joins as the user check and scoped to
        /// the current user and company; the GetAllowedItems overloads put their own select list in
        /// front.
        /// </summary>
        private string GetPermissionQuery(string item, string action, string sourceTableName = null, int? sourceTableId = null, List<int> sourceTableIds = null, List<string> actions = null)
        { 
            var query = new StringBuilder();
            AppendItemAndAction(query, item, action, sourceTableName, sourceTableId, sourceTableIds, actions);

            var q = $@"from AclItemAction
                                    inner join AclItem on AclItemAction.AclItemId = AclItem._id
                                    left outer join ACLGroupMembership on ACLGroupMembership.SystemUserID = {App.UserID} and ACLGroupMembership.Status = 0
                                    left outer join ACLItemActionPermission on ACLItemActionPermission.ACLItemActionID = ACLItemAction._id and
                                    (ACLItemActionPermission.ACLGroupID = ACLGroupMembership.ACLGroupID or ACLItemActionPermission.SystemUserID = {App.UserID}) and ACLItemActionPermission.Status = 0
                                    where AclItem.Status = 0 and ACLItem.CompanyID={App.CompanyID} and AclItemAction.Status = 0 {query}";


            return q;
        }
        /// <summary>
        /// Unlike the boolean user check, this has no exists probe, no per-group reduction and no
        /// default. An action can come back once for each joined permission row, and an action with
        /// no permission row still comes back through the left join.
        /// </summary>
        public async Task<List<Models.Composite.Permission>> GetAllowedItems(string sourceTableName, int sourceTableID, List<string> actions = null)
        {
            // The item name and single action are null, so items are chosen only by
            // sourceTableName and sourceTableID, optionally narrowed by the actions list.
            var q = GetPermissionQuery(null, null, sourceTableName, sourceTableID, null, actions);
            return await _permissionRepository.ExecuteQuery("select AclItemAction._id as ActionId, AclItemAction.Name as ActionName, AclItem.Name as ItemName, AclItemActionPermission.Allowed, AclItem.SourceTableID, AclItemAction.Value " + q);
        }

        /// <summary>
        /// Same as the single-id overload but with an IN list. A null or empty sourceTableIds drops
        /// the id filter, so actions for every item with that sourceTableName come back.
        /// </summary>
        public async Task<List<Models.Composite.Permission>> GetAllowedItems(string sourceTableName, List<int> sourceTableIds, List<string> actions = null)
        {
            var q = GetPermissionQuery(null, null, sourceTableName, null, sourceTableIds, actions);
            return await _permissionRepository.ExecuteQuery("select AclItemAction._id as ActionId, AclItemAction.Name as ActionName, AclItem.Name as ItemName, AclItemActionPermission.Allowed, AclItem.SourceTableID, AclItemAction.Value " + q);
        }
        /// <summary>
        /// actionFilter receives the ids of the matched items and must return the predicate that
        /// picks their actions. The walk starts at rootCompanyId and goes up through its parents.
        /// </summary>
        public async Task<List<IInterCompanyPermission>> GetInterCompanyPermissionsForActions(int rootCompanyId, int? contractId, string item, Func<List<int>, Expression<Func<ACLItemAction, bool>>> actionFilter, bool defaultValue = true,
                                                                                            string sourceTableName = null, int? sourceTableId = null)
        {
            return await GetActionsInterCompanyPermissionsForCompanyAndParents(rootCompanyId, contractId, item, actionFilter, defaultValue, sourceTableName, sourceTableId);
        }

        /// <summary>
        /// For each child-to-parent link above companyId, takes the parent's matching item and
        /// records, per action, whether the parent grants it to the child. Links are processed in
        /// the order AddToList produced them: companyId's own links first, then ancestors. One
        /// entry is kept per parent company and action.
        /// </summary>
        private async Task<List<IInterCompanyPermission>> GetActionsInterCompanyPermissionsForCompanyAndParents(int companyId, int? contractId, string aclItemName, Func<List<int>, Expression<Func<ACLItemAction, bool>>> actionFilter, bool defaultValue = true,
                                                                                                               string sourceTableName = null, int? sourceTableId = null)
        {
            // Without a contract, all active links that have a parent are loaded and the walk
            // starts from every link of companyId. The else branch restricts everything to one
            // contract.
            if (contractId == null)
            {
                var sourceList = await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active && cc.ParentCompanyID != null);
                var resultList = new List<CompanyContract>();
                // Several starting links are possible here, one per contract companyId belongs to,
                // and each adds its own ancestor chain to resultList.
                foreach (var startContract in sourceList.Where(cc => cc.CompanyID == companyId).ToList()) AddToList(sourceList, startContract, ref resultList);

                // Items are fetched only for companies that are parents somewhere in the chain;
                // companyId's own items are not included.
                var parentCompanyIds = resultList.Select(cc => cc.ParentCompanyID);

                var interCompanyPermissions = new List<IInterCompanyPermission>();

                List<ACLItem> items;
                // The item is matched by its source table row when both fields are given, and
                // otherwise by aclItemName.
                if (sourceTableName != null && sourceTableId != null)
                    items = await _aclItemRepository.WhereAsync(item => parentCompanyIds.Contains(item.CompanyID) && item.SourceTableName == sourceTableName && item.SourceTableID == sourceTableId && item.Status == (int)DatabaseValue.Status.Active);
                else
                    items = await _aclItemRepository.WhereAsync(item => parentCompanyIds.Contains(item.CompanyID) && item.Name == aclItemName && item.Status == (int)DatabaseValue.Status.Active);

                // A single query fetches all actions of all matched items; the loop below splits
                // them by AclItemID.
                var actions = await _aclItemActionRepository.WhereAsync(actionFilter(items.ConvertAll(i => i._id)));

                foreach (var companyContract in resultList)
                {
                    //1.Get the AclItems for the parent of the company contract
                    var item = items.FirstOrDefault(i => i.CompanyID == companyContract.ParentCompanyID);

                    //2.Check permissions for each of the actions
                    if (item != null)
                    {
                        //3. Check permision between parent and child company

                        var permissions = new List<Models.Composite.Permission>();

                        // Fetches the grants the parent gives to this child, limited to this
                        // item's action ids, so the lookup below finds them by ActionId.
                        permissions.AddRange(await GetPermissionsBetweenCompanies(companyContract.ParentCompanyID.Value, companyContract.CompanyID, aclItemName, actions.Where(a => a.AclItemID == item._id).Select(a => a._id).ToList(), defaultValue, sourceTableName, sourceTableId));

                        foreach (var action in actions.Where(a => a.AclItemID == item._id))
                        {
                            // Skips an action already recorded for this parent and action id. With
                            // contractId null, the ContractId comparison is always true, so one
                            // entry per parent and action is kept across all contracts.
                            if (!interCompanyPermissions.Any(p => p.CompanyId == companyContract.ParentCompanyID && p.ContractId == (contractId == null ? p.ContractId : companyContract.ContractID) && p.AclItemActionId == action._id))
                            {
                                // When no source table id was passed, each entry records the
                                // SourceTableID of the item its action belongs to.
                                var sourceTableIdFilter = sourceTableId == null ? items.Find(i => i._id == action.AclItemID).SourceTableID : sourceTableId;
                                var interCompanyPermission = new InterCompanyPermission()
                                {
                                    AclItem = aclItemName,
                                    AclItemAction = action.Name,
                                    AclItemActionId = action._id,
                                    AclItemActionValue = action.Value,
                                    CompanyId = companyContract.ParentCompanyID.Value,
                                    ContractId = companyContract.ContractID,
                                    SourceTableId = sourceTableIdFilter,
                                    SourceTableName = sourceTableName
                                };
                                if (interCompanyPermissions.FirstOrDefault(p => p.AclItemActionId == action._id)?.Allowed == false) //if parent disallows, always disallowed for children
                                    interCompanyPermission.Allowed = false;
                                else
                                {
                                    var permission = permissions.FirstOrDefault(p => p.ActionId == action._id); //otherwise apply the company setting
                                    // No grant row for this child falls back to defaultValue.
                                    // Example: with defaultValue true, no row means allowed, while
                                    // a row whose Allowed values sum to 0 means denied.
                                    interCompanyPermission.Allowed = permission?.Allowed ?? defaultValue;
                                }

                                interCompanyPermissions.Add(interCompanyPermission);
                            }
                        }
                    }
                }

                return interCompanyPermissions;
            }
            else
            {
                // Same steps as the branch above, restricted to links of contractId.
                var sourceList = await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active && cc.ParentCompanyID != null && cc.ContractID == contractId);
                var resultList = new List<CompanyContract>();
                // The walk starts from only the first link of companyId in this contract. If
                // companyId has none, AddToList receives null and the method returns an empty
                // list.
                AddToList(sourceList, sourceList.FirstOrDefault(cc => cc.CompanyID == companyId), ref resultList);

                var parentCompanyIds = resultList.Select(cc => cc.ParentCompanyID);

                var interCompanyPermissions = new List<IInterCompanyPermission>();

                List<ACLItem> items;
                if (sourceTableName != null && sourceTableId != null)
                    items = await _aclItemRepository.WhereAsync(item => parentCompanyIds.Contains(item.CompanyID) && item.SourceTableName == sourceTableName && item.SourceTableID == sourceTableId && item.Status == (int)DatabaseValue.Status.Active);
                else
                    items = await _aclItemRepository.WhereAsync(item => parentCompanyIds.Contains(item.CompanyID) && item.Name == aclItemName && item.Status == (int)DatabaseValue.Status.Active);

                // Actions for every matched parent item come back in one query, as in the
                // no-contract branch.
                var actions = await _aclItemActionRepository.WhereAsync(actionFilter(items.ConvertAll(i => i._id)));

                foreach (var companyContract in resultList)
                {
                    //1.Get the AclItems for the parent of the company contract
                    var item = items.FirstOrDefault(i => i.CompanyID == companyContract.ParentCompanyID);

                    //2.Check permissions for each of the actions
                    if (item != null)
                    {
                        //3. Check permision between parent and child company

                        var permissions = new List<Models.Composite.Permission>();

                        // Grants from this link's parent to its child, limited to the parent
                        // item's action ids.
                        permissions.AddRange(await GetPermissionsBetweenCompanies(companyContract.ParentCompanyID.Value, companyContract.CompanyID, aclItemName, actions.Where(a => a.AclItemID == item._id).Select(a=>a._id).ToList(), defaultValue, sourceTableName, sourceTableId));

                        foreach (var action in actions.Where(a => a.AclItemID == item._id))
                        {
                            // Here contractId is set, so the ContractId comparison always uses
                            // this link's contract. That is the same contract for every link in
                            // this branch.
                            if (!interCompanyPermissions.Any(p => p.CompanyId == companyContract.ParentCompanyID && p.ContractId == (contractId == null ? p.ContractId : companyContract.ContractID) && p.AclItemActionId == action._id))
                            {
                                var sourceTableIdFilter = sourceTableId == null ? items.Find(i => i._id == action.AclItemID).SourceTableID : sourceTableId;
                                var interCompanyPermission = new InterCompanyPermission()
                                {
                                    AclItem = aclItemName,
                                    AclItemAction = action.Name,
                                    AclItemActionId = action._id,
                                    AclItemActionValue = action.Value,
                                    CompanyId = companyContract.ParentCompanyID.Value,
                                    ContractId = companyContract.ContractID,
                                    SourceTableId = sourceTableIdFilter,
                                    SourceTableName = sourceTableName
                                };
                                // Entries are appended in chain order, so the first entry for an
                                // action id is the one from the link nearest companyId.
                                if (interCompanyPermissions.FirstOrDefault(p => p.AclItemActionId == action._id)?.Allowed == false) //if parent disallows, always disallowed for children
                                    interCompanyPermission.Allowed = false;
                                else
                                {
                                    var permission = permissions.FirstOrDefault(p => p.ActionId == action._id); //otherwise apply the company setting
                                    interCompanyPermission.Allowed = permission?.Allowed ?? defaultValue;
                                }

                                interCompanyPermissions.Add(interCompanyPermission);
                            }
                        }
                    }
                }

                return interCompanyPermissions;
            }
        }
        /// <summary>
        /// Depth-first: adds the link, then recurses into every link whose child company is this
        /// link's parent, so a company with several parent links fans out. A null start adds
        /// nothing. There is no visited set, so the walk ends only if the links form no cycle, and
        /// a company reachable by two paths is added once per path. Example: links A→B and B→C give
        /// [A→B, B→C].
        /// </summary>
        private static void AddToList(List<CompanyContract> sourceList, CompanyContract companyContract, ref List<CompanyContract> resultList)
        {
            if (companyContract == null) return;
            resultList.Add(companyContract);

            if (companyContract.ParentCompanyID != null)
            {
                foreach (var cc in sourceList.Where(cc => cc.CompanyID == companyContract.ParentCompanyID))
                {
                    AddToList(sourceList, cc, ref resultList);
                }
            }
        }

        /// <summary>
        /// Returns, per action, whether ownerCompanyId's item is granted to requestingCompanyId.
        /// The inner join keeps only actions that have at least one grant row for that company.
        /// Rows are summed per action and any non-zero sum counts as allowed. Example: rows 0 and 1
        /// give 1, which is allowed; a single row of 0 is denied.
        /// </summary>
        private async Task<List<Models.Composite.Permission>> GetPermissionsBetweenCompanies(int ownerCompanyId, int requestingCompanyId, string item, List<int> actionIds, bool defaultValue = true,
                                                                                           string sourceTableName = null, int? sourceTableId = null)
        {
            var aclQueryParams = new StringBuilder();
            // The action name is null, so only actionIds limits the actions. An empty actionIds
            // list adds no action clause and returns every action of the item.
            AppendItemAndAction(aclQueryParams, item: item, action: null, sourceTableName: sourceTableName, sourceTableId: sourceTableId, actionIds: actionIds);
            // Rendered as SQL 1 or 0 for the ifNull fallback, which applies only when the sum is
            // null.
            var queryDefaultValue = defaultValue ? "1" : "0";
            var aclPermissionCompanyQuery = $@"from AclItemAction
                            inner join AclItem on AclItemAction.AclItemId = AclItem._id
                            inner join ACLItemActionPermissionCompany on ACLItemActionPermissionCompany.ACLItemActionID = ACLItemAction._id and
                                AclItemActionPermissionCompany.CompanyID={requestingCompanyId} and ACLItemActionPermissionCompany.Status = 0
                            where AclItem.Status = 0 and ACLItem.CompanyID={ownerCompanyId} and AclItemAction.Status = 0 {aclQueryParams}";

            var permissions = await _permissionRepository.ExecuteQuery($@"select AclItemAction._id as ActionId, AclItemAction.Name as ActionName, AclItemAction.Value as Value, AclItem.Name as ItemName, AclItem.SourceTableId as SourceTableId, ifNull(sum(AclItemActionPermissionCompany.Allowed), {queryDefaultValue}) <> 0 as Allowed {aclPermissionCompanyQuery} group by AclItemAction._id, AclItemAction.Name, AclItemAction.Value, AclItem.Name, AclItem.SourceTableId");
            return permissions;
        }
        /// <summary>
        /// Builds a flat list of permissions seen from companyId for one item and action. It starts
        /// with companyId's own links, all allowed. It then adds each descendant within those
        /// contracts, also allowed. Last come the ancestors and their other children, resolved from
        /// the grants. It returns an empty list when no active link without a parent exists.
        /// </summary>
        public async Task<List<IInterCompanyPermission>> GetInterCompanyPermissionsForAction(int companyId, int? contractId, string item, string action, bool defaultValue = true,
                                                                                            string sourceTableName = null, int? sourceTableId = null)
        {
            var companyContracts = await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active);
            // The root is only used to check that the hierarchy has a top; its id is not used
            // afterwards.
            var rootCompanyId = companyContracts.FirstOrDefault(cc => cc.ParentCompanyID == null)?.CompanyID;
            if (rootCompanyId == null )
                return new List<IInterCompanyPermission>();

            // The grants are loaded once, for every company that is a parent in any active link,
            // and the recursion then filters them in memory.
            var aclPermissions = await GetAclItemActionPermissionCompanies(ownerCompanyIds: companyContracts.Where(cc => cc.ParentCompanyID != null).Select(cc => cc.ParentCompanyID.Value).ToList(), item: item, action: action,
                                                                           defaultValue: defaultValue, sourceTableName: sourceTableName, sourceTableId: sourceTableId);


            var interCompanyPermissions = new List<IInterCompanyPermission>();
            // One entry per contract companyId belongs to, including a link without a parent.
            // These entries also supply the contracts whose descendants are gathered next.
            interCompanyPermissions.AddRange(companyContracts.Where(cc => cc.CompanyID == companyId).Select(cc => new InterCompanyPermission()
            {
                AclItem = item,
                AclItemAction = action,
                Allowed = true,
                CompanyId = companyId,
                ContractId = cc.ContractID
            }).ToList());

            // ToList takes a snapshot, because interCompanyPermissions grows inside the loop and
            // enumerating it directly would throw.
            foreach (var contractId2 in interCompanyPermissions.Select(cc => cc.ContractId).ToList())
            {
                // Descendants inherit Allowed true without any grant lookup, and the preloaded
                // links spare a query per level.
                var childInterCompanyPermissions = await GetChildInterCompanyPermissions(companyId, contractId2, item, action, true, excludeCompanyId: null, allCompanyContracts: companyContracts);
                interCompanyPermissions.AddRange(childInterCompanyPermissions);
            }

            // Passing the list built so far lets GetInterCompanyPermissions skip parent and
            // contract pairs that already have an entry. The contractId given by the caller, which
            // may be null, limits which of companyId's links are walked upward.
            var permissions = await GetInterCompanyPermissions(companyId, contractId, item, action, interCompanyPermissions, aclPermissions, companyContracts, defaultValue, sourceTableName: sourceTableName, sourceTableId: sourceTableId);
            interCompanyPermissions.AddRange(permissions);
            return interCompanyPermissions;
        }

        //Get child company permissions for the specific company
        private async Task<List<InterCompanyPermission>> GetChildInterCompanyPermissions(int companyId, int contractId, string item, string action, bool allowed,
                                                                        int? excludeCompanyId = null, List<CompanyContract> allCompanyContracts = null,
                                                                        string sourceTableName = null, int? sourceTableId = null)
        {
            var permissions = new List<InterCompanyPermission>();
            // Uses the preloaded links when given, and otherwise queries the active children of
            // companyId in this contract. The walk is depth-first, so each child is followed by
            // its own descendants, and every entry gets the same allowed value. excludeCompanyId
            // prunes that company together with its whole subtree. Example: parent P has children
            // A and B and A is excluded, so the result is B followed by B's descendants.
            var companyContracts = allCompanyContracts == null
                                    ? await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active && cc.ParentCompanyID == companyId && cc.ContractID == contractId)
                                    : allCompanyContracts.Where(cc => cc.ParentCompanyID == companyId && cc.ContractID == contractId).ToList();
            foreach (var companyContract in companyContracts)
            {
                if (companyContract.CompanyID != excludeCompanyId)
                {
                    permissions.Add(new InterCompanyPermission()
                    {
                        AclItem = item,
                        AclItemAction = action,
                        Allowed = allowed,
                        CompanyId = companyContract.CompanyID,
                        ContractId = companyContract.ContractID
                    });
                    permissions.AddRange(await GetChildInterCompanyPermissions(companyContract.CompanyID, contractId, item, action, allowed, excludeCompanyId, allCompanyContracts, sourceTableName, sourceTableId));
                }
            }
            return permissions;
        }

        private async Task<List<IInterCompanyPermission>> GetInterCompanyPermissions(int companyId, int? contractId, string item, string action, List<IInterCompanyPermission> existingPermissions, 
                                                                                     List<AclItemActionPermissionCompanyWithDetails> aclPermissions, List<CompanyContract> allCompanyContracts = null,
                                                                                     bool defaultValue = true, bool? overrideAllowed = null,
                                                                                     string sourceTableName = null, int? sourceTableId = null)
        {
            // Picks the links where companyId is the child, limited to one contract when
            // contractId is set, from the preloaded list if given and from the repository
            // otherwise.
            var companyContracts = allCompanyContracts == null
                                    ? contractId == null ? await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active && cc.CompanyID == companyId && cc.ParentCompanyID != null)
                                                         : await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active && cc.CompanyID == companyId && cc.ParentCompanyID != null && cc.ContractID == contractId.Value)
                                    : contractId == null ? allCompanyContracts.Where(cc => cc.CompanyID == companyId && cc.ParentCompanyID != null).ToList()
                                                         : allCompanyContracts.Where(cc => cc.CompanyID == companyId && cc.ParentCompanyID != null && cc.ContractID == contractId.Value).ToList();
            var permissions = new List<IInterCompanyPermission>();
            foreach (var companyContract in companyContracts)
            {
                // A parent already recorded for this contract, item and action is skipped, which
                // keeps the upward recursion from adding it again. A null existingPermissions
                // counts as nothing recorded, because null != true is true.
                if (existingPermissions?.Any(permission => (permission.CompanyId == companyContract.ParentCompanyID) &&
                    (permission.ContractId == companyContract.ContractID) &&
                    (permission.AclItem == item && permission.AclItemAction == action)) != true)
                {
                    bool allowed;
                    // The recursive call sets overrideAllowed to false once a lower link is
                    // denied, so every ancestor above a denial is also denied without a grant
                    // lookup.
                    if (overrideAllowed != null)
                        allowed = overrideAllowed.Value;
                    else
                    {
                        // Item and action were already filtered in SQL, so the match needs only
                        // the child company and the owning parent company. When no row matches,
                        // defaultValue applies.
                        var acl = aclPermissions.FirstOrDefault(a => a.AclItemActionPermissionCompanyId == companyContract.CompanyID && a.AclItemCompanyId == companyContract.ParentCompanyID);
                        allowed = acl == null ? defaultValue : acl.Allowed;
                    }
                    permissions.Add(new InterCompanyPermission()
                    {
                        AclItem = item,
                        AclItemAction = action,
                        Allowed = allowed,
                        CompanyId = companyContract.ParentCompanyID.Value,
                        ContractId = companyContract.ContractID,
                        SourceTableId = sourceTableId,
                        SourceTableName = sourceTableName
                    });

                    // Recurses upward from the parent. It passes a null override while the link is
                    // allowed, so the next level consults the grants, and false once it is denied.
                    // Example: A→B denied marks B false, and then the link B→C marks C false
                    // whatever its grants say.
                    permissions.AddRange(await GetInterCompanyPermissions(companyContract.ParentCompanyID.Value, contractId, item, action, permissions, aclPermissions, allCompanyContracts, defaultValue, allowed ? (bool?)null : false, sourceTableName, sourceTableId));
                    // Adds the parent's other children in this contract, skipping the company just
                    // come from, together with their descendants. They all inherit the parent's
                    // allowed value.
                    permissions.AddRange(await GetChildInterCompanyPermissions(companyContract.ParentCompanyID.Value, companyContract.ContractID, item, action, allowed, companyContract.CompanyID, allCompanyContracts, sourceTableName, sourceTableId));
                }
            }
            return permissions;
        }

        //Get ACL permissions between companies
        private async Task<List<AclItemActionPermissionCompanyWithDetails>> GetAclItemActionPermissionCompanies(List<int> ownerCompanyIds, string item, string action, bool defaultValue = true,
                                                                                                    string sourceTableName = null, int? sourceTableId = null)
        {
            // A null or empty owner list returns an empty list without querying.
            if (ownerCompanyIds.IsNullOrEmpty())
                return new List<AclItemActionPermissionCompanyWithDetails>();

            // A company that is the parent in several links would otherwise appear more than once
            // in the IN list.
            ownerCompanyIds = ownerCompanyIds.Distinct().ToList();

            var query = new StringBuilder();
            AppendItemAndAction(query, item, action, sourceTableName, sourceTableId);
            var defaultString = defaultValue ? "1" : "0";
            // The inner join restricts the rows to actions that have at least one company grant
            // row, covering every grantee company at once.
            var q = $@"from AclItemAction
                            inner join AclItem on AclItemAction.AclItemId = AclItem._id
                            inner join ACLItemActionPermissionCompany on ACLItemActionPermissionCompany.ACLItemActionID = ACLItemAction._id and ACLItemActionPermissionCompany.Status = 0
                            where AclItem.Status = 0 and ACLItem.CompanyID in ({String.Join(",", ownerCompanyIds)}) and AclItemAction.Status = 0 {query}";


            // Returns an empty list early when no owner item has a grant row for this item and
            // action.
            var exists = await _aclItemActionPermissionRepository.ScalarAsync<bool>($"select exists (select AclItemAction._id {q});");
            if (!exists)
                return new List<AclItemActionPermissionCompanyWithDetails>();

            // Produces one row per grantee company, owner company and action. Any non-zero sum of
            // Allowed counts as allowed, and the default applies only when the sum is null.
            q = $@"select ifNull(sum(AclItemActionPermissionCompany.Allowed), {defaultString}) <> 0 as Allowed, AclItemActionPermissionCompany.CompanyId as AclItemActionPermissionCompanyId, AclItem.CompanyId as AclItemCompanyId, AclItem.Name as AclItemName, AclItemAction.Name as AclItemActionName,
                    AclItemAction._id as AclItemActionId, AclItemAction.Value as AclItemActionValue
                {q}
                group by AclItemActionPermissionCompanyId, AclItemCompanyId, AclItemAction._id, AclItemAction.Value, AclItem.Name, AclItemAction.Name";
            var permissionsResult = await _aclItemActionPermissionCompanyWithDetailsRepository.ExecuteQuery(q);
            return permissionsResult;
        }
        /// <summary>
        /// Row shape for the company grant query. AclItemActionPermissionCompanyId is the company
        /// receiving the grant and AclItemCompanyId is the company owning the item, which is how
        /// GetInterCompanyPermissions matches child and parent.
        /// </summary>
        public class AclItemActionPermissionCompanyWithDetails
        {
            public bool Allowed { get; set; }
            public int AclItemActionPermissionCompanyId { get; set; }
            public int AclItemCompanyId { get; set; }
            public string AclItemName { get; set; }
            public string AclItemActionName { get; set; }
            public int AclItemActionId { get; set; }
            public int? AclItemActionValue { get; set; }
        }

        /// <summary>
        /// Row shape for the user permission query; AclGroupId is the key for the per-group
        /// reduction in IsUserAllowedByUsersCompany.
        /// </summary>
        public class AclItemActionPermissionAndDetails
        {
            public string AclItemName { get; set; }
            public string AclItemActionId { get; set; }
            public string AclItemActionName { get; set; }
            public int AclItemActionPermissionId { get; set; }
            public int AclGroupId { get; set; }
            public bool Allowed { get; set; }
        }
        /// <summary>
        /// Appends " Permissions" to the inspection type name. Example: "Bridge" gives "Bridge
        /// Permissions".
        /// </summary>
        public string GetInspectionFormAclItem(string inspectionTypeName)
        {
            return $"{inspectionTypeName} Permissions";
        }
        /// <summary>
        /// The prefix is whatever the terminology service returns for TerminologyKey.Surveillance,
        /// so the resulting item name follows that text and matches only items stored under the
        /// same wording.
        /// </summary>
        public string GetSurveillanceInspectionAclItem(string inspectionTypeName)
        {
            return $"{_termService.GetTerminology(TerminologyKey.Surveillance)} - {inspectionTypeName} Permissions";
        }
    }

}
