namespace NormeTix.Droid.DatabaseBuildWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void CreateDatabaseASyncCompletedEventHandler(object sender, CreateDatabaseASyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void CreateDatabaseInCloudAsyncCompletedEventHandler(object sender, CreateDatabaseInCloudAsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void CreateImagePackageASyncCompletedEventHandler(object sender, CreateImagePackageASyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void CreateDatabaseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void CreateImagePackageCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void GetProgressCompletedEventHandler(object sender, GetProgressCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void GetBuildInformationCompletedEventHandler(object sender, GetBuildInformationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void RemoveFileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void RegisterDeviceCompletedEventHandler(object sender, RegisterDeviceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void UnregisterDeviceCompletedEventHandler(object sender, UnregisterDeviceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void UpdateGcmIdCompletedEventHandler(object sender, UpdateGcmIdCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void ClearForceRebuildCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    public delegate void DeleteDatabaseFromCloudAsyncCompletedEventHandler(object sender, DeleteDatabaseFromCloudAsyncCompletedEventArgs e);

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    [System.Serializable()]
    public enum BuildStatus {
        
        Building,
        
        Success,
        
        Failed,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.6.10")]
    [System.Serializable()]
    public enum RegistrationResponse {
        
        Success,
        
        TooManyDevicesForUser,
        
        AuthenticaionFailure,
        
        SuccessWithChangePassword,
    }
}
