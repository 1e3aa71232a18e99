/*
 * Calls the operations of a SOAP synchronisation service through a SoapHttpClientProtocol client.
 * The operations cover authentication with the server time, sync instructions, device actions and
 * cloud messages, plus reading modified markers, criticalities, stylings, jobs, flags and job
 * comments and writing inspection documents, jobs, flags and comments. Most operations come as a
 * set: a synchronous method tagged with a document/literal, wrapped SOAP attribute, which packs
 * its arguments into an object array for Invoke and casts element 0 of the reply; and a pair of
 * Async methods that queue the same call through InvokeAsync. On the async path each operation
 * builds one SendOrPostCallback on first use. That callback passes the completion to a private
 * handler, which repackages the InvokeCompletedEventArgs and raises the operation's Completed
 * event when it has a subscriber. Credentials are the first argument of every call.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Queues the request and returns without waiting for the reply. The string given to
        /// InvokeAsync must match the name of a method on this class that carries the SOAP
        /// attribute, because the protocol finds the operation's action and message shape by that
        /// name.
        /// </summary>
        public void InsertUpdateInspectionDocumentAsync(Credentials creds, InspectionDocument inspectionDocument, object userState) {
            // Builds the callback delegate on the first async call and keeps it in the field, so
            // later calls of this operation reuse the same delegate instead of allocating a new
            // one each time.
            if ((this.InsertUpdateInspectionDocumentOperationCompleted == null)) {
                this.InsertUpdateInspectionDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionDocumentOperationCompleted);
            }
            // Arguments are serialized by position, so the array must follow the parameter order
            // of the SOAP method: credentials first, then the inspection document. userState is
            // handed back unchanged in the completed event, so callers can match a reply to its
            // request.
            this.InvokeAsync("InsertUpdateInspectionDocument", new object[] {
                        creds,
                        inspectionDocument}, this.InsertUpdateInspectionDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once the queued call ends, whether it succeeded, failed or was cancelled; arg is
        /// the InvokeCompletedEventArgs that the protocol passes to the callback.
        /// </summary>
        private void OnInsertUpdateInspectionDocumentOperationCompleted(object arg) {
            // When nothing has subscribed, the handler does nothing, and no caller sees the
            // outcome or any error it carries.
            if ((this.InsertUpdateInspectionDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies Results, Error, Cancelled and UserState into the operation's own event
                // args, which then reach every subscriber with this client as the sender.
                this.InsertUpdateInspectionDocumentCompleted(this, new InsertUpdateInspectionDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Document/literal with wrapped parameters: creds and modifiedParameters become child
        /// elements of one request element named after the operation in the given namespace. The
        /// first string is sent as the SOAPAction.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedMarkers", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfMarker GetModifiedMarkers(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks until the HTTP response is read and deserialized. A SOAP fault returned by
            // the server comes out of Invoke as an exception, not as a result.
            object[] results = this.Invoke("GetModifiedMarkers", new object[] {
                        creds,
                        modifiedParameters});
            // Element 0 of the returned array holds the operation's return value; the cast assumes
            // the reply was deserialized into this response type.
            return ((GetModifiedResponseOfMarker)(results[0]));
        }
        
        /// <summary>
        /// Overload that passes null as userState; the result arrives only through
        /// GetModifiedMarkersCompleted, never as a return value.
        /// </summary>
        public void GetModifiedMarkersAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedMarkersAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedMarkersAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is shared by every async call of this operation, so concurrent requests
            // all come back through the same handler and can be told apart only by UserState.
            if ((this.GetModifiedMarkersOperationCompleted == null)) {
                this.GetModifiedMarkersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedMarkersOperationCompleted);
            }
            // Sends the same two-element array as the synchronous GetModifiedMarkers, but
            // completion is posted through the callback rather than returned.
            this.InvokeAsync("GetModifiedMarkers", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedMarkersOperationCompleted, userState);
        }
        
        private void OnGetModifiedMarkersOperationCompleted(object arg) {
            // Without a subscriber to GetModifiedMarkersCompleted the marker response is
            // discarded.
            if ((this.GetModifiedMarkersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the raw results array on to GetModifiedMarkersCompletedEventArgs,
                // together with the error, cancelled flag and caller state.
                this.GetModifiedMarkersCompleted(this, new GetModifiedMarkersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The request has the same shape as GetModifiedMarkers, credentials plus
        /// ModifiedParameters; only the operation name, the SOAPAction and the response type
        /// differ.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetCriticalities", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetCriticality GetModifiedAssetCriticalities(Credentials creds, ModifiedParameters modifiedParameters) {
            // Worked trace: a call with creds and a ModifiedParameters instance builds an array of
            // two elements in that order, and the reply array carries the response object at index
            // 0.
            object[] results = this.Invoke("GetModifiedAssetCriticalities", new object[] {
                        creds,
                        modifiedParameters});
            // The cast to GetModifiedResponseOfAssetCriticality matches the declared return type;
            // a reply of another shape would fail here with an invalid cast.
            return ((GetModifiedResponseOfAssetCriticality)(results[0]));
        }
        
        public void GetModifiedAssetCriticalitiesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Passes null as userState, so every reply of this overload shows a null UserState in
            // the completed args.
            this.GetModifiedAssetCriticalitiesAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedAssetCriticalitiesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the callback the first time an async asset-criticality request is made;
            // later requests skip this branch.
            if ((this.GetModifiedAssetCriticalitiesOperationCompleted == null)) {
                this.GetModifiedAssetCriticalitiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetCriticalitiesOperationCompleted);
            }
            // The operation name string matches the synchronous method's name, which the protocol
            // uses to find the SOAP metadata for the request.
            this.InvokeAsync("GetModifiedAssetCriticalities", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetCriticalitiesOperationCompleted, userState);
        }
        
        private void OnGetModifiedAssetCriticalitiesOperationCompleted(object arg) {
            // When nothing is subscribed to GetModifiedAssetCriticalitiesCompleted, the finished
            // call has no effect.
            if ((this.GetModifiedAssetCriticalitiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Moves the results array and status fields into
                // GetModifiedAssetCriticalitiesCompletedEventArgs for subscribers.
                this.GetModifiedAssetCriticalitiesCompleted(this, new GetModifiedAssetCriticalitiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Another operation of the GetModified kind: the same credentials and ModifiedParameters
        /// go in, and a GetModifiedResponseOfAssetConditionalStyling comes back.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetConditionalStylings", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetConditionalStyling GetModifiedAssetConditionalStylings(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke serializes the two arguments into the wrapped request element and waits for
            // the reply.
            object[] results = this.Invoke("GetModifiedAssetConditionalStylings", new object[] {
                        creds,
                        modifiedParameters});
            // Index 0 is the return value; a wrapped operation with no out parameters returns it
            // as the only element.
            return ((GetModifiedResponseOfAssetConditionalStyling)(results[0]));
        }
        
        public void GetModifiedAssetConditionalStylingsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Overload without caller state that delegates to the three-argument form.
            this.GetModifiedAssetConditionalStylingsAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedAssetConditionalStylingsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the callback once, as for the other operations.
            if ((this.GetModifiedAssetConditionalStylingsOperationCompleted == null)) {
                this.GetModifiedAssetConditionalStylingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetConditionalStylingsOperationCompleted);
            }
            // Returns at once; the styling response comes back through
            // GetModifiedAssetConditionalStylingsCompleted.
            this.InvokeAsync("GetModifiedAssetConditionalStylings", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetConditionalStylingsOperationCompleted, userState);
        }
        
        private void OnGetModifiedAssetConditionalStylingsOperationCompleted(object arg) {
            // The event is checked for null before the cast, so the args are unwrapped only when
            // someone will receive them.
            if ((this.GetModifiedAssetConditionalStylingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the reply into GetModifiedAssetConditionalStylingsCompletedEventArgs, with
                // this client as the sender.
                this.GetModifiedAssetConditionalStylingsCompleted(this, new GetModifiedAssetConditionalStylingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends the credentials with two user IDs and returns the server's boolean answer. Under
        /// the wrapped style the ints become elements named after the parameters, so renaming a
        /// parameter changes the XML that is sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/CanSwitchUsers", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CanSwitchUsers(Credentials creds, int currentUserID, int newUserID) {
            // The order creds, currentUserID, newUserID must match the parameter list, because the
            // serializer maps array slots to parameters by position.
            object[] results = this.Invoke("CanSwitchUsers", new object[] {
                        creds,
                        currentUserID,
                        newUserID});
            // Example: CanSwitchUsers(creds, 5, 9) sends {creds, 5, 9}, and a reply element
            // holding true comes back as results[0] and unboxes to true.
            return ((bool)(results[0]));
        }
        
        public void CanSwitchUsersAsync(Credentials creds, int currentUserID, int newUserID) {
            // Forwards with a null userState; the boolean answer is read from
            // CanSwitchUsersCompleted.
            this.CanSwitchUsersAsync(creds, currentUserID, newUserID, null);
        }
        
        public void CanSwitchUsersAsync(Credentials creds, int currentUserID, int newUserID, object userState) {
            // The delegate is created on first use and kept for later CanSwitchUsers requests.
            if ((this.CanSwitchUsersOperationCompleted == null)) {
                this.CanSwitchUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCanSwitchUsersOperationCompleted);
            }
            // Carries the same three values as the synchronous call, plus the callback and caller
            // state, which InvokeAsync keeps for the completion.
            this.InvokeAsync("CanSwitchUsers", new object[] {
                        creds,
                        currentUserID,
                        newUserID}, this.CanSwitchUsersOperationCompleted, userState);
        }
        
        private void OnCanSwitchUsersOperationCompleted(object arg) {
            // When nothing is subscribed, the answer is never seen by the caller.
            if ((this.CanSwitchUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the boxed boolean in Results to CanSwitchUsersCompletedEventArgs together
                // with the status fields.
                this.CanSwitchUsersCompleted(this, new CanSwitchUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The only operation here whose single argument is the credentials object; its parameter
        /// is named credentials rather than creds, and that name becomes the element name in the
        /// wrapped request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/AuthenticateAndGetTime", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AuthenticateAndGetTimeResponse AuthenticateAndGetTime(Credentials credentials) {
            // A one-element array, since the operation takes only the credentials.
            object[] results = this.Invoke("AuthenticateAndGetTime", new object[] {
                        credentials});
            // Returns the deserialized AuthenticateAndGetTimeResponse from index 0 of the reply.
            return ((AuthenticateAndGetTimeResponse)(results[0]));
        }
        
        public void AuthenticateAndGetTimeAsync(Credentials credentials) {
            // Null userState overload; the response is delivered through
            // AuthenticateAndGetTimeCompleted.
            this.AuthenticateAndGetTimeAsync(credentials, null);
        }
        
        public void AuthenticateAndGetTimeAsync(Credentials credentials, object userState) {
            // Creates this operation's callback the first time it is needed.
            if ((this.AuthenticateAndGetTimeOperationCompleted == null)) {
                this.AuthenticateAndGetTimeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateAndGetTimeOperationCompleted);
            }
            // Queues the authentication request; the calling thread is not blocked while it waits
            // for the reply.
            this.InvokeAsync("AuthenticateAndGetTime", new object[] {
                        credentials}, this.AuthenticateAndGetTimeOperationCompleted, userState);
        }
        
        private void OnAuthenticateAndGetTimeOperationCompleted(object arg) {
            // With no subscriber, the response and any error are not passed on.
            if ((this.AuthenticateAndGetTimeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Repackages the reply as AuthenticateAndGetTimeCompletedEventArgs for
                // subscribers.
                this.AuthenticateAndGetTimeCompleted(this, new AuthenticateAndGetTimeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends six values in order: credentials, modifiedSince, the two TableSync arrays and the
        /// two string values. Each array is written as a wrapper element holding one child element
        /// per TableSync item.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetSyncInstructions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SyncInstructions GetSyncInstructions(Credentials creds, System.DateTime modifiedSince, TableSync[] criticalTables, TableSync[] tablesToCheck, string contractIds, string councilIds) {
            // modifiedSince is written as an xsd:dateTime, so the DateTime's Kind decides whether
            // a UTC marker or a local offset appears in the request.
            object[] results = this.Invoke("GetSyncInstructions", new object[] {
                        creds,
                        modifiedSince,
                        criticalTables,
                        tablesToCheck,
                        contractIds,
                        councilIds});
            // The SyncInstructions object at index 0 is the whole result; the two table arrays are
            // sent but not returned.
            return ((SyncInstructions)(results[0]));
        }
        
        public void GetSyncInstructionsAsync(Credentials creds, System.DateTime modifiedSince, TableSync[] criticalTables, TableSync[] tablesToCheck, string contractIds, string councilIds) {
            // Delegates with null caller state, keeping the argument order unchanged.
            this.GetSyncInstructionsAsync(creds, modifiedSince, criticalTables, tablesToCheck, contractIds, councilIds, null);
        }
        
        public void GetSyncInstructionsAsync(Credentials creds, System.DateTime modifiedSince, TableSync[] criticalTables, TableSync[] tablesToCheck, string contractIds, string councilIds, object userState) {
            // The callback is built once and reused for later sync-instruction requests.
            if ((this.GetSyncInstructionsOperationCompleted == null)) {
                this.GetSyncInstructionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSyncInstructionsOperationCompleted);
            }
            // The array must keep the same six-slot order as the synchronous call, or the values
            // would be serialized under the wrong parameter names.
            this.InvokeAsync("GetSyncInstructions", new object[] {
                        creds,
                        modifiedSince,
                        criticalTables,
                        tablesToCheck,
                        contractIds,
                        councilIds}, this.GetSyncInstructionsOperationCompleted, userState);
        }
        
        private void OnGetSyncInstructionsOperationCompleted(object arg) {
            // When nothing listens on GetSyncInstructionsCompleted, the instructions are
            // discarded.
            if ((this.GetSyncInstructionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the results array into GetSyncInstructionsCompletedEventArgs.
                this.GetSyncInstructionsCompleted(this, new GetSyncInstructionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Reports a device action ID with a timestamp and has no return value; the executed
        /// DateTime follows the same Kind-dependent serialization as the other DateTime arguments.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/SetDeviceActionExecuted", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetDeviceActionExecuted(Credentials creds, int deviceActionId, System.DateTime executed) {
            // The array returned by Invoke is ignored because the operation declares no result,
            // but a SOAP fault is still thrown to the caller.
            this.Invoke("SetDeviceActionExecuted", new object[] {
                        creds,
                        deviceActionId,
                        executed});
        }
        
        public void SetDeviceActionExecutedAsync(Credentials creds, int deviceActionId, System.DateTime executed) {
            // Forwards with null userState.
            this.SetDeviceActionExecutedAsync(creds, deviceActionId, executed, null);
        }
        
        public void SetDeviceActionExecutedAsync(Credentials creds, int deviceActionId, System.DateTime executed, object userState) {
            // Creates the callback on the first async call of this operation.
            if ((this.SetDeviceActionExecutedOperationCompleted == null)) {
                this.SetDeviceActionExecutedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetDeviceActionExecutedOperationCompleted);
            }
            // Queues the report; whether it succeeded is known only from the Error field of the
            // completed event.
            this.InvokeAsync("SetDeviceActionExecuted", new object[] {
                        creds,
                        deviceActionId,
                        executed}, this.SetDeviceActionExecutedOperationCompleted, userState);
        }
        
        private void OnSetDeviceActionExecutedOperationCompleted(object arg) {
            // When nothing is subscribed, a failed report is not seen by the caller.
            if ((this.SetDeviceActionExecutedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A void operation, so plain AsyncCompletedEventArgs without Results is raised;
                // subscribers can check only Error, Cancelled and UserState.
                this.SetDeviceActionExecutedCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends credentials and an AddCloudMessagesParameters object and returns nothing.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/AddCloudMessages", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AddCloudMessages(Credentials creds, AddCloudMessagesParameters parameters) {
            // The reply array is not read, since there is no return value.
            this.Invoke("AddCloudMessages", new object[] {
                        creds,
                        parameters});
        }
        
        public void AddCloudMessagesAsync(Credentials creds, AddCloudMessagesParameters parameters) {
            // Null userState overload for the fire-and-notify form.
            this.AddCloudMessagesAsync(creds, parameters, null);
        }
        
        public void AddCloudMessagesAsync(Credentials creds, AddCloudMessagesParameters parameters, object userState) {
            // Builds the delegate once for all async AddCloudMessages calls.
            if ((this.AddCloudMessagesOperationCompleted == null)) {
                this.AddCloudMessagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddCloudMessagesOperationCompleted);
            }
            // Queues the messages; completion is reported only through AddCloudMessagesCompleted.
            this.InvokeAsync("AddCloudMessages", new object[] {
                        creds,
                        parameters}, this.AddCloudMessagesOperationCompleted, userState);
        }
        
        private void OnAddCloudMessagesOperationCompleted(object arg) {
            // Without a subscriber, neither success nor an error is reported.
            if ((this.AddCloudMessagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // No result to carry, so only the error, cancelled flag and caller state are
                // passed on.
                this.AddCloudMessagesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes the same parameters as AddCloudMessages; only the operation name and SOAPAction
        /// differ, so which server operation runs depends only on which method is called.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/AddCloudMessagesV2", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AddCloudMessagesV2(Credentials creds, AddCloudMessagesParameters parameters) {
            // Invokes the V2 operation by name; the name must match this method for the protocol
            // to find the V2 SOAPAction.
            this.Invoke("AddCloudMessagesV2", new object[] {
                        creds,
                        parameters});
        }
        
        public void AddCloudMessagesV2Async(Credentials creds, AddCloudMessagesParameters parameters) {
            // Delegates with null caller state.
            this.AddCloudMessagesV2Async(creds, parameters, null);
        }
        
        public void AddCloudMessagesV2Async(Credentials creds, AddCloudMessagesParameters parameters, object userState) {
            // Has its own callback field, separate from the non-V2 operation, so the completions
            // of the two never mix.
            if ((this.AddCloudMessagesV2OperationCompleted == null)) {
                this.AddCloudMessagesV2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddCloudMessagesV2OperationCompleted);
            }
            // Queues the V2 request with the same two-element argument array as the first version.
            this.InvokeAsync("AddCloudMessagesV2", new object[] {
                        creds,
                        parameters}, this.AddCloudMessagesV2OperationCompleted, userState);
        }
        
        private void OnAddCloudMessagesV2OperationCompleted(object arg) {
            // When nothing is subscribed, the outcome is not passed on.
            if ((this.AddCloudMessagesV2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Void operation: raises AsyncCompletedEventArgs without a results array.
                this.AddCloudMessagesV2Completed(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Reads modified jobs with the same ModifiedParameters request used for markers and flags,
        /// returning a GetModifiedResponseOfJob.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJob GetModifiedJobs(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks until the job response is read; a server fault surfaces as an exception.
            object[] results = this.Invoke("GetModifiedJobs", new object[] {
                        creds,
                        modifiedParameters});
            // Casts element 0 to the job response type.
            return ((GetModifiedResponseOfJob)(results[0]));
        }
        
        public void GetModifiedJobsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with null userState.
            this.GetModifiedJobsAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedJobsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // One callback per operation, created here on first use.
            if ((this.GetModifiedJobsOperationCompleted == null)) {
                this.GetModifiedJobsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobsOperationCompleted);
            }
            // Queues the job query; the response comes back through GetModifiedJobsCompleted.
            this.InvokeAsync("GetModifiedJobs", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobsOperationCompleted, userState);
        }
        
        private void OnGetModifiedJobsOperationCompleted(object arg) {
            // No subscriber means the job response is discarded.
            if ((this.GetModifiedJobsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the results array into GetModifiedJobsCompletedEventArgs.
                this.GetModifiedJobsCompleted(this, new GetModifiedJobsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a Job with credentials and a lastSync DateTime and returns an
        /// InsertUpdateResponseOfJob; unlike InsertUpdateFlag and InsertUpdateJobComment, this
        /// write also carries a timestamp.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateJob", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfJob InsertUpdateJob(Credentials creds, Job job, System.DateTime lastSync) {
            // The three slots must stay in the order creds, job, lastSync to match the parameter
            // list.
            object[] results = this.Invoke("InsertUpdateJob", new object[] {
                        creds,
                        job,
                        lastSync});
            // The insert/update response is element 0 of the reply.
            return ((InsertUpdateResponseOfJob)(results[0]));
        }
        
        public void InsertUpdateJobAsync(Credentials creds, Job job, System.DateTime lastSync) {
            // Forwards with null caller state.
            this.InsertUpdateJobAsync(creds, job, lastSync, null);
        }
        
        public void InsertUpdateJobAsync(Credentials creds, Job job, System.DateTime lastSync, object userState) {
            // Creates the callback the first time a job is written asynchronously.
            if ((this.InsertUpdateJobOperationCompleted == null)) {
                this.InsertUpdateJobOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateJobOperationCompleted);
            }
            // Queues the write; lastSync is serialized the same way as in the synchronous call.
            this.InvokeAsync("InsertUpdateJob", new object[] {
                        creds,
                        job,
                        lastSync}, this.InsertUpdateJobOperationCompleted, userState);
        }
        
        private void OnInsertUpdateJobOperationCompleted(object arg) {
            // When nothing is subscribed, the write result is not seen by the caller.
            if ((this.InsertUpdateJobCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the results array to InsertUpdateJobCompletedEventArgs.
                this.InsertUpdateJobCompleted(this, new InsertUpdateJobCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Reads modified flags with the shared ModifiedParameters request shape.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedFlags", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfFlag GetModifiedFlags(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke sends credentials and parameters in a wrapped element and waits.
            object[] results = this.Invoke("GetModifiedFlags", new object[] {
                        creds,
                        modifiedParameters});
            // Casts index 0 to GetModifiedResponseOfFlag.
            return ((GetModifiedResponseOfFlag)(results[0]));
        }
        
        public void GetModifiedFlagsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null userState overload.
            this.GetModifiedFlagsAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedFlagsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is built once and reused.
            if ((this.GetModifiedFlagsOperationCompleted == null)) {
                this.GetModifiedFlagsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedFlagsOperationCompleted);
            }
            // Queues the flag query; the reply arrives through GetModifiedFlagsCompleted.
            this.InvokeAsync("GetModifiedFlags", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedFlagsOperationCompleted, userState);
        }
        
        private void OnGetModifiedFlagsOperationCompleted(object arg) {
            // Without a subscriber the flag response is discarded.
            if ((this.GetModifiedFlagsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the reply into GetModifiedFlagsCompletedEventArgs.
                this.GetModifiedFlagsCompleted(this, new GetModifiedFlagsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Writes one Flag with the credentials; unlike InsertUpdateJob, no sync timestamp is sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateFlag", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfFlag InsertUpdateFlag(Credentials creds, Flag flag) {
            // A two-element array: credentials, then the flag.
            object[] results = this.Invoke("InsertUpdateFlag", new object[] {
                        creds,
                        flag});
            // Returns the InsertUpdateResponseOfFlag found at index 0.
            return ((InsertUpdateResponseOfFlag)(results[0]));
        }
        
        public void InsertUpdateFlagAsync(Credentials creds, Flag flag) {
            // Delegates with null caller state.
            this.InsertUpdateFlagAsync(creds, flag, null);
        }
        
        public void InsertUpdateFlagAsync(Credentials creds, Flag flag, object userState) {
            // Creates the flag-write callback on first use.
            if ((this.InsertUpdateFlagOperationCompleted == null)) {
                this.InsertUpdateFlagOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateFlagOperationCompleted);
            }
            // Queues the flag write for completion through InsertUpdateFlagCompleted.
            this.InvokeAsync("InsertUpdateFlag", new object[] {
                        creds,
                        flag}, this.InsertUpdateFlagOperationCompleted, userState);
        }
        
        private void OnInsertUpdateFlagOperationCompleted(object arg) {
            // When nothing is subscribed, the write outcome is dropped.
            if ((this.InsertUpdateFlagCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes results and status into InsertUpdateFlagCompletedEventArgs.
                this.InsertUpdateFlagCompleted(this, new InsertUpdateFlagCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Reads modified job comments through the same ModifiedParameters request shape as the
        /// other GetModified operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobComments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobComment GetModifiedJobComments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks for the reply; faults come out as exceptions.
            object[] results = this.Invoke("GetModifiedJobComments", new object[] {
                        creds,
                        modifiedParameters});
            // Casts element 0 to GetModifiedResponseOfJobComment.
            return ((GetModifiedResponseOfJobComment)(results[0]));
        }
        
        public void GetModifiedJobCommentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null userState overload.
            this.GetModifiedJobCommentsAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedJobCommentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is created once for this operation.
            if ((this.GetModifiedJobCommentsOperationCompleted == null)) {
                this.GetModifiedJobCommentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobCommentsOperationCompleted);
            }
            // Queues the comment query; the result comes through GetModifiedJobCommentsCompleted.
            this.InvokeAsync("GetModifiedJobComments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobCommentsOperationCompleted, userState);
        }
        
        private void OnGetModifiedJobCommentsOperationCompleted(object arg) {
            // When nothing is subscribed, the comments are discarded.
            if ((this.GetModifiedJobCommentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the results into GetModifiedJobCommentsCompletedEventArgs.
                this.GetModifiedJobCommentsCompleted(this, new GetModifiedJobCommentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Writes one JobComment with the credentials and returns the server's insert/update
        /// response; the parameter is named comment, and under the wrapped style that name becomes
        /// the element name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateJobComment", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfJobComment InsertUpdateJobComment(Credentials creds, JobComment comment) {
            // Credentials first, then the comment, matching the parameter order.
            object[] results = this.Invoke("InsertUpdateJobComment", new object[] {
                        creds,
                        comment});
            // Returns the InsertUpdateResponseOfJobComment from index 0.
            return ((InsertUpdateResponseOfJobComment)(results[0]));
        }
        
        public void InsertUpdateJobCommentAsync(Credentials creds, JobComment comment) {
            // Forwards with null caller state.
            this.InsertUpdateJobCommentAsync(creds, comment, null);
        }
        
        public void InsertUpdateJobCommentAsync(Credentials creds, JobComment comment, object userState) {
            // Builds the comment-write callback on first use.
            if ((this.InsertUpdateJobCommentOperationCompleted == null)) {
                this.InsertUpdateJobCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateJobCommentOperationCompleted);
            }
            // Queues the comment write; completion goes to InsertUpdateJobCommentCompleted.
            this.InvokeAsync("InsertUpdateJobComment", new object[] {
                        creds,
                        comment}, this.InsertUpdateJobCommentOperationCompleted, userState);
        }
        
        private void OnInsertUpdateJobCommentOperationCompleted(object arg) {
            // When nothing is subscribed, the outcome of the write is not reported.
            if ((this.InsertUpdateJobCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the reply to InsertUpdateJobCommentCompletedEventArgs with this client as
                // the sender.
                this.InsertUpdateJobCommentCompleted(this, new InsertUpdateJobCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
