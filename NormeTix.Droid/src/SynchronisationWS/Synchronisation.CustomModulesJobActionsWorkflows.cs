/*
 * A SOAP client for one web service, split across partial class files, with the service's
 * operations on custom modules, map layers, job task logs, job actions, job filters and workflows.
 * Each operation follows one pattern. A blocking method passes the credentials and one argument to
 * Invoke and casts the first result. An Async overload without a user state forwards null to a
 * three-argument overload. That overload lazily creates a per-operation completion delegate and
 * calls InvokeAsync. A private handler unpacks InvokeCompletedEventArgs into the operation's own
 * event-args type and raises that operation's Completed event.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCustomModuleParent", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCustomModuleParent GetModifiedCustomModuleParent(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke finds this method's SOAP metadata by the name string, so the string must
            // match the C# method name carrying the attribute above. The object array is
            // serialized positionally into the wrapped request element, so its order must follow
            // the parameter list. A SOAP fault or transport failure is thrown from here, and the
            // cast below is never reached.
            object[] results = this.Invoke("GetModifiedCustomModuleParent", new object[] {
                        creds,
                        modifiedParameters});
            // With no out or ref parameters, the result array holds just the deserialized return
            // value. That value sits at index 0 and is cast to the response type that the response
            // element was deserialized into.
            return ((GetModifiedResponseOfCustomModuleParent)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCustomModuleParentAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards a null user state, so the caller cannot tell this call's completion apart
            // from other outstanding calls of the same operation. Such a call also cannot be
            // targeted by a user-state-based cancel.
            this.GetModifiedCustomModuleParentAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCustomModuleParentAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The completion delegate is built on first use and then kept in the field, so later
            // calls reuse the same instance instead of allocating a new one each time.
            if ((this.GetModifiedCustomModuleParentOperationCompleted == null)) {
                // The delegate points at the private handler below, which turns the raw completion
                // argument into this operation's typed event.
                this.GetModifiedCustomModuleParentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCustomModuleParentOperationCompleted);
            }
            // InvokeAsync returns at once. When the call finishes, the completion delegate is
            // posted with an InvokeCompletedEventArgs. Any fault arrives in its Error property
            // rather than being thrown to the caller. The user state passed here comes back
            // unchanged in that argument.
            this.InvokeAsync("GetModifiedCustomModuleParent", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCustomModuleParentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the completion posted by InvokeAsync. For example,
        /// GetModifiedCustomModuleParentAsync(c, p) forwards null, calls InvokeAsync, and then
        /// arrives here with the service's response in the results array.
        /// </summary>
        private void OnGetModifiedCustomModuleParentOperationCompleted(object arg) {
            // With no subscriber, the completion is dropped silently, including any error or
            // cancellation, so callers must subscribe before starting the call.
            if ((this.GetModifiedCustomModuleParentCompleted != null)) {
                // The cast holds because InvokeAsync always passes an InvokeCompletedEventArgs to
                // its completion callback.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The results array, error, cancellation flag and user state are copied into the
                // operation-specific event args, which gives subscribers a typed view of the
                // response. Subscribers should check Error and Cancelled before reading the
                // result.
                this.GetModifiedCustomModuleParentCompleted(this, new GetModifiedCustomModuleParentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCustomModuleLink", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCustomModuleLink InsertUpdateCustomModuleLink(Credentials creds, CustomModuleLink customModuleLink) {
            // Sends one CustomModuleLink object for insertion or update in the same positional
            // pair as the other operations: credentials first, then the entity. The string must
            // match this method's name for Invoke's metadata lookup.
            object[] results = this.Invoke("InsertUpdateCustomModuleLink", new object[] {
                        creds,
                        customModuleLink});
            // Index 0 is the only result slot, holding the insert/update response object
            // deserialized from the reply.
            return ((InsertUpdateResponseOfCustomModuleLink)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCustomModuleLinkAsync(Credentials creds, CustomModuleLink customModuleLink) {
            // Passes a null user state, the same as the other two-argument overloads.
            this.InsertUpdateCustomModuleLinkAsync(creds, customModuleLink, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCustomModuleLinkAsync(Credentials creds, CustomModuleLink customModuleLink, object userState) {
            // This operation keeps its own delegate field, so its completions never reach another
            // operation's handler.
            if ((this.InsertUpdateCustomModuleLinkOperationCompleted == null)) {
                this.InsertUpdateCustomModuleLinkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCustomModuleLinkOperationCompleted);
            }
            // Same asynchronous pattern as above, with the link object in place of modification
            // parameters.
            this.InvokeAsync("InsertUpdateCustomModuleLink", new object[] {
                        creds,
                        customModuleLink}, this.InsertUpdateCustomModuleLinkOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the InsertUpdateCustomModuleLink call finishes, after InvokeAsync has posted
        /// the completion.
        /// </summary>
        private void OnInsertUpdateCustomModuleLinkOperationCompleted(object arg) {
            if ((this.InsertUpdateCustomModuleLinkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised only when a handler is attached. An unobserved failure of this call
                // leaves no trace.
                this.InsertUpdateCustomModuleLinkCompleted(this, new InsertUpdateCustomModuleLinkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCustomModuleParent", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCustomModuleParent InsertUpdateCustomModuleParent(Credentials creds, CustomModuleParent customModuleParent) {
            // Sends a CustomModuleParent entity. Invoke reads the SOAPAction and namespaces from
            // the attribute on this method, so the attribute and the name string must stay in
            // step.
            object[] results = this.Invoke("InsertUpdateCustomModuleParent", new object[] {
                        creds,
                        customModuleParent});
            // Casts the single returned element to the parent insert/update response type.
            return ((InsertUpdateResponseOfCustomModuleParent)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCustomModuleParentAsync(Credentials creds, CustomModuleParent customModuleParent) {
            // Forwards null as the user state.
            this.InsertUpdateCustomModuleParentAsync(creds, customModuleParent, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCustomModuleParentAsync(Credentials creds, CustomModuleParent customModuleParent, object userState) {
            // Lazily creates and caches the completion delegate for this operation.
            if ((this.InsertUpdateCustomModuleParentOperationCompleted == null)) {
                this.InsertUpdateCustomModuleParentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCustomModuleParentOperationCompleted);
            }
            // The entity and credentials are serialized in parameter order into the wrapped
            // request element.
            this.InvokeAsync("InsertUpdateCustomModuleParent", new object[] {
                        creds,
                        customModuleParent}, this.InsertUpdateCustomModuleParentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the parent insert/update call. It follows the same null check,
        /// cast and wrap steps as the other handlers.
        /// </summary>
        private void OnInsertUpdateCustomModuleParentOperationCompleted(object arg) {
            if ((this.InsertUpdateCustomModuleParentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion data in the operation-specific args type and raises the
                // event to its subscribers.
                this.InsertUpdateCustomModuleParentCompleted(this, new InsertUpdateCustomModuleParentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractCustomMapLayers", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractCustomMapLayer GetModifiedContractCustomMapLayers(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves contract custom map layers using the shared ModifiedParameters argument.
            // Most operations named GetModified here take that argument alongside the credentials.
            object[] results = this.Invoke("GetModifiedContractCustomMapLayers", new object[] {
                        creds,
                        modifiedParameters});
            // The returned object is the response type specific to contract custom map layers.
            return ((GetModifiedResponseOfContractCustomMapLayer)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractCustomMapLayersAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Delegates to the three-argument overload with no user state.
            this.GetModifiedContractCustomMapLayersAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractCustomMapLayersAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Caches the completion delegate after the first asynchronous call.
            if ((this.GetModifiedContractCustomMapLayersOperationCompleted == null)) {
                this.GetModifiedContractCustomMapLayersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractCustomMapLayersOperationCompleted);
            }
            // Uses the same method-name string as the blocking call, so both paths resolve the
            // same SOAP metadata.
            this.InvokeAsync("GetModifiedContractCustomMapLayers", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractCustomMapLayersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the map-layer retrieval started above.
        /// </summary>
        private void OnGetModifiedContractCustomMapLayersOperationCompleted(object arg) {
            if ((this.GetModifiedContractCustomMapLayersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands subscribers the result, error, cancel flag and user state together.
                this.GetModifiedContractCustomMapLayersCompleted(this, new GetModifiedContractCustomMapLayersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCustomMapLayerConditionalStylings", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCustomMapLayerConditionalStyling GetModifiedCustomMapLayerConditionalStylings(Credentials creds, ModifiedParameters modifiedParameters) {
            // Fetches conditional styling records for custom map layers. As with every blocking
            // call here, it holds the calling thread until the service replies or Invoke throws.
            object[] results = this.Invoke("GetModifiedCustomMapLayerConditionalStylings", new object[] {
                        creds,
                        modifiedParameters});
            // The cast target type pairs with this operation's SOAP response element.
            return ((GetModifiedResponseOfCustomMapLayerConditionalStyling)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCustomMapLayerConditionalStylingsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state, as in every two-argument Async overload.
            this.GetModifiedCustomMapLayerConditionalStylingsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCustomMapLayerConditionalStylingsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the cached completion delegate on the first asynchronous call only.
            if ((this.GetModifiedCustomMapLayerConditionalStylingsOperationCompleted == null)) {
                this.GetModifiedCustomMapLayerConditionalStylingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCustomMapLayerConditionalStylingsOperationCompleted);
            }
            // Starts the asynchronous request. Completion comes through the cached delegate to the
            // handler below.
            this.InvokeAsync("GetModifiedCustomMapLayerConditionalStylings", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCustomMapLayerConditionalStylingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the generic completion argument into the styling-specific event args.
        /// </summary>
        private void OnGetModifiedCustomMapLayerConditionalStylingsOperationCompleted(object arg) {
            if ((this.GetModifiedCustomMapLayerConditionalStylingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Nothing is raised if no handler is subscribed to this event.
                this.GetModifiedCustomMapLayerConditionalStylingsCompleted(this, new GetModifiedCustomMapLayerConditionalStylingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobTaskLogs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobTaskLog GetModifiedJobTaskLogs(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves job task log records, passing the credentials and modification parameters
            // as the two wrapped request children.
            object[] results = this.Invoke("GetModifiedJobTaskLogs", new object[] {
                        creds,
                        modifiedParameters});
            // Casts the first and only result to the job task log response type.
            return ((GetModifiedResponseOfJobTaskLog)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedJobTaskLogsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedJobTaskLogsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedJobTaskLogsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The per-operation delegate is created once and reused afterwards.
            if ((this.GetModifiedJobTaskLogsOperationCompleted == null)) {
                this.GetModifiedJobTaskLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobTaskLogsOperationCompleted);
            }
            // A failure here is reported through the completed event's Error, not as an exception
            // from this call.
            this.InvokeAsync("GetModifiedJobTaskLogs", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobTaskLogsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of the job task log request.
        /// </summary>
        private void OnGetModifiedJobTaskLogsOperationCompleted(object arg) {
            if ((this.GetModifiedJobTaskLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed completion event for job task logs.
                this.GetModifiedJobTaskLogsCompleted(this, new GetModifiedJobTaskLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobActions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobAction GetModifiedJobActions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves job action records. It uses the same request shape as the other
            // GetModified calls, differing only in method name, SOAPAction and response type.
            object[] results = this.Invoke("GetModifiedJobActions", new object[] {
                        creds,
                        modifiedParameters});
            // The result is the job-action-specific response object at index 0.
            return ((GetModifiedResponseOfJobAction)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedJobActionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedJobActionsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedJobActionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily initialises the completion delegate for job action retrieval.
            if ((this.GetModifiedJobActionsOperationCompleted == null)) {
                this.GetModifiedJobActionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobActionsOperationCompleted);
            }
            // Trace: GetModifiedJobActionsAsync(c, p) comes here with a null user state. On the
            // first call the delegate is created, and on later calls it is reused. The handler
            // below then raises GetModifiedJobActionsCompleted.
            this.InvokeAsync("GetModifiedJobActions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobActionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for job action retrieval.
        /// </summary>
        private void OnGetModifiedJobActionsOperationCompleted(object arg) {
            if ((this.GetModifiedJobActionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The wrapped args carry the user state back, so concurrent callers can match each
                // completion to its request.
                this.GetModifiedJobActionsCompleted(this, new GetModifiedJobActionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateJobAction", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfJobAction InsertUpdateJobAction(Credentials creds, JobAction jobAction) {
            // Sends a single JobAction entity for insertion or update along with the credentials.
            object[] results = this.Invoke("InsertUpdateJobAction", new object[] {
                        creds,
                        jobAction});
            // Casts the reply to the job action insert/update response.
            return ((InsertUpdateResponseOfJobAction)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateJobActionAsync(Credentials creds, JobAction jobAction) {
            // Forwards with a null user state.
            this.InsertUpdateJobActionAsync(creds, jobAction, null);
        }
        
        /// <remarks/>
        public void InsertUpdateJobActionAsync(Credentials creds, JobAction jobAction, object userState) {
            // Delegate caching, the same as for every other operation in this class.
            if ((this.InsertUpdateJobActionOperationCompleted == null)) {
                this.InsertUpdateJobActionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateJobActionOperationCompleted);
            }
            // Starts the asynchronous insert/update of the job action.
            this.InvokeAsync("InsertUpdateJobAction", new object[] {
                        creds,
                        jobAction}, this.InsertUpdateJobActionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the job action insert/update.
        /// </summary>
        private void OnInsertUpdateJobActionOperationCompleted(object arg) {
            if ((this.InsertUpdateJobActionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed event only if a handler is subscribed.
                this.InsertUpdateJobActionCompleted(this, new InsertUpdateJobActionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobActionReferenceItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobActionReferenceItem GetModifiedJobActionReferenceItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves job action reference items with the shared modification parameters.
            object[] results = this.Invoke("GetModifiedJobActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters});
            // The first result slot holds the reference item response.
            return ((GetModifiedResponseOfJobActionReferenceItem)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedJobActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedJobActionReferenceItemsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedJobActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the reference item completion delegate once.
            if ((this.GetModifiedJobActionReferenceItemsOperationCompleted == null)) {
                this.GetModifiedJobActionReferenceItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobActionReferenceItemsOperationCompleted);
            }
            // The method-name string here must equal the blocking method's name for the metadata
            // lookup to succeed.
            this.InvokeAsync("GetModifiedJobActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobActionReferenceItemsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for reference item retrieval.
        /// </summary>
        private void OnGetModifiedJobActionReferenceItemsOperationCompleted(object arg) {
            if ((this.GetModifiedJobActionReferenceItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds the reference-item event args from the generic completion data.
                this.GetModifiedJobActionReferenceItemsCompleted(this, new GetModifiedJobActionReferenceItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateJobActionReferenceItem", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfJobActionReferenceItem InsertUpdateJobActionReferenceItem(Credentials creds, JobActionReferenceItem jobActionReferenceItem) {
            // Sends one JobActionReferenceItem for insertion or update.
            object[] results = this.Invoke("InsertUpdateJobActionReferenceItem", new object[] {
                        creds,
                        jobActionReferenceItem});
            // Casts to the reference item insert/update response type.
            return ((InsertUpdateResponseOfJobActionReferenceItem)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateJobActionReferenceItemAsync(Credentials creds, JobActionReferenceItem jobActionReferenceItem) {
            // Forwards with a null user state.
            this.InsertUpdateJobActionReferenceItemAsync(creds, jobActionReferenceItem, null);
        }
        
        /// <remarks/>
        public void InsertUpdateJobActionReferenceItemAsync(Credentials creds, JobActionReferenceItem jobActionReferenceItem, object userState) {
            // Lazily creates the delegate for this insert/update operation.
            if ((this.InsertUpdateJobActionReferenceItemOperationCompleted == null)) {
                this.InsertUpdateJobActionReferenceItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateJobActionReferenceItemOperationCompleted);
            }
            // Asynchronous counterpart of the blocking insert/update above.
            this.InvokeAsync("InsertUpdateJobActionReferenceItem", new object[] {
                        creds,
                        jobActionReferenceItem}, this.InsertUpdateJobActionReferenceItemOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the reference item insert/update.
        /// </summary>
        private void OnInsertUpdateJobActionReferenceItemOperationCompleted(object arg) {
            if ((this.InsertUpdateJobActionReferenceItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Delivers the outcome to subscribers of the matching completed event.
                this.InsertUpdateJobActionReferenceItemCompleted(this, new InsertUpdateJobActionReferenceItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCustomJobFilters", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCustomJobFilter GetModifiedCustomJobFilters(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves custom job filter records.
            object[] results = this.Invoke("GetModifiedCustomJobFilters", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the custom job filter response taken from index 0.
            return ((GetModifiedResponseOfCustomJobFilter)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCustomJobFiltersAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedCustomJobFiltersAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCustomJobFiltersAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The delegate is cached after its first creation.
            if ((this.GetModifiedCustomJobFiltersOperationCompleted == null)) {
                this.GetModifiedCustomJobFiltersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCustomJobFiltersOperationCompleted);
            }
            // Starts the asynchronous custom job filter retrieval.
            this.InvokeAsync("GetModifiedCustomJobFilters", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCustomJobFiltersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for custom job filters.
        /// </summary>
        private void OnGetModifiedCustomJobFiltersOperationCompleted(object arg) {
            if ((this.GetModifiedCustomJobFiltersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed event with the result, error, cancel flag and user state.
                this.GetModifiedCustomJobFiltersCompleted(this, new GetModifiedCustomJobFiltersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractCustomJobFilters", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractCustomJobFilter GetModifiedContractCustomJobFilters(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves contract-level custom job filters. This is a separate service operation
            // from the one above, with its own response type.
            object[] results = this.Invoke("GetModifiedContractCustomJobFilters", new object[] {
                        creds,
                        modifiedParameters});
            // The cast must target the contract filter response type, not the plain custom job
            // filter response.
            return ((GetModifiedResponseOfContractCustomJobFilter)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractCustomJobFiltersAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedContractCustomJobFiltersAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractCustomJobFiltersAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // This operation has its own delegate, distinct from the one for plain custom job
            // filters.
            if ((this.GetModifiedContractCustomJobFiltersOperationCompleted == null)) {
                this.GetModifiedContractCustomJobFiltersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractCustomJobFiltersOperationCompleted);
            }
            // Starts the asynchronous retrieval of contract job filters.
            this.InvokeAsync("GetModifiedContractCustomJobFilters", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractCustomJobFiltersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for contract custom job filters.
        /// </summary>
        private void OnGetModifiedContractCustomJobFiltersOperationCompleted(object arg) {
            if ((this.GetModifiedContractCustomJobFiltersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the contract job filter completed event.
                this.GetModifiedContractCustomJobFiltersCompleted(this, new GetModifiedContractCustomJobFiltersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedWorkflows", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfWorkflow GetModifiedWorkflows(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves workflow records with the shared modification parameters.
            object[] results = this.Invoke("GetModifiedWorkflows", new object[] {
                        creds,
                        modifiedParameters});
            // Casts the single result to the workflow response type.
            return ((GetModifiedResponseOfWorkflow)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedWorkflowsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedWorkflowsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedWorkflowsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the workflow completion delegate on first use.
            if ((this.GetModifiedWorkflowsOperationCompleted == null)) {
                this.GetModifiedWorkflowsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedWorkflowsOperationCompleted);
            }
            // Starts the asynchronous workflow retrieval.
            this.InvokeAsync("GetModifiedWorkflows", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedWorkflowsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for workflow retrieval.
        /// </summary>
        private void OnGetModifiedWorkflowsOperationCompleted(object arg) {
            if ((this.GetModifiedWorkflowsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Delivers the workflow outcome to subscribers.
                this.GetModifiedWorkflowsCompleted(this, new GetModifiedWorkflowsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedWorkflowDefaults", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfWorkflowDefault GetModifiedWorkflowDefaults(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves workflow default records.
            object[] results = this.Invoke("GetModifiedWorkflowDefaults", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the workflow default response taken from index 0.
            return ((GetModifiedResponseOfWorkflowDefault)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedWorkflowDefaultsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedWorkflowDefaultsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedWorkflowDefaultsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Caches the delegate for workflow default completions.
            if ((this.GetModifiedWorkflowDefaultsOperationCompleted == null)) {
                this.GetModifiedWorkflowDefaultsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedWorkflowDefaultsOperationCompleted);
            }
            // Starts the asynchronous workflow default retrieval.
            this.InvokeAsync("GetModifiedWorkflowDefaults", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedWorkflowDefaultsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for workflow defaults.
        /// </summary>
        private void OnGetModifiedWorkflowDefaultsOperationCompleted(object arg) {
            if ((this.GetModifiedWorkflowDefaultsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the workflow defaults completed event with the wrapped data.
                this.GetModifiedWorkflowDefaultsCompleted(this, new GetModifiedWorkflowDefaultsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedWorkflowItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfWorkflowItem GetModifiedWorkflowItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Retrieves workflow item records using the same credential and parameter pair.
            object[] results = this.Invoke("GetModifiedWorkflowItems", new object[] {
                        creds,
                        modifiedParameters});
            // Casts the first result to the workflow item response type.
            return ((GetModifiedResponseOfWorkflowItem)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedWorkflowItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Passes a null user state on to the three-argument overload for this operation.
            this.GetModifiedWorkflowItemsAsync(creds, modifiedParameters, null);
        }
        
    }
}
