#pragma warning disable 1591

namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public void InsertUpdateCapitalWorkTaskAsync(Credentials creds, CapitalWorkTask capitalWorkTask, object userState) {
            // The callback delegate is built on the first asynchronous save and kept in the field,
            // so later calls reuse one instance; for example, two saves in a row create it once
            // and pass the same object both times.
            if ((this.InsertUpdateCapitalWorkTaskOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkTaskOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkTaskOperationCompleted);
            }
            // The array order must match the web method's parameters, credentials first and then
            // the task. InvokeAsync returns at once, and userState travels unchanged to the
            // completion event so callers can tell overlapping saves apart.
            this.InvokeAsync("InsertUpdateCapitalWorkTask", new object[] {
                        creds,
                        capitalWorkTask}, this.InsertUpdateCapitalWorkTaskOperationCompleted, userState);
        }
        
        private void OnInsertUpdateCapitalWorkTaskOperationCompleted(object arg) {
            // Runs when InvokeAsync finishes, posted through the synchronization context captured
            // when the call began. With no subscriber to the event, the outcome, including any
            // error, is dropped without notice.
            if ((this.InsertUpdateCapitalWorkTaskCompleted != null)) {
                // The framework passes the result as a plain object, so it is cast back to reach
                // Results, Error, Cancelled and UserState.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // All four values are forwarded into the typed event argument; a failed call
                // arrives here with Error set rather than throwing on the caller's thread.
                this.InsertUpdateCapitalWorkTaskCompleted(this, new InsertUpdateCapitalWorkTaskCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkFieldLogs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkFieldLog GetModifiedCapitalWorkFieldLogs(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks the calling thread until the server replies. Invoke finds this method by the
            // name string to read its SOAP attribute, then writes creds and modifiedParameters as
            // children of a wrapper element named after the method, as the document-literal
            // wrapped binding requires; a server fault or transport failure surfaces as an
            // exception from this call.
            object[] results = this.Invoke("GetModifiedCapitalWorkFieldLogs", new object[] {
                        creds,
                        modifiedParameters});
            // Invoke returns the decoded return and out values in order; with no out parameters,
            // element zero is the whole response wrapper.
            return ((GetModifiedResponseOfCapitalWorkFieldLog)(results[0]));
        }
        

        /// <remarks/>
        public void GetModifiedCapitalWorkFieldLogsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Passing null as userState means the completion event cannot be matched to a
            // particular call, so use the three-argument overload when several fetches may be
            // pending at once.
            this.GetModifiedCapitalWorkFieldLogsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkFieldLogsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily creates the completion delegate once per proxy instance; it points at the
            // private handler below, which is the only link between InvokeAsync and the public
            // Completed event.
            if ((this.GetModifiedCapitalWorkFieldLogsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkFieldLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkFieldLogsOperationCompleted);
            }
            // Starts the request without waiting; the reply reaches callers only through
            // GetModifiedCapitalWorkFieldLogsCompleted, so subscribe before calling or a reply
            // that completes first is lost.
            this.InvokeAsync("GetModifiedCapitalWorkFieldLogs", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkFieldLogsOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkFieldLogsOperationCompleted(object arg) {
            // Raises the event only when someone is listening; otherwise the reply is discarded.
            if ((this.GetModifiedCapitalWorkFieldLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results holds the same array the blocking call would get, and the typed argument
                // receives it whole along with the error, cancellation flag and caller's
                // userState.
                this.GetModifiedCapitalWorkFieldLogsCompleted(this, new GetModifiedCapitalWorkFieldLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkTaskFieldLogs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkTaskFieldLog GetModifiedCapitalWorkTaskFieldLogs(Credentials creds, ModifiedParameters modifiedParameters) {
            // Same blocking path as the field-log fetch; the string must stay identical to this
            // method's name, because Invoke uses it to look up the SOAP metadata in the attribute
            // above.
            object[] results = this.Invoke("GetModifiedCapitalWorkTaskFieldLogs", new object[] {
                        creds,
                        modifiedParameters});
            // The cast fails with an exception if the serializer produced a different type for
            // element zero, so the return type must match the response element declared for this
            // operation.
            return ((GetModifiedResponseOfCapitalWorkTaskFieldLog)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTaskFieldLogsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Convenience overload that forwards with a null userState.
            this.GetModifiedCapitalWorkTaskFieldLogsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTaskFieldLogsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The field stays null until the first asynchronous call and is then reused for every
            // later call on this proxy.
            if ((this.GetModifiedCapitalWorkTaskFieldLogsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkTaskFieldLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkTaskFieldLogsOperationCompleted);
            }
            // InvokeAsync also resolves its SOAP metadata from the blocking method of the same
            // name, so renaming GetModifiedCapitalWorkTaskFieldLogs without updating this string
            // breaks both shapes of the call.
            this.InvokeAsync("GetModifiedCapitalWorkTaskFieldLogs", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkTaskFieldLogsOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkTaskFieldLogsOperationCompleted(object arg) {
            // Without a subscriber, both results and errors of the task field-log fetch are
            // dropped.
            if ((this.GetModifiedCapitalWorkTaskFieldLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the raw completion data in the operation's own event-argument type so
                // subscribers get a response already typed for task field logs.
                this.GetModifiedCapitalWorkTaskFieldLogsCompleted(this, new GetModifiedCapitalWorkTaskFieldLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkActions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkAction GetModifiedCapitalWorkActions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous fetch of capital-work actions changed according to modifiedParameters;
            // the thread waits for the full round trip.
            object[] results = this.Invoke("GetModifiedCapitalWorkActions", new object[] {
                        creds,
                        modifiedParameters});
            // Element zero carries the deserialized response wrapper for actions.
            return ((GetModifiedResponseOfCapitalWorkAction)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkActionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Delegates to the three-argument form with null state.
            this.GetModifiedCapitalWorkActionsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkActionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The same cached delegate serves every concurrent fetch on this instance; calls are
            // told apart only by the userState each one carries.
            if ((this.GetModifiedCapitalWorkActionsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkActionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkActionsOperationCompleted);
            }
            // The request is queued and this method returns immediately; completion is reported
            // through OnGetModifiedCapitalWorkActionsOperationCompleted.
            this.InvokeAsync("GetModifiedCapitalWorkActions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkActionsOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkActionsOperationCompleted(object arg) {
            // The null check prevents a null-reference failure when the completed fetch has no
            // listeners.
            if ((this.GetModifiedCapitalWorkActionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, Cancelled and UserState are copied verbatim, so a subscriber must check
                // Error and Cancelled before using the result.
                this.GetModifiedCapitalWorkActionsCompleted(this, new GetModifiedCapitalWorkActionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkAction", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkAction InsertUpdateCapitalWorkAction(Credentials creds, CapitalWorkAction capitalWorkAction) {
            // Sends one action to the server for insertion or update under the given credentials
            // and waits for the answer.
            object[] results = this.Invoke("InsertUpdateCapitalWorkAction", new object[] {
                        creds,
                        capitalWorkAction});
            // The reply is an InsertUpdateResponseOf wrapper rather than the action itself, so
            // callers read the server's outcome from that wrapper.
            return ((InsertUpdateResponseOfCapitalWorkAction)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkActionAsync(Credentials creds, CapitalWorkAction capitalWorkAction) {
            // Starts the save with no caller state attached.
            this.InsertUpdateCapitalWorkActionAsync(creds, capitalWorkAction, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkActionAsync(Credentials creds, CapitalWorkAction capitalWorkAction, object userState) {
            // Builds the save's completion delegate on first use only.
            if ((this.InsertUpdateCapitalWorkActionOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkActionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkActionOperationCompleted);
            }
            // Arguments go in the same order as the blocking form: credentials, then the action
            // record.
            this.InvokeAsync("InsertUpdateCapitalWorkAction", new object[] {
                        creds,
                        capitalWorkAction}, this.InsertUpdateCapitalWorkActionOperationCompleted, userState);
        }
        
        private void OnInsertUpdateCapitalWorkActionOperationCompleted(object arg) {
            // Any exception from the save is delivered only through the event's Error, so an
            // unsubscribed save fails silently.
            if ((this.InsertUpdateCapitalWorkActionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Converts the generic completion data into the action-specific event argument
                // before raising the event.
                this.InsertUpdateCapitalWorkActionCompleted(this, new InsertUpdateCapitalWorkActionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkTaskActions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkTaskAction GetModifiedCapitalWorkTaskActions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of task actions; parameters are serialized in array order,
            // credentials first.
            object[] results = this.Invoke("GetModifiedCapitalWorkTaskActions", new object[] {
                        creds,
                        modifiedParameters});
            // Casting element zero yields the task-action response wrapper.
            return ((GetModifiedResponseOfCapitalWorkTaskAction)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTaskActionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null userState, leaving the event unable to identify which call
            // finished.
            this.GetModifiedCapitalWorkTaskActionsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTaskActionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Caches the delegate so that repeated fetches of task actions do not allocate a new
            // callback each time.
            if ((this.GetModifiedCapitalWorkTaskActionsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkTaskActionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkTaskActionsOperationCompleted);
            }
            // Hands the argument array and cached callback to InvokeAsync; the userState given
            // here is returned in the event argument.
            this.InvokeAsync("GetModifiedCapitalWorkTaskActions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkTaskActionsOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkTaskActionsOperationCompleted(object arg) {
            // Listeners are optional; the check stops a reply from raising an event with no
            // handlers.
            if ((this.GetModifiedCapitalWorkTaskActionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the raw results array into the typed event argument for task actions.
                this.GetModifiedCapitalWorkTaskActionsCompleted(this, new GetModifiedCapitalWorkTaskActionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkTaskAction", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkTaskAction InsertUpdateCapitalWorkTaskAction(Credentials creds, CapitalWorkTaskAction capitalWorkTaskAction) {
            // Saves one task action synchronously and returns the server's insert-or-update
            // response.
            object[] results = this.Invoke("InsertUpdateCapitalWorkTaskAction", new object[] {
                        creds,
                        capitalWorkTaskAction});
            // Element zero is the response wrapper returned for task-action saves.
            return ((InsertUpdateResponseOfCapitalWorkTaskAction)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkTaskActionAsync(Credentials creds, CapitalWorkTaskAction capitalWorkTaskAction) {
            // Starts the save without caller state.
            this.InsertUpdateCapitalWorkTaskActionAsync(creds, capitalWorkTaskAction, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkTaskActionAsync(Credentials creds, CapitalWorkTaskAction capitalWorkTaskAction, object userState) {
            // First asynchronous save of a task action creates the callback; later saves reuse it.
            if ((this.InsertUpdateCapitalWorkTaskActionOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkTaskActionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkTaskActionOperationCompleted);
            }
            // Returns immediately; the outcome is delivered through
            // InsertUpdateCapitalWorkTaskActionCompleted.
            this.InvokeAsync("InsertUpdateCapitalWorkTaskAction", new object[] {
                        creds,
                        capitalWorkTaskAction}, this.InsertUpdateCapitalWorkTaskActionOperationCompleted, userState);
        }
        
        private void OnInsertUpdateCapitalWorkTaskActionOperationCompleted(object arg) {
            // Without a subscriber, the save's result and any error are lost.
            if ((this.InsertUpdateCapitalWorkTaskActionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies results, error, cancellation and userState into the task-action event
                // argument.
                this.InsertUpdateCapitalWorkTaskActionCompleted(this, new InsertUpdateCapitalWorkTaskActionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkActionReferenceItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkActionReferenceItem GetModifiedCapitalWorkActionReferenceItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of action reference items changed according to modifiedParameters.
            object[] results = this.Invoke("GetModifiedCapitalWorkActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters});
            // Element zero holds the reference-item response wrapper.
            return ((GetModifiedResponseOfCapitalWorkActionReferenceItem)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null state overload for a single outstanding fetch.
            this.GetModifiedCapitalWorkActionReferenceItemsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the completion callback only once per proxy instance.
            if ((this.GetModifiedCapitalWorkActionReferenceItemsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkActionReferenceItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkActionReferenceItemsOperationCompleted);
            }
            // The request starts in the background and reports back through the handler below.
            this.InvokeAsync("GetModifiedCapitalWorkActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkActionReferenceItemsOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkActionReferenceItemsOperationCompleted(object arg) {
            // Raises the event only when a handler is attached.
            if ((this.GetModifiedCapitalWorkActionReferenceItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Unpacks the completion data into the action reference-item event argument.
                this.GetModifiedCapitalWorkActionReferenceItemsCompleted(this, new GetModifiedCapitalWorkActionReferenceItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkActionReferenceItem", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkActionReferenceItem InsertUpdateCapitalWorkActionReferenceItem(Credentials creds, CapitalWorkActionReferenceItem capitalWorkActionReferenceItem) {
            // Sends one action reference item for insertion or update and waits for the reply.
            object[] results = this.Invoke("InsertUpdateCapitalWorkActionReferenceItem", new object[] {
                        creds,
                        capitalWorkActionReferenceItem});
            // The cast assumes the server's reply matches the declared response type for this
            // operation.
            return ((InsertUpdateResponseOfCapitalWorkActionReferenceItem)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkActionReferenceItemAsync(Credentials creds, CapitalWorkActionReferenceItem capitalWorkActionReferenceItem) {
            // Starts the save with null state.
            this.InsertUpdateCapitalWorkActionReferenceItemAsync(creds, capitalWorkActionReferenceItem, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkActionReferenceItemAsync(Credentials creds, CapitalWorkActionReferenceItem capitalWorkActionReferenceItem, object userState) {
            // Caches the callback on the first call.
            if ((this.InsertUpdateCapitalWorkActionReferenceItemOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkActionReferenceItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkActionReferenceItemOperationCompleted);
            }
            // Credentials come first, then the reference item, matching the blocking form's order.
            this.InvokeAsync("InsertUpdateCapitalWorkActionReferenceItem", new object[] {
                        creds,
                        capitalWorkActionReferenceItem}, this.InsertUpdateCapitalWorkActionReferenceItemOperationCompleted, userState);
        }
        
        private void OnInsertUpdateCapitalWorkActionReferenceItemOperationCompleted(object arg) {
            // A save whose completion has no listener leaves no trace of its result.
            if ((this.InsertUpdateCapitalWorkActionReferenceItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands all four completion values to the reference-item event argument.
                this.InsertUpdateCapitalWorkActionReferenceItemCompleted(this, new InsertUpdateCapitalWorkActionReferenceItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkTaskActionReferenceItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkTaskActionReferenceItem GetModifiedCapitalWorkTaskActionReferenceItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of task action reference items; the name string must match this
            // method's name for Invoke's lookup.
            object[] results = this.Invoke("GetModifiedCapitalWorkTaskActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters});
            // Element zero is the task reference-item response wrapper.
            return ((GetModifiedResponseOfCapitalWorkTaskActionReferenceItem)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTaskActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null userState.
            this.GetModifiedCapitalWorkTaskActionReferenceItemsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTaskActionReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the callback once and reuses it for later calls.
            if ((this.GetModifiedCapitalWorkTaskActionReferenceItemsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkTaskActionReferenceItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkTaskActionReferenceItemsOperationCompleted);
            }
            // Begins the fetch asynchronously; the result arrives only through
            // GetModifiedCapitalWorkTaskActionReferenceItemsCompleted.
            this.InvokeAsync("GetModifiedCapitalWorkTaskActionReferenceItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkTaskActionReferenceItemsOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkTaskActionReferenceItemsOperationCompleted(object arg) {
            // Skips raising the event when nothing is subscribed.
            if ((this.GetModifiedCapitalWorkTaskActionReferenceItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion data in the task reference-item event argument.
                this.GetModifiedCapitalWorkTaskActionReferenceItemsCompleted(this, new GetModifiedCapitalWorkTaskActionReferenceItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkTaskActionReferenceItem", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkTaskActionReferenceItem InsertUpdateCapitalWorkTaskActionReferenceItem(Credentials creds, CapitalWorkTaskActionReferenceItem capitalWorkTaskActionReferenceItem) {
            // Saves one task action reference item synchronously and returns the server's
            // response.
            object[] results = this.Invoke("InsertUpdateCapitalWorkTaskActionReferenceItem", new object[] {
                        creds,
                        capitalWorkTaskActionReferenceItem});
            // Element zero holds the insert-or-update response for this record type.
            return ((InsertUpdateResponseOfCapitalWorkTaskActionReferenceItem)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkTaskActionReferenceItemAsync(Credentials creds, CapitalWorkTaskActionReferenceItem capitalWorkTaskActionReferenceItem) {
            // Starts the save without caller state.
            this.InsertUpdateCapitalWorkTaskActionReferenceItemAsync(creds, capitalWorkTaskActionReferenceItem, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkTaskActionReferenceItemAsync(Credentials creds, CapitalWorkTaskActionReferenceItem capitalWorkTaskActionReferenceItem, object userState) {
            // The callback is built on first use and kept for every later save.
            if ((this.InsertUpdateCapitalWorkTaskActionReferenceItemOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkTaskActionReferenceItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkTaskActionReferenceItemOperationCompleted);
            }
            // Returns at once; the outcome is delivered through the Completed event.
            this.InvokeAsync("InsertUpdateCapitalWorkTaskActionReferenceItem", new object[] {
                        creds,
                        capitalWorkTaskActionReferenceItem}, this.InsertUpdateCapitalWorkTaskActionReferenceItemOperationCompleted, userState);
        }
        
        private void OnInsertUpdateCapitalWorkTaskActionReferenceItemOperationCompleted(object arg) {
            // Errors from this save surface only to subscribers of the event.
            if ((this.InsertUpdateCapitalWorkTaskActionReferenceItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards results, error, cancellation and userState to the typed event argument.
                this.InsertUpdateCapitalWorkTaskActionReferenceItemCompleted(this, new InsertUpdateCapitalWorkTaskActionReferenceItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkType GetModifiedCapitalWorkTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of capital-work types changed according to modifiedParameters.
            object[] results = this.Invoke("GetModifiedCapitalWorkTypes", new object[] {
                        creds,
                        modifiedParameters});
            // Element zero is the capital-work type response wrapper.
            return ((GetModifiedResponseOfCapitalWorkType)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null state overload.
            this.GetModifiedCapitalWorkTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCapitalWorkTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Caches the callback once per proxy instance.
            if ((this.GetModifiedCapitalWorkTypesOperationCompleted == null)) {
                this.GetModifiedCapitalWorkTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkTypesOperationCompleted);
            }
            // Starts the fetch in the background; the reply comes through the handler below.
            this.InvokeAsync("GetModifiedCapitalWorkTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkTypesOperationCompleted, userState);
        }
        
        private void OnGetModifiedCapitalWorkTypesOperationCompleted(object arg) {
            // Raises the event only when a listener is attached.
            if ((this.GetModifiedCapitalWorkTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Converts the completion data into the capital-work type event argument.
                this.GetModifiedCapitalWorkTypesCompleted(this, new GetModifiedCapitalWorkTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkType", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkType InsertUpdateCapitalWorkType(Credentials creds, CapitalWorkType capitalWorkType) {
            // Saves one capital-work type synchronously; a fault surfaces as an exception here.
            object[] results = this.Invoke("InsertUpdateCapitalWorkType", new object[] {
                        creds,
                        capitalWorkType});
            // Element zero holds the insert-or-update response for the type.
            return ((InsertUpdateResponseOfCapitalWorkType)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkTypeAsync(Credentials creds, CapitalWorkType capitalWorkType) {
            // Starts the save with null caller state.
            this.InsertUpdateCapitalWorkTypeAsync(creds, capitalWorkType, null);
        }
        
        /// <remarks/>
        public void InsertUpdateCapitalWorkTypeAsync(Credentials creds, CapitalWorkType capitalWorkType, object userState) {
            // Creates the completion callback on the first asynchronous save.
            if ((this.InsertUpdateCapitalWorkTypeOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkTypeOperationCompleted);
            }
            // Arguments are credentials then the type record, in the order the web method declares
            // them.
            this.InvokeAsync("InsertUpdateCapitalWorkType", new object[] {
                        creds,
                        capitalWorkType}, this.InsertUpdateCapitalWorkTypeOperationCompleted, userState);
        }
        
        private void OnInsertUpdateCapitalWorkTypeOperationCompleted(object arg) {
            // Without subscribers, the save's result and error are discarded.
            if ((this.InsertUpdateCapitalWorkTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the four completion values into the type-specific event argument.
                this.InsertUpdateCapitalWorkTypeCompleted(this, new InsertUpdateCapitalWorkTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedClients", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfClient GetModifiedClients(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of clients changed according to modifiedParameters, sent under the
            // same credentials as the capital-work calls.
            object[] results = this.Invoke("GetModifiedClients", new object[] {
                        creds,
                        modifiedParameters});
            // Element zero is the client response wrapper.
            return ((GetModifiedResponseOfClient)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedClientsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null userState, so only one call at a time can be identified in the
            // event.
            this.GetModifiedClientsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedClientsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Builds the callback once; for example, three fetches in a row create it on the first
            // and reuse it for the other two.
            if ((this.GetModifiedClientsOperationCompleted == null)) {
                this.GetModifiedClientsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedClientsOperationCompleted);
            }
            // Starts the client fetch asynchronously; the cached callback is invoked when the
            // reply, error or cancellation arrives.
            this.InvokeAsync("GetModifiedClients", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedClientsOperationCompleted, userState);
        }
    }
}

#pragma warning restore 1591
