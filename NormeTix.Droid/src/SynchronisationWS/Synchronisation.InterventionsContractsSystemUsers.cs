/*
 * Calls a SOAP synchronisation service for many record kinds, and for each one can also save a
 * single contract road as an insert-or-update. Each remote operation comes as a set: a blocking
 * method that calls Invoke and casts the first result, a pair of Async overloads that start the
 * same request through InvokeAsync, and a private handler that turns the framework's completion
 * payload into a typed Completed event. The Async path keeps two pieces of state per operation.
 * One is a SendOrPostCallback field, created on the first Async call and reused afterwards. The
 * other is the matching Completed event, which callers must subscribe to before the reply arrives.
 * Every request sends a Credentials object first, then either a ModifiedParameters value or the
 * record being saved, in that order.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Completion handler for the activity-category operation. InvokeAsync posts it to the
        /// SynchronizationContext captured when the call started, so a call begun on a UI thread
        /// completes on that thread.
        /// </summary>
        private void OnGetModifiedActivityCategoriesOperationCompleted(object arg) {
            // If nothing is subscribed when the reply arrives, the outcome is dropped, including
            // any error, and nothing else reports it.
            if ((this.GetModifiedActivityCategoriesCompleted != null)) {
                // The framework hands callbacks registered through InvokeAsync an
                // InvokeCompletedEventArgs, so this cast matches what arrives in arg.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState pass through unchanged. A faulted or
                // cancelled call still raises the event, so handlers must check Error and
                // Cancelled before using the result.
                this.GetModifiedActivityCategoriesCompleted(this, new GetModifiedActivityCategoriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInterventions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfIntervention GetModifiedInterventions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks the calling thread until the reply arrives or the protocol's Timeout elapses.
            // The string must equal this method's own name, because Invoke looks up the SOAP
            // metadata from the attribute above by that name. A SOAP fault or transport failure is
            // thrown here as an exception instead of being returned.
            object[] results = this.Invoke("GetModifiedInterventions", new object[] {
                        creds,
                        modifiedParameters});
            // With the Wrapped parameter style the return value is the first item Invoke
            // deserializes, so results[0] is the typed reply. Any out parameters would follow it.
            return ((GetModifiedResponseOfIntervention)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedInterventionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Passes a null user state. Calls started through this overload therefore carry no
            // token that tells them apart in the Completed event.
            this.GetModifiedInterventionsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedInterventionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The delegate is built on the first Async call only and then reused. This gives one
            // callback per client instance, bound to OnGetModifiedInterventionsOperationCompleted.
            if ((this.GetModifiedInterventionsOperationCompleted == null)) {
                this.GetModifiedInterventionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInterventionsOperationCompleted);
            }
            // Returns as soon as the request is queued. The reply comes back through the callback
            // field, and userState is returned in the event args so that overlapping calls can be
            // matched to their requests.
            this.InvokeAsync("GetModifiedInterventions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInterventionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Adapts the untyped completion into the intervention-specific event args for
        /// GetModifiedInterventionsCompleted.
        /// </summary>
        private void OnGetModifiedInterventionsOperationCompleted(object arg) {
            // Reading the event once per completion means a subscriber added while the call is in
            // flight still receives the result.
            if ((this.GetModifiedInterventionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Sender is this proxy, so one handler shared between several proxy instances can
                // tell which client finished.
                this.GetModifiedInterventionsCompleted(this, new GetModifiedInterventionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInterventionChilds", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInterventionChild GetModifiedInterventionChilds(Credentials creds, ModifiedParameters modifiedParameters) {
            // Same pattern as the intervention query: the array order matches the parameter order,
            // credentials then ModifiedParameters, because the values are bound to the wrapper
            // element's children by position.
            object[] results = this.Invoke("GetModifiedInterventionChilds", new object[] {
                        creds,
                        modifiedParameters});
            // Invoke has already deserialized results[0] as
            // GetModifiedResponseOfInterventionChild, the type named by this method's return
            // value, so the cast only restates that type.
            return ((GetModifiedResponseOfInterventionChild)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedInterventionChildsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Convenience overload. Every call started this way shares the null user state, so
            // results can only be told apart by their order of arrival.
            this.GetModifiedInterventionChildsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedInterventionChildsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // A null check here, rather than setup in a constructor, avoids building delegates for
            // operations that are never called asynchronously.
            if ((this.GetModifiedInterventionChildsOperationCompleted == null)) {
                this.GetModifiedInterventionChildsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInterventionChildsOperationCompleted);
            }
            // The same callback field is passed on every call, so every completion of this
            // operation goes to one handler whatever the user state.
            this.InvokeAsync("GetModifiedInterventionChilds", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInterventionChildsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Each operation has its own handler and event, so a subscriber to another query's
        /// Completed event never sees this result.
        /// </summary>
        private void OnGetModifiedInterventionChildsOperationCompleted(object arg) {
            // No subscriber means the child-record reply is discarded once the framework finishes
            // the call.
            if ((this.GetModifiedInterventionChildsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args wrap the raw Results array; the typed result is read from that
                // array.
                this.GetModifiedInterventionChildsCompleted(this, new GetModifiedInterventionChildsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedResponses", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfResponse GetModifiedResponses(Credentials creds, ModifiedParameters modifiedParameters) {
            // A synchronous request for response records. It sends the same two arguments as the
            // other queries and returns a GetModifiedResponseOfResponse.
            object[] results = this.Invoke("GetModifiedResponses", new object[] {
                        creds,
                        modifiedParameters});
            // Results has one entry per return value and out parameter; this operation has no out
            // parameters, so index 0 is the only entry used.
            return ((GetModifiedResponseOfResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedResponsesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Delegates to the three-argument overload. Use that overload when the caller needs to
            // cancel with CancelAsync or recognise the call in the event.
            this.GetModifiedResponsesAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedResponsesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazy creation of the delegate. Only the first Async call pays for it; later calls
            // reuse the stored field.
            if ((this.GetModifiedResponsesOperationCompleted == null)) {
                this.GetModifiedResponsesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedResponsesOperationCompleted);
            }
            // A pending call started with a given userState can be cancelled through the base
            // class CancelAsync with that same state. The completion then arrives with Cancelled
            // set to true.
            this.InvokeAsync("GetModifiedResponses", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedResponsesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetModifiedResponsesCompleted on the context captured when the request was
        /// started.
        /// </summary>
        private void OnGetModifiedResponsesOperationCompleted(object arg) {
            // The completion is lost without a subscriber; there is no return value or other path
            // back to the caller.
            if ((this.GetModifiedResponsesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error holds any exception from the call, such as a SOAP fault, instead of it
                // being thrown on this thread.
                this.GetModifiedResponsesCompleted(this, new GetModifiedResponsesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedHazardResponses", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfHazardResponse GetModifiedHazardResponses(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of hazard responses. The operation name, the action URI in the
            // attribute and this method's name must stay in step, or Invoke cannot find the call's
            // metadata.
            object[] results = this.Invoke("GetModifiedHazardResponses", new object[] {
                        creds,
                        modifiedParameters});
            // The cast target must match the declared return type. Changing one without the other
            // makes this line throw InvalidCastException at run time.
            return ((GetModifiedResponseOfHazardResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedHazardResponsesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state variant of the hazard-response request.
            this.GetModifiedHazardResponsesAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedHazardResponsesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The field persists for the proxy's lifetime. Once created it is never cleared by
            // this code.
            if ((this.GetModifiedHazardResponsesOperationCompleted == null)) {
                this.GetModifiedHazardResponsesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedHazardResponsesOperationCompleted);
            }
            // Queues the request and returns at once. Work done by the caller after this line runs
            // alongside the pending network call.
            this.InvokeAsync("GetModifiedHazardResponses", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedHazardResponsesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for hazard responses, bound through
        /// GetModifiedHazardResponsesOperationCompleted.
        /// </summary>
        private void OnGetModifiedHazardResponsesOperationCompleted(object arg) {
            // The guard keeps an empty event from throwing NullReferenceException when the reply
            // arrives.
            if ((this.GetModifiedHazardResponsesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds GetModifiedHazardResponsesCompletedEventArgs from the four framework
                // values in their original order.
                this.GetModifiedHazardResponsesCompleted(this, new GetModifiedHazardResponsesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedUnits", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfUnit GetModifiedUnits(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous unit query. Credentials are serialized ahead of the ModifiedParameters
            // value inside the wrapper element named after the operation.
            object[] results = this.Invoke("GetModifiedUnits", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the deserialized GetModifiedResponseOfUnit taken straight from the first
            // result slot.
            return ((GetModifiedResponseOfUnit)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedUnitsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for units.
            this.GetModifiedUnitsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedUnitsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Binds the unit handler once per proxy, so repeated Async calls do not build a new
            // delegate each time.
            if ((this.GetModifiedUnitsOperationCompleted == null)) {
                this.GetModifiedUnitsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedUnitsOperationCompleted);
            }
            // The operation name passed here must equal the blocking method's name, because
            // InvokeAsync reads the same per-method metadata as Invoke.
            this.InvokeAsync("GetModifiedUnits", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedUnitsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Turns the unit request's completion into GetModifiedUnitsCompleted.
        /// </summary>
        private void OnGetModifiedUnitsOperationCompleted(object arg) {
            // The event is read once here; handlers attached after this check miss the current
            // completion.
            if ((this.GetModifiedUnitsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // UserState is the same object that was passed to GetModifiedUnitsAsync, or null
                // when the two-argument overload was used.
                this.GetModifiedUnitsCompleted(this, new GetModifiedUnitsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCompanies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCompany GetModifiedCompanies(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking company query that follows the shared credentials-then-parameters order.
            object[] results = this.Invoke("GetModifiedCompanies", new object[] {
                        creds,
                        modifiedParameters});
            // Hands back the GetModifiedResponseOfCompany that Invoke deserialized from the
            // wrapped response element.
            return ((GetModifiedResponseOfCompany)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCompaniesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for companies.
            this.GetModifiedCompaniesAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCompaniesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Created once and stored, so the same callback instance serves every asynchronous
            // company request.
            if ((this.GetModifiedCompaniesOperationCompleted == null)) {
                this.GetModifiedCompaniesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCompaniesOperationCompleted);
            }
            // The array is built in the same order as the synchronous call, so both paths send
            // identical request bodies for the same inputs.
            this.InvokeAsync("GetModifiedCompanies", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCompaniesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for the company operation.
        /// </summary>
        private void OnGetModifiedCompaniesOperationCompleted(object arg) {
            // With no subscriber, the reply is discarded even when Error is set, so failures of
            // this call go unreported.
            if ((this.GetModifiedCompaniesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Cancelled is true only when the call was cancelled before it finished; Results
                // should not be used in that case.
                this.GetModifiedCompaniesCompleted(this, new GetModifiedCompaniesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContracts", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContract GetModifiedContracts(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous contract query; blocks until the service answers or the call fails.
            object[] results = this.Invoke("GetModifiedContracts", new object[] {
                        creds,
                        modifiedParameters});
            // Index 0 holds the contract reply; the array contains no other values for this
            // operation.
            return ((GetModifiedResponseOfContract)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for contracts.
            this.GetModifiedContractsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazy binding of OnGetModifiedContractsOperationCompleted to the stored callback.
            if ((this.GetModifiedContractsOperationCompleted == null)) {
                this.GetModifiedContractsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractsOperationCompleted);
            }
            // The userState supplied here comes back unchanged in
            // GetModifiedContractsCompletedEventArgs.
            this.InvokeAsync("GetModifiedContracts", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Routes the contract completion to its own event, separate from the company-contract and
        /// contract-setting events.
        /// </summary>
        private void OnGetModifiedContractsOperationCompleted(object arg) {
            // The null check makes raising the event optional; the framework call has already
            // finished either way.
            if ((this.GetModifiedContractsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is passed as the raw object array, and the event args class reads the
                // typed contract reply from it.
                this.GetModifiedContractsCompleted(this, new GetModifiedContractsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractSettings", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractSetting GetModifiedContractSettings(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking contract-settings query with the standard two-argument request.
            object[] results = this.Invoke("GetModifiedContractSettings", new object[] {
                        creds,
                        modifiedParameters});
            // Casts the first result to GetModifiedResponseOfContractSetting, the type this method
            // declares.
            return ((GetModifiedResponseOfContractSetting)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractSettingsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for contract settings.
            this.GetModifiedContractSettingsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractSettingsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // One delegate per proxy instance, created on the first asynchronous contract-settings
            // request.
            if ((this.GetModifiedContractSettingsOperationCompleted == null)) {
                this.GetModifiedContractSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractSettingsOperationCompleted);
            }
            // Starts the request without blocking; completion arrives later through the stored
            // callback.
            this.InvokeAsync("GetModifiedContractSettings", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for contract settings.
        /// </summary>
        private void OnGetModifiedContractSettingsOperationCompleted(object arg) {
            // Skips raising the event when no handler is attached.
            if ((this.GetModifiedContractSettingsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards all four completion values into the settings-specific event args.
                this.GetModifiedContractSettingsCompleted(this, new GetModifiedContractSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractReferences", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractReference GetModifiedContractReferences(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous contract-reference query; any fault is thrown to the caller.
            object[] results = this.Invoke("GetModifiedContractReferences", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the first deserialized value as GetModifiedResponseOfContractReference.
            return ((GetModifiedResponseOfContractReference)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractReferencesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for contract references.
            this.GetModifiedContractReferencesAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractReferencesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The stored callback is checked and set without a lock. Concurrent first calls from
            // two threads may each build a delegate, and both bind the same handler.
            if ((this.GetModifiedContractReferencesOperationCompleted == null)) {
                this.GetModifiedContractReferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractReferencesOperationCompleted);
            }
            // The name string ties this request to the GetModifiedContractReferences metadata used
            // for the action header and element names.
            this.InvokeAsync("GetModifiedContractReferences", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractReferencesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for contract references.
        /// </summary>
        private void OnGetModifiedContractReferencesOperationCompleted(object arg) {
            // Handlers must be attached before the reply is posted, or this completion goes
            // unobserved.
            if ((this.GetModifiedContractReferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed event with this proxy as sender.
                this.GetModifiedContractReferencesCompleted(this, new GetModifiedContractReferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCompanyContracts", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCompanyContract GetModifiedCompanyContracts(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking company-contract query; same argument order as the other queries.
            object[] results = this.Invoke("GetModifiedCompanyContracts", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the GetModifiedResponseOfCompanyContract taken from the first result slot.
            return ((GetModifiedResponseOfCompanyContract)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedCompanyContractsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for company contracts.
            this.GetModifiedCompanyContractsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedCompanyContractsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily binds OnGetModifiedCompanyContractsOperationCompleted once per proxy.
            if ((this.GetModifiedCompanyContractsOperationCompleted == null)) {
                this.GetModifiedCompanyContractsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCompanyContractsOperationCompleted);
            }
            // Queues the company-contract request and returns immediately.
            this.InvokeAsync("GetModifiedCompanyContracts", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCompanyContractsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for company contracts.
        /// </summary>
        private void OnGetModifiedCompanyContractsOperationCompleted(object arg) {
            // No subscriber means nothing is raised for this reply.
            if ((this.GetModifiedCompanyContractsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, if set, carries the exception the blocking variant would have thrown.
                this.GetModifiedCompanyContractsCompleted(this, new GetModifiedCompanyContractsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractAdministrators", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractAdministrator GetModifiedContractAdministrators(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous contract-administrator query.
            object[] results = this.Invoke("GetModifiedContractAdministrators", new object[] {
                        creds,
                        modifiedParameters});
            // The first result is the typed administrator reply.
            return ((GetModifiedResponseOfContractAdministrator)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractAdministratorsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for contract administrators.
            this.GetModifiedContractAdministratorsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractAdministratorsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is created on the first use and kept for later calls.
            if ((this.GetModifiedContractAdministratorsOperationCompleted == null)) {
                this.GetModifiedContractAdministratorsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractAdministratorsOperationCompleted);
            }
            // The user state passed here comes back in
            // GetModifiedContractAdministratorsCompletedEventArgs for matching replies to
            // requests.
            this.InvokeAsync("GetModifiedContractAdministrators", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractAdministratorsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for contract administrators.
        /// </summary>
        private void OnGetModifiedContractAdministratorsOperationCompleted(object arg) {
            // Guards against raising an event that has no handlers.
            if ((this.GetModifiedContractAdministratorsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the four completion values in the order the event args constructor takes
                // them.
                this.GetModifiedContractAdministratorsCompleted(this, new GetModifiedContractAdministratorsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractRoads", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractRoad GetModifiedContractRoads(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking contract-road query; it reads road records, unlike
            // InsertUpdateContractRoad, which sends one.
            object[] results = this.Invoke("GetModifiedContractRoads", new object[] {
                        creds,
                        modifiedParameters});
            // Returns GetModifiedResponseOfContractRoad from the first result slot.
            return ((GetModifiedResponseOfContractRoad)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedContractRoadsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for the contract-road query.
            this.GetModifiedContractRoadsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedContractRoadsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Binds the road-query handler once per proxy.
            if ((this.GetModifiedContractRoadsOperationCompleted == null)) {
                this.GetModifiedContractRoadsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractRoadsOperationCompleted);
            }
            // Queues the road query; its reply arrives through GetModifiedContractRoadsCompleted.
            this.InvokeAsync("GetModifiedContractRoads", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractRoadsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for the contract-road query.
        /// </summary>
        private void OnGetModifiedContractRoadsOperationCompleted(object arg) {
            // If no handler is attached, the road records in this reply are dropped.
            if ((this.GetModifiedContractRoadsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed road-query event with this proxy as sender.
                this.GetModifiedContractRoadsCompleted(this, new GetModifiedContractRoadsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateContractRoad", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfContractRoad InsertUpdateContractRoad(Credentials creds, ContractRoad contractRoad) {
            // The one call here that sends a record instead of a query: contractRoad is serialized
            // as the second child of the wrapper element, after the credentials, and the service
            // decides between insert and update.
            object[] results = this.Invoke("InsertUpdateContractRoad", new object[] {
                        creds,
                        contractRoad});
            // The reply is an InsertUpdateResponseOfContractRoad rather than a query response, and
            // it is read from the same first slot.
            return ((InsertUpdateResponseOfContractRoad)(results[0]));
        }
        
        /// <remarks/>
        public void InsertUpdateContractRoadAsync(Credentials creds, ContractRoad contractRoad) {
            // Null user state overload for saving a contract road. With several saves in flight,
            // their completions cannot be told apart by state.
            this.InsertUpdateContractRoadAsync(creds, contractRoad, null);
        }
        
        /// <remarks/>
        public void InsertUpdateContractRoadAsync(Credentials creds, ContractRoad contractRoad, object userState) {
            // Separate callback field for the save operation, created on the first asynchronous
            // save.
            if ((this.InsertUpdateContractRoadOperationCompleted == null)) {
                this.InsertUpdateContractRoadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateContractRoadOperationCompleted);
            }
            // The contractRoad reference goes into the argument array and is serialized when the
            // request is sent.
            this.InvokeAsync("InsertUpdateContractRoad", new object[] {
                        creds,
                        contractRoad}, this.InsertUpdateContractRoadOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for the contract-road save.
        /// </summary>
        private void OnInsertUpdateContractRoadOperationCompleted(object arg) {
            // Without a subscriber, the outcome of the save, success or failure, is not reported
            // to anyone.
            if ((this.InsertUpdateContractRoadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error set here means the save may not have been applied; the event args carry it
                // instead of it being thrown.
                this.InsertUpdateContractRoadCompleted(this, new InsertUpdateContractRoadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedSystemUsers", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfSystemUser GetModifiedSystemUsers(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking system-user query with the shared two-argument request.
            object[] results = this.Invoke("GetModifiedSystemUsers", new object[] {
                        creds,
                        modifiedParameters});
            // Returns GetModifiedResponseOfSystemUser from the first deserialized result.
            return ((GetModifiedResponseOfSystemUser)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedSystemUsersAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for system users.
            this.GetModifiedSystemUsersAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedSystemUsersAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily binds OnGetModifiedSystemUsersOperationCompleted to its stored callback.
            if ((this.GetModifiedSystemUsersOperationCompleted == null)) {
                this.GetModifiedSystemUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedSystemUsersOperationCompleted);
            }
            // Queues the system-user request; the call returns before any data arrives.
            this.InvokeAsync("GetModifiedSystemUsers", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedSystemUsersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for system users.
        /// </summary>
        private void OnGetModifiedSystemUsersOperationCompleted(object arg) {
            // Skips raising the event when nothing is subscribed.
            if ((this.GetModifiedSystemUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed event; handlers check Error and Cancelled first.
                this.GetModifiedSystemUsersCompleted(this, new GetModifiedSystemUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedSystemUserContracts", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfSystemUserContract GetModifiedSystemUserContracts(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking system-user-contract query, sending credentials then ModifiedParameters.
            object[] results = this.Invoke("GetModifiedSystemUserContracts", new object[] {
                        creds,
                        modifiedParameters});
            // Casts the first result to GetModifiedResponseOfSystemUserContract.
            return ((GetModifiedResponseOfSystemUserContract)(results[0]));
        }
        
        /// <remarks/>
        public void GetModifiedSystemUserContractsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state overload for system-user contracts.
            this.GetModifiedSystemUserContractsAsync(creds, modifiedParameters, null);
        }
        
        /// <remarks/>
        public void GetModifiedSystemUserContractsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is built once per proxy for this operation and reused afterwards.
            if ((this.GetModifiedSystemUserContractsOperationCompleted == null)) {
                this.GetModifiedSystemUserContractsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedSystemUserContractsOperationCompleted);
            }
            // Starts the request asynchronously; the reply arrives through
            // GetModifiedSystemUserContractsCompleted.
            this.InvokeAsync("GetModifiedSystemUserContracts", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedSystemUserContractsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion adapter for system-user contracts.
        /// </summary>
        private void OnGetModifiedSystemUserContractsOperationCompleted(object arg) {
            // The completion is dropped when no handler is attached.
            if ((this.GetModifiedSystemUserContractsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards results, error, cancellation flag and user state into the typed event
                // args.
                this.GetModifiedSystemUserContractsCompleted(this, new GetModifiedSystemUserContractsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
