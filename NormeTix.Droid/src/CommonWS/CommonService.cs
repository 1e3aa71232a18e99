namespace NormeTix.Droid.CommonWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void ChangePasswordCompletedEventHandler(object sender, ChangePasswordCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void ValidatePasswordCompletedEventHandler(object sender, ValidatePasswordCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void LinkInspectionToComplianceCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void CheckAuthorisationCompletedEventHandler(object sender, CheckAuthorisationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    public delegate void CheckPasswordCompletedEventHandler(object sender, CheckPasswordCompletedEventArgs e);
}
