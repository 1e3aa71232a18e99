namespace NormeTix.Droid.VersionInformationWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="InformationSoap", Namespace="http://www.garsalix.com.au")]
    public partial class Information : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetInformationForVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEnvironmentsOperationCompleted;

        private System.Threading.SendOrPostCallback GetEnvironmentsV2OperationCompleted;

        private System.Threading.SendOrPostCallback GetEnvironmentsV3OperationCompleted;

        private System.Threading.SendOrPostCallback GetEnvironmentInfoOperationCompleted;

        /// <remarks/>
        public Information() {
            this.Url = "https://webservice.example/information.asmx";
        }

        public Information(string url)
        {
            this.Url = url;
        }

        /// <remarks/>
        public event GetInformationForVersionCompletedEventHandler GetInformationForVersionCompleted;
        
        /// <remarks/>
        public event GetEnvironmentsCompletedEventHandler GetEnvironmentsCompleted;

        public event GetEnvironmentsV2CompletedEventHandler GetEnvironmentsV2Completed;

        public event GetEnvironmentsV3CompletedEventHandler GetEnvironmentsV3Completed;

        public event GetEnvironmentInfoCompletedEventHandler GetEnvironmentInfoCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.garsalix.com.au/GetInformationForVersion", RequestNamespace="http://www.garsalix.com.au", ResponseNamespace="http://www.garsalix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public VersionInformation GetInformationForVersion(string application, string version, string user) {
            object[] results = this.Invoke("GetInformationForVersion", new object[] {
                        application,
                        version,
                        user});
            return ((VersionInformation)(results[0]));
        }

        /// <remarks/>
        public void GetInformationForVersionAsync(string application, string version, string user) {
            this.GetInformationForVersionAsync(application, version, user, null);
        }
        
        /// <remarks/>
        public void GetInformationForVersionAsync(string application, string version, string user, object userState) {
            if ((this.GetInformationForVersionOperationCompleted == null)) {
                this.GetInformationForVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetInformationForVersionOperationCompleted);
            }
            this.InvokeAsync("GetInformationForVersion", new object[] {
                        application,
                        version,
                        user}, this.GetInformationForVersionOperationCompleted, userState);
        }
        
        private void OnGetInformationForVersionOperationCompleted(object arg) {
            if ((this.GetInformationForVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetInformationForVersionCompleted(this, new GetInformationForVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.garsalix.com.au/GetEnvironments", RequestNamespace="http://www.garsalix.com.au", ResponseNamespace="http://www.garsalix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnvironmentResponse GetEnvironments(string username, string password) {
            object[] results = this.Invoke("GetEnvironments", new object[] {
                        username,
                        password});
            return ((EnvironmentResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetEnvironmentsAsync(string username, string password) {
            this.GetEnvironmentsAsync(username, password, null);
        }
        
        /// <remarks/>
        public void GetEnvironmentsAsync(string username, string password, object userState) {
            if ((this.GetEnvironmentsOperationCompleted == null)) {
                this.GetEnvironmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEnvironmentsOperationCompleted);
            }
            this.InvokeAsync("GetEnvironments", new object[] {
                        username,
                        password}, this.GetEnvironmentsOperationCompleted, userState);
        }
        
        private void OnGetEnvironmentsOperationCompleted(object arg) {
            if ((this.GetEnvironmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEnvironmentsCompleted(this, new GetEnvironmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.garsalix.com.au/GetEnvironmentsV2", RequestNamespace="http://www.garsalix.com.au", ResponseNamespace="http://www.garsalix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnvironmentResponse GetEnvironmentsV2(string username, string password, string refreshToken) {
            object[] results = this.Invoke("GetEnvironmentsV2", new object[] {
                username,
                password,
                refreshToken});
            return ((EnvironmentResponse)(results[0]));
        }

        /// <remarks/>
        public void GetEnvironmentsV2Async(string username, string password, string refreshToken) {
            this.GetEnvironmentsV2Async(username, password, refreshToken, null);
        }

        /// <remarks/>
        public void GetEnvironmentsV2Async(string username, string password, string refreshToken, object userState) {
            if ((this.GetEnvironmentsV2OperationCompleted == null)) {
                this.GetEnvironmentsV2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEnvironmentsV2OperationCompleted);
            }
            this.InvokeAsync("GetEnvironmentsV2", new object[] {
                username,
                password,
                refreshToken}, this.GetEnvironmentsV2OperationCompleted, userState);
        }

        private void OnGetEnvironmentsV2OperationCompleted(object arg) {
            if ((this.GetEnvironmentsV2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEnvironmentsV2Completed(this, new GetEnvironmentsV2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.garsalix.com.au/GetEnvironmentsV3", RequestNamespace = "http://www.garsalix.com.au", ResponseNamespace = "http://www.garsalix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnvironmentResponse GetEnvironmentsV3(string username, string password, string refreshToken, string scheme) {
            object[] results = this.Invoke("GetEnvironmentsV3", new object[] {
                username,
                password,
                refreshToken,
                scheme});
            return ((EnvironmentResponse)(results[0]));
        }

        /// <remarks/>
        public void GetEnvironmentsV3Async(string username, string password, string refreshToken, string scheme) {
            this.GetEnvironmentsV3Async(username, password, refreshToken, scheme, null);
        }

        /// <remarks/>
        public void GetEnvironmentsV3Async(string username, string password, string refreshToken, string scheme, object userState) {
            if ((this.GetEnvironmentsV3OperationCompleted == null)) {
                this.GetEnvironmentsV3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEnvironmentsV3OperationCompleted);
            }
            this.InvokeAsync("GetEnvironmentsV3", new object[] {
                username,
                password,
                refreshToken,
                scheme}, this.GetEnvironmentsV3OperationCompleted, userState);
        }

        private void OnGetEnvironmentsV3OperationCompleted(object arg) {
            if ((this.GetEnvironmentsV3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEnvironmentsV3Completed(this, new GetEnvironmentsV3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.garsalix.com.au/GetEnvironmentInfo", RequestNamespace="http://www.garsalix.com.au", ResponseNamespace="http://www.garsalix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnvironmentResponse GetEnvironmentInfo(string code) {
            object[] results = this.Invoke("GetEnvironmentInfo", new object[] {
                        code});
            return ((EnvironmentResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetEnvironmentInfoAsync(string code) {
            this.GetEnvironmentInfoAsync(code, null);
        }
        
        /// <remarks/>
        public void GetEnvironmentInfoAsync(string code, object userState) {
            if ((this.GetEnvironmentInfoOperationCompleted == null)) {
                this.GetEnvironmentInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEnvironmentInfoOperationCompleted);
            }
            this.InvokeAsync("GetEnvironmentInfo", new object[] {
                        code}, this.GetEnvironmentInfoOperationCompleted, userState);
        }
        
        private void OnGetEnvironmentInfoOperationCompleted(object arg) {
            if ((this.GetEnvironmentInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEnvironmentInfoCompleted(this, new GetEnvironmentInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garsalix.com.au")]
    public partial class VersionInformation {
        
        /// <remarks/>
        public string Application;
        
        /// <remarks/>
        public string Version;
        
        /// <remarks/>
        public string URL;
        
        /// <remarks/>
        public string Message;
        
        /// <remarks/>
        public VersionStatuses VersionStatus;
        
        /// <remarks/>
        public string HelpUrl;
        
        /// <remarks/>
        public string WhatsNewUrl;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garsalix.com.au")]
    public partial class Environment {
        
        /// <remarks/>
        public string Name;
        
        /// <remarks/>
        public string Code;
        
        /// <remarks/>
        public string DropboxPath;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garsalix.com.au")]
    public partial class EnvironmentResponse {
        
        /// <remarks/>
        public NormeTix.Droid.VersionInformationWS.Environment[] Environments;
        
        /// <remarks/>
        public string ErrorMessage;
        
        /// <remarks/>
        public EnvironmentResponseErrorCode ErrorCode;
        
        /// <remarks/>
        public bool Success;

        public string RefreshToken;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetInformationForVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetInformationForVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public NormeTix.Droid.VersionInformationWS.VersionInformation Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((NormeTix.Droid.VersionInformationWS.VersionInformation)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetEnvironmentsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetEnvironmentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public EnvironmentResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((EnvironmentResponse)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetEnvironmentsV2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal GetEnvironmentsV2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public EnvironmentResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((EnvironmentResponse)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetEnvironmentsV3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal GetEnvironmentsV3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public EnvironmentResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((EnvironmentResponse)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("VisualStudio", "8.6.2.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetEnvironmentInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetEnvironmentInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public EnvironmentResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((EnvironmentResponse)(this.results[0]));
            }
        }
    }
}
#pragma warning restore 1591
