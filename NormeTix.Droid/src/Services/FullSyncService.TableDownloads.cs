/*
 * Pulls modified records for each synchronised table from the sync web service and passes them to
 * a shared writer for the local database. Each table wrapper captures the Synchronisation proxy
 * and credentials in a fetch function and hands it to a typed overload, which fixes the local,
 * web-service and response types and the Modified and Credentials accessors before calling
 * Download. Download takes every other input from the running session in _session and stores
 * DownloadAndWrite's result in _session.downloaded, so _session must be set first. Some tables add
 * a per-record hook for raw spatial SQL, cache clearing or screenshot fetches, and a helper
 * converts filter clauses.
 */
namespace NormeTix.Droid.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Web.Services.Protocols;

    using NormeTix.Data.Repository;
    using NormeTix.Droid.Extensions;
    using NormeTix.Droid.SynchronisationWS;
    using NormeTix.LocalModels;
    using NormeTix.Models;
    using NormeTix.Services;

    using AutoMapper;
    using MvvmCross;
    using static NormeTix.DatabaseValue;
    using NormeTix.Models.Composite;

    public partial class FullSyncService : IFullSyncService
    {
        #region DeviceActions

        /// <summary>
        /// Reports an executed device action to the service, using LastHost as the target.
        /// </summary>
        private async Task DeviceActionExecuted(SynchronisationCredentials credentials, NormeTix.Models.DeviceAction action)
        {
            // LastHost is read when this runs, not when the action was created, so whatever host
            // LastHost holds at that moment receives the report. The three-argument overload does
            // the actual reporting.
            await DeviceActionExecuted(credentials, LastHost, action);
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Converts local filter clauses, including their nested groups, into the web-service
        /// FieldValue shape that the sync service expects.
        /// </summary>
        private List<SynchronisationWS.FieldValue> PopulateWSFieldValues(List<NormeTix.Models.FieldValue> fieldValues)
        {
            // A fresh list is built on every call, including each recursive call, so every nesting
            // level owns its own list and no level shares entries with its parent.
            List<SynchronisationWS.FieldValue> wsFieldValues = new List<SynchronisationWS.FieldValue>();
            // A null input list returns an empty list, not null. Output order follows input order,
            // which keeps clause sequence intact for the service.
            fieldValues?.ForEach(fv =>
            {
                // This relies on a mapping from NormeTix.Models.FieldValue to
                // SynchronisationWS.FieldValue being configured in the static AutoMapper instance
                // before the first conversion. Any fields the map fills in are kept unless the
                // lines below overwrite them.
                var wsFieldValue = Mapper.Map<SynchronisationWS.FieldValue>(fv);
                // FilterOperator is set after the AutoMapper map, so this assignment wins over
                // whatever the mapping produced.
                wsFieldValue.FilterOperator = (SynchronisationWS.FilterOperator)fv.FilterOperator;
                // Only Or is carried over explicitly. Every other local conjunction value is sent
                // to the service as And.
                wsFieldValue.FieldValueConjunction = fv.FieldValueConjunction == DatabaseValue.FilterConjunction.OrConjunction ? SynchronisationWS.FilterConjunction.OrConjunction : SynchronisationWS.FilterConjunction.AndConjunction;
                // Recursion converts nested clause groups to any depth. A null NestedClauses list
                // yields an empty array rather than null, because the method always returns a
                // list.
                wsFieldValue.NestedClauses = PopulateWSFieldValues(fv.NestedClauses)?.ToArray();
                // The clause is added only after its operator, conjunction and nested clauses are
                // set. For example, local clauses [A with Or, B with any other conjunction] come
                // out as [A' with Or, B' with And], in the same order.
                wsFieldValues.Add(wsFieldValue);
            });

            // The result is never null: empty or null input gives an empty list, and each nested
            // level is converted the same way before its parent is added.
            return wsFieldValues;
        }

        #endregion

        #region Downloads
        #region ACL

        /// <summary>
        /// Every Download method in these regions follows one pattern. It passes the overload a
        /// function that fetches one batch of modified records, and the overload supplies the
        /// modification parameters on each call. Credentials are converted to web-service
        /// credentials on every call rather than once.
        /// </summary>
        private async Task DownloadACLGroups(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // The lambda is not called here; it is passed through the single-argument
            // DownloadACLGroups overload, which C# selects by parameter type, so this is not a
            // recursive call. That overload passes it on to Download and DownloadAndWrite as
            // webService.
            await DownloadACLGroups(modParams => sync.GetModifiedAclGroups(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadACLGroupMemberships(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for ACL group memberships. Each call of the lambda converts the
            // credentials again and passes the ModifiedParameters it is given straight to
            // GetModifiedAclGroupMemberships.
            await DownloadACLGroupMemberships(modParams => sync.GetModifiedAclGroupMemberships(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for ACL items. Like every wrapper here, it captures sync and
            // credentials by closure, so both must stay usable until the awaited download
            // finishes.
            await DownloadAclItems(modParams => sync.GetModifiedAclItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for ACL item actions. The call resolves to the Func overload, which
            // pairs the local ACLItemAction model with the web-service ACLItemAction type.
            await DownloadAclItemActions(modParams => sync.GetModifiedAclItemActions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActionCompanies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for ACL item action companies. The web-service type behind this
            // call is spelled AclItemActionCompany, while the local model is ACLItemActionCompany;
            // the overload fixes that pairing.
            await DownloadAclItemActionCompanies(modParams => sync.GetModifiedAclItemActionCompanies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActionPermissions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for ACL item action permissions. No per-record hook is passed, so
            // only the shared write path in DownloadAndWrite touches these rows.
            await DownloadAclItemActionPermissions(modParams => sync.GetModifiedAclItemActionPermissions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActionPermissionCompanies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for ACL item action permission companies, the last table in the ACL
            // group. The lambda has the same shape as the others, with only the service method
            // changing.
            await DownloadAclItemActionPermissionCompanies(modParams => sync.GetModifiedAclItemActionPermissionCompanies(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Activities

        /// <summary>
        /// Activities and their categories are fetched through the same batching overload as the
        /// other record types.
        /// </summary>
        private async Task DownloadActivities(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for activities. The ModifiedParameters given to the lambda are
            // passed to GetModifiedActivities unchanged; this wrapper adds no filter of its own.
            await DownloadActivities(modParams => sync.GetModifiedActivities(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadActivityCategories(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for activity categories through GetModifiedActivityCategories, with
            // credentials converted on each invocation.
            await DownloadActivityCategories(modParams => sync.GetModifiedActivityCategories(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Asset

        /// <summary>
        /// Asset downloads pass a per-record hook so cache invalidation happens as each asset is
        /// applied locally.
        /// </summary>
        private async Task DownloadAssets(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Each downloaded asset clears its cached AssetCore entry so later reads do not return
            // stale data. The cache is keyed by the server's UniqueID and ID.
            await DownloadAssets(modParams => sync.GetModifiedAssets(credentials.GetWebserviceCredentials(), modParams), ModifyLocalAsset: (local, server) => _cacheService.ClearForUniqueIdAndId<AssetCore>(server.UniqueID?.ToString(), server.ID));
        }

        /// <summary>
        /// Asset classes use the plain overload with no local hook, so no cache is cleared for them
        /// here.
        /// </summary>
        private async Task DownloadAssetClasses(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // The lambda is the only argument, so the AssetClass overload is given no
            // itemProcessing and Download passes null for it.
            await DownloadAssetClasses(modParams => sync.GetModifiedAssetClasses(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetConditionalStylings(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset conditional stylings. These are a separate table from the
            // custom map layer conditional stylings downloaded further down.
            await DownloadAssetConditionalStylings(modParams => sync.GetModifiedAssetConditionalStylings(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetConditions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset conditions through GetModifiedAssetConditions. No hook is
            // passed, so no cache entries are cleared for these rows here.
            await DownloadAssetConditions(modParams => sync.GetModifiedAssetConditions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetCriticalities(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset criticalities through GetModifiedAssetCriticalities,
            // using the plain overload.
            await DownloadAssetCriticalities(modParams => sync.GetModifiedAssetCriticalities(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetDefinitions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset definitions through GetModifiedAssetDefinitions, using
            // the plain overload.
            await DownloadAssetDefinitions(modParams => sync.GetModifiedAssetDefinitions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset document records through GetModifiedAssetDocuments. No
            // file download is started from here; only the records are handed on to the shared
            // writer.
            await DownloadAssetDocuments(modParams => sync.GetModifiedAssetDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetGroups(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset groups through GetModifiedAssetGroups, using the plain
            // overload.
            await DownloadAssetGroups(modParams => sync.GetModifiedAssetGroups(credentials.GetWebserviceCredentials(), modParams));
        }

        /// <summary>
        /// Asset hierarchies and contract asset hierarchies come from separate service calls, even
        /// though they share a region.
        /// </summary>
        private async Task DownloadAssetHierarchies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset hierarchies. Its counterpart for contracts below uses
            // GetModifiedContractAssetHierarchies and writes to the ContractAssetHierarchy model
            // instead.
            await DownloadAssetHierarchies(modParams => sync.GetModifiedAssetHierarchies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAssetHierarchies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract asset hierarchies. Its typed overload sits among the
            // contract overloads rather than next to the asset hierarchy one.
            await DownloadContractAssetHierarchies(modParams => sync.GetModifiedContractAssetHierarchies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetHierarchyLevels(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset hierarchy levels through GetModifiedAssetHierarchyLevels,
            // using the plain overload.
            await DownloadAssetHierarchyLevels(modParams => sync.GetModifiedAssetHierarchyLevels(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetHierarchyItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset hierarchy items through GetModifiedAssetHierarchyItems,
            // using the plain overload.
            await DownloadAssetHierarchyItems(modParams => sync.GetModifiedAssetHierarchyItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetHierarchyItemAssets(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for the links between asset hierarchy items and assets through
            // GetModifiedAssetHierarchyItemAssets.
            await DownloadAssetHierarchyItemAssets(modParams => sync.GetModifiedAssetHierarchyItemAssets(credentials.GetWebserviceCredentials(), modParams));
        }

        /// <summary>
        /// The callback is a synchronous Action, so the async update is waited on with
        /// GetAwaiter().GetResult(); the cache clear below therefore runs only after the geometry
        /// write completes. For example, WKT POINT (1 2) on local row _id 7 gives: update
        /// AssetLocation set Location=GeomFromText('POINT (1 2)') where _id=7. The repository is
        /// resolved from the MvvmCross container once per record.
        /// </summary>
        private async Task DownloadAssetLocations(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Spatial data cannot go through the normal mapped write, so the location is written
            // afterwards with raw SQL against the local row's _id. The callback therefore depends
            // on the local row already existing with its _id assigned.
            await DownloadAssetLocations(modParams => sync.GetModifiedAssetLocations(credentials.GetWebserviceCredentials(), modParams), ModifyLocalAssetLocation: (localAssetLocation, serverAssetLocation) =>
            {
                // The spatial column is written only when the server row has a location. A null
                // location leaves whatever geometry the local row already holds, because no update
                // statement is issued for it.
                if (serverAssetLocation.Location != null)
                {
                    // must update spatial data with raw sql because sqlite-net doesn't support it
                    Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<NormeTix.Models.AssetLocation>>().ExecuteCommandAsync(string.Format("update AssetLocation set Location=GeomFromText('{0}') where _id={1}", serverAssetLocation.Location.ToString().Replace("'", "''"), localAssetLocation._id)).GetAwaiter().GetResult();
                }

                // The cache entry is cleared whether or not a location arrived, so readers reload
                // the row with its new values. Both UniqueID and ID are passed because cached
                // entries are keyed by either; UniqueID goes in as null when the server has none.
                _cacheService.ClearForUniqueIdAndId<AssetLocationWithWkb>(serverAssetLocation.UniqueID?.ToString(), serverAssetLocation.ID);
            });
        }

        private async Task DownloadAssetReferenceItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset reference items through GetModifiedAssetReferenceItems,
            // using the plain overload.
            await DownloadAssetReferenceItems(modParams => sync.GetModifiedAssetReferenceItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetRisks(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset risks through GetModifiedAssetRisks, using the plain
            // overload.
            await DownloadAssetRisks(modParams => sync.GetModifiedAssetRisks(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset types through GetModifiedAssetTypes, using the plain
            // overload.
            await DownloadAssetTypes(modParams => sync.GetModifiedAssetTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetTypeParents(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for asset type parent links through GetModifiedAssetTypeParents,
            // using the plain overload.
            await DownloadAssetTypeParents(modParams => sync.GetModifiedAssetTypeParents(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region CapitalWork

        private async Task DownloadCapitalWorks(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital works. Every table in this region uses the plain
            // overload, so none of these rows gets a per-record hook.
            await DownloadCapitalWorks(modParams => sync.GetModifiedCapitalWorks(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkFieldLogs(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work field logs through
            // GetModifiedCapitalWorkFieldLogs.
            await DownloadCapitalWorkFieldLogs(modParams => sync.GetModifiedCapitalWorkFieldLogs(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkActions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work actions through GetModifiedCapitalWorkActions.
            await DownloadCapitalWorkActions(modParams => sync.GetModifiedCapitalWorkActions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkActionReferenceItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work action reference items through
            // GetModifiedCapitalWorkActionReferenceItems.
            await DownloadCapitalWorkActionReferenceItems(modParams => sync.GetModifiedCapitalWorkActionReferenceItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskFieldLogs(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work task field logs. These are a separate table from
            // the capital work field logs above.
            await DownloadCapitalWorkTaskFieldLogs(modParams => sync.GetModifiedCapitalWorkTaskFieldLogs(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskActions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work task actions through
            // GetModifiedCapitalWorkTaskActions.
            await DownloadCapitalWorkTaskActions(modParams => sync.GetModifiedCapitalWorkTaskActions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskActionReferenceItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work task action reference items through
            // GetModifiedCapitalWorkTaskActionReferenceItems.
            await DownloadCapitalWorkTaskActionReferenceItems(modParams => sync.GetModifiedCapitalWorkTaskActionReferenceItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work document records. As with asset documents, no file
            // transfer is started from this wrapper.
            await DownloadCapitalWorkDocuments(modParams => sync.GetModifiedCapitalWorkDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTasks(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work tasks through GetModifiedCapitalWorkTasks.
            await DownloadCapitalWorkTasks(modParams => sync.GetModifiedCapitalWorkTasks(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work task document records through
            // GetModifiedCapitalWorkTaskDocuments.
            await DownloadCapitalWorkTaskDocuments(modParams => sync.GetModifiedCapitalWorkTaskDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for capital work types through GetModifiedCapitalWorkTypes, the
            // last table in this region.
            await DownloadCapitalWorkTypes(modParams => sync.GetModifiedCapitalWorkTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Company

        private async Task DownloadClassifications(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for classifications. It sits in the company region, but its
            // overload is the same plain shape as every other table.
            await DownloadClassifications(modParams => sync.GetModifiedClassifications(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadClients(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for clients through GetModifiedClients, using the plain overload.
            await DownloadClients(modParams => sync.GetModifiedClients(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for companies through GetModifiedCompanies, using the plain
            // overload.
            await DownloadCompanies(modParams => sync.GetModifiedCompanies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyContracts(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for the links between companies and contracts through
            // GetModifiedCompanyContracts.
            await DownloadCompanyContracts(modParams => sync.GetModifiedCompanyContracts(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyRates(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for company rates through GetModifiedCompanyRates, using the plain
            // overload.
            await DownloadCompanyRates(modParams => sync.GetModifiedCompanyRates(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyRelationships(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for company relationships through GetModifiedCompanyRelationships,
            // using the plain overload.
            await DownloadCompanyRelationships(modParams => sync.GetModifiedCompanyRelationships(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyTerminologies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for company terminologies through GetModifiedCompanyTerminologies,
            // using the plain overload.
            await DownloadCompanyTerminologies(modParams => sync.GetModifiedCompanyTerminologies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyTimesheetTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for company timesheet types through
            // GetModifiedCompanyTimesheetTypes, using the plain overload.
            await DownloadCompanyTimesheetTypes(modParams => sync.GetModifiedCompanyTimesheetTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Contract

        /// <summary>
        /// Contract tables are fetched one call per table. Only contract roads carry a local hook.
        /// </summary>
        private async Task DownloadContracts(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contracts through GetModifiedContracts. As everywhere in this
            // file, credentials are converted inside the lambda, so each fetch uses whatever the
            // conversion returns at that moment.
            await DownloadContracts(modParams => sync.GetModifiedContracts(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAdministrators(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract administrators through
            // GetModifiedContractAdministrators.
            await DownloadContractAdministrators(modParams => sync.GetModifiedContractAdministrators(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAssets(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract assets through GetModifiedContractAssets.
            await DownloadContractAssets(modParams => sync.GetModifiedContractAssets(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAssetTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract asset types through GetModifiedContractAssetTypes.
            await DownloadContractAssetTypes(modParams => sync.GetModifiedContractAssetTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractCustomMapLayers(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for the links between contracts and custom map layers. Unlike the
            // custom map layers themselves, these rows trigger no screenshot download.
            await DownloadContractCustomMapLayers(modParams => sync.GetModifiedContractCustomMapLayers(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract document records through GetModifiedContractDocuments.
            await DownloadContractDocuments(modParams => sync.GetModifiedContractDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractInspectionTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract inspection types through
            // GetModifiedContractInspectionTypes.
            await DownloadContractInspectionTypes(modParams => sync.GetModifiedContractInspectionTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractJobTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract job types through GetModifiedContractJobTypes.
            await DownloadContractJobTypes(modParams => sync.GetModifiedContractJobTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        /// <summary>
        /// As with asset locations, the hook runs once per record and blocks on the async command
        /// before clearing the cache, so the spatial write and the cache clear happen in that order
        /// for every road.
        /// </summary>
        private async Task DownloadContractRoads(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Forward and reverse geometries are written with one combined UPDATE against the
            // local row's _id.
            await DownloadContractRoads(modParams => sync.GetModifiedContractRoads(credentials.GetWebserviceCredentials(), modParams), ModifyLocalContractRoad: (localContractRoad, serverContractRoad) =>
            {
                // The update runs only when at least one direction has a geometry. This keeps the
                // statement from being built with an empty SET list, which would not be valid SQL.
                if (serverContractRoad.ForwardLocation != null || serverContractRoad.ReverseLocation != null)
                {
                    // Each non-null direction adds one assignment, so a road with only a forward
                    // geometry leaves ReverseLocation untouched. With both present the statement
                    // is "update ContractRoad set ForwardLocation=GeomFromText('…'),
                    // ReverseLocation=GeomFromText('…') where _id=N".
                    List<string> updates = new List<string>();
                    if (serverContractRoad.ForwardLocation != null)
                    {
                        // Single quotes in the WKT text are doubled so the text stays inside the
                        // SQL string literal. For example, a'b becomes a''b.
                        updates.Add("ForwardLocation=GeomFromText('" + serverContractRoad.ForwardLocation.ToString().Replace("'", "''") + "')");
                    }

                    // The reverse assignment is appended after the forward one, so the SET list
                    // always lists ForwardLocation first when both are present, and string.Join
                    // supplies the comma between them.
                    if (serverContractRoad.ReverseLocation != null)
                    {
                        // The reverse geometry's WKT gets the same quote doubling as the forward
                        // one before it is placed in the literal.
                        updates.Add("ReverseLocation=GeomFromText('" + serverContractRoad.ReverseLocation.ToString().Replace("'", "''") + "')");
                    }

                    // must update spatial data with raw sql because sqlite-net doesn't support it
                    Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<NormeTix.Models.AssetLocation>>().ExecuteCommandAsync($"update ContractRoad set {string.Join(", ", updates)} where _id={localContractRoad._id}").GetAwaiter().GetResult();
                }

                // This clears the cached ContractRoad even when no geometry was written, because
                // the non-spatial columns may still have changed.
                _cacheService.ClearForUniqueIdAndId<NormeTix.Models.ContractRoad>(serverContractRoad.UniqueID?.ToString(), serverContractRoad.ID);
            });
        }

        /// <summary>
        /// Contract references use the plain overload with no per-record side effects.
        /// </summary>
        private async Task DownloadContractReferences(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract references through GetModifiedContractReferences.
            await DownloadContractReferences(modParams => sync.GetModifiedContractReferences(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractSettings(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract settings through GetModifiedContractSettings, the last
            // contract table.
            await DownloadContractSettings(modParams => sync.GetModifiedContractSettings(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Council

        /// <summary>
        /// Councils and council roads are downloaded without spatial writes, unlike contract roads.
        /// </summary>
        private async Task DownloadCouncils(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for councils through GetModifiedCouncils, using the plain overload.
            await DownloadCouncils(modParams => sync.GetModifiedCouncils(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCouncilRoads(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for council roads. These go through the plain overload, so no
            // geometry columns are written by raw SQL for them here.
            await DownloadCouncilRoads(modParams => sync.GetModifiedCouncilRoads(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region CustomJobFilter

        /// <summary>
        /// Custom job filters and their contract links are downloaded separately.
        /// </summary>
        private async Task DownloadCustomJobFilters(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for custom job filters through GetModifiedCustomJobFilters.
            await DownloadCustomJobFilters(modParams => sync.GetModifiedCustomJobFilters(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractCustomJobFilters(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for contract custom job filter links through
            // GetModifiedContractCustomJobFilters.
            await DownloadContractCustomJobFilters(modParams => sync.GetModifiedContractCustomJobFilters(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region CustomMapLayer

        /// <summary>
        /// The hook is passed by the parameter name DownloadCallback, which the CustomMapLayer
        /// overload declares; a rename of that parameter would have to be made in both places.
        /// </summary>
        private async Task DownloadCustomMapLayers(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // The screenshot fetch depends on how the layer was imported. The callback receives
            // both the local row and the server record: the local row supplies the import type and
            // Source, and the server record supplies the ID.
            await DownloadCustomMapLayers(modParams => sync.GetModifiedCustomMapLayers(credentials.GetWebserviceCredentials(), modParams), DownloadCallback: (local, remote) =>
            {
                // if uploaded, download the screenshot from the cloud; if linked, download it directly
                int importFromType = local.ImportFromType;
                // ImportFromType is read from the local row, after the server values have been
                // applied to it. The stored integer is compared with the CustomMapLayerUploadType
                // values. Uploaded layers have their screenshot in cloud storage, keyed by the
                // layer ID.
                if (importFromType == (int)CustomLayerImportFromType.File)
                {
                    // This uses LastUsedHost for the host, not the _session.host value that
                    // Download passes to DownloadAndWrite, and it takes remote.ID as the cloud key
                    // for the layer.
                    _cloudService.DownloadFromCloud(NormeTix.Services.DocumentType.Layer, remote.ID, LastUsedHost);
                }
                else if (importFromType == (int)CustomLayerImportFromType.Url || importFromType == (int)CustomLayerImportFromType.UrlViaServer)
                {
                    // Linked KML/KMZ layers take their screenshot from the layer's own Source URL.
                    // Any other import type gets no screenshot download at all.
                    _cloudService.DownloadFromUrl(NormeTix.Services.DocumentType.Layer, remote.ID, local.Source, LastUsedHost, false);
                }
            });
        }

        /// <summary>
        /// Conditional stylings for custom map layers carry no screenshot download.
        /// </summary>
        private async Task DownloadCustomMapLayerConditionalStylings(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for custom map layer conditional stylings through
            // GetModifiedCustomMapLayerConditionalStylings.
            await DownloadCustomMapLayerConditionalStylings(modParams => sync.GetModifiedCustomMapLayerConditionalStylings(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Flag

        /// <summary>
        /// Flags use the plain overload.
        /// </summary>
        private async Task DownloadFlags(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for flags through GetModifiedFlags.
            await DownloadFlags(modParams => sync.GetModifiedFlags(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region HazardResponse

        /// <summary>
        /// Hazard responses use the plain overload, with no local hook.
        /// </summary>
        private async Task DownloadHazardResponses(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // Builds the fetch for hazard responses through GetModifiedHazardResponses, the last
            // table wrapper in this file.
            await DownloadHazardResponses(modParams => sync.GetModifiedHazardResponses(credentials.GetWebserviceCredentials(), modParams));
        }
        #endregion
        #endregion

        #region Download overloads

        /// <summary>
        /// Downloads the table of the running session (_session) through the given web call.
        /// </summary>
        private async Task Download<TData, TService, TResponse>(Func<ModifiedParameters, TResponse> webService, Func<TResponse, TService[]> getListFromResponse,
            Func<TResponse, Credentials> getCredentialsFromResponse, Action<TData, TService> itemProcessing = null)
            where TData : class, ITable, new()
            where TService : BaseDataObject
        {
            // Every argument apart from the three accessors and the hook comes from _session when
            // this line runs, and the repository for TData is resolved from the MvvmCross
            // container on every call. _session.downloaded is overwritten each time, so it only
            // holds the result of the most recently awaited download. TData must be a class with a
            // public parameterless constructor that implements ITable, and TService must derive
            // from BaseDataObject.
            _session.downloaded = await DownloadAndWrite(_session.credentials, _session.parameters, webService, getListFromResponse, getCredentialsFromResponse,
                Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<TData>>(), _session.host, _session.thisTask, itemProcessing, true, _session.serverAlwaysWinsConflict);
        }

        /// <summary>
        /// Each typed overload fixes three types, in order: the local model, the web-service record
        /// and the response wrapper. It supplies response.Modified as the record array and
        /// response.Credentials as the returned credentials, so every response type used here must
        /// expose both members.
        /// </summary>
        private Task DownloadACLGroups(Func<ModifiedParameters, GetModifiedResponseOfACLGroup> webService) => Download<NormeTix.Models.ACLGroup, SynchronisationWS.ACLGroup, GetModifiedResponseOfACLGroup>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadACLGroupMemberships(Func<ModifiedParameters, GetModifiedResponseOfACLGroupMembership> webService) => Download<NormeTix.Models.ACLGroupMembership, SynchronisationWS.ACLGroupMembership, GetModifiedResponseOfACLGroupMembership>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAclItems(Func<ModifiedParameters, GetModifiedResponseOfACLItem> webService) => Download<NormeTix.Models.ACLItem, SynchronisationWS.ACLItem, GetModifiedResponseOfACLItem>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAclItemActions(Func<ModifiedParameters, GetModifiedResponseOfACLItemAction> webService) => Download<NormeTix.Models.ACLItemAction, SynchronisationWS.ACLItemAction, GetModifiedResponseOfACLItemAction>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// This pairs the local ACLItemActionCompany model with the web-service
        /// AclItemActionCompany type and the GetModifiedResponseOfAclItemActionCompany wrapper,
        /// whose names are cased differently from the other ACL types.
        /// </summary>
        private Task DownloadAclItemActionCompanies(Func<ModifiedParameters, GetModifiedResponseOfAclItemActionCompany> webService) => Download<NormeTix.Models.ACLItemActionCompany, SynchronisationWS.AclItemActionCompany, GetModifiedResponseOfAclItemActionCompany>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAclItemActionPermissions(Func<ModifiedParameters, GetModifiedResponseOfACLItemActionPermission> webService) => Download<NormeTix.Models.ACLItemActionPermission, SynchronisationWS.ACLItemActionPermission, GetModifiedResponseOfACLItemActionPermission>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAclItemActionPermissionCompanies(Func<ModifiedParameters, GetModifiedResponseOfACLItemActionPermissionCompany> webService) => Download<NormeTix.Models.ACLItemActionPermissionCompany, SynchronisationWS.ACLItemActionPermissionCompany, GetModifiedResponseOfACLItemActionPermissionCompany>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadActivities(Func<ModifiedParameters, GetModifiedResponseOfActivity> webService) => Download<NormeTix.Models.Activity, SynchronisationWS.Activity, GetModifiedResponseOfActivity>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadActivityCategories(Func<ModifiedParameters, GetModifiedResponseOfActivityCategory> webService) => Download<NormeTix.Models.ActivityCategory, SynchronisationWS.ActivityCategory, GetModifiedResponseOfActivityCategory>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// The optional hook is forwarded to Download as itemProcessing. It is declared with the
        /// name ModifyLocalAsset, which the wrapper above passes as a named argument.
        /// </summary>
        private Task DownloadAssets(Func<ModifiedParameters, GetModifiedResponseOfAsset> webService, Action<NormeTix.Models.Asset, SynchronisationWS.Asset> ModifyLocalAsset = null) => Download<NormeTix.Models.Asset, SynchronisationWS.Asset, GetModifiedResponseOfAsset>(webService, response => response.Modified, response => response.Credentials, ModifyLocalAsset);
        private Task DownloadAssetClasses(Func<ModifiedParameters, GetModifiedResponseOfAssetClass> webService) => Download<NormeTix.Models.AssetClass, SynchronisationWS.AssetClass, GetModifiedResponseOfAssetClass>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// Like most overloads, this one has no hook parameter, so Download falls back to its
        /// default null itemProcessing.
        /// </summary>
        private Task DownloadAssetConditions(Func<ModifiedParameters, GetModifiedResponseOfAssetCondition> webService) => Download<NormeTix.Models.AssetCondition, SynchronisationWS.AssetCondition, GetModifiedResponseOfAssetCondition>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetConditionalStylings(Func<ModifiedParameters, GetModifiedResponseOfAssetConditionalStyling> webService) => Download<NormeTix.Models.AssetConditionalStyling, SynchronisationWS.AssetConditionalStyling, GetModifiedResponseOfAssetConditionalStyling>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetCriticalities(Func<ModifiedParameters, GetModifiedResponseOfAssetCriticality> webService) => Download<NormeTix.Models.AssetCriticality, SynchronisationWS.AssetCriticality, GetModifiedResponseOfAssetCriticality>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetDefinitions(Func<ModifiedParameters, GetModifiedResponseOfAssetDefinition> webService) => Download<NormeTix.Models.AssetDefinition, SynchronisationWS.AssetDefinition, GetModifiedResponseOfAssetDefinition>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetDocuments(Func<ModifiedParameters, GetModifiedResponseOfAssetDocument> webService) => Download<NormeTix.Models.AssetDocument, SynchronisationWS.AssetDocument, GetModifiedResponseOfAssetDocument>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetGroups(Func<ModifiedParameters, GetModifiedResponseOfAssetGroup> webService) => Download<NormeTix.Models.AssetGroup, SynchronisationWS.AssetGroup, GetModifiedResponseOfAssetGroup>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetHierarchies(Func<ModifiedParameters, GetModifiedResponseOfAssetHierarchy> webService) => Download<NormeTix.Models.AssetHierarchy, SynchronisationWS.AssetHierarchy, GetModifiedResponseOfAssetHierarchy>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetHierarchyItems(Func<ModifiedParameters, GetModifiedResponseOfAssetHierarchyItem> webService) => Download<NormeTix.Models.AssetHierarchyItem, SynchronisationWS.AssetHierarchyItem, GetModifiedResponseOfAssetHierarchyItem>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetHierarchyItemAssets(Func<ModifiedParameters, GetModifiedResponseOfAssetHierarchyItemAsset> webService) => Download<NormeTix.Models.AssetHierarchyItemAsset, SynchronisationWS.AssetHierarchyItemAsset, GetModifiedResponseOfAssetHierarchyItemAsset>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetHierarchyLevels(Func<ModifiedParameters, GetModifiedResponseOfAssetHierarchyLevel> webService) => Download<NormeTix.Models.AssetHierarchyLevel, SynchronisationWS.AssetHierarchyLevel, GetModifiedResponseOfAssetHierarchyLevel>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// The AssetLocation hook is optional here, and a caller that omits it gets no spatial
        /// write and no cache clear for these rows.
        /// </summary>
        private Task DownloadAssetLocations(Func<ModifiedParameters, GetModifiedResponseOfAssetLocation> webService, Action<NormeTix.Models.AssetLocation, SynchronisationWS.AssetLocation> ModifyLocalAssetLocation = null) => Download<NormeTix.Models.AssetLocation, SynchronisationWS.AssetLocation, GetModifiedResponseOfAssetLocation>(webService, response => response.Modified, response => response.Credentials, ModifyLocalAssetLocation);
        private Task DownloadAssetReferenceItems(Func<ModifiedParameters, GetModifiedResponseOfAssetReferenceItem> webService) => Download<NormeTix.Models.AssetReferenceItem, SynchronisationWS.AssetReferenceItem, GetModifiedResponseOfAssetReferenceItem>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetRisks(Func<ModifiedParameters, GetModifiedResponseOfAssetRisk> webService) => Download<NormeTix.Models.AssetRisk, SynchronisationWS.AssetRisk, GetModifiedResponseOfAssetRisk>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetTypes(Func<ModifiedParameters, GetModifiedResponseOfAssetType> webService) => Download<NormeTix.Models.AssetType, SynchronisationWS.AssetType, GetModifiedResponseOfAssetType>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadAssetTypeParents(Func<ModifiedParameters, GetModifiedResponseOfAssetTypeParent> webService) => Download<NormeTix.Models.AssetTypeParent, SynchronisationWS.AssetTypeParent, GetModifiedResponseOfAssetTypeParent>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorks(Func<ModifiedParameters, GetModifiedResponseOfCapitalWork> webService) => Download<NormeTix.Models.CapitalWork, SynchronisationWS.CapitalWork, GetModifiedResponseOfCapitalWork>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkActions(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkAction> webService) => Download<NormeTix.Models.CapitalWorkAction, SynchronisationWS.CapitalWorkAction, GetModifiedResponseOfCapitalWorkAction>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkActionReferenceItems(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkActionReferenceItem> webService) => Download<NormeTix.Models.CapitalWorkActionReferenceItem, SynchronisationWS.CapitalWorkActionReferenceItem, GetModifiedResponseOfCapitalWorkActionReferenceItem>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkDocuments(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkDocument> webService) => Download<NormeTix.Models.CapitalWorkDocument, SynchronisationWS.CapitalWorkDocument, GetModifiedResponseOfCapitalWorkDocument>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// The field log tables for capital works and capital work tasks use separate response
        /// types and local models, so each one is downloaded on its own.
        /// </summary>
        private Task DownloadCapitalWorkFieldLogs(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkFieldLog> webService) => Download<NormeTix.Models.CapitalWorkFieldLog, SynchronisationWS.CapitalWorkFieldLog, GetModifiedResponseOfCapitalWorkFieldLog>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkTasks(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkTask> webService) => Download<NormeTix.Models.CapitalWorkTask, SynchronisationWS.CapitalWorkTask, GetModifiedResponseOfCapitalWorkTask>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkTaskActions(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkTaskAction> webService) => Download<NormeTix.Models.CapitalWorkTaskAction, SynchronisationWS.CapitalWorkTaskAction, GetModifiedResponseOfCapitalWorkTaskAction>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkTaskActionReferenceItems(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkTaskActionReferenceItem> webService) => Download<NormeTix.Models.CapitalWorkTaskActionReferenceItem, SynchronisationWS.CapitalWorkTaskActionReferenceItem, GetModifiedResponseOfCapitalWorkTaskActionReferenceItem>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkTaskDocuments(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkTaskDocument> webService) => Download<NormeTix.Models.CapitalWorkTaskDocument, SynchronisationWS.CapitalWorkTaskDocument, GetModifiedResponseOfCapitalWorkTaskDocument>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkTaskFieldLogs(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkTaskFieldLog> webService) => Download<NormeTix.Models.CapitalWorkTaskFieldLog, SynchronisationWS.CapitalWorkTaskFieldLog, GetModifiedResponseOfCapitalWorkTaskFieldLog>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCapitalWorkTypes(Func<ModifiedParameters, GetModifiedResponseOfCapitalWorkType> webService) => Download<NormeTix.Models.CapitalWorkType, SynchronisationWS.CapitalWorkType, GetModifiedResponseOfCapitalWorkType>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadClassifications(Func<ModifiedParameters, GetModifiedResponseOfClassification> webService) => Download<NormeTix.Models.Classification, SynchronisationWS.Classification, GetModifiedResponseOfClassification>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadClients(Func<ModifiedParameters, GetModifiedResponseOfClient> webService) => Download<NormeTix.Models.Client, SynchronisationWS.Client, GetModifiedResponseOfClient>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCompanies(Func<ModifiedParameters, GetModifiedResponseOfCompany> webService) => Download<NormeTix.Models.Company, SynchronisationWS.Company, GetModifiedResponseOfCompany>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCompanyContracts(Func<ModifiedParameters, GetModifiedResponseOfCompanyContract> webService) => Download<NormeTix.Models.CompanyContract, SynchronisationWS.CompanyContract, GetModifiedResponseOfCompanyContract>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCompanyRates(Func<ModifiedParameters, GetModifiedResponseOfCompanyRate> webService) => Download<NormeTix.Models.CompanyRate, SynchronisationWS.CompanyRate, GetModifiedResponseOfCompanyRate>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCompanyRelationships(Func<ModifiedParameters, GetModifiedResponseOfCompanyRelationship> webService) => Download<NormeTix.Models.CompanyRelationship, SynchronisationWS.CompanyRelationship, GetModifiedResponseOfCompanyRelationship>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCompanyTerminologies(Func<ModifiedParameters, GetModifiedResponseOfCompanyTerminology> webService) => Download<NormeTix.Models.CompanyTerminology, SynchronisationWS.CompanyTerminology, GetModifiedResponseOfCompanyTerminology>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCompanyTimesheetTypes(Func<ModifiedParameters, GetModifiedResponseOfCompanyTimesheetType> webService) => Download<NormeTix.Models.CompanyTimesheetType, SynchronisationWS.CompanyTimesheetType, GetModifiedResponseOfCompanyTimesheetType>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContracts(Func<ModifiedParameters, GetModifiedResponseOfContract> webService) => Download<NormeTix.Models.Contract, SynchronisationWS.Contract, GetModifiedResponseOfContract>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractAdministrators(Func<ModifiedParameters, GetModifiedResponseOfContractAdministrator> webService) => Download<NormeTix.Models.ContractAdministrator, SynchronisationWS.ContractAdministrator, GetModifiedResponseOfContractAdministrator>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractAssets(Func<ModifiedParameters, GetModifiedResponseOfContractAsset> webService) => Download<NormeTix.Models.ContractAsset, SynchronisationWS.ContractAsset, GetModifiedResponseOfContractAsset>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// Contract asset hierarchies write to their own local model, separate from AssetHierarchy,
        /// even though the asset region's wrappers call this overload.
        /// </summary>
        private Task DownloadContractAssetHierarchies(Func<ModifiedParameters, GetModifiedResponseOfContractAssetHierarchy> webService) => Download<NormeTix.Models.ContractAssetHierarchy, SynchronisationWS.ContractAssetHierarchy, GetModifiedResponseOfContractAssetHierarchy>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractAssetTypes(Func<ModifiedParameters, GetModifiedResponseOfContractAssetType> webService) => Download<NormeTix.Models.ContractAssetType, SynchronisationWS.ContractAssetType, GetModifiedResponseOfContractAssetType>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractCustomJobFilters(Func<ModifiedParameters, GetModifiedResponseOfContractCustomJobFilter> webService) => Download<NormeTix.Models.ContractCustomJobFilter, SynchronisationWS.ContractCustomJobFilter, GetModifiedResponseOfContractCustomJobFilter>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractCustomMapLayers(Func<ModifiedParameters, GetModifiedResponseOfContractCustomMapLayer> webService) => Download<NormeTix.Models.ContractCustomMapLayer, SynchronisationWS.ContractCustomMapLayer, GetModifiedResponseOfContractCustomMapLayer>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractDocuments(Func<ModifiedParameters, GetModifiedResponseOfContractDocument> webService) => Download<NormeTix.Models.ContractDocument, SynchronisationWS.ContractDocument, GetModifiedResponseOfContractDocument>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractInspectionTypes(Func<ModifiedParameters, GetModifiedResponseOfContractInspectionType> webService) => Download<NormeTix.Models.ContractInspectionType, SynchronisationWS.ContractInspectionType, GetModifiedResponseOfContractInspectionType>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractJobTypes(Func<ModifiedParameters, GetModifiedResponseOfContractJobType> webService) => Download<NormeTix.Models.ContractJobType, SynchronisationWS.ContractJobType, GetModifiedResponseOfContractJobType>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadContractReferences(Func<ModifiedParameters, GetModifiedResponseOfContractReference> webService) => Download<NormeTix.Models.ContractReference, SynchronisationWS.ContractReference, GetModifiedResponseOfContractReference>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// The ContractRoad hook is optional and is forwarded unchanged, so the spatial writes only
        /// happen when a caller supplies one, as DownloadContractRoads does.
        /// </summary>
        private Task DownloadContractRoads(Func<ModifiedParameters, GetModifiedResponseOfContractRoad> webService, Action<NormeTix.Models.ContractRoad, SynchronisationWS.ContractRoad> ModifyLocalContractRoad = null) => Download<NormeTix.Models.ContractRoad, SynchronisationWS.ContractRoad, GetModifiedResponseOfContractRoad>(webService, response => response.Modified, response => response.Credentials, ModifyLocalContractRoad);
        private Task DownloadContractSettings(Func<ModifiedParameters, GetModifiedResponseOfContractSetting> webService) => Download<NormeTix.Models.ContractSetting, SynchronisationWS.ContractSetting, GetModifiedResponseOfContractSetting>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCouncils(Func<ModifiedParameters, GetModifiedResponseOfCouncil> webService) => Download<NormeTix.Models.Council, SynchronisationWS.Council, GetModifiedResponseOfCouncil>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCouncilRoads(Func<ModifiedParameters, GetModifiedResponseOfCouncilRoad> webService) => Download<NormeTix.Models.CouncilRoad, SynchronisationWS.CouncilRoad, GetModifiedResponseOfCouncilRoad>(webService, response => response.Modified, response => response.Credentials);
        private Task DownloadCustomJobFilters(Func<ModifiedParameters, GetModifiedResponseOfCustomJobFilter> webService) => Download<NormeTix.Models.CustomJobFilter, SynchronisationWS.CustomJobFilter, GetModifiedResponseOfCustomJobFilter>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// The optional hook receives the local CustomMapLayer and the server record as its two
        /// arguments, and the screenshot logic above depends on that order.
        /// </summary>
        private Task DownloadCustomMapLayers(Func<ModifiedParameters, GetModifiedResponseOfCustomMapLayer> webService, Action<NormeTix.Models.CustomMapLayer, SynchronisationWS.CustomMapLayer> DownloadCallback = null) => Download<NormeTix.Models.CustomMapLayer, SynchronisationWS.CustomMapLayer, GetModifiedResponseOfCustomMapLayer>(webService, response => response.Modified, response => response.Credentials, DownloadCallback);
        private Task DownloadCustomMapLayerConditionalStylings(Func<ModifiedParameters, GetModifiedResponseOfCustomMapLayerConditionalStyling> webService) => Download<NormeTix.Models.CustomMapLayerConditionalStyling, SynchronisationWS.CustomMapLayerConditionalStyling, GetModifiedResponseOfCustomMapLayerConditionalStyling>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// This overload has the same optional DownloadCallback shape as the custom map layer one,
        /// pairing the local Document model with the web-service Document type.
        /// </summary>
        private Task DownloadDocuments(Func<ModifiedParameters, GetModifiedResponseOfDocument> webService, Action<NormeTix.Models.Document, SynchronisationWS.Document> DownloadCallback = null) => Download<NormeTix.Models.Document, SynchronisationWS.Document, GetModifiedResponseOfDocument>(webService, response => response.Modified, response => response.Credentials, DownloadCallback);
        private Task DownloadFlags(Func<ModifiedParameters, GetModifiedResponseOfFlag> webService) => Download<NormeTix.Models.Flag, SynchronisationWS.Flag, GetModifiedResponseOfFlag>(webService, response => response.Modified, response => response.Credentials);
        /// <summary>
        /// Hazard responses use the plain form, with the same Modified and Credentials accessors as
        /// every other table.
        /// </summary>
        private Task DownloadHazardResponses(Func<ModifiedParameters, GetModifiedResponseOfHazardResponse> webService) => Download<NormeTix.Models.HazardResponse, SynchronisationWS.HazardResponse, GetModifiedResponseOfHazardResponse>(webService, response => response.Modified, response => response.Credentials);

        #endregion
    }
}
