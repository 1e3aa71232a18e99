/*
 * Exposes a group of SOAP service operations as typed client calls. The operations cover
 * inspection route roads and their inspection types, inspection groups, inspection statuses,
 * photos, settings and timesheets. Each operation has the same four members: a blocking method
 * that sends through Invoke and casts the first reply value, a short async overload that forwards
 * a null user state, and a full async overload that lazily creates a reusable SendOrPostCallback
 * and starts InvokeAsync. The fourth member is a private handler that raises the operation's
 * Completed event. Every request carries a Credentials object as its first argument.
 */
namespace NormeTix.Droid.SynchronisationWS {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Xml.Schema;
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The action string is sent as the SOAPAction of the request and must equal the service's
        /// action exactly. Literal use with the Wrapped style serializes both arguments as child
        /// elements of one request element named after the operation, in the given request
        /// namespace, and reads the reply from the matching response element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionRouteRoads", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionRouteRoad GetModifiedInspectionRouteRoads(Credentials creds, ModifiedParameters modifiedParameters) {
            // Invoke finds this method's SOAP metadata by the name passed, so that string must
            // stay equal to the method name. It serializes the array in parameter order and blocks
            // the calling thread until the reply arrives. A SOAP fault is raised as a
            // SoapException, so a caller on a UI thread stalls for the whole round trip.
            object[] results = this.Invoke("GetModifiedInspectionRouteRoads", new object[] {
                        creds,
                        modifiedParameters});
            // The reply array holds the return value at index 0, ahead of any out or ref values. A
            // null entry casts without error, so callers should be ready for a null response
            // object.
            return ((GetModifiedResponseOfInspectionRouteRoad)(results[0]));
        }
        
        /// <summary>
        /// Passes null as the user state, so the Completed event arguments carry null in UserState.
        /// Use the three-argument overload when several concurrent calls must be told apart in one
        /// handler.
        /// </summary>
        public void GetModifiedInspectionRouteRoadsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionRouteRoadsAsync(creds, modifiedParameters, null);
        }
        
        /// <summary>
        /// Starts the request without blocking. The outcome arrives only through the
        /// GetModifiedInspectionRouteRoadsCompleted event, never as a return value.
        /// </summary>
        public void GetModifiedInspectionRouteRoadsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The delegate is built on the first async call and then kept in the field. Every
            // later call of this operation on the same instance reuses it, and it always targets
            // the private handler below.
            if ((this.GetModifiedInspectionRouteRoadsOperationCompleted == null)) {
                this.GetModifiedInspectionRouteRoadsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionRouteRoadsOperationCompleted);
            }
            // InvokeAsync returns at once and runs the request in the background. When the request
            // finishes, fails or is cancelled, the callback is posted through the synchronization
            // context current at this call, so a call started on the UI thread completes there.
            // userState travels unchanged to the event arguments.
            this.InvokeAsync("GetModifiedInspectionRouteRoads", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionRouteRoadsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished async request of this operation and converts the library's
        /// generic completion data into this operation's own event arguments.
        /// </summary>
        private void OnGetModifiedInspectionRouteRoadsOperationCompleted(object arg) {
            // If no handler is attached when the reply arrives, the result, error or cancellation
            // is dropped silently. Subscribe before starting the call.
            if ((this.GetModifiedInspectionRouteRoadsCompleted != null)) {
                // InvokeAsync always hands its callback an InvokeCompletedEventArgs, so this cast
                // holds for every callback that this class creates.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState pass through unchanged. A failed request
                // reports its exception in Error rather than throwing here, so handlers should
                // check Error and Cancelled before reading the result.
                this.GetModifiedInspectionRouteRoadsCompleted(this, new GetModifiedInspectionRouteRoadsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The action is split over two string literals that C# joins into one constant. An edit
        /// must keep the halves joined with no added characters, or the action no longer matches
        /// the service.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionRouteRoadInspection" +
            "Types", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionRouteRoadInspectionType GetModifiedInspectionRouteRoadInspectionTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // The same blocking round trip as the route road query, with the same credentials and
            // modification parameters. The reply element is deserialized as the inspection-type
            // response instead.
            object[] results = this.Invoke("GetModifiedInspectionRouteRoadInspectionTypes", new object[] {
                        creds,
                        modifiedParameters});
            // Index 0 is the return value. A missing reply element yields null here rather than an
            // exception.
            return ((GetModifiedResponseOfInspectionRouteRoadInspectionType)(results[0]));
        }
        
        /// <summary>
        /// Forwards with a null user state, so the Completed event cannot tell this call from other
        /// calls of the same operation.
        /// </summary>
        public void GetModifiedInspectionRouteRoadInspectionTypesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            this.GetModifiedInspectionRouteRoadInspectionTypesAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedInspectionRouteRoadInspectionTypesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The callback is created once per instance and shared by all later async calls of
            // this operation.
            if ((this.GetModifiedInspectionRouteRoadInspectionTypesOperationCompleted == null)) {
                this.GetModifiedInspectionRouteRoadInspectionTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionRouteRoadInspectionTypesOperationCompleted);
            }
            // Returns immediately. The reply, error or cancellation reaches the caller only
            // through GetModifiedInspectionRouteRoadInspectionTypesCompleted.
            this.InvokeAsync("GetModifiedInspectionRouteRoadInspectionTypes", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionRouteRoadInspectionTypesOperationCompleted, userState);
        }
        
        private void OnGetModifiedInspectionRouteRoadInspectionTypesOperationCompleted(object arg) {
            // Without a subscriber, the finished call's outcome is discarded.
            if ((this.GetModifiedInspectionRouteRoadInspectionTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the raw completion data in the inspection-type event arguments, keeping
                // the error and cancellation flags intact.
                this.GetModifiedInspectionRouteRoadInspectionTypesCompleted(this, new GetModifiedInspectionRouteRoadInspectionTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Insert-or-update operations send one entity in place of modification parameters. The
        /// entity becomes the second child element of the wrapped request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionRouteRoad", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionRouteRoad InsertUpdateInspectionRouteRoad(Credentials creds, InspectionRouteRoad inspectionRouteRoad) {
            // Argument order in the array must match the parameter order, credentials first and
            // then the route road, because Invoke serializes by position.
            object[] results = this.Invoke("InsertUpdateInspectionRouteRoad", new object[] {
                        creds,
                        inspectionRouteRoad});
            // The reply is the insert-or-update response for a route road, cast from the first
            // reply value.
            return ((InsertUpdateResponseOfInspectionRouteRoad)(results[0]));
        }
        
        public void InsertUpdateInspectionRouteRoadAsync(Credentials creds, InspectionRouteRoad inspectionRouteRoad) {
            // Forwards with a null user state, leaving UserState empty in the completion event.
            this.InsertUpdateInspectionRouteRoadAsync(creds, inspectionRouteRoad, null);
        }
        
        /// <summary>
        /// Starts the save without blocking. Until the Completed event fires, the caller has no
        /// response object for the route road.
        /// </summary>
        public void InsertUpdateInspectionRouteRoadAsync(Credentials creds, InspectionRouteRoad inspectionRouteRoad, object userState) {
            // Lazy creation keeps one callback delegate for all async saves of route roads on this
            // instance.
            if ((this.InsertUpdateInspectionRouteRoadOperationCompleted == null)) {
                this.InsertUpdateInspectionRouteRoadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionRouteRoadOperationCompleted);
            }
            // The entity is serialized when the request is built, so the caller should not change
            // it until the request has been sent.
            this.InvokeAsync("InsertUpdateInspectionRouteRoad", new object[] {
                        creds,
                        inspectionRouteRoad}, this.InsertUpdateInspectionRouteRoadOperationCompleted, userState);
        }
        
        private void OnInsertUpdateInspectionRouteRoadOperationCompleted(object arg) {
            // An unhandled completion is lost, including any error the service returned.
            if ((this.InsertUpdateInspectionRouteRoadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the outcome into the route road save event arguments, and UserState
                // identifies which save finished.
                this.InsertUpdateInspectionRouteRoadCompleted(this, new InsertUpdateInspectionRouteRoadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Queries inspection groups using the same modification-parameter request shape as the
        /// other GetModified operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionGroups", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionGroup GetModifiedInspectionGroups(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks until the service answers or Invoke throws.
            object[] results = this.Invoke("GetModifiedInspectionGroups", new object[] {
                        creds,
                        modifiedParameters});
            // The cast matches the group response type. A null reply element gives null.
            return ((GetModifiedResponseOfInspectionGroup)(results[0]));
        }
        
        public void GetModifiedInspectionGroupsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // A null user state means handlers cannot match this completion to a particular
            // request.
            this.GetModifiedInspectionGroupsAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedInspectionGroupsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // The shared callback is created on first use only.
            if ((this.GetModifiedInspectionGroupsOperationCompleted == null)) {
                this.GetModifiedInspectionGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionGroupsOperationCompleted);
            }
            // Non-blocking. The result arrives through GetModifiedInspectionGroupsCompleted on the
            // context captured here.
            this.InvokeAsync("GetModifiedInspectionGroups", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionGroupsOperationCompleted, userState);
        }
        
        private void OnGetModifiedInspectionGroupsOperationCompleted(object arg) {
            // Skips notification when no handler is attached.
            if ((this.GetModifiedInspectionGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the group query's results and status through to subscribers unchanged.
                this.GetModifiedInspectionGroupsCompleted(this, new GetModifiedInspectionGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves one inspection group with the same wrapped, literal request layout as the other
        /// insert-or-update operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionGroup", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionGroup InsertUpdateInspectionGroup(Credentials creds, InspectionGroup inspectionGroup) {
            // The group is serialized as the second element after the credentials.
            object[] results = this.Invoke("InsertUpdateInspectionGroup", new object[] {
                        creds,
                        inspectionGroup});
            // Returns the group insert-or-update response held at index 0 of the reply.
            return ((InsertUpdateResponseOfInspectionGroup)(results[0]));
        }
        
        public void InsertUpdateInspectionGroupAsync(Credentials creds, InspectionGroup inspectionGroup) {
            // Forwards with a null user state.
            this.InsertUpdateInspectionGroupAsync(creds, inspectionGroup, null);
        }
        
        public void InsertUpdateInspectionGroupAsync(Credentials creds, InspectionGroup inspectionGroup, object userState) {
            // One callback delegate serves every async group save on this instance.
            if ((this.InsertUpdateInspectionGroupOperationCompleted == null)) {
                this.InsertUpdateInspectionGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionGroupOperationCompleted);
            }
            // Returns at once. The save outcome comes only through
            // InsertUpdateInspectionGroupCompleted.
            this.InvokeAsync("InsertUpdateInspectionGroup", new object[] {
                        creds,
                        inspectionGroup}, this.InsertUpdateInspectionGroupOperationCompleted, userState);
        }
        
        private void OnInsertUpdateInspectionGroupOperationCompleted(object arg) {
            // A group save that completes with no subscriber reports nothing, not even failures.
            if ((this.InsertUpdateInspectionGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion so handlers see Error and Cancelled alongside the result.
                this.InsertUpdateInspectionGroupCompleted(this, new InsertUpdateInspectionGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Queries inspection statuses with the same request and reply layout as the other
        /// GetModified operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionStatuses", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionStatus GetModifiedInspectionStatuses(Credentials creds, ModifiedParameters modifiedParameters) {
            // Synchronous round trip that holds the caller's thread until the reply is
            // deserialized.
            object[] results = this.Invoke("GetModifiedInspectionStatuses", new object[] {
                        creds,
                        modifiedParameters});
            // Cast to the status response. A null entry passes through as null.
            return ((GetModifiedResponseOfInspectionStatus)(results[0]));
        }
        
        public void GetModifiedInspectionStatusesAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state, so concurrent status queries cannot be distinguished in the event.
            this.GetModifiedInspectionStatusesAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedInspectionStatusesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Creates the status callback once and reuses it afterwards.
            if ((this.GetModifiedInspectionStatusesOperationCompleted == null)) {
                this.GetModifiedInspectionStatusesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedInspectionStatusesOperationCompleted);
            }
            // Starts the status query in the background and passes userState through to the event.
            this.InvokeAsync("GetModifiedInspectionStatuses", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedInspectionStatusesOperationCompleted, userState);
        }
        
        private void OnGetModifiedInspectionStatusesOperationCompleted(object arg) {
            // Outcome discarded when no handler is attached.
            if ((this.GetModifiedInspectionStatusesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the status event with the untouched completion data.
                this.GetModifiedInspectionStatusesCompleted(this, new GetModifiedInspectionStatusesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves one inspection status through the insert-or-update pattern.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateInspectionStatus", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfInspectionStatus InsertUpdateInspectionStatus(Credentials creds, InspectionStatus inspectionStatus) {
            // Credentials come first and the status second, matching the method's parameter order.
            object[] results = this.Invoke("InsertUpdateInspectionStatus", new object[] {
                        creds,
                        inspectionStatus});
            // Returns the status insert-or-update response from the first reply value.
            return ((InsertUpdateResponseOfInspectionStatus)(results[0]));
        }
        
        public void InsertUpdateInspectionStatusAsync(Credentials creds, InspectionStatus inspectionStatus) {
            // Forwards with a null user state.
            this.InsertUpdateInspectionStatusAsync(creds, inspectionStatus, null);
        }
        
        public void InsertUpdateInspectionStatusAsync(Credentials creds, InspectionStatus inspectionStatus, object userState) {
            // Lazily creates the shared completion callback.
            if ((this.InsertUpdateInspectionStatusOperationCompleted == null)) {
                this.InsertUpdateInspectionStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateInspectionStatusOperationCompleted);
            }
            // Non-blocking save. The reply comes through InsertUpdateInspectionStatusCompleted.
            this.InvokeAsync("InsertUpdateInspectionStatus", new object[] {
                        creds,
                        inspectionStatus}, this.InsertUpdateInspectionStatusOperationCompleted, userState);
        }
        
        private void OnInsertUpdateInspectionStatusOperationCompleted(object arg) {
            // Nothing is raised when no handler is attached.
            if ((this.InsertUpdateInspectionStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the result, error, cancellation flag and user state into the status save
                // event.
                this.InsertUpdateInspectionStatusCompleted(this, new InsertUpdateInspectionStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This photo query and the one without thumbnails take the same parameters and return the
        /// same response type, but they use separate action strings. The service decides what each
        /// reply contains, and code that reads one reply type can read the other.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPhotos", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPhoto GetModifiedPhotos(Credentials creds, ModifiedParameters modifiedParameters) {
            // Blocks for the full photo reply, which can take longer than the record-only queries
            // when photo data is large.
            object[] results = this.Invoke("GetModifiedPhotos", new object[] {
                        creds,
                        modifiedParameters});
            // The reply is the shared photo response type, or null if the element is missing.
            return ((GetModifiedResponseOfPhoto)(results[0]));
        }
        
        public void GetModifiedPhotosAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Null user state, so completions of separate photo queries look alike.
            this.GetModifiedPhotosAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedPhotosAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // Shares one callback across all async photo queries on this instance.
            if ((this.GetModifiedPhotosOperationCompleted == null)) {
                this.GetModifiedPhotosOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedPhotosOperationCompleted);
            }
            // Starts the photo query in the background. The result arrives through
            // GetModifiedPhotosCompleted.
            this.InvokeAsync("GetModifiedPhotos", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedPhotosOperationCompleted, userState);
        }
        
        private void OnGetModifiedPhotosOperationCompleted(object arg) {
            // Results are dropped when no handler is attached.
            if ((this.GetModifiedPhotosCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the photo query event with the completion data unchanged.
                this.GetModifiedPhotosCompleted(this, new GetModifiedPhotosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same request and reply types as the full photo query. Only the action and operation name
        /// differ, so a mix-up between the two names still compiles and deserializes.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPhotosWithoutThumbnails", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPhoto GetModifiedPhotosWithoutThumbnails(Credentials creds, ModifiedParameters modifiedParameters) {
            // The name passed here selects this method's metadata, including the thumbnail-free
            // action.
            object[] results = this.Invoke("GetModifiedPhotosWithoutThumbnails", new object[] {
                        creds,
                        modifiedParameters});
            // The cast uses the same photo response type as the full query.
            return ((GetModifiedResponseOfPhoto)(results[0]));
        }
        
        public void GetModifiedPhotosWithoutThumbnailsAsync(Credentials creds, ModifiedParameters modifiedParameters) {
            // Forwards with a null user state.
            this.GetModifiedPhotosWithoutThumbnailsAsync(creds, modifiedParameters, null);
        }
        
        public void GetModifiedPhotosWithoutThumbnailsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState) {
            // This operation keeps its own callback field, separate from the full photo query, so
            // each query raises its own event.
            if ((this.GetModifiedPhotosWithoutThumbnailsOperationCompleted == null)) {
                this.GetModifiedPhotosWithoutThumbnailsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetModifiedPhotosWithoutThumbnailsOperationCompleted);
            }
            // Returns immediately. The reply comes through
            // GetModifiedPhotosWithoutThumbnailsCompleted.
            this.InvokeAsync("GetModifiedPhotosWithoutThumbnails", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedPhotosWithoutThumbnailsOperationCompleted, userState);
        }
        
        private void OnGetModifiedPhotosWithoutThumbnailsOperationCompleted(object arg) {
            // Completion is ignored when no handler is attached.
            if ((this.GetModifiedPhotosWithoutThumbnailsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the outcome in the thumbnail-free photo event arguments.
                this.GetModifiedPhotosWithoutThumbnailsCompleted(this, new GetModifiedPhotosWithoutThumbnailsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends one photo entity for insert or update. The whole object, including any data it
        /// carries, is serialized into the request body.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdatePhoto", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfPhoto InsertUpdatePhoto(Credentials creds, Photo photo) {
            // Credentials first and the photo second, matching parameter order.
            object[] results = this.Invoke("InsertUpdatePhoto", new object[] {
                        creds,
                        photo});
            // Returns the photo insert-or-update response.
            return ((InsertUpdateResponseOfPhoto)(results[0]));
        }
        
        public void InsertUpdatePhotoAsync(Credentials creds, Photo photo) {
            // Forwards with a null user state.
            this.InsertUpdatePhotoAsync(creds, photo, null);
        }
        
        public void InsertUpdatePhotoAsync(Credentials creds, Photo photo, object userState) {
            // Creates the photo save callback once per instance.
            if ((this.InsertUpdatePhotoOperationCompleted == null)) {
                this.InsertUpdatePhotoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdatePhotoOperationCompleted);
            }
            // Non-blocking upload. The caller learns the outcome only from
            // InsertUpdatePhotoCompleted.
            this.InvokeAsync("InsertUpdatePhoto", new object[] {
                        creds,
                        photo}, this.InsertUpdatePhotoOperationCompleted, userState);
        }
        
        private void OnInsertUpdatePhotoOperationCompleted(object arg) {
            // A finished upload with no handler reports nothing.
            if ((this.InsertUpdatePhotoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the photo save event with the unchanged completion values.
                this.InsertUpdatePhotoCompleted(this, new InsertUpdatePhotoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Unlike the GetModified operations, this one takes a plain array of integer ids and
        /// returns a bare Photo array with no response wrapper. An empty id array still makes a
        /// full round trip.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetPhotosWithURLsForIDs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Photo[] GetPhotosWithURLsForIDs(Credentials creds, int[] ids) {
            // The id array is serialized as the second wrapped element after the credentials.
            object[] results = this.Invoke("GetPhotosWithURLsForIDs", new object[] {
                        creds,
                        ids});
            // The first reply value is cast straight to a Photo array, which may be null if the
            // reply element is absent.
            return ((Photo[])(results[0]));
        }
        
        public void GetPhotosWithURLsForIDsAsync(Credentials creds, int[] ids) {
            // Forwards with a null user state.
            this.GetPhotosWithURLsForIDsAsync(creds, ids, null);
        }
        
        public void GetPhotosWithURLsForIDsAsync(Credentials creds, int[] ids, object userState) {
            // Lazily creates the shared callback for id lookups.
            if ((this.GetPhotosWithURLsForIDsOperationCompleted == null)) {
                this.GetPhotosWithURLsForIDsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetPhotosWithURLsForIDsOperationCompleted);
            }
            // Starts the id lookup in the background. The photos arrive through
            // GetPhotosWithURLsForIDsCompleted.
            this.InvokeAsync("GetPhotosWithURLsForIDs", new object[] {
                        creds,
                        ids}, this.GetPhotosWithURLsForIDsOperationCompleted, userState);
        }
        
        private void OnGetPhotosWithURLsForIDsOperationCompleted(object arg) {
            // The lookup result is lost when no handler is attached.
            if ((this.GetPhotosWithURLsForIDsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the raw results to the id-lookup event arguments together with error and
                // cancellation state.
                this.GetPhotosWithURLsForIDsCompleted(this, new GetPhotosWithURLsForIDsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves a single setting. The setting list operation below sends a whole list in one
        /// request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateSetting", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfSetting InsertUpdateSetting(Credentials creds, Setting setting) {
            // Credentials first and the setting second.
            object[] results = this.Invoke("InsertUpdateSetting", new object[] {
                        creds,
                        setting});
            // Returns the setting insert-or-update response.
            return ((InsertUpdateResponseOfSetting)(results[0]));
        }
        
        public void InsertUpdateSettingAsync(Credentials creds, Setting setting) {
            // Forwards with a null user state.
            this.InsertUpdateSettingAsync(creds, setting, null);
        }
        
        public void InsertUpdateSettingAsync(Credentials creds, Setting setting, object userState) {
            // One callback delegate per instance for setting saves.
            if ((this.InsertUpdateSettingOperationCompleted == null)) {
                this.InsertUpdateSettingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateSettingOperationCompleted);
            }
            // Non-blocking. The reply arrives through InsertUpdateSettingCompleted.
            this.InvokeAsync("InsertUpdateSetting", new object[] {
                        creds,
                        setting}, this.InsertUpdateSettingOperationCompleted, userState);
        }
        
        private void OnInsertUpdateSettingOperationCompleted(object arg) {
            // Dropped silently when no handler is attached.
            if ((this.InsertUpdateSettingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the setting save event with unchanged completion data.
                this.InsertUpdateSettingCompleted(this, new InsertUpdateSettingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a whole SettingList in one request, so several settings cost one round trip
        /// instead of one call each.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateSettingList", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfSettingList InsertUpdateSettingList(Credentials creds, SettingList settingList) {
            // The list object is serialized as one wrapped element after the credentials.
            object[] results = this.Invoke("InsertUpdateSettingList", new object[] {
                        creds,
                        settingList});
            // The reply type is the list-level response, separate from the single-setting
            // response.
            return ((InsertUpdateResponseOfSettingList)(results[0]));
        }
        
        public void InsertUpdateSettingListAsync(Credentials creds, SettingList settingList) {
            // Forwards with a null user state.
            this.InsertUpdateSettingListAsync(creds, settingList, null);
        }
        
        public void InsertUpdateSettingListAsync(Credentials creds, SettingList settingList, object userState) {
            // Lazily creates the setting list callback.
            if ((this.InsertUpdateSettingListOperationCompleted == null)) {
                this.InsertUpdateSettingListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateSettingListOperationCompleted);
            }
            // Starts the list save without blocking.
            this.InvokeAsync("InsertUpdateSettingList", new object[] {
                        creds,
                        settingList}, this.InsertUpdateSettingListOperationCompleted, userState);
        }
        
        private void OnInsertUpdateSettingListOperationCompleted(object arg) {
            // Ignored when no handler is attached.
            if ((this.InsertUpdateSettingListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the list save outcome to InsertUpdateSettingListCompleted subscribers.
                this.InsertUpdateSettingListCompleted(this, new InsertUpdateSettingListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves a timesheet entity. Its items are sent separately by InsertUpdateTimesheetItem,
        /// each as its own request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateTimesheet", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfTimesheet InsertUpdateTimesheet(Credentials creds, Timesheet timesheet) {
            // Credentials first and the timesheet second.
            object[] results = this.Invoke("InsertUpdateTimesheet", new object[] {
                        creds,
                        timesheet});
            // Returns the timesheet insert-or-update response.
            return ((InsertUpdateResponseOfTimesheet)(results[0]));
        }
        
        public void InsertUpdateTimesheetAsync(Credentials creds, Timesheet timesheet) {
            // Forwards with a null user state.
            this.InsertUpdateTimesheetAsync(creds, timesheet, null);
        }
        
        public void InsertUpdateTimesheetAsync(Credentials creds, Timesheet timesheet, object userState) {
            // Creates the timesheet callback once and reuses it.
            if ((this.InsertUpdateTimesheetOperationCompleted == null)) {
                this.InsertUpdateTimesheetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateTimesheetOperationCompleted);
            }
            // Non-blocking. The reply comes through InsertUpdateTimesheetCompleted.
            this.InvokeAsync("InsertUpdateTimesheet", new object[] {
                        creds,
                        timesheet}, this.InsertUpdateTimesheetOperationCompleted, userState);
        }
        
        private void OnInsertUpdateTimesheetOperationCompleted(object arg) {
            // No notification without a handler.
            if ((this.InsertUpdateTimesheetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the timesheet save event with the unchanged completion values.
                this.InsertUpdateTimesheetCompleted(this, new InsertUpdateTimesheetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves one timesheet item per request with the same insert-or-update layout.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateTimesheetItem", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfTimesheetItem InsertUpdateTimesheetItem(Credentials creds, TimesheetItem timesheetItem) {
            // Credentials first and the timesheet item second, as Invoke serializes by position.
            object[] results = this.Invoke("InsertUpdateTimesheetItem", new object[] {
                        creds,
                        timesheetItem});
            // Returns the timesheet item insert-or-update response.
            return ((InsertUpdateResponseOfTimesheetItem)(results[0]));
        }
        
        public void InsertUpdateTimesheetItemAsync(Credentials creds, TimesheetItem timesheetItem) {
            // Forwards with a null user state.
            this.InsertUpdateTimesheetItemAsync(creds, timesheetItem, null);
        }
        
        public void InsertUpdateTimesheetItemAsync(Credentials creds, TimesheetItem timesheetItem, object userState) {
            // Lazily creates the item save callback for this instance.
            if ((this.InsertUpdateTimesheetItemOperationCompleted == null)) {
                this.InsertUpdateTimesheetItemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInsertUpdateTimesheetItemOperationCompleted);
            }
            // Starts the item save in the background. The outcome arrives through
            // InsertUpdateTimesheetItemCompleted.
            this.InvokeAsync("InsertUpdateTimesheetItem", new object[] {
                        creds,
                        timesheetItem}, this.InsertUpdateTimesheetItemOperationCompleted, userState);
        }
        
        private void OnInsertUpdateTimesheetItemOperationCompleted(object arg) {
            // If no handler is attached, the item save result and any error are discarded.
            if ((this.InsertUpdateTimesheetItemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the outcome in the timesheet item event arguments, leaving callers to
                // check Error and Cancelled before reading the result.
                this.InsertUpdateTimesheetItemCompleted(this, new InsertUpdateTimesheetItemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
