namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetTypesCompletedEventHandler(object sender, GetModifiedAssetTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetTypeParentsCompletedEventHandler(object sender, GetModifiedAssetTypeParentsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetCriticalitiesCompletedEventHandler(object sender, GetModifiedAssetCriticalitiesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetRisksCompletedEventHandler(object sender, GetModifiedAssetRisksCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetConditionsCompletedEventHandler(object sender, GetModifiedAssetConditionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetLocationsCompletedEventHandler(object sender, GetModifiedAssetLocationsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetClassesCompletedEventHandler(object sender, GetModifiedAssetClassesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetGroupsCompletedEventHandler(object sender, GetModifiedAssetGroupsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetsCompletedEventHandler(object sender, GetModifiedAssetsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetDocumentsCompletedEventHandler(object sender, GetModifiedAssetDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetReferenceItemsCompletedEventHandler(object sender, GetModifiedAssetReferenceItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetHierarchiesCompletedEventHandler(object sender, GetModifiedAssetHierarchiesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetHierarchyLevelsCompletedEventHandler(object sender, GetModifiedAssetHierarchyLevelsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetHierarchyItemsCompletedEventHandler(object sender, GetModifiedAssetHierarchyItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetHierarchyItemAssetsCompletedEventHandler(object sender, GetModifiedAssetHierarchyItemAssetsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetDefinitionsCompletedEventHandler(object sender, GetModifiedAssetDefinitionsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAssetConditionalStylingsCompletedEventHandler(object sender, GetModifiedAssetConditionalStylingsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedActivityCategoriesCompletedEventHandler(object sender, GetModifiedActivityCategoriesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedActivitiesCompletedEventHandler(object sender, GetModifiedActivitiesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclItemActionPermissionsCompletedEventHandler(object sender, GetModifiedAclItemActionPermissionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclItemActionPermissionCompaniesCompletedEventHandler(object sender, GetModifiedAclItemActionPermissionCompaniesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclItemActionCompaniesCompletedEventHandler(object sender, GetModifiedAclItemActionCompaniesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclItemActionsCompletedEventHandler(object sender, GetModifiedAclItemActionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclItemsCompletedEventHandler(object sender, GetModifiedAclItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclGroupMembershipsCompletedEventHandler(object sender, GetModifiedAclGroupMembershipsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedAclGroupsCompletedEventHandler(object sender, GetModifiedAclGroupsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void AddCloudMessagesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void AddCloudMessagesV2CompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkTypesCompletedEventHandler(object sender, GetModifiedCapitalWorkTypesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorksCompletedEventHandler(object sender, GetModifiedCapitalWorksCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkActionsCompletedEventHandler(object sender, GetModifiedCapitalWorkActionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkTaskActionsCompletedEventHandler(object sender, GetModifiedCapitalWorkTaskActionsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkActionReferenceItemsCompletedEventHandler(object sender, GetModifiedCapitalWorkActionReferenceItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkTaskActionReferenceItemsCompletedEventHandler(object sender, GetModifiedCapitalWorkTaskActionReferenceItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkFieldLogsCompletedEventHandler(object sender, GetModifiedCapitalWorkFieldLogsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkTaskFieldLogsCompletedEventHandler(object sender, GetModifiedCapitalWorkTaskFieldLogsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkDocumentsCompletedEventHandler(object sender, GetModifiedCapitalWorkDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkTaskDocumentsCompletedEventHandler(object sender, GetModifiedCapitalWorkTaskDocumentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void GetModifiedCapitalWorkTasksCompletedEventHandler(object sender, GetModifiedCapitalWorkTasksCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void AuthenticateAndGetTimeCompletedEventHandler(object sender, AuthenticateAndGetTimeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void CanSwitchUsersCompletedEventHandler(object sender, CanSwitchUsersCompletedEventArgs e);
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    [System.Serializable()]
    public enum FilterConjunction {
        
        OrConjunction,
        
        AndConjunction,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    [System.Serializable()]
    public enum FilterOperator {
        
        Equals,
        
        NotEquals,
        
        GreaterThan,
        
        LessThan,
        
        GreaterThanOrEqual,
        
        LessThanOrEqual,
        
        IsNull,
        
        IsNotNull,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    [System.Serializable()]
    public enum CloudMessageItemAction {
        
        Created,
        
        Updated,
        
        Deleted,
    }
}
