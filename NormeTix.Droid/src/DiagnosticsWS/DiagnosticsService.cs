namespace NormeTix.Droid.DiagnosticsWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void UploadCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void UploadWithInfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void UploadBase64CompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void UploadBase64WithInfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void AddLogCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
