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
            await _webApiService.DeviceActionExecuted(credentials, LastHost, action);
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Converts local filter clauses, including their nested groups, into the web-service
        /// FieldValue shape that the sync service expects.
        /// </summary>
        private List<SynchronisationWS.FieldValue> PopulateWSFieldValues(List<NormeTix.Models.FieldValue> fieldValues)
        {
            List<SynchronisationWS.FieldValue> wsFieldValues = new List<SynchronisationWS.FieldValue>();
            // A null input list returns an empty list, not null. Output order follows input order,
            // which keeps clause sequence intact for the service.
            fieldValues?.ForEach(fv =>
            {
                var wsFieldValue = Mapper.Map<SynchronisationWS.FieldValue>(fv);
                // FilterOperator is set after the AutoMapper map, so this assignment wins over
                // whatever the mapping produced.
                wsFieldValue.FilterOperator = fv.FilterOperator;
                // Only Or is carried over explicitly. Every other local conjunction value is sent
                // to the service as And.
                wsFieldValue.FieldValueConjunction = fv.FieldValueConjunction == DatabaseValue.FilterConjunction.Or ? SynchronisationWS.FilterConjunction.Or : SynchronisationWS.FilterConjunction.And;
                // Recursion converts nested clause groups to any depth. A null NestedClauses list
                // yields an empty array rather than null, because the method always returns a
                // list.
                wsFieldValue.NestedClauses = PopulateWSFieldValues(fv.NestedClauses)?.ToArray();
                wsFieldValues.Add(wsFieldValue);
            });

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
            await DownloadACLGroups(modParams => sync.GetModifiedAclGroups(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadACLGroupMemberships(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadACLGroupMemberships(modParams => sync.GetModifiedAclGroupMemberships(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAclItems(modParams => sync.GetModifiedAclItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAclItemActions(modParams => sync.GetModifiedAclItemActions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActionCompanies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAclItemActionCompanies(modParams => sync.GetModifiedAclItemActionCompanies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActionPermissions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAclItemActionPermissions(modParams => sync.GetModifiedAclItemActionPermissions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAclItemActionPermissionCompanies(Synchronisation sync, SynchronisationCredentials credentials)
        {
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
            await DownloadActivities(modParams => sync.GetModifiedActivities(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadActivityCategories(Synchronisation sync, SynchronisationCredentials credentials)
        {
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
            await DownloadAssetClasses(modParams => sync.GetModifiedAssetClasses(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetConditionalStylings(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetConditionalStylings(modParams => sync.GetModifiedAssetConditionalStylings(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetConditions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetConditions(modParams => sync.GetModifiedAssetConditions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetCriticalities(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetCriticalities(modParams => sync.GetModifiedAssetCriticalities(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetDefinitions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetDefinitions(modParams => sync.GetModifiedAssetDefinitions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetDocuments(modParams => sync.GetModifiedAssetDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetGroups(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetGroups(modParams => sync.GetModifiedAssetGroups(credentials.GetWebserviceCredentials(), modParams));
        }

        /// <summary>
        /// Asset hierarchies and contract asset hierarchies come from separate service calls, even
        /// though they share a region.
        /// </summary>
        private async Task DownloadAssetHierarchies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetHierarchies(modParams => sync.GetModifiedAssetHierarchies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAssetHierarchies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractAssetHierarchies(modParams => sync.GetModifiedContractAssetHierarchies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetHierarchyLevels(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetHierarchyLevels(modParams => sync.GetModifiedAssetHierarchyLevels(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetHierarchyItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetHierarchyItems(modParams => sync.GetModifiedAssetHierarchyItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetHierarchyItemAssets(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetHierarchyItemAssets(modParams => sync.GetModifiedAssetHierarchyItemAssets(credentials.GetWebserviceCredentials(), modParams));
        }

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
                    Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<NormeTix.Models.AssetLocation>>().ExecuteCommandAsync(string.Format("update AssetLocation set Location=GeomFromText('{0}') where _id={1}", serverAssetLocation.Location.ToString().Replace("'", "''"), localAssetLocation._id));
                }

                // The cache entry is cleared whether or not a location arrived, so readers reload
                // the row with its new values. Both UniqueID and ID are passed because cached
                // entries are keyed by either; UniqueID goes in as null when the server has none.
                _cacheService.ClearForUniqueIdAndId<AssetLocationWithWkb>(serverAssetLocation.UniqueID?.ToString(), serverAssetLocation.ID);
            });
        }

        private async Task DownloadAssetReferenceItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetReferenceItems(modParams => sync.GetModifiedAssetReferenceItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetRisks(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetRisks(modParams => sync.GetModifiedAssetRisks(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetTypes(modParams => sync.GetModifiedAssetTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadAssetTypeParents(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadAssetTypeParents(modParams => sync.GetModifiedAssetTypeParents(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region CapitalWork

        private async Task DownloadCapitalWorks(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorks(modParams => sync.GetModifiedCapitalWorks(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkFieldLogs(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkFieldLogs(modParams => sync.GetModifiedCapitalWorkFieldLogs(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkActions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkActions(modParams => sync.GetModifiedCapitalWorkActions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkActionReferenceItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkActionReferenceItems(modParams => sync.GetModifiedCapitalWorkActionReferenceItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskFieldLogs(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkTaskFieldLogs(modParams => sync.GetModifiedCapitalWorkTaskFieldLogs(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskActions(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkTaskActions(modParams => sync.GetModifiedCapitalWorkTaskActions(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskActionReferenceItems(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkTaskActionReferenceItems(modParams => sync.GetModifiedCapitalWorkTaskActionReferenceItems(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkDocuments(modParams => sync.GetModifiedCapitalWorkDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTasks(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkTasks(modParams => sync.GetModifiedCapitalWorkTasks(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTaskDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkTaskDocuments(modParams => sync.GetModifiedCapitalWorkTaskDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCapitalWorkTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCapitalWorkTypes(modParams => sync.GetModifiedCapitalWorkTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Company

        private async Task DownloadClassifications(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadClassifications(modParams => sync.GetModifiedClassifications(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadClients(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadClients(modParams => sync.GetModifiedClients(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCompanies(modParams => sync.GetModifiedCompanies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyContracts(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCompanyContracts(modParams => sync.GetModifiedCompanyContracts(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyRates(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCompanyRates(modParams => sync.GetModifiedCompanyRates(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyRelationships(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCompanyRelationships(modParams => sync.GetModifiedCompanyRelationships(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyTerminologies(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCompanyTerminologies(modParams => sync.GetModifiedCompanyTerminologies(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCompanyTimesheetTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCompanyTimesheetTypes(modParams => sync.GetModifiedCompanyTimesheetTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Contract

        /// <summary>
        /// Contract tables are fetched one call per table. Only contract roads carry a local hook.
        /// </summary>
        private async Task DownloadContracts(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContracts(modParams => sync.GetModifiedContracts(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAdministrators(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractAdministrators(modParams => sync.GetModifiedContractAdministrators(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAssets(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractAssets(modParams => sync.GetModifiedContractAssets(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractAssetTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractAssetTypes(modParams => sync.GetModifiedContractAssetTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractCustomMapLayers(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractCustomMapLayers(modParams => sync.GetModifiedContractCustomMapLayers(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractDocuments(modParams => sync.GetModifiedContractDocuments(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractInspectionTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractInspectionTypes(modParams => sync.GetModifiedContractInspectionTypes(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractJobTypes(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractJobTypes(modParams => sync.GetModifiedContractJobTypes(credentials.GetWebserviceCredentials(), modParams));
        }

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

                    if (serverContractRoad.ReverseLocation != null)
                    {
                        updates.Add("ReverseLocation=GeomFromText('" + serverContractRoad.ReverseLocation.ToString().Replace("'", "''") + "')");
                    }

                    // must update spatial data with raw sql because sqlite-net doesn't support it
                    Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<NormeTix.Models.AssetLocation>>().ExecuteCommandAsync($"update ContractRoad set {string.Join(", ", updates)} where _id={localContractRoad._id}");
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
            await DownloadContractReferences(modParams => sync.GetModifiedContractReferences(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractSettings(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractSettings(modParams => sync.GetModifiedContractSettings(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Council

        /// <summary>
        /// Councils and council roads are downloaded without spatial writes, unlike contract roads.
        /// </summary>
        private async Task DownloadCouncils(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCouncils(modParams => sync.GetModifiedCouncils(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadCouncilRoads(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCouncilRoads(modParams => sync.GetModifiedCouncilRoads(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region CustomJobFilter

        /// <summary>
        /// Custom job filters and their contract links are downloaded separately.
        /// </summary>
        private async Task DownloadCustomJobFilters(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCustomJobFilters(modParams => sync.GetModifiedCustomJobFilters(credentials.GetWebserviceCredentials(), modParams));
        }

        private async Task DownloadContractCustomJobFilters(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadContractCustomJobFilters(modParams => sync.GetModifiedContractCustomJobFilters(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region CustomMapLayer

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
                if (importFromType == (int)CustomMapLayerUploadType.Upload)
                {
                    _cloudService.DownloadFromCloud(DocumentType.CustomMapLayerScreenshot, remote.ID, LastUsedHost);
                }
                else if (importFromType == (int)CustomMapLayerUploadType.LinkKml || importFromType == (int)CustomMapLayerUploadType.LinkKmz)
                {
                    // Linked KML/KMZ layers take their screenshot from the layer's own Source URL.
                    // Any other import type gets no screenshot download at all.
                    _cloudService.DownloadFromUrl(DocumentType.CustomMapLayerScreenshot, remote.ID, local.Source, LastUsedHost, false);
                }
            });
        }

        /// <summary>
        /// Conditional stylings for custom map layers carry no screenshot download.
        /// </summary>
        private async Task DownloadCustomMapLayerConditionalStylings(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadCustomMapLayerConditionalStylings(modParams => sync.GetModifiedCustomMapLayerConditionalStylings(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region Document

        private async Task DownloadDocuments(Synchronisation sync, SynchronisationCredentials credentials)
        {
            // The callback is async, so each document's cloud download is awaited inside it.
            await DownloadDocuments(modParams => sync.GetModifiedDocuments(credentials.GetWebserviceCredentials(), modParams), DownloadCallback: async (local, remote) =>
            {
                // A document with a Source is not fetched here; only documents without one are
                // pulled from the cloud.
                if (String.IsNullOrEmpty(remote.Source))
                {
                    DocumentType documentType = (DocumentType)local.DocumentTypeID;
                    // Capital work and capital work task documents are skipped here even when they
                    // have no Source. DocumentTypeID is cast straight to DocumentType, so its
                    // stored integer must match the enum values.
                    if (documentType != DocumentType.CapitalWorkDocument && documentType != DocumentType.CapitalWorkTaskDocument)
                    {
                        await _cloudService.DownloadFromCloud((DocumentType)local.DocumentTypeID, remote.ID, LastUsedHost);
                    }
                }
            });
        }

        #endregion

        #region Flag

        /// <summary>
        /// Flags use the plain overload.
        /// </summary>
        private async Task DownloadFlags(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadFlags(modParams => sync.GetModifiedFlags(credentials.GetWebserviceCredentials(), modParams));
        }

        #endregion

        #region HazardResponse

        /// <summary>
        /// Hazard responses use the plain overload, with no local hook.
        /// </summary>
        private async Task DownloadHazardResponses(Synchronisation sync, SynchronisationCredentials credentials)
        {
            await DownloadHazardResponses(modParams => sync.GetModifiedHazardResponses(credentials.GetWebserviceCredentials(), modParams));
        }
        #endregion
        #endregion
    }
}
