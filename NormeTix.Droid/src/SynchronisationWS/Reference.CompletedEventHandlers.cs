namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    #pragma warning disable
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedClassificationsCompletedEventHandler(object sender, GetModifiedClassificationsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedClientsCompletedEventHandler(object sender, GetModifiedClientsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCompaniesCompletedEventHandler(object sender, GetModifiedCompaniesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCompanyContractsCompletedEventHandler(object sender, GetModifiedCompanyContractsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCompanyRatesCompletedEventHandler(object sender, GetModifiedCompanyRatesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCompanyRelationshipsCompletedEventHandler(object sender, GetModifiedCompanyRelationshipsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCompanyTerminologiesCompletedEventHandler(object sender, GetModifiedCompanyTerminologiesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCompanyTimesheetTypesCompletedEventHandler(object sender, GetModifiedCompanyTimesheetTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractAdministratorsCompletedEventHandler(object sender, GetModifiedContractAdministratorsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractAssetHierarchiesCompletedEventHandler(object sender, GetModifiedContractAssetHierarchiesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractAssetTypesCompletedEventHandler(object sender, GetModifiedContractAssetTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractAssetsCompletedEventHandler(object sender, GetModifiedContractAssetsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractCustomJobFiltersCompletedEventHandler(object sender, GetModifiedContractCustomJobFiltersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractCustomMapLayersCompletedEventHandler(object sender, GetModifiedContractCustomMapLayersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractDocumentsCompletedEventHandler(object sender, GetModifiedContractDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractInspectionTypesCompletedEventHandler(object sender, GetModifiedContractInspectionTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractJobTypesCompletedEventHandler(object sender, GetModifiedContractJobTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractReferencesCompletedEventHandler(object sender, GetModifiedContractReferencesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractRoadsCompletedEventHandler(object sender, GetModifiedContractRoadsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractSettingsCompletedEventHandler(object sender, GetModifiedContractSettingsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedContractsCompletedEventHandler(object sender, GetModifiedContractsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCouncilRoadsCompletedEventHandler(object sender, GetModifiedCouncilRoadsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCouncilsCompletedEventHandler(object sender, GetModifiedCouncilsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCustomJobFiltersCompletedEventHandler(object sender, GetModifiedCustomJobFiltersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCustomMapLayerConditionalStylingsCompletedEventHandler(object sender, GetModifiedCustomMapLayerConditionalStylingsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCustomMapLayersCompletedEventHandler(object sender, GetModifiedCustomMapLayersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCustomModuleLinkCompletedEventHandler(object sender, GetModifiedCustomModuleLinkCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCustomModuleParentCompletedEventHandler(object sender, GetModifiedCustomModuleParentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedDocumentsCompletedEventHandler(object sender, GetModifiedDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedFlagsCompletedEventHandler(object sender, GetModifiedFlagsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedHazardResponsesCompletedEventHandler(object sender, GetModifiedHazardResponsesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionActionReferenceItemsCompletedEventHandler(object sender, GetModifiedInspectionActionReferenceItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionActionsCompletedEventHandler(object sender, GetModifiedInspectionActionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionDocumentsCompletedEventHandler(object sender, GetModifiedInspectionDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionGroupsCompletedEventHandler(object sender, GetModifiedInspectionGroupsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionRouteRoadInspectionTypesCompletedEventHandler(object sender, GetModifiedInspectionRouteRoadInspectionTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionRouteRoadsCompletedEventHandler(object sender, GetModifiedInspectionRouteRoadsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionRoutesCompletedEventHandler(object sender, GetModifiedInspectionRoutesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionStatusesCompletedEventHandler(object sender, GetModifiedInspectionStatusesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionTaskLogsCompletedEventHandler(object sender, GetModifiedInspectionTaskLogsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionTasksCompletedEventHandler(object sender, GetModifiedInspectionTasksCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionTrackingCompletedEventHandler(object sender, GetModifiedInspectionTrackingCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionTypeLinkCompletedEventHandler(object sender, GetModifiedInspectionTypeLinkCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionTypesCompletedEventHandler(object sender, GetModifiedInspectionTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInspectionsCompletedEventHandler(object sender, GetModifiedInspectionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInterventionAssetTypesCompletedEventHandler(object sender, GetModifiedInterventionAssetTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInterventionChildsCompletedEventHandler(object sender, GetModifiedInterventionChildsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedInterventionsCompletedEventHandler(object sender, GetModifiedInterventionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobActionReferenceItemsCompletedEventHandler(object sender, GetModifiedJobActionReferenceItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobActionsCompletedEventHandler(object sender, GetModifiedJobActionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobAssetsCompletedEventHandler(object sender, GetModifiedJobAssetsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobCommentsCompletedEventHandler(object sender, GetModifiedJobCommentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobDocumentsCompletedEventHandler(object sender, GetModifiedJobDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobLogsCompletedEventHandler(object sender, GetModifiedJobLogsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobTaskLogsCompletedEventHandler(object sender, GetModifiedJobTaskLogsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobTypesCompletedEventHandler(object sender, GetModifiedJobTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedJobsCompletedEventHandler(object sender, GetModifiedJobsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedMarkersCompletedEventHandler(object sender, GetModifiedMarkersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedNotificationsCompletedEventHandler(object sender, GetModifiedNotificationsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPhotosCompletedEventHandler(object sender, GetModifiedPhotosCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPhotosWithoutThumbnailsCompletedEventHandler(object sender, GetModifiedPhotosWithoutThumbnailsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPlannersCompletedEventHandler(object sender, GetModifiedPlannersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPointTypesCompletedEventHandler(object sender, GetModifiedPointTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPointsCompletedEventHandler(object sender, GetModifiedPointsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPublicHolidayContractsCompletedEventHandler(object sender, GetModifiedPublicHolidayContractsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedPublicHolidaysCompletedEventHandler(object sender, GetModifiedPublicHolidaysCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedRampsCompletedEventHandler(object sender, GetModifiedRampsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedReferenceItemsCompletedEventHandler(object sender, GetModifiedReferenceItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedReferencesCompletedEventHandler(object sender, GetModifiedReferencesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedRegionsCompletedEventHandler(object sender, GetModifiedRegionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedResponsesCompletedEventHandler(object sender, GetModifiedResponsesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedRoadCarriagewaysCompletedEventHandler(object sender, GetModifiedRoadCarriagewaysCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedRoadClassesCompletedEventHandler(object sender, GetModifiedRoadClassesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedRoadsCompletedEventHandler(object sender, GetModifiedRoadsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedSettingListsCompletedEventHandler(object sender, GetModifiedSettingListsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedSettingsCompletedEventHandler(object sender, GetModifiedSettingsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedSpecificationsCompletedEventHandler(object sender, GetModifiedSpecificationsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedSystemUserContractsCompletedEventHandler(object sender, GetModifiedSystemUserContractsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedSystemUserCouncilsCompletedEventHandler(object sender, GetModifiedSystemUserCouncilsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedSystemUsersCompletedEventHandler(object sender, GetModifiedSystemUsersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedTerminologiesCompletedEventHandler(object sender, GetModifiedTerminologiesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedTimesheetItemsCompletedEventHandler(object sender, GetModifiedTimesheetItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedTimesheetTypesCompletedEventHandler(object sender, GetModifiedTimesheetTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedTimesheetsCompletedEventHandler(object sender, GetModifiedTimesheetsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedUnitsCompletedEventHandler(object sender, GetModifiedUnitsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedWorkflowDefaultsCompletedEventHandler(object sender, GetModifiedWorkflowDefaultsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedWorkflowItemDefaultMovementsCompletedEventHandler(object sender, GetModifiedWorkflowItemDefaultMovementsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedWorkflowItemHistoriesCompletedEventHandler(object sender, GetModifiedWorkflowItemHistoriesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedWorkflowItemMovementsCompletedEventHandler(object sender, GetModifiedWorkflowItemMovementsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedWorkflowItemsCompletedEventHandler(object sender, GetModifiedWorkflowItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedWorkflowsCompletedEventHandler(object sender, GetModifiedWorkflowsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetPhotosWithURLsForIDsCompletedEventHandler(object sender, GetPhotosWithURLsForIDsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetSyncInstructionsCompletedEventHandler(object sender, GetSyncInstructionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertDeviceLocationCompletedEventHandler(object sender, InsertDeviceLocationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateAssetCompletedEventHandler(object sender, InsertUpdateAssetCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateAssetDocumentCompletedEventHandler(object sender, InsertUpdateAssetDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateAssetHierarchyItemAssetCompletedEventHandler(object sender, InsertUpdateAssetHierarchyItemAssetCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateAssetLocationCompletedEventHandler(object sender, InsertUpdateAssetLocationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateAssetReferenceItemCompletedEventHandler(object sender, InsertUpdateAssetReferenceItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkActionCompletedEventHandler(object sender, InsertUpdateCapitalWorkActionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkActionReferenceItemCompletedEventHandler(object sender, InsertUpdateCapitalWorkActionReferenceItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkCompletedEventHandler(object sender, InsertUpdateCapitalWorkCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkDocumentCompletedEventHandler(object sender, InsertUpdateCapitalWorkDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkTaskActionCompletedEventHandler(object sender, InsertUpdateCapitalWorkTaskActionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkTaskActionReferenceItemCompletedEventHandler(object sender, InsertUpdateCapitalWorkTaskActionReferenceItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkTaskCompletedEventHandler(object sender, InsertUpdateCapitalWorkTaskCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkTaskDocumentCompletedEventHandler(object sender, InsertUpdateCapitalWorkTaskDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCapitalWorkTypeCompletedEventHandler(object sender, InsertUpdateCapitalWorkTypeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateClientCompletedEventHandler(object sender, InsertUpdateClientCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateContractAssetCompletedEventHandler(object sender, InsertUpdateContractAssetCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateContractDocumentCompletedEventHandler(object sender, InsertUpdateContractDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateContractRoadCompletedEventHandler(object sender, InsertUpdateContractRoadCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCustomModuleLinkCompletedEventHandler(object sender, InsertUpdateCustomModuleLinkCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateCustomModuleParentCompletedEventHandler(object sender, InsertUpdateCustomModuleParentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateDeviceLicenseInfoCompletedEventHandler(object sender, InsertUpdateDeviceLicenseInfoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateDocumentCompletedEventHandler(object sender, InsertUpdateDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateFlagCompletedEventHandler(object sender, InsertUpdateFlagCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionActionCompletedEventHandler(object sender, InsertUpdateInspectionActionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionActionReferenceItemCompletedEventHandler(object sender, InsertUpdateInspectionActionReferenceItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionCompletedEventHandler(object sender, InsertUpdateInspectionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionDocumentCompletedEventHandler(object sender, InsertUpdateInspectionDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionGroupCompletedEventHandler(object sender, InsertUpdateInspectionGroupCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionRouteCompletedEventHandler(object sender, InsertUpdateInspectionRouteCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionRouteRoadCompletedEventHandler(object sender, InsertUpdateInspectionRouteRoadCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionStatusCompletedEventHandler(object sender, InsertUpdateInspectionStatusCompletedEventArgs e);
}
#pragma warning restore
