namespace NormeTix.Droid.SynchronisationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void SetDeviceActionExecutedCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void SendJobPDFToEmailCompletedEventHandler(object sender, SendJobPDFToEmailCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void SendInspectionPDFToEmailCompletedEventHandler(object sender, SendInspectionPDFToEmailCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void ProcessAutoPilotPhotosCompletedEventHandler(object sender, ProcessAutoPilotPhotosCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateWorkflowItemHistoryCompletedEventHandler(object sender, InsertUpdateWorkflowItemHistoryCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateTimesheetItemCompletedEventHandler(object sender, InsertUpdateTimesheetItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateTimesheetCompletedEventHandler(object sender, InsertUpdateTimesheetCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateSettingListCompletedEventHandler(object sender, InsertUpdateSettingListCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateSettingCompletedEventHandler(object sender, InsertUpdateSettingCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateRoadCompletedEventHandler(object sender, InsertUpdateRoadCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateRoadClassCompletedEventHandler(object sender, InsertUpdateRoadClassCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateRoadCarriagewayCompletedEventHandler(object sender, InsertUpdateRoadCarriagewayCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdatePointCompletedEventHandler(object sender, InsertUpdatePointCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdatePhotoCompletedEventHandler(object sender, InsertUpdatePhotoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateNotificationCompletedEventHandler(object sender, InsertUpdateNotificationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateJobDocumentCompletedEventHandler(object sender, InsertUpdateJobDocumentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateJobCompletedEventHandler(object sender, InsertUpdateJobCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateJobCommentCompletedEventHandler(object sender, InsertUpdateJobCommentCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateJobAssetCompletedEventHandler(object sender, InsertUpdateJobAssetCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateJobActionReferenceItemCompletedEventHandler(object sender, InsertUpdateJobActionReferenceItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateJobActionCompletedEventHandler(object sender, InsertUpdateJobActionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.10.25.2")]
    public delegate void InsertUpdateInspectionTrackingCompletedEventHandler(object sender, InsertUpdateInspectionTrackingCompletedEventArgs e);
}
