/*
 * Client-side SOAP operations over HTTP that sync clients and several kinds of documents with a
 * remote service: general, capital work, capital work task, contract, asset, job and inspection
 * documents. Most operations come as a blocking method and a pair of Async overloads. The blocking
 * method passes its arguments to the base class's Invoke and casts the first result. The Async
 * overloads start the same exchange through InvokeAsync, using a SendOrPostCallback field that is
 * created on first use. When an asynchronous exchange ends, the base class calls that callback,
 * which copies the outcome into operation-specific event args and raises the matching Completed
 * event if it has subscribers. The operation name string given to Invoke and InvokeAsync must
 * equal the name of the attributed C# method, because the base class finds the SOAP metadata by
 * that name.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Completion callback for the asynchronous GetModifiedClients exchange. The base class
        /// hands over the outcome as a plain object, which is cast back to InvokeCompletedEventArgs
        /// so that its Results, Error, Cancelled and UserState can be copied into the typed event
        /// args.
        /// </summary>
        private void OnGetModifiedClientsOperationCompleted(object arg) {
            // With no subscriber, the outcome of the call, including any Error, is dropped without
            // notice. Testing for null first avoids a NullReferenceException from raising an event
            // that nobody handles.
            if ((this.GetModifiedClientsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The sender is this proxy, so one handler attached to several proxies can tell
                // which one finished. UserState returns whatever object the caller gave to the
                // Async overload, or null when the short overload was used.
                this.GetModifiedClientsCompleted(this, new GetModifiedClientsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Binding for the call. The first argument is the SOAPAction header value, and both
        /// namespaces qualify the request and response wrapper elements. Literal means the XML
        /// follows the schema with no SOAP encoding. Wrapped places creds and client inside a
        /// single element named after the operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateClient", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfClient InsertUpdateClient(Credentials creds, Client client) {
            // Invoke blocks the calling thread until the response arrives or fails. It serializes
            // the array entries into the wrapped parameters by position, so their order must match
            // the method signature. A SOAP fault returned by the server surfaces here as a
            // SoapException.
            object[] results = this.Invoke("InsertUpdateClient", new object[] {
                        creds,
                        client});
            // With the Wrapped style and no out parameters, the returned array holds only the
            // return value. Index 0 is therefore the response object.
            return ((InsertUpdateResponseOfClient)(results[0]));
        }
        
        /// <summary>
        /// Starts the upload with a null user state. The completion handler then cannot tell this
        /// call apart from others started the same way.
        /// </summary>
        public void InsertUpdateClientAsync(Credentials creds, Client client) {
            this.InsertUpdateClientAsync(creds, client, null);
        }

        /// <summary>
        /// Returns once the request is queued, and the result arrives later through
        /// InsertUpdateClientCompleted. Subscribe before calling this method, otherwise the outcome
        /// is lost when the completion callback finds no handler.
        /// </summary>
        public void InsertUpdateClientAsync(Credentials creds, Client client, object userState) {
            // The callback delegate is created on first use and kept in a field, so later calls
            // reuse it instead of allocating a new delegate each time.
            if ((this.InsertUpdateClientOperationCompleted == null)) {
                this.InsertUpdateClientOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateClientOperationCompleted);
            }
            // InvokeAsync captures the caller's current synchronization context. The callback, and
            // with it the Completed event, is therefore posted back to that context, for example a
            // UI thread, when one exists.
            this.InvokeAsync("InsertUpdateClient", new object[] {
                        creds,
                        client}, this.InsertUpdateClientOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs after the InsertUpdateClient exchange ends, whether it succeeded, failed or was
        /// cancelled. All three cases arrive through the same arguments and are told apart only by
        /// Error and Cancelled.
        /// </summary>
        private void OnInsertUpdateClientOperationCompleted(object arg) {
            if ((this.InsertUpdateClientCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is passed on unchanged, so handlers should check Error and Cancelled
                // before relying on the returned response.
                this.InsertUpdateClientCompleted(this, new InsertUpdateClientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same binding settings as the other operations. Only the SOAPAction value and the
        /// operation name differ, and both must stay in step with what the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfDocument GetModifiedDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Asks the server for documents selected by modifiedParameters. No filtering or
            // merging happens in this method; the returned set is whatever the server sends.
            object[] results = this.Invoke("GetModifiedDocuments", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfDocument)(results[0]));
        }
        
        /// <summary>
        /// Starts the fetch with a null user state. Use the three-argument overload to tag
        /// overlapping fetches so their completions can be matched up.
        /// </summary>
        public void GetModifiedDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Trace for GetModifiedDocumentsAsync(c, p, s): it stores the callback if needed, and
        /// InvokeAsync sends c and p. On completion, OnGetModifiedDocumentsOperationCompleted
        /// receives args whose UserState is s and forwards them to GetModifiedDocumentsCompleted.
        /// </summary>
        public void GetModifiedDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedDocumentsOperationCompleted == null)) {
                this.GetModifiedDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedDocumentsOperationCompleted);
            }
            // The operation name passed here is also how the base class locates the SOAP attribute
            // on GetModifiedDocuments. Renaming the C# method without changing this string breaks
            // the call.
            this.InvokeAsync("GetModifiedDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Repackages the base-class outcome into GetModifiedDocumentsCompletedEventArgs and does
        /// no other work.
        /// </summary>
        private void OnGetModifiedDocumentsOperationCompleted(object arg) {
            // Without a subscriber, the fetched documents are discarded once the exchange ends.
            if ((this.GetModifiedDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedDocumentsCompleted(this, new GetModifiedDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Mirrors the InsertUpdateClient binding, with the document as the second wrapped
        /// parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfDocument InsertUpdateDocument(Credentials creds, Document document) {
            // Nothing here inspects the document before it goes to the serializer. A null document
            // is sent exactly as given.
            object[] results = this.Invoke("InsertUpdateDocument", new object[] {
                        creds,
                        document});
            // The server's insert-or-update response comes back as the single return value at
            // index 0.
            return ((InsertUpdateResponseOfDocument)(results[0]));
        }
        
        /// <summary>
        /// Short overload that supplies null as the user state.
        /// </summary>
        public void InsertUpdateDocumentAsync(Credentials creds, Document document) {
            this.InsertUpdateDocumentAsync(creds, document, null);
        }
        
        /// <summary>
        /// Non-blocking counterpart of InsertUpdateDocument; the response is delivered through
        /// InsertUpdateDocumentCompleted.
        /// </summary>
        public void InsertUpdateDocumentAsync(Credentials creds, Document document, object userState) {
            // The field stays null until the first asynchronous upload of this kind. Nothing else
            // shown here depends on it being set earlier.
            if ((this.InsertUpdateDocumentOperationCompleted == null)) {
                this.InsertUpdateDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateDocumentOperationCompleted);
            }
            // The array carries creds and then document, the same order as in the synchronous
            // call, because the base class maps entries to parameters by position.
            this.InvokeAsync("InsertUpdateDocument", new object[] {
                        creds,
                        document}, this.InsertUpdateDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called by the base class with the finished InsertUpdateDocument exchange as an untyped
        /// argument.
        /// </summary>
        private void OnInsertUpdateDocumentOperationCompleted(object arg) {
            if ((this.InsertUpdateDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A cancelled or failed upload still raises the event, with Cancelled or Error
                // set, so handlers must not assume the document reached the server.
                this.InsertUpdateDocumentCompleted(this, new InsertUpdateDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// SOAPAction and wrapper namespace for the capital work document fetch. The strings passed
        /// to Invoke and InvokeAsync below must keep the C# method name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkDocument GetModifiedCapitalWorkDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Same shape as GetModifiedDocuments, differing only in the operation name and the
            // response type it is cast to.
            object[] results = this.Invoke("GetModifiedCapitalWorkDocuments", new object[] {
                        creds,
                        modifiedParameters});
            // If the deserialized result is not a GetModifiedResponseOfCapitalWorkDocument, this
            // cast throws InvalidCastException.
            return ((GetModifiedResponseOfCapitalWorkDocument)(results[0]));
        }
        
        /// <summary>
        /// Forwards with a null user state.
        /// </summary>
        public void GetModifiedCapitalWorkDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCapitalWorkDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Completion goes to GetModifiedCapitalWorkDocumentsCompleted, which is separate from the
        /// event for ordinary documents. A handler on one event does not see results from the
        /// other.
        /// </summary>
        public void GetModifiedCapitalWorkDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Each operation has its own callback field, so creating this one does not affect any
            // other operation.
            if ((this.GetModifiedCapitalWorkDocumentsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkDocumentsOperationCompleted);
            }
            // The passed callback is the stored field, not a new delegate, so each asynchronous
            // fetch of this kind shares one delegate instance.
            this.InvokeAsync("GetModifiedCapitalWorkDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the untyped outcome into GetModifiedCapitalWorkDocumentsCompletedEventArgs for
        /// subscribers.
        /// </summary>
        private void OnGetModifiedCapitalWorkDocumentsOperationCompleted(object arg) {
            // Outcomes are silently ignored while nobody is subscribed.
            if ((this.GetModifiedCapitalWorkDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetModifiedCapitalWorkDocumentsCompleted(this, new GetModifiedCapitalWorkDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for uploading one capital work document, in the same style as the other
        /// InsertUpdate operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkDocument InsertUpdateCapitalWorkDocument(Credentials creds, CapitalWorkDocument capitalWorkDocument) {
            // Blocks until the server replies, and throws on transport errors or SOAP faults
            // instead of returning a status.
            object[] results = this.Invoke("InsertUpdateCapitalWorkDocument", new object[] {
                        creds,
                        capitalWorkDocument});
            // Entry 0 holds the typed insert-or-update response for the capital work document.
            return ((InsertUpdateResponseOfCapitalWorkDocument)(results[0]));
        }
        
        /// <summary>
        /// Supplies null as the user state.
        /// </summary>
        public void InsertUpdateCapitalWorkDocumentAsync(Credentials creds, CapitalWorkDocument capitalWorkDocument) {
            this.InsertUpdateCapitalWorkDocumentAsync(creds, capitalWorkDocument, null);
        }
        
        /// <summary>
        /// Queues the capital work document upload and returns at once. The callback field is
        /// created on the first call only.
        /// </summary>
        public void InsertUpdateCapitalWorkDocumentAsync(Credentials creds, CapitalWorkDocument capitalWorkDocument, object userState) {
            if ((this.InsertUpdateCapitalWorkDocumentOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkDocumentOperationCompleted);
            }
            // The operation name must match InsertUpdateCapitalWorkDocument so the base class can
            // find its binding attribute.
            this.InvokeAsync("InsertUpdateCapitalWorkDocument", new object[] {
                        creds,
                        capitalWorkDocument}, this.InsertUpdateCapitalWorkDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished capital work upload and raises
        /// InsertUpdateCapitalWorkDocumentCompleted.
        /// </summary>
        private void OnInsertUpdateCapitalWorkDocumentOperationCompleted(object arg) {
            if ((this.InsertUpdateCapitalWorkDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The user state from the starting call is handed back unchanged, so a caller can
                // use it to match this completion to its request.
                this.InsertUpdateCapitalWorkDocumentCompleted(this, new InsertUpdateCapitalWorkDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for fetching changed capital work task documents. Like the other fetches, it
        /// takes credentials and a ModifiedParameters value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCapitalWorkTaskDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCapitalWorkTaskDocument GetModifiedCapitalWorkTaskDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Serializes creds and modifiedParameters as the two wrapped children of the request
            // element, in that order.
            object[] results = this.Invoke("GetModifiedCapitalWorkTaskDocuments", new object[] {
                        creds,
                        modifiedParameters});
            // The cast picks the task-document response type; the element names come from the
            // service description.
            return ((GetModifiedResponseOfCapitalWorkTaskDocument)(results[0]));
        }
        
        /// <summary>
        /// Convenience overload with a null user state.
        /// </summary>
        public void GetModifiedCapitalWorkTaskDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedCapitalWorkTaskDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Starts the task document fetch without blocking. Errors are not thrown here; they come
        /// back in the completion event's Error.
        /// </summary>
        public void GetModifiedCapitalWorkTaskDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedCapitalWorkTaskDocumentsOperationCompleted == null)) {
                this.GetModifiedCapitalWorkTaskDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedCapitalWorkTaskDocumentsOperationCompleted);
            }
            // Ties the request to the stored callback and the caller's state for later delivery.
            this.InvokeAsync("GetModifiedCapitalWorkTaskDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedCapitalWorkTaskDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the task document fetch outcome through
        /// GetModifiedCapitalWorkTaskDocumentsCompleted.
        /// </summary>
        private void OnGetModifiedCapitalWorkTaskDocumentsOperationCompleted(object arg) {
            if ((this.GetModifiedCapitalWorkTaskDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // All four fields are copied as received, so a cancelled call arrives with
                // Cancelled true and the caller's UserState still attached.
                this.GetModifiedCapitalWorkTaskDocumentsCompleted(this, new GetModifiedCapitalWorkTaskDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for uploading a capital work task document. Its wrapped parameter is named
        /// capitalWorkTaskDocument after the C# parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateCapitalWorkTaskDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfCapitalWorkTaskDocument InsertUpdateCapitalWorkTaskDocument(Credentials creds, CapitalWorkTaskDocument capitalWorkTaskDocument) {
            // Sends the task document and waits for the server's insert-or-update reply.
            object[] results = this.Invoke("InsertUpdateCapitalWorkTaskDocument", new object[] {
                        creds,
                        capitalWorkTaskDocument});
            // Returns the reply typed as InsertUpdateResponseOfCapitalWorkTaskDocument.
            return ((InsertUpdateResponseOfCapitalWorkTaskDocument)(results[0]));
        }
        
        /// <summary>
        /// Forwards with null as the user state.
        /// </summary>
        public void InsertUpdateCapitalWorkTaskDocumentAsync(Credentials creds, CapitalWorkTaskDocument capitalWorkTaskDocument) {
            this.InsertUpdateCapitalWorkTaskDocumentAsync(creds, capitalWorkTaskDocument, null);
        }
        
        /// <summary>
        /// Queues the task document upload; the reply arrives via
        /// InsertUpdateCapitalWorkTaskDocumentCompleted.
        /// </summary>
        public void InsertUpdateCapitalWorkTaskDocumentAsync(Credentials creds, CapitalWorkTaskDocument capitalWorkTaskDocument, object userState) {
            // The callback delegate is built lazily here and then reused for every later task
            // document upload.
            if ((this.InsertUpdateCapitalWorkTaskDocumentOperationCompleted == null)) {
                this.InsertUpdateCapitalWorkTaskDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateCapitalWorkTaskDocumentOperationCompleted);
            }
            // Argument order matches the synchronous overload: credentials first, then the task
            // document.
            this.InvokeAsync("InsertUpdateCapitalWorkTaskDocument", new object[] {
                        creds,
                        capitalWorkTaskDocument}, this.InsertUpdateCapitalWorkTaskDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for the task document upload.
        /// </summary>
        private void OnInsertUpdateCapitalWorkTaskDocumentOperationCompleted(object arg) {
            if ((this.InsertUpdateCapitalWorkTaskDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers receive the proxy as sender and the typed args built from the
                // base-class outcome.
                this.InsertUpdateCapitalWorkTaskDocumentCompleted(this, new InsertUpdateCapitalWorkTaskDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the contract document fetch, with the same namespaces, Literal use and
        /// Wrapped style as the rest.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractDocument GetModifiedContractDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of contract documents selected by modifiedParameters.
            object[] results = this.Invoke("GetModifiedContractDocuments", new object[] {
                        creds,
                        modifiedParameters});
            // Index 0 is the contract document response, because the wrapped reply has no out
            // parameters.
            return ((GetModifiedResponseOfContractDocument)(results[0]));
        }
        
        /// <summary>
        /// Starts the fetch with a null user state.
        /// </summary>
        public void GetModifiedContractDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedContractDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Asynchronous contract document fetch; completion is posted back through the captured
        /// synchronization context.
        /// </summary>
        public void GetModifiedContractDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedContractDocumentsOperationCompleted == null)) {
                this.GetModifiedContractDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedContractDocumentsOperationCompleted);
            }
            // The operation name string must match GetModifiedContractDocuments exactly, including
            // case.
            this.InvokeAsync("GetModifiedContractDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedContractDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetModifiedContractDocumentsCompleted after the exchange ends.
        /// </summary>
        private void OnGetModifiedContractDocumentsOperationCompleted(object arg) {
            if ((this.GetModifiedContractDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds the typed args from the base class's outcome without examining any of its
                // fields.
                this.GetModifiedContractDocumentsCompleted(this, new GetModifiedContractDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for uploading one contract document.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateContractDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfContractDocument InsertUpdateContractDocument(Credentials creds, ContractDocument contractDocument) {
            // Sends credentials and the contract document, and blocks until the reply or an
            // exception.
            object[] results = this.Invoke("InsertUpdateContractDocument", new object[] {
                        creds,
                        contractDocument});
            // Casts the single result to the contract insert-or-update response type.
            return ((InsertUpdateResponseOfContractDocument)(results[0]));
        }
        
        /// <summary>
        /// Null user state overload.
        /// </summary>
        public void InsertUpdateContractDocumentAsync(Credentials creds, ContractDocument contractDocument) {
            this.InsertUpdateContractDocumentAsync(creds, contractDocument, null);
        }
        
        /// <summary>
        /// Queues the contract document upload and returns without waiting.
        /// </summary>
        public void InsertUpdateContractDocumentAsync(Credentials creds, ContractDocument contractDocument, object userState) {
            if ((this.InsertUpdateContractDocumentOperationCompleted == null)) {
                this.InsertUpdateContractDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateContractDocumentOperationCompleted);
            }
            // Uses the cached callback so the outcome is routed to
            // OnInsertUpdateContractDocumentOperationCompleted.
            this.InvokeAsync("InsertUpdateContractDocument", new object[] {
                        creds,
                        contractDocument}, this.InsertUpdateContractDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles the end of a contract document upload, whether it succeeded or failed.
        /// </summary>
        private void OnInsertUpdateContractDocumentOperationCompleted(object arg) {
            if ((this.InsertUpdateContractDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The event fires even when Error is set, so handlers must check it before
                // trusting the response.
                this.InsertUpdateContractDocumentCompleted(this, new InsertUpdateContractDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the asset document fetch.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAssetDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAssetDocument GetModifiedAssetDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking call that returns asset documents chosen by the server from
            // modifiedParameters.
            object[] results = this.Invoke("GetModifiedAssetDocuments", new object[] {
                        creds,
                        modifiedParameters});
            // Entry 0 is the whole asset document response object.
            return ((GetModifiedResponseOfAssetDocument)(results[0]));
        }
        
        /// <summary>
        /// Forwards with null as the user state.
        /// </summary>
        public void GetModifiedAssetDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedAssetDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Non-blocking asset document fetch; subscribe to GetModifiedAssetDocumentsCompleted
        /// beforehand.
        /// </summary>
        public void GetModifiedAssetDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedAssetDocumentsOperationCompleted == null)) {
                this.GetModifiedAssetDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedAssetDocumentsOperationCompleted);
            }
            // The callback passed here decides which event the outcome reaches, so it must be the
            // asset callback field.
            this.InvokeAsync("GetModifiedAssetDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedAssetDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Routes the asset fetch outcome to its typed event.
        /// </summary>
        private void OnGetModifiedAssetDocumentsOperationCompleted(object arg) {
            if ((this.GetModifiedAssetDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies Results, Error, Cancelled and UserState into
                // GetModifiedAssetDocumentsCompletedEventArgs.
                this.GetModifiedAssetDocumentsCompleted(this, new GetModifiedAssetDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for uploading an asset document.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateAssetDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfAssetDocument InsertUpdateAssetDocument(Credentials creds, AssetDocument assetDocument) {
            // Sends the asset document; the array order defines which wrapped parameter each value
            // fills.
            object[] results = this.Invoke("InsertUpdateAssetDocument", new object[] {
                        creds,
                        assetDocument});
            // Returns the server's insert-or-update response for the asset document.
            return ((InsertUpdateResponseOfAssetDocument)(results[0]));
        }
        
        /// <summary>
        /// Null user state overload.
        /// </summary>
        public void InsertUpdateAssetDocumentAsync(Credentials creds, AssetDocument assetDocument) {
            this.InsertUpdateAssetDocumentAsync(creds, assetDocument, null);
        }
        
        /// <summary>
        /// Starts the asset document upload without blocking.
        /// </summary>
        public void InsertUpdateAssetDocumentAsync(Credentials creds, AssetDocument assetDocument, object userState) {
            if ((this.InsertUpdateAssetDocumentOperationCompleted == null)) {
                this.InsertUpdateAssetDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateAssetDocumentOperationCompleted);
            }
            // The operation name is used to find the SOAP binding on InsertUpdateAssetDocument.
            this.InvokeAsync("InsertUpdateAssetDocument", new object[] {
                        creds,
                        assetDocument}, this.InsertUpdateAssetDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for asset document uploads.
        /// </summary>
        private void OnInsertUpdateAssetDocumentOperationCompleted(object arg) {
            if ((this.InsertUpdateAssetDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers get the proxy as sender and the typed result args.
                this.InsertUpdateAssetDocumentCompleted(this, new InsertUpdateAssetDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the job document fetch.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedJobDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfJobDocument GetModifiedJobDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks while the server returns job documents matching modifiedParameters.
            object[] results = this.Invoke("GetModifiedJobDocuments", new object[] {
                        creds,
                        modifiedParameters});
            // Casts the lone return value to the job document response type.
            return ((GetModifiedResponseOfJobDocument)(results[0]));
        }
        
        /// <summary>
        /// Forwards with null as the user state.
        /// </summary>
        public void GetModifiedJobDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedJobDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Asynchronous job document fetch with a caller-supplied user state.
        /// </summary>
        public void GetModifiedJobDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedJobDocumentsOperationCompleted == null)) {
                this.GetModifiedJobDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedJobDocumentsOperationCompleted);
            }
            // Hands the request, the cached callback and the state to the base class for
            // background processing.
            this.InvokeAsync("GetModifiedJobDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedJobDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetModifiedJobDocumentsCompleted when the job fetch ends.
        /// </summary>
        private void OnGetModifiedJobDocumentsOperationCompleted(object arg) {
            if ((this.GetModifiedJobDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The job fetch outcome is passed on unchanged, including any error.
                this.GetModifiedJobDocumentsCompleted(this, new GetModifiedJobDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for uploading a job document.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateJobDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfJobDocument InsertUpdateJobDocument(Credentials creds, JobDocument jobDocument) {
            // Sends the job document and waits for the reply.
            object[] results = this.Invoke("InsertUpdateJobDocument", new object[] {
                        creds,
                        jobDocument});
            // Index 0 holds the job document insert-or-update response.
            return ((InsertUpdateResponseOfJobDocument)(results[0]));
        }
        
        /// <summary>
        /// Null user state overload.
        /// </summary>
        public void InsertUpdateJobDocumentAsync(Credentials creds, JobDocument jobDocument) {
            this.InsertUpdateJobDocumentAsync(creds, jobDocument, null);
        }
        
        /// <summary>
        /// Queues the job document upload; the reply arrives via InsertUpdateJobDocumentCompleted.
        /// </summary>
        public void InsertUpdateJobDocumentAsync(Credentials creds, JobDocument jobDocument, object userState) {
            if ((this.InsertUpdateJobDocumentOperationCompleted == null)) {
                this.InsertUpdateJobDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateJobDocumentOperationCompleted);
            }
            // Argument order is credentials, then the job document, matching the synchronous call.
            this.InvokeAsync("InsertUpdateJobDocument", new object[] {
                        creds,
                        jobDocument}, this.InsertUpdateJobDocumentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles the end of a job document upload.
        /// </summary>
        private void OnInsertUpdateJobDocumentOperationCompleted(object arg) {
            if ((this.InsertUpdateJobDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds InsertUpdateJobDocumentCompletedEventArgs from the raw outcome and raises
                // the event.
                this.InsertUpdateJobDocumentCompleted(this, new InsertUpdateJobDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for the inspection document fetch.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionDocuments", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionDocument GetModifiedInspectionDocuments(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocking fetch of inspection documents selected by modifiedParameters.
            object[] results = this.Invoke("GetModifiedInspectionDocuments", new object[] {
                        creds,
                        modifiedParameters});
            // Casts entry 0 to the inspection document response type.
            return ((GetModifiedResponseOfInspectionDocument)(results[0]));
        }
        
        /// <summary>
        /// Starts the fetch with a null user state.
        /// </summary>
        public void GetModifiedInspectionDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionDocumentsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Non-blocking inspection document fetch; the outcome reaches
        /// GetModifiedInspectionDocumentsCompleted.
        /// </summary>
        public void GetModifiedInspectionDocumentsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            if ((this.GetModifiedInspectionDocumentsOperationCompleted == null)) {
                this.GetModifiedInspectionDocumentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionDocumentsOperationCompleted);
            }
            // The name string must equal GetModifiedInspectionDocuments for the binding lookup to
            // succeed.
            this.InvokeAsync("GetModifiedInspectionDocuments", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionDocumentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for inspection document fetches.
        /// </summary>
        private void OnGetModifiedInspectionDocumentsOperationCompleted(object arg) {
            if ((this.GetModifiedInspectionDocumentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers receive the typed args along with the caller's original user state.
                this.GetModifiedInspectionDocumentsCompleted(this, new GetModifiedInspectionDocumentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Binding for uploading an inspection document.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionDocument", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionDocument InsertUpdateInspectionDocument(Credentials creds, InspectionDocument inspectionDocument) {
            // Sends credentials and the inspection document, then blocks until the reply or a
            // fault.
            object[] results = this.Invoke("InsertUpdateInspectionDocument", new object[] {
                        creds,
                        inspectionDocument});
            // Returns the inspection document insert-or-update response taken from index 0.
            return ((InsertUpdateResponseOfInspectionDocument)(results[0]));
        }
        
        /// <summary>
        /// Short overload that starts the inspection document upload with a null user state, in the
        /// same way as the other two-argument Async methods.
        /// </summary>
        public void InsertUpdateInspectionDocumentAsync(Credentials creds, InspectionDocument inspectionDocument) {
            this.InsertUpdateInspectionDocumentAsync(creds, inspectionDocument, null);
        }
    }
}
