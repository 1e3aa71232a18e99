namespace NormeTix.Droid.SynchronisationWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SynchronisationSoap", Namespace="http://www.normetix.com.au")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BaseDataObject))]
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetModifiedAssetConditionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetRisksOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCompanyRatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedTimesheetTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCompanyTimesheetTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedTimesheetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedTimesheetItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedTerminologiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCompanyTerminologiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCustomMapLayersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCustomModuleLinkOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCustomModuleParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCustomModuleLinkOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCustomModuleParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractCustomMapLayersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCustomMapLayerConditionalStylingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobTaskLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobActionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateJobActionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobActionReferenceItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateJobActionReferenceItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCustomJobFiltersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractCustomJobFiltersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedWorkflowsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedWorkflowDefaultsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedWorkflowItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedWorkflowItemDefaultMovementsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedWorkflowItemHistoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateWorkflowItemHistoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedWorkflowItemMovementsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendJobPDFToEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendInspectionPDFToEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProcessAutoPilotPhotosOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateRoadClassOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedRoadCarriagewaysOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateRoadCarriagewayOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedRampsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedSpecificationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedActivitiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedActivityCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInterventionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInterventionChildsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedResponsesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedHazardResponsesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedUnitsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCompaniesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractReferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCompanyContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractAdministratorsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractRoadsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateContractRoadOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedSystemUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedSystemUserContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedSystemUserCouncilsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCompanyRelationshipsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedClassificationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateAssetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetLocationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateAssetLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetDefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedReferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedReferenceItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetReferenceItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateAssetReferenceItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInterventionAssetTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetTypeParentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetClassesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetHierarchiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractAssetHierarchiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetHierarchyLevelsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetHierarchyItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetHierarchyItemAssetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateAssetHierarchyItemAssetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractAssetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateContractAssetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractAssetTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorksOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkTasksOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkTaskOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkFieldLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkTaskFieldLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkActionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkActionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkTaskActionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkTaskActionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkActionReferenceItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkActionReferenceItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkTaskActionReferenceItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkTaskActionReferenceItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedClientsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateClientOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCapitalWorkTaskDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateCapitalWorkTaskDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateContractDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateAssetDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateJobDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionDocumentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedMarkersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetCriticalitiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAssetConditionalStylingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CanSwitchUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthenticateAndGetTimeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSyncInstructionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetDeviceActionExecutedOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddCloudMessagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddCloudMessagesV2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateJobOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedFlagsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateFlagOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobCommentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateJobCommentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobAssetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateJobAssetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedJobTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractJobTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionTrackingOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionTrackingOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionActionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionActionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionActionReferenceItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionActionReferenceItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionRoutesOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionRouteOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionRouteRoadsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionRouteRoadInspectionTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionRouteRoadOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionStatusesOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateInspectionStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPhotosOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPhotosWithoutThumbnailsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdatePhotoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPhotosWithURLsForIDsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateSettingOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateSettingListOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateTimesheetOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateTimesheetItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedSettingListsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedNotificationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateNotificationOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateDeviceLicenseInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertDeviceLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclGroupMembershipsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclItemActionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclItemActionCompaniesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclItemActionPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedAclItemActionPermissionCompaniesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionTasksOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionTaskLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedInspectionTypeLinkOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedContractInspectionTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCouncilsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedCouncilRoadsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPlannersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPointsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdatePointOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPointTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedRegionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPublicHolidaysOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedPublicHolidayContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedRoadsOperationCompleted;
        
        private System.Threading.SendOrPostCallback InsertUpdateRoadOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModifiedRoadClassesOperationCompleted;
        
        public Synchronisation() {
            this.Url = "http://localhost:65291/Synchronisation.asmx";
        }
        public Synchronisation(string url) {
            this.Url = url;
        }
        public event GetModifiedAssetConditionsCompletedEventHandler GetModifiedAssetConditionsCompleted;
        
        public event GetModifiedAssetRisksCompletedEventHandler GetModifiedAssetRisksCompleted;
        
        public event GetModifiedCompanyRatesCompletedEventHandler GetModifiedCompanyRatesCompleted;
        
        public event GetModifiedTimesheetTypesCompletedEventHandler GetModifiedTimesheetTypesCompleted;
        
        public event GetModifiedCompanyTimesheetTypesCompletedEventHandler GetModifiedCompanyTimesheetTypesCompleted;
        
        public event GetModifiedTimesheetsCompletedEventHandler GetModifiedTimesheetsCompleted;
        
        public event GetModifiedTimesheetItemsCompletedEventHandler GetModifiedTimesheetItemsCompleted;
        
        public event GetModifiedTerminologiesCompletedEventHandler GetModifiedTerminologiesCompleted;
        
        public event GetModifiedCompanyTerminologiesCompletedEventHandler GetModifiedCompanyTerminologiesCompleted;
        
        public event GetModifiedCustomMapLayersCompletedEventHandler GetModifiedCustomMapLayersCompleted;
        
        public event GetModifiedCustomModuleLinkCompletedEventHandler GetModifiedCustomModuleLinkCompleted;
        
        public event GetModifiedCustomModuleParentCompletedEventHandler GetModifiedCustomModuleParentCompleted;
        
        public event InsertUpdateCustomModuleLinkCompletedEventHandler InsertUpdateCustomModuleLinkCompleted;
        
        public event InsertUpdateCustomModuleParentCompletedEventHandler InsertUpdateCustomModuleParentCompleted;
        
        public event GetModifiedContractCustomMapLayersCompletedEventHandler GetModifiedContractCustomMapLayersCompleted;
        
        public event GetModifiedCustomMapLayerConditionalStylingsCompletedEventHandler GetModifiedCustomMapLayerConditionalStylingsCompleted;
        
        public event GetModifiedJobTaskLogsCompletedEventHandler GetModifiedJobTaskLogsCompleted;
        
        public event GetModifiedJobActionsCompletedEventHandler GetModifiedJobActionsCompleted;
        
        public event InsertUpdateJobActionCompletedEventHandler InsertUpdateJobActionCompleted;
        
        public event GetModifiedJobActionReferenceItemsCompletedEventHandler GetModifiedJobActionReferenceItemsCompleted;
        
        public event InsertUpdateJobActionReferenceItemCompletedEventHandler InsertUpdateJobActionReferenceItemCompleted;
        
        public event GetModifiedCustomJobFiltersCompletedEventHandler GetModifiedCustomJobFiltersCompleted;
        
        public event GetModifiedContractCustomJobFiltersCompletedEventHandler GetModifiedContractCustomJobFiltersCompleted;
        
        public event GetModifiedWorkflowsCompletedEventHandler GetModifiedWorkflowsCompleted;
        
        public event GetModifiedWorkflowDefaultsCompletedEventHandler GetModifiedWorkflowDefaultsCompleted;
        
        public event GetModifiedWorkflowItemsCompletedEventHandler GetModifiedWorkflowItemsCompleted;
        
        public event GetModifiedWorkflowItemDefaultMovementsCompletedEventHandler GetModifiedWorkflowItemDefaultMovementsCompleted;
        
        public event GetModifiedWorkflowItemHistoriesCompletedEventHandler GetModifiedWorkflowItemHistoriesCompleted;
        
        public event InsertUpdateWorkflowItemHistoryCompletedEventHandler InsertUpdateWorkflowItemHistoryCompleted;
        
        public event GetModifiedWorkflowItemMovementsCompletedEventHandler GetModifiedWorkflowItemMovementsCompleted;
        
        public event SendJobPDFToEmailCompletedEventHandler SendJobPDFToEmailCompleted;
        
        public event SendInspectionPDFToEmailCompletedEventHandler SendInspectionPDFToEmailCompleted;
        
        public event ProcessAutoPilotPhotosCompletedEventHandler ProcessAutoPilotPhotosCompleted;
        
        public event InsertUpdateRoadClassCompletedEventHandler InsertUpdateRoadClassCompleted;
        
        public event GetModifiedRoadCarriagewaysCompletedEventHandler GetModifiedRoadCarriagewaysCompleted;
        
        public event InsertUpdateRoadCarriagewayCompletedEventHandler InsertUpdateRoadCarriagewayCompleted;
        
        public event GetModifiedRampsCompletedEventHandler GetModifiedRampsCompleted;
        
        public event GetModifiedSpecificationsCompletedEventHandler GetModifiedSpecificationsCompleted;
        
        public event GetModifiedActivitiesCompletedEventHandler GetModifiedActivitiesCompleted;
        
        public event GetModifiedActivityCategoriesCompletedEventHandler GetModifiedActivityCategoriesCompleted;
        
        public event GetModifiedInterventionsCompletedEventHandler GetModifiedInterventionsCompleted;
        
        public event GetModifiedInterventionChildsCompletedEventHandler GetModifiedInterventionChildsCompleted;
        
        public event GetModifiedResponsesCompletedEventHandler GetModifiedResponsesCompleted;
        
        public event GetModifiedHazardResponsesCompletedEventHandler GetModifiedHazardResponsesCompleted;
        
        public event GetModifiedUnitsCompletedEventHandler GetModifiedUnitsCompleted;
        
        public event GetModifiedCompaniesCompletedEventHandler GetModifiedCompaniesCompleted;
        
        public event GetModifiedContractsCompletedEventHandler GetModifiedContractsCompleted;
        
        public event GetModifiedContractSettingsCompletedEventHandler GetModifiedContractSettingsCompleted;
        
        public event GetModifiedContractReferencesCompletedEventHandler GetModifiedContractReferencesCompleted;
        
        public event GetModifiedCompanyContractsCompletedEventHandler GetModifiedCompanyContractsCompleted;
        
        public event GetModifiedContractAdministratorsCompletedEventHandler GetModifiedContractAdministratorsCompleted;
        
        public event GetModifiedContractRoadsCompletedEventHandler GetModifiedContractRoadsCompleted;
        
        public event InsertUpdateContractRoadCompletedEventHandler InsertUpdateContractRoadCompleted;
        
        public event GetModifiedSystemUsersCompletedEventHandler GetModifiedSystemUsersCompleted;
        
        public event GetModifiedSystemUserContractsCompletedEventHandler GetModifiedSystemUserContractsCompleted;
        
        public event GetModifiedSystemUserCouncilsCompletedEventHandler GetModifiedSystemUserCouncilsCompleted;
        
        public event GetModifiedCompanyRelationshipsCompletedEventHandler GetModifiedCompanyRelationshipsCompleted;
        
        public event GetModifiedClassificationsCompletedEventHandler GetModifiedClassificationsCompleted;
        
        public event GetModifiedAssetsCompletedEventHandler GetModifiedAssetsCompleted;
        
        public event InsertUpdateAssetCompletedEventHandler InsertUpdateAssetCompleted;
        
        public event GetModifiedAssetLocationsCompletedEventHandler GetModifiedAssetLocationsCompleted;
        
        public event InsertUpdateAssetLocationCompletedEventHandler InsertUpdateAssetLocationCompleted;
        
        public event GetModifiedAssetDefinitionsCompletedEventHandler GetModifiedAssetDefinitionsCompleted;
        
        public event GetModifiedReferencesCompletedEventHandler GetModifiedReferencesCompleted;
        
        public event GetModifiedReferenceItemsCompletedEventHandler GetModifiedReferenceItemsCompleted;
        
        public event GetModifiedAssetReferenceItemsCompletedEventHandler GetModifiedAssetReferenceItemsCompleted;
        
        public event InsertUpdateAssetReferenceItemCompletedEventHandler InsertUpdateAssetReferenceItemCompleted;
        
        public event GetModifiedAssetTypesCompletedEventHandler GetModifiedAssetTypesCompleted;
        
        public event GetModifiedInterventionAssetTypesCompletedEventHandler GetModifiedInterventionAssetTypesCompleted;
        
        public event GetModifiedAssetTypeParentsCompletedEventHandler GetModifiedAssetTypeParentsCompleted;
        
        public event GetModifiedAssetClassesCompletedEventHandler GetModifiedAssetClassesCompleted;
        
        public event GetModifiedAssetGroupsCompletedEventHandler GetModifiedAssetGroupsCompleted;
        
        public event GetModifiedAssetHierarchiesCompletedEventHandler GetModifiedAssetHierarchiesCompleted;
        
        public event GetModifiedContractAssetHierarchiesCompletedEventHandler GetModifiedContractAssetHierarchiesCompleted;
        
        public event GetModifiedAssetHierarchyLevelsCompletedEventHandler GetModifiedAssetHierarchyLevelsCompleted;
        
        public event GetModifiedAssetHierarchyItemsCompletedEventHandler GetModifiedAssetHierarchyItemsCompleted;
        
        public event GetModifiedAssetHierarchyItemAssetsCompletedEventHandler GetModifiedAssetHierarchyItemAssetsCompleted;
        
        public event InsertUpdateAssetHierarchyItemAssetCompletedEventHandler InsertUpdateAssetHierarchyItemAssetCompleted;
        
        public event GetModifiedContractAssetsCompletedEventHandler GetModifiedContractAssetsCompleted;
        
        public event InsertUpdateContractAssetCompletedEventHandler InsertUpdateContractAssetCompleted;
        
        public event GetModifiedContractAssetTypesCompletedEventHandler GetModifiedContractAssetTypesCompleted;
        
        public event GetModifiedCapitalWorksCompletedEventHandler GetModifiedCapitalWorksCompleted;
        
        public event InsertUpdateCapitalWorkCompletedEventHandler InsertUpdateCapitalWorkCompleted;
        
        public event GetModifiedCapitalWorkTasksCompletedEventHandler GetModifiedCapitalWorkTasksCompleted;
        
        public event InsertUpdateCapitalWorkTaskCompletedEventHandler InsertUpdateCapitalWorkTaskCompleted;
        
        public event GetModifiedCapitalWorkFieldLogsCompletedEventHandler GetModifiedCapitalWorkFieldLogsCompleted;
        
        public event GetModifiedCapitalWorkTaskFieldLogsCompletedEventHandler GetModifiedCapitalWorkTaskFieldLogsCompleted;
        
        public event GetModifiedCapitalWorkActionsCompletedEventHandler GetModifiedCapitalWorkActionsCompleted;
        
        public event InsertUpdateCapitalWorkActionCompletedEventHandler InsertUpdateCapitalWorkActionCompleted;
        
        public event GetModifiedCapitalWorkTaskActionsCompletedEventHandler GetModifiedCapitalWorkTaskActionsCompleted;
        
        public event InsertUpdateCapitalWorkTaskActionCompletedEventHandler InsertUpdateCapitalWorkTaskActionCompleted;
        
        public event GetModifiedCapitalWorkActionReferenceItemsCompletedEventHandler GetModifiedCapitalWorkActionReferenceItemsCompleted;
        
        public event InsertUpdateCapitalWorkActionReferenceItemCompletedEventHandler InsertUpdateCapitalWorkActionReferenceItemCompleted;
        
        public event GetModifiedCapitalWorkTaskActionReferenceItemsCompletedEventHandler GetModifiedCapitalWorkTaskActionReferenceItemsCompleted;
        
        public event InsertUpdateCapitalWorkTaskActionReferenceItemCompletedEventHandler InsertUpdateCapitalWorkTaskActionReferenceItemCompleted;
        
        public event GetModifiedCapitalWorkTypesCompletedEventHandler GetModifiedCapitalWorkTypesCompleted;
        
        public event InsertUpdateCapitalWorkTypeCompletedEventHandler InsertUpdateCapitalWorkTypeCompleted;
        
        public event GetModifiedClientsCompletedEventHandler GetModifiedClientsCompleted;
        
        public event InsertUpdateClientCompletedEventHandler InsertUpdateClientCompleted;
        
        public event GetModifiedDocumentsCompletedEventHandler GetModifiedDocumentsCompleted;
        
        public event InsertUpdateDocumentCompletedEventHandler InsertUpdateDocumentCompleted;
        
        public event GetModifiedCapitalWorkDocumentsCompletedEventHandler GetModifiedCapitalWorkDocumentsCompleted;
        
        public event InsertUpdateCapitalWorkDocumentCompletedEventHandler InsertUpdateCapitalWorkDocumentCompleted;
        
        public event GetModifiedCapitalWorkTaskDocumentsCompletedEventHandler GetModifiedCapitalWorkTaskDocumentsCompleted;
        
        public event InsertUpdateCapitalWorkTaskDocumentCompletedEventHandler InsertUpdateCapitalWorkTaskDocumentCompleted;
        
        public event GetModifiedContractDocumentsCompletedEventHandler GetModifiedContractDocumentsCompleted;
        
        public event InsertUpdateContractDocumentCompletedEventHandler InsertUpdateContractDocumentCompleted;
        
        public event GetModifiedAssetDocumentsCompletedEventHandler GetModifiedAssetDocumentsCompleted;
        
        public event InsertUpdateAssetDocumentCompletedEventHandler InsertUpdateAssetDocumentCompleted;
        
        public event GetModifiedJobDocumentsCompletedEventHandler GetModifiedJobDocumentsCompleted;
        
        public event InsertUpdateJobDocumentCompletedEventHandler InsertUpdateJobDocumentCompleted;
        
        public event GetModifiedInspectionDocumentsCompletedEventHandler GetModifiedInspectionDocumentsCompleted;
        
        public event InsertUpdateInspectionDocumentCompletedEventHandler InsertUpdateInspectionDocumentCompleted;
        
        public event GetModifiedMarkersCompletedEventHandler GetModifiedMarkersCompleted;
        
        public event GetModifiedAssetCriticalitiesCompletedEventHandler GetModifiedAssetCriticalitiesCompleted;
    }
}
