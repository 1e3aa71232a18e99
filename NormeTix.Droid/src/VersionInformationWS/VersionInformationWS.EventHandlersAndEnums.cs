namespace NormeTix.Droid.VersionInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void GetInformationForVersionCompletedEventHandler(object sender, GetInformationForVersionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void GetEnvironmentsCompletedEventHandler(object sender, GetEnvironmentsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void GetEnvironmentsV2CompletedEventHandler(object sender, GetEnvironmentsV2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void GetEnvironmentsV3CompletedEventHandler(object sender, GetEnvironmentsV3CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void GetEnvironmentInfoCompletedEventHandler(object sender, GetEnvironmentInfoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garsalix.com.au")]
    public enum VersionStatuses {
        
        Active,
        
        OptionalUpdate,
        
        MustUpdate,
        
        OnlyActiveForAllowedUsers,
        
        NoSuchVersion,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garsalix.com.au")]
    public enum EnvironmentResponseErrorCode {
        
        None,
    }
}
