namespace NormeTix.Droid.NotificationsWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GoogleCloudMessagingSoap", Namespace="http://www.normetix.com.au")]
    public partial class GoogleCloudMessaging : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public GoogleCloudMessaging(string url) {
            this.Url = url;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/SendInspectionFormNotification", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendInspectionFormNotification(Credentials creds, int inspectionId) {
            this.Invoke("SendInspectionFormNotification", new object[] {
                        creds,
                        inspectionId});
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetMaxOverdueNotificationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetMaxOverdueNotificationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendEtsCommentNotificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendEtsCommentNotificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
}
