namespace NormeTix.Droid.DiagnosticsWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DiagnosticsSoap", Namespace="http://www.normetix.com.au")]
    public partial class Diagnostics : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Diagnostics(string url) {
            this.Url = url;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/UploadWithInfo", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UploadWithInfo(Credentials creds, string name, byte[] bytes, string info) {
            this.Invoke("UploadWithInfo", new object[] {
                        creds,
                        name,
                        bytes,
                        info});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/AddLog", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AddLog(Credentials creds, string name, string description) {
            this.Invoke("AddLog", new object[] {
                        creds,
                        name,
                        description});
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.normetix.com.au")]
    public partial class Credentials {
        
        public string user;
        
        public string pwHash;
        
        public string deviceId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> userId;
        
        public string refreshToken;
        
        public string accessToken;
        
        public string scheme;
    }
}
