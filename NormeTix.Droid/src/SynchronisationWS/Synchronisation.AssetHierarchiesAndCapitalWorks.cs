/*
 * Exposes SOAP operations that fetch modified asset classes, groups, hierarchies, contract asset
 * hierarchies, hierarchy levels, items, item assets, contract assets, contract asset types,
 * capital works and capital work tasks, and that send inserts or updates of single item asset,
 * contract asset, capital work and capital work task records. Every operation has a blocking
 * method, which passes credentials plus either a ModifiedParameters filter or one record to the
 * inherited Invoke and casts the first result. Most also have an Async pair that sends the same
 * arguments through InvokeAsync. An async completion goes through a SendOrPostCallback field built
 * on first use, then through a private handler that wraps InvokeCompletedEventArgs in typed event
 * args and raises the operation's Completed event if a handler is attached.
 */
namespace NormeTix.Droid.SynchronisationWS
{
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// The SOAPAction value, the request and response namespaces, literal use and the wrapped
        /// parameter style together set the wire format. The request body is one wrapper element
        /// named after the operation, holding creds and modifiedParameters as literal child
        /// elements in declaration order. These values must match the server's contract exactly, or
        /// the server cannot route or deserialize the call.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetClasses", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetClass GetModifiedAssetClasses(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke looks up this method's attribute metadata by the name string, so the string
            // must equal the C# method name and the array must follow the parameter order. The
            // call blocks until the response arrives, and a SOAP fault comes out of here as an
            // exception rather than as a returned value.
            object[] results = this.Invoke("GetModifiedAssetClasses", new object[] {
                        creds,
                        modifiedParameters});
            // With the wrapped style, the web method's return value is the first element of the
            // results array. A nil response element gives null here, because casting null to a
            // reference type succeeds.
            return ((GetModifiedResponseOfAssetClass)(results[0]));
        }

        /// <summary>
        /// Starts the same call with a null userState, so completion handlers cannot tell
        /// concurrent calls of this operation apart by state.
        /// </summary>
        public void GetModifiedAssetClassesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetClassesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Does not block: the response is delivered later through GetModifiedAssetClassesCompleted
        /// instead of being returned, and userState is passed back unchanged in the event args so
        /// the caller can match a completion to the call that started it.
        /// </summary>
        public void GetModifiedAssetClassesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback delegate is built on the first asynchronous call and then reused by
            // every later call of this operation, instead of a new delegate being made per call.
            if ((this.GetModifiedAssetClassesOperationCompleted == null)) {
                this.GetModifiedAssetClassesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetClassesOperationCompleted);
            }
            // InvokeAsync captures the current synchronization context when the call starts and
            // later posts the callback to it, so a call started on a UI thread completes on that
            // thread. Request errors are not thrown here; they travel in the completion's Error.
            this.InvokeAsync("GetModifiedAssetClasses", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetClassesOperationCompleted, userState);
        }

        /// <summary>
        /// Receives what the base class posts for this operation and turns it into the typed event
        /// args that subscribers see.
        /// </summary>
        private void OnGetModifiedAssetClassesOperationCompleted(object arg) {
            // If no handler is attached, the completion is dropped, including any Error, so a
            // caller using the Async form must subscribe before starting the call.
            if ((this.GetModifiedAssetClassesCompleted != null)) {
                // The cast holds because the base class hands this callback an
                // InvokeCompletedEventArgs.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed on unchanged, so the
                // subscriber must check Error and Cancelled itself before relying on the response
                // held in Results.
                this.GetModifiedAssetClassesCompleted(this, new GetModifiedAssetClassesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Same wire settings as the asset class operation except for the SOAPAction and the
        /// wrapper element name, which must both match the server's GetModifiedAssetGroups
        /// operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetGroups", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetGroup GetModifiedAssetGroups(Credentials creds, ModifiedParameters modifiedParameters) {
            // If this name string were left unchanged from a copied block, Invoke would read
            // another method's attribute and send the wrong SOAPAction.
            object[] results = this.Invoke("GetModifiedAssetGroups", new object[] {
                        creds,
                        modifiedParameters});
            // The first element of the wrapped response, cast to the asset group response type;
            // null if the server sent a nil result.
            return ((GetModifiedResponseOfAssetGroup)(results[0]));
        }

        /// <summary>
        /// Overload that passes a null userState.
        /// </summary>
        public void GetModifiedAssetGroupsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetGroupsAsync(creds, modifiedParameters, null);
        }

        public void GetModifiedAssetGroupsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Built once, on the first asynchronous call, and shared by all later ones.
            if ((this.GetModifiedAssetGroupsOperationCompleted == null)) {
                this.GetModifiedAssetGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetGroupsOperationCompleted);
            }
            // Completion is posted to the delegate above on the context captured when this call
            // starts.
            this.InvokeAsync("GetModifiedAssetGroups", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetGroupsOperationCompleted, userState);
        }

        private void OnGetModifiedAssetGroupsOperationCompleted(object arg) {
            // GetModifiedAssetGroupsCompleted is raised only when a handler is attached; otherwise
            // the outcome, success or failure, is discarded.
            if ((this.GetModifiedAssetGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetGroupsCompleted(this, new GetModifiedAssetGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// SOAPAction and wrapper name for GetModifiedAssetHierarchies; the namespace, literal use
        /// and wrapped style match the other operations here.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetHierarchies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetHierarchy GetModifiedAssetHierarchies(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking round trip. The name string and the argument order must match this method's
            // name and signature.
            object[] results = this.Invoke("GetModifiedAssetHierarchies", new object[] {
                        creds,
                        modifiedParameters});
            // The wrapped return value is the first results element.
            return ((GetModifiedResponseOfAssetHierarchy)(results[0]));
        }

        public void GetModifiedAssetHierarchiesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetHierarchiesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Non-blocking form. The result arrives through GetModifiedAssetHierarchiesCompleted with
        /// userState echoed back.
        /// </summary>
        public void GetModifiedAssetHierarchiesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily creates the shared completion delegate for this operation.
            if ((this.GetModifiedAssetHierarchiesOperationCompleted == null)) {
                this.GetModifiedAssetHierarchiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetHierarchiesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedAssetHierarchies", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetHierarchiesOperationCompleted, userState);
        }

        private void OnGetModifiedAssetHierarchiesOperationCompleted(object arg) {
            // Without a subscriber, nothing observes the result or an Error.
            if ((this.GetModifiedAssetHierarchiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are forwarded untouched, so handlers must inspect them
                // before using the response.
                this.GetModifiedAssetHierarchiesCompleted(this, new GetModifiedAssetHierarchiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Contract asset hierarchies use their own SOAPAction and wrapper element; changing either
        /// without the server would stop the server from recognising the call.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractAssetHierarchies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractAssetHierarchy GetModifiedContractAssetHierarchies(Credentials creds, ModifiedParameters modifiedParameters) {
            // Sends creds and the filter as the two wrapped parameters, in this order, and waits
            // for the reply.
            object[] results = this.Invoke("GetModifiedContractAssetHierarchies", new object[] {
                        creds,
                        modifiedParameters});
            // Cast of the first result to the contract asset hierarchy response type.
            return ((GetModifiedResponseOfContractAssetHierarchy)(results[0]));
        }

        public void GetModifiedContractAssetHierarchiesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedContractAssetHierarchiesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Starts the request and returns at once; the typed Completed event later carries the
        /// outcome.
        /// </summary>
        public void GetModifiedContractAssetHierarchiesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // One delegate is created for this operation on first use and reused afterwards.
            if ((this.GetModifiedContractAssetHierarchiesOperationCompleted == null)) {
                this.GetModifiedContractAssetHierarchiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractAssetHierarchiesOperationCompleted);
            }
            // The callback runs on the synchronization context current at this point, not
            // necessarily on the thread that receives the response.
            this.InvokeAsync("GetModifiedContractAssetHierarchies", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractAssetHierarchiesOperationCompleted, userState);
        }

        private void OnGetModifiedContractAssetHierarchiesOperationCompleted(object arg) {
            // A missing handler means the completion is silently ignored.
            if ((this.GetModifiedContractAssetHierarchiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedContractAssetHierarchiesCompleted(this, new GetModifiedContractAssetHierarchiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// SOAP mapping for GetModifiedAssetHierarchyLevels; the SOAPAction must match the server's
        /// operation of that name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetHierarchyLevels", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetHierarchyLevel GetModifiedAssetHierarchyLevels(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke reads this method's metadata by name, so renaming the method also requires
            // changing this string.
            object[] results = this.Invoke("GetModifiedAssetHierarchyLevels", new object[] {
                        creds,
                        modifiedParameters});
            // Takes the wrapped return value from index zero.
            return ((GetModifiedResponseOfAssetHierarchyLevel)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState, so completions of overlapping calls cannot be told apart
        /// by state.
        /// </summary>
        public void GetModifiedAssetHierarchyLevelsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetHierarchyLevelsAsync(creds, modifiedParameters, null);
        }

        public void GetModifiedAssetHierarchyLevelsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazy creation keeps one callback delegate per operation.
            if ((this.GetModifiedAssetHierarchyLevelsOperationCompleted == null)) {
                this.GetModifiedAssetHierarchyLevelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetHierarchyLevelsOperationCompleted);
            }
            // Failures reach the caller only through the Error of the completion event, not as
            // exceptions from this call.
            this.InvokeAsync("GetModifiedAssetHierarchyLevels", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetHierarchyLevelsOperationCompleted, userState);
        }

        private void OnGetModifiedAssetHierarchyLevelsOperationCompleted(object arg) {
            // The event is raised only if at least one handler is attached.
            if ((this.GetModifiedAssetHierarchyLevelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetHierarchyLevelsCompleted(this, new GetModifiedAssetHierarchyLevelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Wire mapping for GetModifiedAssetHierarchyItems, using the same namespace and wrapped
        /// literal style as the others.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetHierarchyItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetHierarchyItem GetModifiedAssetHierarchyItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks the calling thread for the whole HTTP round trip, so calling this on a UI
            // thread stalls that thread until the reply or a fault.
            object[] results = this.Invoke("GetModifiedAssetHierarchyItems", new object[] {
                        creds,
                        modifiedParameters});
            // First wrapped result, cast to the hierarchy item response type.
            return ((GetModifiedResponseOfAssetHierarchyItem)(results[0]));
        }

        public void GetModifiedAssetHierarchyItemsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetHierarchyItemsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Event-based variant; userState comes back in the completion args unchanged.
        /// </summary>
        public void GetModifiedAssetHierarchyItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is cached after the first asynchronous call of this operation.
            if ((this.GetModifiedAssetHierarchyItemsOperationCompleted == null)) {
                this.GetModifiedAssetHierarchyItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetHierarchyItemsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedAssetHierarchyItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetHierarchyItemsOperationCompleted, userState);
        }

        private void OnGetModifiedAssetHierarchyItemsOperationCompleted(object arg) {
            // No subscriber means the result and any Error are lost.
            if ((this.GetModifiedAssetHierarchyItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args are built from exactly the four values the base class reported.
                this.GetModifiedAssetHierarchyItemsCompleted(this, new GetModifiedAssetHierarchyItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Mapping for GetModifiedAssetHierarchyItemAssets; the SOAPAction and the wrapper element
        /// name come from the same operation name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetHierarchyItemAssets", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetHierarchyItemAsset GetModifiedAssetHierarchyItemAssets(Credentials creds, ModifiedParameters modifiedParameters) {
            // Name string and argument order must stay in step with the method above.
            object[] results = this.Invoke("GetModifiedAssetHierarchyItemAssets", new object[] {
                        creds,
                        modifiedParameters});
            // The response object is the first element of the results array.
            return ((GetModifiedResponseOfAssetHierarchyItemAsset)(results[0]));
        }

        public void GetModifiedAssetHierarchyItemAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetHierarchyItemAssetsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Non-blocking form of the item asset fetch.
        /// </summary>
        public void GetModifiedAssetHierarchyItemAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Delegate creation happens once; later calls reuse the same instance.
            if ((this.GetModifiedAssetHierarchyItemAssetsOperationCompleted == null)) {
                this.GetModifiedAssetHierarchyItemAssetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetHierarchyItemAssetsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedAssetHierarchyItemAssets", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetHierarchyItemAssetsOperationCompleted, userState);
        }

        private void OnGetModifiedAssetHierarchyItemAssetsOperationCompleted(object arg) {
            // Raising is skipped entirely when nothing is subscribed.
            if ((this.GetModifiedAssetHierarchyItemAssetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedAssetHierarchyItemAssetsCompleted(this, new GetModifiedAssetHierarchyItemAssetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Write operation. The wrapped request carries creds and one AssetHierarchyItemAsset
        /// record instead of a ModifiedParameters filter, so the record is serialized as a literal
        /// child element of the request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateAssetHierarchyItemAsset", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfAssetHierarchyItemAsset InsertUpdateAssetHierarchyItemAsset(Credentials creds, AssetHierarchyItemAsset assetHierarchyItemAsset) {
            // Sends the single record and blocks until the server answers or faults.
            object[] results = this.Invoke("InsertUpdateAssetHierarchyItemAsset", new object[] {
                        creds,
                        assetHierarchyItemAsset});
            // The server's insert-or-update response is the first wrapped result.
            return ((InsertUpdateResponseOfAssetHierarchyItemAsset)(results[0]));
        }

        /// <summary>
        /// Starts the write with a null userState.
        /// </summary>
        public void InsertUpdateAssetHierarchyItemAssetAsync(Credentials creds, AssetHierarchyItemAsset assetHierarchyItemAsset) {
            this.InsertUpdateAssetHierarchyItemAssetAsync(creds, assetHierarchyItemAsset, null);
        }

        /// <summary>
        /// Asynchronous write. The outcome arrives through
        /// InsertUpdateAssetHierarchyItemAssetCompleted, and a failed write shows up only as that
        /// event's Error.
        /// </summary>
        public void InsertUpdateAssetHierarchyItemAssetAsync(Credentials creds, AssetHierarchyItemAsset assetHierarchyItemAsset, object userState) {
            // Completion delegate for the write, created on first use.
            if ((this.InsertUpdateAssetHierarchyItemAssetOperationCompleted == null)) {
                this.InsertUpdateAssetHierarchyItemAssetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateAssetHierarchyItemAssetOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateAssetHierarchyItemAsset", new object[] {
                        creds,
                        assetHierarchyItemAsset}, this.InsertUpdateAssetHierarchyItemAssetOperationCompleted, userState);
        }

        private void OnInsertUpdateAssetHierarchyItemAssetOperationCompleted(object arg) {
            // If nothing listens, the caller never learns whether the write succeeded or failed.
            if ((this.InsertUpdateAssetHierarchyItemAssetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateAssetHierarchyItemAssetCompleted(this, new InsertUpdateAssetHierarchyItemAssetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Read operation for contract assets, with the same namespace and wrapped literal
        /// settings.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractAssets", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractAsset GetModifiedContractAssets(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking call with creds and the filter as the wrapped parameters.
            object[] results = this.Invoke("GetModifiedContractAssets", new object[] {
                        creds,
                        modifiedParameters});
            // First results element, cast to the contract asset response type.
            return ((GetModifiedResponseOfContractAsset)(results[0]));
        }

        public void GetModifiedContractAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedContractAssetsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Starts the fetch and returns immediately; the result arrives through
        /// GetModifiedContractAssetsCompleted.
        /// </summary>
        public void GetModifiedContractAssetsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Lazily created and reused completion delegate.
            if ((this.GetModifiedContractAssetsOperationCompleted == null)) {
                this.GetModifiedContractAssetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractAssetsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedContractAssets", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractAssetsOperationCompleted, userState);
        }

        private void OnGetModifiedContractAssetsOperationCompleted(object arg) {
            // Handler presence is checked before building event args, so no args object is
            // allocated when nobody listens.
            if ((this.GetModifiedContractAssetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedContractAssetsCompleted(this, new GetModifiedContractAssetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Write operation for one ContractAsset, serialized as the second wrapped child element
        /// after creds.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateContractAsset", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfContractAsset InsertUpdateContractAsset(Credentials creds, ContractAsset contractAsset) {
            // Blocks until the server acknowledges the contract asset or returns a fault, which is
            // thrown here.
            object[] results = this.Invoke("InsertUpdateContractAsset", new object[] {
                        creds,
                        contractAsset});
            // The insert-or-update response is taken from the first results element.
            return ((InsertUpdateResponseOfContractAsset)(results[0]));
        }

        public void InsertUpdateContractAssetAsync(Credentials creds, ContractAsset contractAsset) {
            this.InsertUpdateContractAssetAsync(creds, contractAsset, null);
        }

        /// <summary>
        /// Asynchronous write. A failure is reported only through the completion event's Error.
        /// </summary>
        public void InsertUpdateContractAssetAsync(Credentials creds, ContractAsset contractAsset, object userState) {
            // The delegate is made once for this operation.
            if ((this.InsertUpdateContractAssetOperationCompleted == null)) {
                this.InsertUpdateContractAssetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateContractAssetOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateContractAsset", new object[] {
                        creds,
                        contractAsset}, this.InsertUpdateContractAssetOperationCompleted, userState);
        }

        private void OnInsertUpdateContractAssetOperationCompleted(object arg) {
            // An unsubscribed write completion is discarded without trace.
            if ((this.InsertUpdateContractAssetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateContractAssetCompleted(this, new InsertUpdateContractAssetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Read mapping for contract asset types; its SOAPAction must equal the server's operation
        /// identifier.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractAssetTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractAssetType GetModifiedContractAssetTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous call; the name string selects this method's own attribute metadata.
            object[] results = this.Invoke("GetModifiedContractAssetTypes", new object[] {
                        creds,
                        modifiedParameters});
            // Returns the wrapped result at index zero.
            return ((GetModifiedResponseOfContractAssetType)(results[0]));
        }

        public void GetModifiedContractAssetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedContractAssetTypesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Event-based fetch of contract asset types; userState is returned unchanged with the
        /// outcome.
        /// </summary>
        public void GetModifiedContractAssetTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Callback delegate cached after first use.
            if ((this.GetModifiedContractAssetTypesOperationCompleted == null)) {
                this.GetModifiedContractAssetTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractAssetTypesOperationCompleted);
            }
            this.InvokeAsync("GetModifiedContractAssetTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractAssetTypesOperationCompleted, userState);
        }

        private void OnGetModifiedContractAssetTypesOperationCompleted(object arg) {
            // The event is raised only when a handler exists.
            if ((this.GetModifiedContractAssetTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedContractAssetTypesCompleted(this, new GetModifiedContractAssetTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Read mapping for capital works, sharing the namespace and wrapped literal style with all
        /// other operations here.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorks", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWork GetModifiedCapitalWorks(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking request with creds and the filter, in parameter order.
            object[] results = this.Invoke("GetModifiedCapitalWorks", new object[] {
                        creds,
                        modifiedParameters});
            // Cast of the first wrapped result to the capital work response type.
            return ((GetModifiedResponseOfCapitalWork)(results[0]));
        }

        public void GetModifiedCapitalWorksAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCapitalWorksAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Non-blocking capital work fetch, completed through GetModifiedCapitalWorksCompleted.
        /// </summary>
        public void GetModifiedCapitalWorksAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // One delegate per operation, built lazily.
            if ((this.GetModifiedCapitalWorksOperationCompleted == null)) {
                this.GetModifiedCapitalWorksOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorksOperationCompleted);
            }
            this.InvokeAsync("GetModifiedCapitalWorks", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorksOperationCompleted, userState);
        }

        private void OnGetModifiedCapitalWorksOperationCompleted(object arg) {
            // A completion with no listener, including a failed one, goes unnoticed.
            if ((this.GetModifiedCapitalWorksCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedCapitalWorksCompleted(this, new GetModifiedCapitalWorksCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Write mapping for one CapitalWork record, which is carried as the second wrapped
        /// element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWork", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWork InsertUpdateCapitalWork(Credentials creds, CapitalWork capitalWork) {
            // Sends the capital work and waits for the server's reply; a fault is thrown from
            // here.
            object[] results = this.Invoke("InsertUpdateCapitalWork", new object[] {
                        creds,
                        capitalWork});
            // The insert-or-update response is the first element of the results.
            return ((InsertUpdateResponseOfCapitalWork)(results[0]));
        }

        public void InsertUpdateCapitalWorkAsync(Credentials creds, CapitalWork capitalWork) {
            this.InsertUpdateCapitalWorkAsync(creds, capitalWork, null);
        }

        /// <summary>
        /// Asynchronous capital work write; success or failure is reported only by the completion
        /// event.
        /// </summary>
        public void InsertUpdateCapitalWorkAsync(Credentials creds, CapitalWork capitalWork, object userState) {
            // Completion delegate created on first use and then reused.
            if ((this.InsertUpdateCapitalWorkOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateCapitalWork", new object[] {
                        creds,
                        capitalWork}, this.InsertUpdateCapitalWorkOperationCompleted, userState);
        }

        private void OnInsertUpdateCapitalWorkOperationCompleted(object arg) {
            // Without a subscriber the write's outcome is dropped.
            if ((this.InsertUpdateCapitalWorkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InsertUpdateCapitalWorkCompleted(this, new InsertUpdateCapitalWorkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Read mapping for capital work tasks; like the others, the SOAPAction and wrapper element
        /// must match the server.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkTasks", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkTask GetModifiedCapitalWorkTasks(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch with creds and the filter as wrapped parameters.
            object[] results = this.Invoke("GetModifiedCapitalWorkTasks", new object[] {
                        creds,
                        modifiedParameters});
            // First results element, cast to the capital work task response type.
            return ((GetModifiedResponseOfCapitalWorkTask)(results[0]));
        }

        public void GetModifiedCapitalWorkTasksAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCapitalWorkTasksAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Event-based form; the outcome arrives through GetModifiedCapitalWorkTasksCompleted along
        /// with userState.
        /// </summary>
        public void GetModifiedCapitalWorkTasksAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The delegate is built lazily and shared by later calls.
            if ((this.GetModifiedCapitalWorkTasksOperationCompleted == null)) {
                this.GetModifiedCapitalWorkTasksOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkTasksOperationCompleted);
            }
            this.InvokeAsync("GetModifiedCapitalWorkTasks", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkTasksOperationCompleted, userState);
        }

        private void OnGetModifiedCapitalWorkTasksOperationCompleted(object arg) {
            // Raised only when a handler is attached.
            if ((this.GetModifiedCapitalWorkTasksCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedCapitalWorkTasksCompleted(this, new GetModifiedCapitalWorkTasksCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Write mapping for one CapitalWorkTask record, sent after creds inside the wrapper
        /// element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkTask", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkTask InsertUpdateCapitalWorkTask(Credentials creds, CapitalWorkTask capitalWorkTask) {
            // Blocks until the task is acknowledged or a fault is thrown.
            object[] results = this.Invoke("InsertUpdateCapitalWorkTask", new object[] {
                        creds,
                        capitalWorkTask});
            // The insert-or-update response is read from index zero of the results.
            return ((InsertUpdateResponseOfCapitalWorkTask)(results[0]));
        }

        /// <summary>
        /// Starts the task write without blocking and passes a null userState, so its completion
        /// carries no caller state.
        /// </summary>
        public void InsertUpdateCapitalWorkTaskAsync(Credentials creds, CapitalWorkTask capitalWorkTask) {
            this.InsertUpdateCapitalWorkTaskAsync(creds, capitalWorkTask, null);
        }

       }
}
