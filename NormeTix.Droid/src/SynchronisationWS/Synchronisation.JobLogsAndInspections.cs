/*
 * Wraps a SOAP web service so the app can fetch changed job logs, job assets, job types, contract
 * job types, inspections, inspection tracking, inspection actions, action reference items and
 * inspection routes. It can also insert or update job assets and the five inspection-related
 * record kinds. Every operation follows one pattern: a blocking method calls Invoke and casts the
 * first result, two async overloads start InvokeAsync with a lazily created callback, and a
 * private handler raises that operation's Completed event. Fetches take credentials plus
 * ModifiedParameters, and writes take credentials plus one record. A Completed handler must be
 * attached before an async call finishes, or its result is lost.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The attribute binds the method to a document/literal wrapped SOAP operation. The action
        /// string is sent as the SOAPAction header. The request body is one element named after the
        /// operation, with each parameter serialized as a child element named after the parameter
        /// and in declaration order. Renaming or reordering creds or modifiedParameters therefore
        /// changes the XML on the wire, and it must still match what the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobLogs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobLog GetModifiedJobLogs(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke finds the operation's metadata by this exact method name, so the string must
            // match the C# method name. It serializes the argument array in parameter order and
            // blocks the calling thread until a response arrives or the protocol's Timeout
            // expires. A SOAP fault surfaces as a SoapException and a transport failure as a
            // WebException; neither comes back as a return value.
            object[] results = this.Invoke("GetModifiedJobLogs", new object[] {
                        creds,
                        modifiedParameters});
            // The deserialized return value is always the first element of the results array.
            // Later elements would hold out or ref parameters, and this operation declares none. A
            // null element casts to null without error, so a caller reading the payload should
            // allow for that.
            return ((GetModifiedResponseOfJobLog)(results[0]));
        }
        
        /// <summary>
        /// Starts the call with no user state, so the completion handler will see UserState as null
        /// and cannot tell this request apart from other untagged ones.
        /// </summary>
        public void GetModifiedJobLogsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedJobLogsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The userState object travels unchanged to the Completed event. For example, a caller
        /// that starts two fetches tagged "first" and "second" can match each response by its
        /// UserState, and can pass "first" to CancelAsync to cancel only that request.
        /// </summary>
        public void GetModifiedJobLogsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The SendOrPostCallback delegate is created on first use and kept in a field, so
            // later async calls reuse one delegate instead of allocating a new one per request.
            if ((this.GetModifiedJobLogsOperationCompleted == null)) {
                this.GetModifiedJobLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobLogsOperationCompleted);
            }
            // InvokeAsync returns at once and runs the request in the background. The stored
            // callback is posted through the synchronization context captured at this call, so
            // when the call starts on a UI thread, the Completed event is raised on that same
            // thread.
            this.InvokeAsync("GetModifiedJobLogs", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobLogsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs on the captured context once the request has succeeded, failed or been cancelled.
        /// It turns the generic completion data into this operation's own event args type.
        /// </summary>
        private void OnGetModifiedJobLogsOperationCompleted(object arg) {
            // With no subscriber attached, the outcome is discarded, including any error, and
            // nothing else reports it.
            if ((this.GetModifiedJobLogsCompleted != null)) {
                // The cast holds because InvokeAsync hands this callback an
                // InvokeCompletedEventArgs.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed through unchanged. The args
                // object receives the whole results array, whose index 0 holds the payload, just
                // as in the synchronous path.
                this.GetModifiedJobLogsCompleted(this, new GetModifiedJobLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Shares the binding shape of the other operations, so only the action, the operation name
        /// and the expected response element differ. The reply must deserialize as
        /// GetModifiedResponseOfJobAsset.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobAssets", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobAsset GetModifiedJobAssets(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks the caller for the full network round trip, so this overload suits background
            // work rather than a thread that must stay responsive.
            object[] results = this.Invoke("GetModifiedJobAssets", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the server's response object as is; any list of changed job assets or status
            // it carries is left for the caller to read.
            return ((GetModifiedResponseOfJobAsset)(results[0]));
        }
        
        public void GetModifiedJobAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedJobAssetsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Each async overload goes through this one, so the callback field is filled the same way
        /// whichever overload starts the call.
        /// </summary>
        public void GetModifiedJobAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedJobAssetsOperationCompleted == null)) {
                this.GetModifiedJobAssetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobAssetsOperationCompleted);
            }
            // Because each operation has its own callback field and event, a job-asset fetch and
            // any other operation can be in flight together without their completions crossing.
            this.InvokeAsync("GetModifiedJobAssets", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobAssetsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called once per finished GetModifiedJobAssets request, whether that request succeeded,
        /// failed or was cancelled.
        /// </summary>
        private void OnGetModifiedJobAssetsOperationCompleted(object arg) {
            if ((this.GetModifiedJobAssetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers read the error or cancellation flag from the args before trusting
                // the result, since this handler raises the event in every case.
                this.GetModifiedJobAssetsCompleted(this, new GetModifiedJobAssetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Unlike the fetch operations, the second parameter carries a single record to write. The
        /// jobAsset element holds that record as XmlSerializer maps its public members, and the
        /// element name comes from the parameter name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateJobAsset", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfJobAsset InsertUpdateJobAsset(Credentials creds, JobAsset jobAsset) {
            // The same credentials object is sent with every operation, so the service
            // authenticates each call separately rather than relying on an earlier one.
            object[] results = this.Invoke("InsertUpdateJobAsset", new object[] {
                        creds,
                        jobAsset});
            // The InsertUpdateResponseOfJobAsset is the only report of how the server handled the
            // write. This method adds no check of its own and hands it straight to the caller.
            return ((InsertUpdateResponseOfJobAsset)(results[0]));
        }
        
        public void InsertUpdateJobAssetAsync(Credentials creds, JobAsset jobAsset) {
            this.InsertUpdateJobAssetAsync(creds, jobAsset, null);
        }
        
        /// <summary>
        /// A write started here completes only through InsertUpdateJobAssetCompleted, so code that
        /// must react to the server's answer has to subscribe to that event first.
        /// </summary>
        public void InsertUpdateJobAssetAsync(Credentials creds, JobAsset jobAsset, object userState) {
            if ((this.InsertUpdateJobAssetOperationCompleted == null)) {
                this.InsertUpdateJobAssetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateJobAssetOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateJobAsset", new object[] {
                        creds,
                        jobAsset}, this.InsertUpdateJobAssetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles only completions of InsertUpdateJobAsset calls, because the callback field that
        /// points here is used by no other operation.
        /// </summary>
        private void OnInsertUpdateJobAssetOperationCompleted(object arg) {
            if ((this.InsertUpdateJobAssetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateJobAssetCompleted(this, new InsertUpdateJobAssetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches job types with the same credentials-plus-ModifiedParameters request as the other
        /// fetches; the answer arrives wrapped in GetModifiedResponseOfJobType.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobType GetModifiedJobTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedJobTypes", new object[] {
                        creds,
                        modifiedParameters});
            // A reply element of a different type fails during deserialization inside Invoke,
            // before this cast runs.
            return ((GetModifiedResponseOfJobType)(results[0]));
        }
        
        public void GetModifiedJobTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedJobTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Concurrent job-type fetches share one callback delegate; they are told apart only by the
        /// userState each caller supplies.
        /// </summary>
        public void GetModifiedJobTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedJobTypesOperationCompleted == null)) {
                this.GetModifiedJobTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobTypesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedJobTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobTypesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetModifiedJobTypesCompleted on the context captured when the call started, not
        /// on the background thread that received the response.
        /// </summary>
        private void OnGetModifiedJobTypesOperationCompleted(object arg) {
            if ((this.GetModifiedJobTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedJobTypesCompleted(this, new GetModifiedJobTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Contract job types are fetched as a separate operation from plain job types, each with
        /// its own action, response type and Completed event.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractJobTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractJobType GetModifiedContractJobTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedContractJobTypes", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the GetModifiedResponseOfContractJobType exactly as deserialized.
            return ((GetModifiedResponseOfContractJobType)(results[0]));
        }
        
        public void GetModifiedContractJobTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedContractJobTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The lazy null check makes creating the delegate idempotent: once the field is set, later
        /// calls skip straight to InvokeAsync.
        /// </summary>
        public void GetModifiedContractJobTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedContractJobTypesOperationCompleted == null)) {
                this.GetModifiedContractJobTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractJobTypesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedContractJobTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractJobTypesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs only for completions of GetModifiedContractJobTypes requests.
        /// </summary>
        private void OnGetModifiedContractJobTypesOperationCompleted(object arg) {
            if ((this.GetModifiedContractJobTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedContractJobTypesCompleted(this, new GetModifiedContractJobTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Inspections use the same fetch contract as job data, so one ModifiedParameters object
        /// built by the caller can be sent to any of these fetch operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspections", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspection GetModifiedInspections(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspections", new object[] {
                        creds,
                        modifiedParameters});
            // The caller receives the whole GetModifiedResponseOfInspection rather than a bare
            // list, and reads the records from it.
            return ((GetModifiedResponseOfInspection)(results[0]));
        }
        
        public void GetModifiedInspectionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Completion of this request is reported through GetModifiedInspectionsCompleted, with the
        /// userState given here.
        /// </summary>
        public void GetModifiedInspectionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInspectionsOperationCompleted == null)) {
                this.GetModifiedInspectionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedInspections", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// If the request was cancelled, Cancelled is true in the args passed on, and the
        /// subscriber decides how to treat the missing result.
        /// </summary>
        private void OnGetModifiedInspectionsOperationCompleted(object arg) {
            if ((this.GetModifiedInspectionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedInspectionsCompleted(this, new GetModifiedInspectionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends one Inspection record for the server to insert or update. Whether it inserts or
        /// updates is decided by the server, not in this method.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspection", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspection InsertUpdateInspection(Credentials creds, Inspection inspection) {
            object[] results = this.Invoke("InsertUpdateInspection", new object[] {
                        creds,
                        inspection});
            // The response type is specific to inspections, so callers cannot share
            // result-handling code with the job-asset write without a common base type.
            return ((InsertUpdateResponseOfInspection)(results[0]));
        }
        
        public void InsertUpdateInspectionAsync(Credentials creds, Inspection inspection) {
            this.InsertUpdateInspectionAsync(creds, inspection, null);
        }
        
        /// <summary>
        /// Write calls follow the same async path as fetches, with a dedicated callback field and
        /// event for inspection writes.
        /// </summary>
        public void InsertUpdateInspectionAsync(Credentials creds, Inspection inspection, object userState) {
            if ((this.InsertUpdateInspectionOperationCompleted == null)) {
                this.InsertUpdateInspectionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateInspection", new object[] {
                        creds,
                        inspection}, this.InsertUpdateInspectionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises InsertUpdateInspectionCompleted once per finished inspection write, whatever its
        /// outcome.
        /// </summary>
        private void OnInsertUpdateInspectionOperationCompleted(object arg) {
            if ((this.InsertUpdateInspectionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateInspectionCompleted(this, new InsertUpdateInspectionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches inspection tracking records changed according to the given ModifiedParameters,
        /// in the same shape as the other fetches.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionTracking", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionTracking GetModifiedInspectionTracking(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspectionTracking", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionTracking)(results[0]));
        }
        
        /// <summary>
        /// Untagged variant of the tracking fetch; UserState will be null in the Completed args.
        /// </summary>
        public void GetModifiedInspectionTrackingAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionTrackingAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedInspectionTrackingAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInspectionTrackingOperationCompleted == null)) {
                this.GetModifiedInspectionTrackingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionTrackingOperationCompleted);
            }
            this.InvokeAsync("GetModifiedInspectionTracking", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionTrackingOperationCompleted, userState);
        }
        
        /// <summary>
        /// Subscribers to GetModifiedInspectionTrackingCompleted receive this client as sender, so
        /// one handler can serve several client instances.
        /// </summary>
        private void OnGetModifiedInspectionTrackingOperationCompleted(object arg) {
            if ((this.GetModifiedInspectionTrackingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedInspectionTrackingCompleted(this, new GetModifiedInspectionTrackingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Writes one InspectionTracking record, serialized under the inspectionTracking element
        /// name taken from the parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionTracking", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionTracking InsertUpdateInspectionTracking(Credentials creds, InspectionTracking inspectionTracking) {
            object[] results = this.Invoke("InsertUpdateInspectionTracking", new object[] {
                        creds,
                        inspectionTracking});
            // Returns the server's write response unchanged for the caller to inspect.
            return ((InsertUpdateResponseOfInspectionTracking)(results[0]));
        }
        
        public void InsertUpdateInspectionTrackingAsync(Credentials creds, InspectionTracking inspectionTracking) {
            this.InsertUpdateInspectionTrackingAsync(creds, inspectionTracking, null);
        }
        
        /// <summary>
        /// Each operation keeps its own callback field, so the tracking write never reuses another
        /// operation's delegate.
        /// </summary>
        public void InsertUpdateInspectionTrackingAsync(Credentials creds, InspectionTracking inspectionTracking, object userState) {
            if ((this.InsertUpdateInspectionTrackingOperationCompleted == null)) {
                this.InsertUpdateInspectionTrackingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionTrackingOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateInspectionTracking", new object[] {
                        creds,
                        inspectionTracking}, this.InsertUpdateInspectionTrackingOperationCompleted, userState);
        }
        
        /// <summary>
        /// Passes the tracking write's results, error, cancellation flag and user state on to
        /// InsertUpdateInspectionTrackingCompleted.
        /// </summary>
        private void OnInsertUpdateInspectionTrackingOperationCompleted(object arg) {
            if ((this.InsertUpdateInspectionTrackingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateInspectionTrackingCompleted(this, new InsertUpdateInspectionTrackingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches changed inspection actions. Like every fetch here, it sends credentials and
        /// ModifiedParameters as two sibling elements inside the wrapper element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionActions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionAction GetModifiedInspectionActions(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspectionActions", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionAction)(results[0]));
        }
        
        public void GetModifiedInspectionActionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionActionsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// A call started here completes on the synchronization context current at this point, or
        /// on a thread-pool thread if there is none.
        /// </summary>
        public void GetModifiedInspectionActionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInspectionActionsOperationCompleted == null)) {
                this.GetModifiedInspectionActionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionActionsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedInspectionActions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionActionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles only GetModifiedInspectionActions completions, as the callback field that leads
        /// here is set for that operation alone.
        /// </summary>
        private void OnGetModifiedInspectionActionsOperationCompleted(object arg) {
            if ((this.GetModifiedInspectionActionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedInspectionActionsCompleted(this, new GetModifiedInspectionActionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Writes one InspectionAction record. The inspectionAction parameter name becomes the XML
        /// element name, so it must stay as the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionAction", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionAction InsertUpdateInspectionAction(Credentials creds, InspectionAction inspectionAction) {
            object[] results = this.Invoke("InsertUpdateInspectionAction", new object[] {
                        creds,
                        inspectionAction});
            return ((InsertUpdateResponseOfInspectionAction)(results[0]));
        }
        
        public void InsertUpdateInspectionActionAsync(Credentials creds, InspectionAction inspectionAction) {
            this.InsertUpdateInspectionActionAsync(creds, inspectionAction, null);
        }
        
        /// <summary>
        /// Starts the action write in the background. Its outcome reaches callers only through
        /// InsertUpdateInspectionActionCompleted.
        /// </summary>
        public void InsertUpdateInspectionActionAsync(Credentials creds, InspectionAction inspectionAction, object userState) {
            if ((this.InsertUpdateInspectionActionOperationCompleted == null)) {
                this.InsertUpdateInspectionActionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionActionOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateInspectionAction", new object[] {
                        creds,
                        inspectionAction}, this.InsertUpdateInspectionActionOperationCompleted, userState);
        }
        
        private void OnInsertUpdateInspectionActionOperationCompleted(object arg) {
            if ((this.InsertUpdateInspectionActionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateInspectionActionCompleted(this, new InsertUpdateInspectionActionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches changed action reference items. This operation has the longest action name here,
        /// and it must match the server's exactly, since the SOAPAction header carries it
        /// unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionActionReferenceItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionActionReferenceItem GetModifiedInspectionActionReferenceItems(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspectionActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters});
            // The cast can only yield the declared response type or null, because deserialization
            // already enforced the type.
            return ((GetModifiedResponseOfInspectionActionReferenceItem)(results[0]));
        }
        
        public void GetModifiedInspectionActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionActionReferenceItemsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The user state supplied here is returned with
        /// GetModifiedInspectionActionReferenceItemsCompleted, so the caller can tie results back
        /// to the request that asked for them.
        /// </summary>
        public void GetModifiedInspectionActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInspectionActionReferenceItemsOperationCompleted == null)) {
                this.GetModifiedInspectionActionReferenceItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionActionReferenceItemsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedInspectionActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionActionReferenceItemsOperationCompleted, userState);
        }
        
        private void OnGetModifiedInspectionActionReferenceItemsOperationCompleted(object arg) {
            if ((this.GetModifiedInspectionActionReferenceItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedInspectionActionReferenceItemsCompleted(this, new GetModifiedInspectionActionReferenceItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Writes one InspectionActionReferenceItem record, using the same credentials-plus-record
        /// request as the other write operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionActionReferenceItem", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionActionReferenceItem InsertUpdateInspectionActionReferenceItem(Credentials creds, InspectionActionReferenceItem inspectionActionReferenceItem) {
            object[] results = this.Invoke("InsertUpdateInspectionActionReferenceItem", new object[] {
                        creds,
                        inspectionActionReferenceItem});
            return ((InsertUpdateResponseOfInspectionActionReferenceItem)(results[0]));
        }
        
        public void InsertUpdateInspectionActionReferenceItemAsync(Credentials creds, InspectionActionReferenceItem inspectionActionReferenceItem) {
            this.InsertUpdateInspectionActionReferenceItemAsync(creds, inspectionActionReferenceItem, null);
        }
        
        /// <summary>
        /// The async write reuses its lazily created delegate on every call after the first.
        /// </summary>
        public void InsertUpdateInspectionActionReferenceItemAsync(Credentials creds, InspectionActionReferenceItem inspectionActionReferenceItem, object userState) {
            if ((this.InsertUpdateInspectionActionReferenceItemOperationCompleted == null)) {
                this.InsertUpdateInspectionActionReferenceItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionActionReferenceItemOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateInspectionActionReferenceItem", new object[] {
                        creds,
                        inspectionActionReferenceItem}, this.InsertUpdateInspectionActionReferenceItemOperationCompleted, userState);
        }
        
        /// <summary>
        /// An error from the reference item write reaches callers only through the Error property
        /// of the args raised here.
        /// </summary>
        private void OnInsertUpdateInspectionActionReferenceItemOperationCompleted(object arg) {
            if ((this.InsertUpdateInspectionActionReferenceItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateInspectionActionReferenceItemCompleted(this, new InsertUpdateInspectionActionReferenceItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches changed inspection routes in the same shape as the other fetches, returning
        /// GetModifiedResponseOfInspectionRoute.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionRoutes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionRoute GetModifiedInspectionRoutes(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspectionRoutes", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionRoute)(results[0]));
        }
        
        public void GetModifiedInspectionRoutesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionRoutesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Starts the route fetch without blocking. The completion handler below runs when
        /// InvokeAsync posts the result back.
        /// </summary>
        public void GetModifiedInspectionRoutesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInspectionRoutesOperationCompleted == null)) {
                this.GetModifiedInspectionRoutesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionRoutesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedInspectionRoutes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionRoutesOperationCompleted, userState);
        }
        
        private void OnGetModifiedInspectionRoutesOperationCompleted(object arg) {
            if ((this.GetModifiedInspectionRoutesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedInspectionRoutesCompleted(this, new GetModifiedInspectionRoutesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Writes one InspectionRoute record, the last of the six insert-or-update operations in
        /// this class.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionRoute", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionRoute InsertUpdateInspectionRoute(Credentials creds, InspectionRoute inspectionRoute) {
            object[] results = this.Invoke("InsertUpdateInspectionRoute", new object[] {
                        creds,
                        inspectionRoute});
            return ((InsertUpdateResponseOfInspectionRoute)(results[0]));
        }
        
        public void InsertUpdateInspectionRouteAsync(Credentials creds, InspectionRoute inspectionRoute) {
            this.InsertUpdateInspectionRouteAsync(creds, inspectionRoute, null);
        }
        
        /// <summary>
        /// Async route write. Its callback field and event belong to this operation alone, like
        /// those of every other operation.
        /// </summary>
        public void InsertUpdateInspectionRouteAsync(Credentials creds, InspectionRoute inspectionRoute, object userState) {
            if ((this.InsertUpdateInspectionRouteOperationCompleted == null)) {
                this.InsertUpdateInspectionRouteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionRouteOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateInspectionRoute", new object[] {
                        creds,
                        inspectionRoute}, this.InsertUpdateInspectionRouteOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises InsertUpdateInspectionRouteCompleted when a route write ends. As with every
        /// handler here, nothing is reported if no subscriber is attached.
        /// </summary>
        private void OnInsertUpdateInspectionRouteOperationCompleted(object arg) {
            if ((this.InsertUpdateInspectionRouteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateInspectionRouteCompleted(this, new InsertUpdateInspectionRouteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
