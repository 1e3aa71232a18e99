/*
 * Wraps the SOAP operations of one web service so the app can pull records changed on the server
 * and push asset records back. Each operation has a blocking method that passes its arguments to
 * the base class's Invoke and casts the first returned value. It also has two async overloads that
 * start InvokeAsync and report back through a Completed event. Every async path keeps one lazily
 * built SendOrPostCallback field per operation, which sends the base class's completion into a
 * private handler that repackages the outcome as typed event args. Every call takes Credentials;
 * pulls also take ModifiedParameters, and pushes take the entity itself.
 */
namespace NormeTix.Droid.SynchronisationWS {
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// The attribute sets the SOAPAction header and the request and response namespaces. In
        /// document/literal wrapped style the parameters become child elements of a wrapper element
        /// named after the operation, so renaming creds or modifiedParameters changes the XML
        /// element names the server receives.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedSystemUserCouncils", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfSystemUserCouncil GetModifiedSystemUserCouncils(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke looks up this method's SOAP metadata by the name string, so the string must
            // match the C# method name exactly, and the argument array must follow parameter
            // order. The call blocks until the response arrives, and a SOAP fault or transport
            // failure is thrown here as an exception rather than returned.
            object[] results = this.Invoke("GetModifiedSystemUserCouncils", new object[] {
                        creds,
                        modifiedParameters});
            // Invoke returns the deserialized return value first, followed by any out values; with
            // no out parameters the array has one element, and index zero is the typed response.
            return ((GetModifiedResponseOfSystemUserCouncil)(results[0]));
        }
        
        /// <summary>
        /// Passes a null user state, so the completion args carry null in UserState, and that value
        /// cannot be used to tell concurrent calls of this operation apart.
        /// </summary>
        public void GetModifiedSystemUserCouncilsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedSystemUserCouncilsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Returns at once without waiting for the server. The outcome arrives only through
        /// GetModifiedSystemUserCouncilsCompleted, so a handler must be attached for the result to
        /// be seen.
        /// </summary>
        public void GetModifiedSystemUserCouncilsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback delegate is built on first use and stored in the field, so later calls
            // reuse one instance instead of allocating a delegate per request.
            if ((this.GetModifiedSystemUserCouncilsOperationCompleted == null)) {
                this.GetModifiedSystemUserCouncilsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedSystemUserCouncilsOperationCompleted);
            }
            // InvokeAsync captures the synchronization context current at the time of the call and
            // posts the completion callback through it. userState travels with the request and
            // comes back unchanged in the completion args.
            this.InvokeAsync("GetModifiedSystemUserCouncils", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedSystemUserCouncilsOperationCompleted, userState);
        }
        
        /// <summary>
        /// The base class hands this callback an InvokeCompletedEventArgs, and the explicit cast
        /// below depends on that.
        /// </summary>
        private void OnGetModifiedSystemUserCouncilsOperationCompleted(object arg) {
            // With no subscriber the outcome, including any error, is dropped and nothing is
            // thrown on this path.
            if ((this.GetModifiedSystemUserCouncilsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The raw results array is passed on together with Error, Cancelled and UserState,
                // so a failed or cancelled request is reported through those properties instead of
                // an exception.
                this.GetModifiedSystemUserCouncilsCompleted(this, new GetModifiedSystemUserCouncilsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same wire shape as the other pulls: credentials and ModifiedParameters go in and a
        /// company-relationship response comes out; only the action and element names differ.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCompanyRelationships", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCompanyRelationship GetModifiedCompanyRelationships(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks the calling thread for the whole network round trip. Called on the UI thread,
            // it freezes the interface until the server answers or the request times out.
            object[] results = this.Invoke("GetModifiedCompanyRelationships", new object[] {
                        creds,
                        modifiedParameters});
            // A cast of null passes through unchanged, so a response with no content reaches the
            // caller as null rather than failing here.
            return ((GetModifiedResponseOfCompanyRelationship)(results[0]));
        }
        
        /// <summary>
        /// Forwards to the three-argument overload with no state object.
        /// </summary>
        public void GetModifiedCompanyRelationshipsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCompanyRelationshipsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The userState given here is the value CancelAsync takes to abort this particular
        /// request, and it is also what identifies the request in
        /// GetModifiedCompanyRelationshipsCompleted.
        /// </summary>
        public void GetModifiedCompanyRelationshipsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The null test is not synchronized. Two threads starting this operation together may
            // each build a delegate, but both wrap the same handler, so either one gives the same
            // behaviour.
            if ((this.GetModifiedCompanyRelationshipsOperationCompleted == null)) {
                this.GetModifiedCompanyRelationshipsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCompanyRelationshipsOperationCompleted);
            }
            // InvokeAsync reads the SOAP attribute of the blocking method with this name to build
            // the request. Renaming or removing GetModifiedCompanyRelationships breaks this call
            // at run time.
            this.InvokeAsync("GetModifiedCompanyRelationships", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCompanyRelationshipsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs on whatever the captured synchronization context chooses. Handlers may touch UI
        /// objects only when the request was started from the UI thread.
        /// </summary>
        private void OnGetModifiedCompanyRelationshipsOperationCompleted(object arg) {
            // The event is read only when the response arrives, so a handler attached after the
            // request started still receives it.
            if ((this.GetModifiedCompanyRelationshipsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The sender passed is this client instance, which lets one handler serve several
                // clients.
                this.GetModifiedCompanyRelationshipsCompleted(this, new GetModifiedCompanyRelationshipsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls classification records. The request uses the same credentials and
        /// ModifiedParameters pair as every other GetModified operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedClassifications", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfClassification GetModifiedClassifications(Credentials creds, ModifiedParameters modifiedParameters) {
            // A server-side fault comes back as a SoapException, whose message and detail carry
            // the fault content; a network failure comes back as a WebException.
            object[] results = this.Invoke("GetModifiedClassifications", new object[] {
                        creds,
                        modifiedParameters});
            // The cast is tied to the response type in the method signature; if the two ever
            // differ, an InvalidCastException is raised here after a completed round trip.
            return ((GetModifiedResponseOfClassification)(results[0]));
        }
        
        /// <summary>
        /// Shorthand for the state-taking overload with a null state.
        /// </summary>
        public void GetModifiedClassificationsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedClassificationsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Shares its callback field and event only with other calls of this same operation, so its
        /// completions never mix with those of other operations.
        /// </summary>
        public void GetModifiedClassificationsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is built once per client object; a new client starts again with a null
            // field.
            if ((this.GetModifiedClassificationsOperationCompleted == null)) {
                this.GetModifiedClassificationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedClassificationsOperationCompleted);
            }
            // The arguments are captured into the array now, so later changes to the parameter
            // variables do not affect the request already started. Object contents may still be
            // serialized after this line.
            this.InvokeAsync("GetModifiedClassifications", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedClassificationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called once per completed, failed or cancelled request.
        /// </summary>
        private void OnGetModifiedClassificationsOperationCompleted(object arg) {
            // Checking for subscribers first avoids building event args that no one would read.
            if ((this.GetModifiedClassificationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error is non-null when the request threw, and Cancelled is true after
                // CancelAsync with the matching state.
                this.GetModifiedClassificationsCompleted(this, new GetModifiedClassificationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls asset records changed according to the given ModifiedParameters.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssets", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAsset GetModifiedAssets(Credentials creds, ModifiedParameters modifiedParameters) {
            // The ModifiedParameters object is serialized as a child element named
            // modifiedParameters inside the GetModifiedAssets wrapper.
            object[] results = this.Invoke("GetModifiedAssets", new object[] {
                        creds,
                        modifiedParameters});
            // Whatever the server returned for assets is handed back as-is; nothing here merges it
            // into local storage.
            return ((GetModifiedResponseOfAsset)(results[0]));
        }
        
        /// <summary>
        /// Starts the asset pull without a state object.
        /// </summary>
        public void GetModifiedAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Multiple asset pulls can be told apart in GetModifiedAssetsCompleted only by giving each
        /// a distinct userState.
        /// </summary>
        public void GetModifiedAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazy creation keeps client construction cheap for operations that are never called
            // asynchronously.
            if ((this.GetModifiedAssetsOperationCompleted == null)) {
                this.GetModifiedAssetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetsOperationCompleted);
            }
            // The string names the operation, not an event; it must stay equal to the blocking
            // method name above.
            this.InvokeAsync("GetModifiedAssets", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the generic completion into the asset-specific args type so handlers receive a
        /// typed result.
        /// </summary>
        private void OnGetModifiedAssetsOperationCompleted(object arg) {
            // No handler means the downloaded asset data from this request is discarded.
            if ((this.GetModifiedAssetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // All four values come from the base class unchanged.
                this.GetModifiedAssetsCompleted(this, new GetModifiedAssetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pushes one Asset to the server; in place of ModifiedParameters it carries the entity,
        /// serialized as a child element named asset.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateAsset", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfAsset InsertUpdateAsset(Credentials creds, Asset asset) {
            // XmlSerializer turns the Asset's public read/write members into the request body at
            // this point, and a member it cannot serialize fails the call before anything is sent.
            object[] results = this.Invoke("InsertUpdateAsset", new object[] {
                        creds,
                        asset});
            // The insert or update outcome is returned as the operation's own response type.
            return ((InsertUpdateResponseOfAsset)(results[0]));
        }
        
        /// <summary>
        /// Starts the asset push with no state object.
        /// </summary>
        public void InsertUpdateAssetAsync(Credentials creds, Asset asset) {
            this.InsertUpdateAssetAsync(creds, asset, null);
        }
        
        /// <summary>
        /// The asset push finishes only through InsertUpdateAssetCompleted. Code that must know the
        /// write reached the server has to wait for that event and check its Error.
        /// </summary>
        public void InsertUpdateAssetAsync(Credentials creds, Asset asset, object userState) {
            // Gets its own callback field, separate from the asset pull's, so the two operations'
            // completions stay apart.
            if ((this.InsertUpdateAssetOperationCompleted == null)) {
                this.InsertUpdateAssetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateAssetOperationCompleted);
            }
            // The asset is captured by reference here and may be serialized after this method
            // returns, so changing it before completion can alter what is sent.
            this.InvokeAsync("InsertUpdateAsset", new object[] {
                        creds,
                        asset}, this.InsertUpdateAssetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the push result to InsertUpdateAssetCompleted subscribers.
        /// </summary>
        private void OnInsertUpdateAssetOperationCompleted(object arg) {
            // Without a subscriber, a failed push leaves no trace on this path.
            if ((this.InsertUpdateAssetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The push outcome, error or cancellation is wrapped for the typed event.
                this.InsertUpdateAssetCompleted(this, new InsertUpdateAssetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed asset-location records under the same ModifiedParameters contract.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetLocations", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetLocation GetModifiedAssetLocations(Credentials creds, ModifiedParameters modifiedParameters) {
            // Runs synchronously; the element names sent come from the parameter names creds and
            // modifiedParameters.
            object[] results = this.Invoke("GetModifiedAssetLocations", new object[] {
                        creds,
                        modifiedParameters});
            // The first result element holds the location response.
            return ((GetModifiedResponseOfAssetLocation)(results[0]));
        }
        
        /// <summary>
        /// Location pull without state.
        /// </summary>
        public void GetModifiedAssetLocationsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetLocationsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The result is raised on GetModifiedAssetLocationsCompleted.
        /// </summary>
        public void GetModifiedAssetLocationsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Builds the callback for this operation only once.
            if ((this.GetModifiedAssetLocationsOperationCompleted == null)) {
                this.GetModifiedAssetLocationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetLocationsOperationCompleted);
            }
            // The operation name ties this call to GetModifiedAssetLocations's SOAP metadata.
            this.InvokeAsync("GetModifiedAssetLocations", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetLocationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the completed location pull to subscribers.
        /// </summary>
        private void OnGetModifiedAssetLocationsOperationCompleted(object arg) {
            if ((this.GetModifiedAssetLocationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The location response stays inside the results array passed to the args object.
                this.GetModifiedAssetLocationsCompleted(this, new GetModifiedAssetLocationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pushes one AssetLocation, serialized as the assetLocation element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateAssetLocation", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfAssetLocation InsertUpdateAssetLocation(Credentials creds, AssetLocation assetLocation) {
            // Blocks until the server confirms or rejects the location write, and throws on
            // failure.
            object[] results = this.Invoke("InsertUpdateAssetLocation", new object[] {
                        creds,
                        assetLocation});
            // Returns the write outcome for the single location sent.
            return ((InsertUpdateResponseOfAssetLocation)(results[0]));
        }
        
        /// <summary>
        /// Location push without state.
        /// </summary>
        public void InsertUpdateAssetLocationAsync(Credentials creds, AssetLocation assetLocation) {
            this.InsertUpdateAssetLocationAsync(creds, assetLocation, null);
        }
        
        /// <summary>
        /// Completion is reported through InsertUpdateAssetLocationCompleted, so handlers must be
        /// attached to learn whether the write succeeded.
        /// </summary>
        public void InsertUpdateAssetLocationAsync(Credentials creds, AssetLocation assetLocation, object userState) {
            // One delegate per client is reused for every location push.
            if ((this.InsertUpdateAssetLocationOperationCompleted == null)) {
                this.InsertUpdateAssetLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateAssetLocationOperationCompleted);
            }
            // Starts the push; the location object is serialized by the base class.
            this.InvokeAsync("InsertUpdateAssetLocation", new object[] {
                        creds,
                        assetLocation}, this.InsertUpdateAssetLocationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the base class's completion for a location push.
        /// </summary>
        private void OnInsertUpdateAssetLocationOperationCompleted(object arg) {
            if ((this.InsertUpdateAssetLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled describe the push outcome.
                this.InsertUpdateAssetLocationCompleted(this, new InsertUpdateAssetLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed asset definitions.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetDefinitions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetDefinition GetModifiedAssetDefinitions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous round trip for the definitions.
            object[] results = this.Invoke("GetModifiedAssetDefinitions", new object[] {
                        creds,
                        modifiedParameters});
            // The typed definitions response is at index zero.
            return ((GetModifiedResponseOfAssetDefinition)(results[0]));
        }
        
        /// <summary>
        /// Stateless overload of the definitions pull.
        /// </summary>
        public void GetModifiedAssetDefinitionsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetDefinitionsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The outcome goes to GetModifiedAssetDefinitionsCompleted.
        /// </summary>
        public void GetModifiedAssetDefinitionsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedAssetDefinitionsOperationCompleted == null)) {
                this.GetModifiedAssetDefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetDefinitionsOperationCompleted);
            }
            // Queues the definitions request with the shared callback.
            this.InvokeAsync("GetModifiedAssetDefinitions", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetDefinitionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the definitions pull.
        /// </summary>
        private void OnGetModifiedAssetDefinitionsOperationCompleted(object arg) {
            if ((this.GetModifiedAssetDefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetDefinitionsCompleted(this, new GetModifiedAssetDefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed reference records.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedReferences", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfReference GetModifiedReferences(Credentials creds, ModifiedParameters modifiedParameters) {
            // The wrapper element is named after GetModifiedReferences.
            object[] results = this.Invoke("GetModifiedReferences", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the references response.
            return ((GetModifiedResponseOfReference)(results[0]));
        }
        
        public void GetModifiedReferencesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedReferencesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The outcome goes to GetModifiedReferencesCompleted.
        /// </summary>
        public void GetModifiedReferencesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedReferencesOperationCompleted == null)) {
                this.GetModifiedReferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedReferencesOperationCompleted);
            }
            // The name string must match GetModifiedReferences.
            this.InvokeAsync("GetModifiedReferences", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedReferencesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the references pull.
        /// </summary>
        private void OnGetModifiedReferencesOperationCompleted(object arg) {
            if ((this.GetModifiedReferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedReferencesCompleted(this, new GetModifiedReferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed reference items; it has the same shape as the references pull but is a
        /// separate operation with its own response type.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedReferenceItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfReferenceItem GetModifiedReferenceItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking call for reference items.
            object[] results = this.Invoke("GetModifiedReferenceItems", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfReferenceItem)(results[0]));
        }
        
        public void GetModifiedReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedReferenceItemsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Results are raised on GetModifiedReferenceItemsCompleted.
        /// </summary>
        public void GetModifiedReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedReferenceItemsOperationCompleted == null)) {
                this.GetModifiedReferenceItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedReferenceItemsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedReferenceItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedReferenceItemsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the reference-item pull.
        /// </summary>
        private void OnGetModifiedReferenceItemsOperationCompleted(object arg) {
            if ((this.GetModifiedReferenceItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedReferenceItemsCompleted(this, new GetModifiedReferenceItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed links between assets and reference items.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetReferenceItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetReferenceItem GetModifiedAssetReferenceItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous request for asset reference items.
            object[] results = this.Invoke("GetModifiedAssetReferenceItems", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfAssetReferenceItem)(results[0]));
        }
        
        public void GetModifiedAssetReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetReferenceItemsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The outcome is raised on GetModifiedAssetReferenceItemsCompleted.
        /// </summary>
        public void GetModifiedAssetReferenceItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedAssetReferenceItemsOperationCompleted == null)) {
                this.GetModifiedAssetReferenceItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetReferenceItemsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedAssetReferenceItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetReferenceItemsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the asset-reference-item pull.
        /// </summary>
        private void OnGetModifiedAssetReferenceItemsOperationCompleted(object arg) {
            if ((this.GetModifiedAssetReferenceItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetReferenceItemsCompleted(this, new GetModifiedAssetReferenceItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pushes one AssetReferenceItem, serialized as the assetReferenceItem element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateAssetReferenceItem", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfAssetReferenceItem InsertUpdateAssetReferenceItem(Credentials creds, AssetReferenceItem assetReferenceItem) {
            // Blocks until the write is answered, and throws on a fault.
            object[] results = this.Invoke("InsertUpdateAssetReferenceItem", new object[] {
                        creds,
                        assetReferenceItem});
            // Returns the write outcome.
            return ((InsertUpdateResponseOfAssetReferenceItem)(results[0]));
        }
        
        public void InsertUpdateAssetReferenceItemAsync(Credentials creds, AssetReferenceItem assetReferenceItem) {
            this.InsertUpdateAssetReferenceItemAsync(creds, assetReferenceItem, null);
        }
        
        /// <summary>
        /// The push outcome goes only to InsertUpdateAssetReferenceItemCompleted.
        /// </summary>
        public void InsertUpdateAssetReferenceItemAsync(Credentials creds, AssetReferenceItem assetReferenceItem, object userState) {
            if ((this.InsertUpdateAssetReferenceItemOperationCompleted == null)) {
                this.InsertUpdateAssetReferenceItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateAssetReferenceItemOperationCompleted);
            }
            // The item is serialized by the base class when the request is sent.
            this.InvokeAsync("InsertUpdateAssetReferenceItem", new object[] {
                        creds,
                        assetReferenceItem}, this.InsertUpdateAssetReferenceItemOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the asset-reference-item push.
        /// </summary>
        private void OnInsertUpdateAssetReferenceItemOperationCompleted(object arg) {
            if ((this.InsertUpdateAssetReferenceItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateAssetReferenceItemCompleted(this, new InsertUpdateAssetReferenceItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed asset types.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetType GetModifiedAssetTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking request for asset types.
            object[] results = this.Invoke("GetModifiedAssetTypes", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfAssetType)(results[0]));
        }
        
        public void GetModifiedAssetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The outcome goes to GetModifiedAssetTypesCompleted.
        /// </summary>
        public void GetModifiedAssetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedAssetTypesOperationCompleted == null)) {
                this.GetModifiedAssetTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetTypesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedAssetTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetTypesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the asset-type pull.
        /// </summary>
        private void OnGetModifiedAssetTypesOperationCompleted(object arg) {
            if ((this.GetModifiedAssetTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetTypesCompleted(this, new GetModifiedAssetTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed intervention asset types; it is an operation separate from the plain
        /// asset-type pull.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInterventionAssetTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInterventionAssetType GetModifiedInterventionAssetTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous request; the element names follow the parameter names.
            object[] results = this.Invoke("GetModifiedInterventionAssetTypes", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInterventionAssetType)(results[0]));
        }
        
        public void GetModifiedInterventionAssetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInterventionAssetTypesAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Results are raised on GetModifiedInterventionAssetTypesCompleted.
        /// </summary>
        public void GetModifiedInterventionAssetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInterventionAssetTypesOperationCompleted == null)) {
                this.GetModifiedInterventionAssetTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInterventionAssetTypesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedInterventionAssetTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInterventionAssetTypesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the intervention-asset-type pull.
        /// </summary>
        private void OnGetModifiedInterventionAssetTypesOperationCompleted(object arg) {
            if ((this.GetModifiedInterventionAssetTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedInterventionAssetTypesCompleted(this, new GetModifiedInterventionAssetTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Pulls changed asset-type parent records.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetTypeParents", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetTypeParent GetModifiedAssetTypeParents(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking round trip for the parent records.
            object[] results = this.Invoke("GetModifiedAssetTypeParents", new object[] {
                        creds,
                        modifiedParameters});
            // The parents response is at index zero.
            return ((GetModifiedResponseOfAssetTypeParent)(results[0]));
        }
        
        public void GetModifiedAssetTypeParentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetTypeParentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// The outcome is raised on GetModifiedAssetTypeParentsCompleted.
        /// </summary>
        public void GetModifiedAssetTypeParentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedAssetTypeParentsOperationCompleted == null)) {
                this.GetModifiedAssetTypeParentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetTypeParentsOperationCompleted);
            }
            // The operation name must match GetModifiedAssetTypeParents.
            this.InvokeAsync("GetModifiedAssetTypeParents", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetTypeParentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Typed completion for the asset-type-parent pull; without a subscriber the result is
        /// dropped.
        /// </summary>
        private void OnGetModifiedAssetTypeParentsOperationCompleted(object arg) {
            if ((this.GetModifiedAssetTypeParentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetTypeParentsCompleted(this, new GetModifiedAssetTypeParentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
