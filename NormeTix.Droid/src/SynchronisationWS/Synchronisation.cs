/*
 * Wraps a set of remote SOAP operations as typed client calls on top of SoapHttpClientProtocol.
 * Each operation sends a Credentials and a ModifiedParameters object and gets back one
 * GetModifiedResponseOf… object for its record kind. Every operation shown has four members: a
 * blocking call, two Async overloads, and a private relay that turns the framework's completion
 * data into a typed event argument and raises the operation's Completed event. The relay is
 * wrapped once in a SendOrPostCallback field and reused, and handlers must be attached before the
 * result arrives or the outcome is dropped.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// This attribute sets the SOAPAction header and the XML namespace of the request and
        /// response wrappers. Literal use with Wrapped style sends both parameters as children of
        /// one element named after the operation. The action, namespaces and parameter names must
        /// match the service contract, or the server will not recognise the request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetConditions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetCondition GetModifiedAssetConditions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke finds this method's SOAP metadata by the method name given here, so the
            // string must equal the C# method name. The array order must match the parameter order
            // of the method.
            object[] results = this.Invoke("GetModifiedAssetConditions", new object[] {
                        creds,
                        modifiedParameters});
            // Invoke returns the return value at index 0, followed by any out parameters. This
            // operation has none, so the array's first element is the whole response.
            return ((GetModifiedResponseOfAssetCondition)(results[0]));
        }
        
        /// <summary>
        /// Passes a null userState, so nothing in the completion arguments tells this call apart
        /// from other pending calls of the same operation.
        /// </summary>
        public void GetModifiedAssetConditionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetConditionsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Returns as soon as the request is queued, and the result arrives later through
        /// GetModifiedAssetConditionsCompleted. userState comes back unchanged in the event
        /// arguments, and CancelAsync uses it to identify which pending call to cancel.
        /// </summary>
        public void GetModifiedAssetConditionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback delegate is created on the first async call and stored. Later calls of
            // this operation reuse the same instance.
            if ((this.GetModifiedAssetConditionsOperationCompleted == null)) {
                this.GetModifiedAssetConditionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetConditionsOperationCompleted);
            }
            // Errors from the request are not thrown here. They reach the relay in the Error
            // property of the completion arguments. The callback is posted through the
            // synchronization context that was current when the call started, if there was one.
            this.InvokeAsync("GetModifiedAssetConditions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetConditionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished async call of this operation. arg is the framework's
        /// InvokeCompletedEventArgs for that call, hence the cast below.
        /// </summary>
        private void OnGetModifiedAssetConditionsOperationCompleted(object arg) {
            // With no subscriber, the outcome, including any error or cancellation, is discarded.
            // A handler attached after the call started but before this check still receives it.
            if ((this.GetModifiedAssetConditionsCompleted != null)) {
                // The cast holds because InvokeAsync delivers an InvokeCompletedEventArgs to the
                // callback registered with it.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied into the typed argument, and
                // the sender is this client. Handlers run in the order they were added, and an
                // exception from one stops the later ones and propagates out of this relay.
                this.GetModifiedAssetConditionsCompleted(this, new GetModifiedAssetConditionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same binding shape as GetModifiedAssetConditions. Only the action name and the operation
        /// element differ, and the namespaces are shared with every other operation in the class.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetRisks", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetRisk GetModifiedAssetRisks(Credentials creds, ModifiedParameters modifiedParameters) {
            // The operation name string is how Invoke locates the SOAP attribute above, so
            // renaming the method without updating this string breaks the call.
            object[] results = this.Invoke("GetModifiedAssetRisks", new object[] {
                        creds,
                        modifiedParameters});
            // Index 0 holds the deserialized GetModifiedResponseOfAssetRisk. With no out
            // parameters, nothing follows it.
            return ((GetModifiedResponseOfAssetRisk)(results[0]));
        }
        
        /// <summary>
        /// Convenience overload that forwards a null userState to the overload below.
        /// </summary>
        public void GetModifiedAssetRisksAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetRisksAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Fire-and-forget start. Subscribe to GetModifiedAssetRisksCompleted to get the response,
        /// the error or the cancellation flag.
        /// </summary>
        public void GetModifiedAssetRisksAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The lazy check means the SendOrPostCallback is allocated once per client instance
            // for this operation, not once per call.
            if ((this.GetModifiedAssetRisksOperationCompleted == null)) {
                this.GetModifiedAssetRisksOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetRisksOperationCompleted);
            }
            // The same callback field is passed on every call, so every completion of this
            // operation goes through OnGetModifiedAssetRisksOperationCompleted.
            this.InvokeAsync("GetModifiedAssetRisks", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetRisksOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion relay for the asset-risk operation, in the same pattern as the
        /// asset-condition relay.
        /// </summary>
        private void OnGetModifiedAssetRisksOperationCompleted(object arg) {
            // The subscriber check happens only now, when the call has ended, not when it started.
            if ((this.GetModifiedAssetRisksCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds GetModifiedAssetRisksCompletedEventArgs from the four pieces of framework
                // state so the handler sees a typed result.
                this.GetModifiedAssetRisksCompleted(this, new GetModifiedAssetRisksCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the company-rate operation. The wrapped literal request carries creds and
        /// modifiedParameters under their own element names.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCompanyRates", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCompanyRate GetModifiedCompanyRates(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedCompanyRates", new object[] {
                        creds,
                        modifiedParameters});
            // The single result is cast to GetModifiedResponseOfCompanyRate. A mismatch between
            // the declared return type and what Invoke produced would fail here with an invalid
            // cast.
            return ((GetModifiedResponseOfCompanyRate)(results[0]));
        }
        
        /// <summary>
        /// Null userState variant of the async call.
        /// </summary>
        public void GetModifiedCompanyRatesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCompanyRatesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Non-blocking company-rate call whose outcome is reported through
        /// GetModifiedCompanyRatesCompleted.
        /// </summary>
        public void GetModifiedCompanyRatesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Reuse guard for the stored callback delegate.
            if ((this.GetModifiedCompanyRatesOperationCompleted == null)) {
                this.GetModifiedCompanyRatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCompanyRatesOperationCompleted);
            }
            // Starts the request. Any exception is captured for the relay, not raised to the
            // caller.
            this.InvokeAsync("GetModifiedCompanyRates", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCompanyRatesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the framework completion arguments into the company-rate event.
        /// </summary>
        private void OnGetModifiedCompanyRatesOperationCompleted(object arg) {
            // Nothing is raised if no handler is attached at this moment.
            if ((this.GetModifiedCompanyRatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The handler receives the client itself as sender along with the typed arguments.
                this.GetModifiedCompanyRatesCompleted(this, new GetModifiedCompanyRatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Binding for the timesheet-type operation, identical in shape to the others apart from
        /// names.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedTimesheetTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfTimesheetType GetModifiedTimesheetTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Parameter order in this array must match the method's parameter order, since Invoke
            // maps values to elements by position.
            object[] results = this.Invoke("GetModifiedTimesheetTypes", new object[] {
                        creds,
                        modifiedParameters});
            // Cast of the return value found at index 0.
            return ((GetModifiedResponseOfTimesheetType)(results[0]));
        }
        
        /// <summary>
        /// Forwards to the three-argument overload with no user state.
        /// </summary>
        public void GetModifiedTimesheetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedTimesheetTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Asynchronous timesheet-type request. Listen on GetModifiedTimesheetTypesCompleted.
        /// </summary>
        public void GetModifiedTimesheetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // First async use creates the delegate, and later uses share it.
            if ((this.GetModifiedTimesheetTypesOperationCompleted == null)) {
                this.GetModifiedTimesheetTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedTimesheetTypesOperationCompleted);
            }
            // Queues the call with the shared callback and the caller's state.
            this.InvokeAsync("GetModifiedTimesheetTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedTimesheetTypesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Relay that raises GetModifiedTimesheetTypesCompleted.
        /// </summary>
        private void OnGetModifiedTimesheetTypesOperationCompleted(object arg) {
            // The outcome is lost when no subscriber is present.
            if ((this.GetModifiedTimesheetTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Packs the framework result into the timesheet-type argument type.
                this.GetModifiedTimesheetTypesCompleted(this, new GetModifiedTimesheetTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the company timesheet-type operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCompanyTimesheetTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCompanyTimesheetType GetModifiedCompanyTimesheetTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Operation name used by Invoke to find this method's SOAP description.
            object[] results = this.Invoke("GetModifiedCompanyTimesheetTypes", new object[] {
                        creds,
                        modifiedParameters});
            // First element of the returned array is the typed response.
            return ((GetModifiedResponseOfCompanyTimesheetType)(results[0]));
        }
        
        /// <summary>
        /// Null-state shortcut.
        /// </summary>
        public void GetModifiedCompanyTimesheetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCompanyTimesheetTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Starts the company timesheet-type call without blocking.
        /// </summary>
        public void GetModifiedCompanyTimesheetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Created once and then reused.
            if ((this.GetModifiedCompanyTimesheetTypesOperationCompleted == null)) {
                this.GetModifiedCompanyTimesheetTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCompanyTimesheetTypesOperationCompleted);
            }
            // Errors reach the relay through the Error property.
            this.InvokeAsync("GetModifiedCompanyTimesheetTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCompanyTimesheetTypesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Relay that raises GetModifiedCompanyTimesheetTypesCompleted.
        /// </summary>
        private void OnGetModifiedCompanyTimesheetTypesOperationCompleted(object arg) {
            // The check runs at completion time only.
            if ((this.GetModifiedCompanyTimesheetTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed arguments carry Results, Error, Cancelled and UserState from the
                // framework.
                this.GetModifiedCompanyTimesheetTypesCompleted(this, new GetModifiedCompanyTimesheetTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the timesheet operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedTimesheets", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfTimesheet GetModifiedTimesheets(Credentials creds, ModifiedParameters modifiedParameters) {
            // Sends the credentials and the parameter object as the wrapped request body.
            object[] results = this.Invoke("GetModifiedTimesheets", new object[] {
                        creds,
                        modifiedParameters});
            // Return value at index 0 of Invoke's result array.
            return ((GetModifiedResponseOfTimesheet)(results[0]));
        }

        /// <summary>
        /// No user state is attached to this call.
        /// </summary>
        public void GetModifiedTimesheetsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedTimesheetsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Async timesheet fetch. Attach to GetModifiedTimesheetsCompleted first to be sure of
        /// seeing the result.
        /// </summary>
        public void GetModifiedTimesheetsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazy, reused delegate.
            if ((this.GetModifiedTimesheetsOperationCompleted == null)) {
                this.GetModifiedTimesheetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedTimesheetsOperationCompleted);
            }
            // Passes the shared relay callback and userState to the framework.
            this.InvokeAsync("GetModifiedTimesheets", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedTimesheetsOperationCompleted, userState);
        }

        /// <summary>
        /// Relay for the timesheet operation.
        /// </summary>
        private void OnGetModifiedTimesheetsOperationCompleted(object arg) {
            // Without a handler, the completed call has no visible effect.
            if ((this.GetModifiedTimesheetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the framework data into GetModifiedTimesheetsCompletedEventArgs.
                this.GetModifiedTimesheetsCompleted(this, new GetModifiedTimesheetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the timesheet-item operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedTimesheetItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfTimesheetItem GetModifiedTimesheetItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // The name string ties this call to the method's SOAP metadata.
            object[] results = this.Invoke("GetModifiedTimesheetItems", new object[] {
                        creds,
                        modifiedParameters});
            // Typed response from the first slot.
            return ((GetModifiedResponseOfTimesheetItem)(results[0]));
        }
        
        /// <summary>
        /// Delegates with a null userState.
        /// </summary>
        public void GetModifiedTimesheetItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedTimesheetItemsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Non-blocking timesheet-item call, reported through GetModifiedTimesheetItemsCompleted.
        /// </summary>
        public void GetModifiedTimesheetItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // One delegate per client instance for this operation.
            if ((this.GetModifiedTimesheetItemsOperationCompleted == null)) {
                this.GetModifiedTimesheetItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedTimesheetItemsOperationCompleted);
            }
            // Exceptions are deferred to the relay instead of being thrown here.
            this.InvokeAsync("GetModifiedTimesheetItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedTimesheetItemsOperationCompleted, userState);
        }

        /// <summary>
        /// Relay for the timesheet-item operation.
        /// </summary>
        private void OnGetModifiedTimesheetItemsOperationCompleted(object arg) {
            // Raises only when a subscriber exists at completion.
            if ((this.GetModifiedTimesheetItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes this client as sender with the typed arguments.
                this.GetModifiedTimesheetItemsCompleted(this, new GetModifiedTimesheetItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the terminology operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedTerminologies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfTerminology GetModifiedTerminologies(Credentials creds, ModifiedParameters modifiedParameters) {
            // Arguments are placed in declared parameter order.
            object[] results = this.Invoke("GetModifiedTerminologies", new object[] {
                        creds,
                        modifiedParameters});
            // Cast of the single return value.
            return ((GetModifiedResponseOfTerminology)(results[0]));
        }
        
        /// <summary>
        /// Null-state overload.
        /// </summary>
        public void GetModifiedTerminologiesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedTerminologiesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Async terminology fetch. Results go to GetModifiedTerminologiesCompleted.
        /// </summary>
        public void GetModifiedTerminologiesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Reuse guard for the callback.
            if ((this.GetModifiedTerminologiesOperationCompleted == null)) {
                this.GetModifiedTerminologiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedTerminologiesOperationCompleted);
            }
            // Queues the request with the shared relay.
            this.InvokeAsync("GetModifiedTerminologies", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedTerminologiesOperationCompleted, userState);
        }

        /// <summary>
        /// Relay for the terminology operation.
        /// </summary>
        private void OnGetModifiedTerminologiesOperationCompleted(object arg) {
            // The outcome is dropped with no handler attached.
            if ((this.GetModifiedTerminologiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds the terminology-specific argument object.
                this.GetModifiedTerminologiesCompleted(this, new GetModifiedTerminologiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the company terminology operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCompanyTerminologies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCompanyTerminology GetModifiedCompanyTerminologies(Credentials creds, ModifiedParameters modifiedParameters) {
            // The method name must stay in step with the C# method name.
            object[] results = this.Invoke("GetModifiedCompanyTerminologies", new object[] {
                        creds,
                        modifiedParameters});
            // Return value from index 0.
            return ((GetModifiedResponseOfCompanyTerminology)(results[0]));
        }
        
        /// <summary>
        /// Forwards with userState null.
        /// </summary>
        public void GetModifiedCompanyTerminologiesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCompanyTerminologiesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Starts the company terminology call and returns immediately.
        /// </summary>
        public void GetModifiedCompanyTerminologiesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Delegate built once, then reused.
            if ((this.GetModifiedCompanyTerminologiesOperationCompleted == null)) {
                this.GetModifiedCompanyTerminologiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCompanyTerminologiesOperationCompleted);
            }
            // Any failure is delivered to the relay in Error.
            this.InvokeAsync("GetModifiedCompanyTerminologies", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCompanyTerminologiesOperationCompleted, userState);
        }

        /// <summary>
        /// Relay for the company terminology operation.
        /// </summary>
        private void OnGetModifiedCompanyTerminologiesOperationCompleted(object arg) {
            // Checked when the call ends, not when it starts.
            if ((this.GetModifiedCompanyTerminologiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the four framework values into the typed arguments.
                this.GetModifiedCompanyTerminologiesCompleted(this, new GetModifiedCompanyTerminologiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the custom map layer operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCustomMapLayers", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCustomMapLayer GetModifiedCustomMapLayers(Credentials creds, ModifiedParameters modifiedParameters) {
            // Sends the two parameters as the wrapped request.
            object[] results = this.Invoke("GetModifiedCustomMapLayers", new object[] {
                        creds,
                        modifiedParameters});
            // Typed response from the first array slot.
            return ((GetModifiedResponseOfCustomMapLayer)(results[0]));
        }
        
        /// <summary>
        /// Null-state shortcut.
        /// </summary>
        public void GetModifiedCustomMapLayersAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCustomMapLayersAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Async custom map layer call, reported through GetModifiedCustomMapLayersCompleted.
        /// </summary>
        public void GetModifiedCustomMapLayersAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily created, shared delegate.
            if ((this.GetModifiedCustomMapLayersOperationCompleted == null)) {
                this.GetModifiedCustomMapLayersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCustomMapLayersOperationCompleted);
            }
            // Passes the stored callback so completion runs the relay below.
            this.InvokeAsync("GetModifiedCustomMapLayers", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCustomMapLayersOperationCompleted, userState);
        }

        /// <summary>
        /// Relay for the custom map layer operation.
        /// </summary>
        private void OnGetModifiedCustomMapLayersOperationCompleted(object arg) {
            // Nothing happens without a subscriber.
            if ((this.GetModifiedCustomMapLayersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed arguments expose the framework result to handlers.
                this.GetModifiedCustomMapLayersCompleted(this, new GetModifiedCustomMapLayersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the custom module link operation. Its action name is singular, like the
        /// method, and must match the service exactly.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCustomModuleLink", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCustomModuleLink GetModifiedCustomModuleLink(Credentials creds, ModifiedParameters modifiedParameters) {
            // The operation name string matches the method name as Invoke requires.
            object[] results = this.Invoke("GetModifiedCustomModuleLink", new object[] {
                        creds,
                        modifiedParameters});
            // Cast of the value at index 0.
            return ((GetModifiedResponseOfCustomModuleLink)(results[0]));
        }
        
        /// <summary>
        /// Forwards with no user state.
        /// </summary>
        public void GetModifiedCustomModuleLinkAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCustomModuleLinkAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Non-blocking custom module link call. Handlers go on
        /// GetModifiedCustomModuleLinkCompleted.
        /// </summary>
        public void GetModifiedCustomModuleLinkAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Created on first async use.
            if ((this.GetModifiedCustomModuleLinkOperationCompleted == null)) {
                this.GetModifiedCustomModuleLinkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCustomModuleLinkOperationCompleted);
            }
            // Errors are captured for the relay.
            this.InvokeAsync("GetModifiedCustomModuleLink", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCustomModuleLinkOperationCompleted, userState);
        }
        
        /// <summary>
        /// Relay for the custom module link operation.
        /// </summary>
        private void OnGetModifiedCustomModuleLinkOperationCompleted(object arg) {
            // Raised only if a handler is attached when the call completes.
            if ((this.GetModifiedCustomModuleLinkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Supplies this client as sender with the typed arguments.
                this.GetModifiedCustomModuleLinkCompleted(this, new GetModifiedCustomModuleLinkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Field-like event: the language-generated add and remove accessors are thread-safe, and a
        /// handler added twice runs twice per raise.
        /// </summary>
        public event GetModifiedAssetConditionalStylingsCompletedEventHandler GetModifiedAssetConditionalStylingsCompleted;

        /// <summary>
        /// Each event keeps its subscribers referenced for as long as the client lives, unless they
        /// are removed.
        /// </summary>
        public event CanSwitchUsersCompletedEventHandler CanSwitchUsersCompleted;

        public event AuthenticateAndGetTimeCompletedEventHandler AuthenticateAndGetTimeCompleted;

        /// <summary>
        /// Handlers on this event are independent of every other event here, and attaching one does
        /// not subscribe to any other operation.
        /// </summary>
        public event GetSyncInstructionsCompletedEventHandler GetSyncInstructionsCompleted;

        /// <summary>
        /// As with the other events, removing a handler that was never added has no effect.
        /// </summary>
        public event SetDeviceActionExecutedCompletedEventHandler SetDeviceActionExecutedCompleted;

        public event AddCloudMessagesCompletedEventHandler AddCloudMessagesCompleted;

        /// <summary>
        /// A separate field from AddCloudMessagesCompleted, so handlers on one are never invoked by
        /// raising the other.
        /// </summary>
        public event AddCloudMessagesV2CompletedEventHandler AddCloudMessagesV2Completed;

        public event GetModifiedJobsCompletedEventHandler GetModifiedJobsCompleted;

        /// <summary>
        /// Raising any event here runs its handlers in the order they were attached.
        /// </summary>
        public event InsertUpdateJobCompletedEventHandler InsertUpdateJobCompleted;

        public event GetModifiedFlagsCompletedEventHandler GetModifiedFlagsCompleted;

        public event InsertUpdateFlagCompletedEventHandler InsertUpdateFlagCompleted;

        public event GetModifiedJobCommentsCompletedEventHandler GetModifiedJobCommentsCompleted;

        public event InsertUpdateJobCommentCompletedEventHandler InsertUpdateJobCommentCompleted;

        public event GetModifiedJobLogsCompletedEventHandler GetModifiedJobLogsCompleted;

        public event GetModifiedJobAssetsCompletedEventHandler GetModifiedJobAssetsCompleted;

        public event InsertUpdateJobAssetCompletedEventHandler InsertUpdateJobAssetCompleted;

        public event GetModifiedJobTypesCompletedEventHandler GetModifiedJobTypesCompleted;

        public event GetModifiedContractJobTypesCompletedEventHandler GetModifiedContractJobTypesCompleted;

        public event GetModifiedInspectionsCompletedEventHandler GetModifiedInspectionsCompleted;

        public event InsertUpdateInspectionCompletedEventHandler InsertUpdateInspectionCompleted;

        public event GetModifiedInspectionTrackingCompletedEventHandler GetModifiedInspectionTrackingCompleted;

        public event InsertUpdateInspectionTrackingCompletedEventHandler InsertUpdateInspectionTrackingCompleted;

        public event GetModifiedInspectionActionsCompletedEventHandler GetModifiedInspectionActionsCompleted;

        public event InsertUpdateInspectionActionCompletedEventHandler InsertUpdateInspectionActionCompleted;

        public event GetModifiedInspectionActionReferenceItemsCompletedEventHandler GetModifiedInspectionActionReferenceItemsCompleted;

        public event InsertUpdateInspectionActionReferenceItemCompletedEventHandler InsertUpdateInspectionActionReferenceItemCompleted;

        public event GetModifiedInspectionRoutesCompletedEventHandler GetModifiedInspectionRoutesCompleted;

        public event InsertUpdateInspectionRouteCompletedEventHandler InsertUpdateInspectionRouteCompleted;

        public event GetModifiedInspectionRouteRoadsCompletedEventHandler GetModifiedInspectionRouteRoadsCompleted;

        public event GetModifiedInspectionRouteRoadInspectionTypesCompletedEventHandler GetModifiedInspectionRouteRoadInspectionTypesCompleted;

        public event InsertUpdateInspectionRouteRoadCompletedEventHandler InsertUpdateInspectionRouteRoadCompleted;

        public event GetModifiedInspectionGroupsCompletedEventHandler GetModifiedInspectionGroupsCompleted;

        public event InsertUpdateInspectionGroupCompletedEventHandler InsertUpdateInspectionGroupCompleted;

        public event GetModifiedInspectionStatusesCompletedEventHandler GetModifiedInspectionStatusesCompleted;
        
        /// <summary>
        /// Independent of InsertUpdateInspectionStatusesCompleted-style names: each event field
        /// holds only its own handler list.
        /// </summary>
        public event InsertUpdateInspectionStatusCompletedEventHandler InsertUpdateInspectionStatusCompleted;

        public event GetModifiedPhotosCompletedEventHandler GetModifiedPhotosCompleted;

        /// <summary>
        /// A separate field from GetModifiedPhotosCompleted, so a handler on one does not see
        /// completions raised on the other.
        /// </summary>
        public event GetModifiedPhotosWithoutThumbnailsCompletedEventHandler GetModifiedPhotosWithoutThumbnailsCompleted;

        public event InsertUpdatePhotoCompletedEventHandler InsertUpdatePhotoCompleted;

        /// <summary>
        /// Subscribers stay attached until removed, so repeated subscription in a recurring code
        /// path adds duplicate calls.
        /// </summary>
        public event GetPhotosWithURLsForIDsCompletedEventHandler GetPhotosWithURLsForIDsCompleted;

        public event InsertUpdateSettingCompletedEventHandler InsertUpdateSettingCompleted;

        /// <summary>
        /// A separate field from InsertUpdateSettingCompleted, and the two handler lists never mix.
        /// </summary>
        public event InsertUpdateSettingListCompletedEventHandler InsertUpdateSettingListCompleted;

        public event InsertUpdateTimesheetCompletedEventHandler InsertUpdateTimesheetCompleted;

        public event InsertUpdateTimesheetItemCompletedEventHandler InsertUpdateTimesheetItemCompleted;

        public event GetModifiedSettingsCompletedEventHandler GetModifiedSettingsCompleted;

        public event GetModifiedSettingListsCompletedEventHandler GetModifiedSettingListsCompleted;

        public event GetModifiedNotificationsCompletedEventHandler GetModifiedNotificationsCompleted;

        public event InsertUpdateNotificationCompletedEventHandler InsertUpdateNotificationCompleted;

        public event InsertUpdateDeviceLicenseInfoCompletedEventHandler InsertUpdateDeviceLicenseInfoCompleted;

        public event InsertDeviceLocationCompletedEventHandler InsertDeviceLocationCompleted;

        public event GetModifiedAclGroupsCompletedEventHandler GetModifiedAclGroupsCompleted;

        public event GetModifiedAclGroupMembershipsCompletedEventHandler GetModifiedAclGroupMembershipsCompleted;

        public event GetModifiedAclItemsCompletedEventHandler GetModifiedAclItemsCompleted;

        public event GetModifiedAclItemActionsCompletedEventHandler GetModifiedAclItemActionsCompleted;

        public event GetModifiedAclItemActionCompaniesCompletedEventHandler GetModifiedAclItemActionCompaniesCompleted;

        public event GetModifiedAclItemActionPermissionsCompletedEventHandler GetModifiedAclItemActionPermissionsCompleted;

        public event GetModifiedAclItemActionPermissionCompaniesCompletedEventHandler GetModifiedAclItemActionPermissionCompaniesCompleted;

        public event GetModifiedInspectionTasksCompletedEventHandler GetModifiedInspectionTasksCompleted;

        public event GetModifiedInspectionTaskLogsCompletedEventHandler GetModifiedInspectionTaskLogsCompleted;

        public event GetModifiedInspectionTypesCompletedEventHandler GetModifiedInspectionTypesCompleted;
        
        /// <summary>
        /// A separate field from GetModifiedInspectionTypesCompleted, with its own handler list.
        /// </summary>
        public event GetModifiedInspectionTypeLinkCompletedEventHandler GetModifiedInspectionTypeLinkCompleted;

        public event GetModifiedContractInspectionTypesCompletedEventHandler GetModifiedContractInspectionTypesCompleted;

        public event GetModifiedCouncilsCompletedEventHandler GetModifiedCouncilsCompleted;

        public event GetModifiedCouncilRoadsCompletedEventHandler GetModifiedCouncilRoadsCompleted;

        public event GetModifiedPlannersCompletedEventHandler GetModifiedPlannersCompleted;

        public event GetModifiedPointsCompletedEventHandler GetModifiedPointsCompleted;

        public event InsertUpdatePointCompletedEventHandler InsertUpdatePointCompleted;

        public event GetModifiedPointTypesCompletedEventHandler GetModifiedPointTypesCompleted;

        public event GetModifiedRegionsCompletedEventHandler GetModifiedRegionsCompleted;

        public event GetModifiedPublicHolidaysCompletedEventHandler GetModifiedPublicHolidaysCompleted;

        public event GetModifiedPublicHolidayContractsCompletedEventHandler GetModifiedPublicHolidayContractsCompleted;

        public event GetModifiedRoadsCompletedEventHandler GetModifiedRoadsCompleted;

        public event InsertUpdateRoadCompletedEventHandler InsertUpdateRoadCompleted;

        /// <summary>
        /// An exception thrown by one handler on any of these events prevents later handlers on the
        /// same event from running for that raise.
        /// </summary>
        public event GetModifiedRoadClassesCompletedEventHandler GetModifiedRoadClassesCompleted;
    }
}
