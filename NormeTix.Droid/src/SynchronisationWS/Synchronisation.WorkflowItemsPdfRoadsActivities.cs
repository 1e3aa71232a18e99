using System;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.ComponentModel;
using System.Threading;

namespace NormeTix.Droid.SynchronisationWS
{
    public partial class Synchronisation : SoapHttpClientProtocol
    {
        /// <summary>
        /// Starts GetModifiedWorkflowItems without blocking and returns at once. The reply comes
        /// later through GetModifiedWorkflowItemsCompleted, where userState is handed back
        /// unchanged so a caller running several requests can tell the replies apart.
        /// </summary>
        public void GetModifiedWorkflowItemsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            // The delegate is built only on the first call and kept in the field, so every later
            // call on this client reuses the same callback object instead of allocating a new one.
            if ((this.GetModifiedWorkflowItemsOperationCompleted == null))
            {
                this.GetModifiedWorkflowItemsOperationCompleted = new SendOrPostCallback(this.OnGetModifiedWorkflowItemsOperationCompleted);
            }
            // The name string must match the attributed client method for this operation, because
            // InvokeAsync looks up the message layout by that name. The array must follow that
            // method's parameter order, creds first and modifiedParameters second.
            this.InvokeAsync("GetModifiedWorkflowItems", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedWorkflowItemsOperationCompleted, userState);
        }

        /// <summary>
        /// InvokeAsync calls this when the call finishes, on the synchronization context captured
        /// when the call started; a call started on the UI thread therefore reports back on the UI
        /// thread.
        /// </summary>
        private void OnGetModifiedWorkflowItemsOperationCompleted(object arg)
        {
            // If nobody has subscribed, the reply, including any failure, is dropped without
            // notice.
            if ((this.GetModifiedWorkflowItemsCompleted != null))
            {
                // InvokeAsync passes InvokeCompletedEventArgs to this callback, so the cast holds.
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // The typed args are raised for failures and cancellations too, so a handler
                // should check Error and Cancelled before relying on the result; the sender is
                // this client instance.
                this.GetModifiedWorkflowItemsCompleted(this, new GetModifiedWorkflowItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Document/literal, wrapped style: the arguments become child elements of a single element
        /// named after the operation in the request namespace, and the reply is read from the
        /// matching response wrapper. The first attribute argument is the SOAPAction header value.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedWorkflowItemDefaultMovements", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfWorkflowItemDefaultMovement GetModifiedWorkflowItemDefaultMovements(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // Invoke blocks the calling thread until the server answers or the client's Timeout
            // elapses. A SOAP fault is thrown as a SoapException and transport failures also
            // surface as exceptions, so there is no error return value to test.
            object[] results = this.Invoke("GetModifiedWorkflowItemDefaultMovements", new object[] {
                        creds,
                        modifiedParameters});
            // In wrapped style, element 0 holds the operation's return value; out or ref
            // parameters would follow it, and this operation has none.
            return ((GetModifiedResponseOfWorkflowItemDefaultMovement)(results[0]));
        }

        /// <summary>
        /// Same as the three-argument overload with a null userState, so the completion event
        /// carries no per-call tag.
        /// </summary>
        public void GetModifiedWorkflowItemDefaultMovementsAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedWorkflowItemDefaultMovementsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Follows the same lazy-callback-then-InvokeAsync pattern and reports through
        /// GetModifiedWorkflowItemDefaultMovementsCompleted.
        /// </summary>
        public void GetModifiedWorkflowItemDefaultMovementsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedWorkflowItemDefaultMovementsOperationCompleted == null))
            {
                this.GetModifiedWorkflowItemDefaultMovementsOperationCompleted = new SendOrPostCallback(this.OnGetModifiedWorkflowItemDefaultMovementsOperationCompleted);
            }
            // For example, calling with creds c and parameters p queues the request {c, p}. When
            // the reply arrives, OnGetModifiedWorkflowItemDefaultMovementsOperationCompleted
            // receives it together with userState.
            this.InvokeAsync("GetModifiedWorkflowItemDefaultMovements", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedWorkflowItemDefaultMovementsOperationCompleted, userState);
        }

        /// <summary>
        /// Converts the untyped completion data into
        /// GetModifiedWorkflowItemDefaultMovementsCompletedEventArgs, provided a handler is
        /// attached.
        /// </summary>
        private void OnGetModifiedWorkflowItemDefaultMovementsOperationCompleted(object arg)
        {
            if ((this.GetModifiedWorkflowItemDefaultMovementsCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // All four values are forwarded unchanged, so Cancelled is true here only when the
                // call was cancelled through the client.
                this.GetModifiedWorkflowItemDefaultMovementsCompleted(this, new GetModifiedWorkflowItemDefaultMovementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed workflow item histories; the request shape is the same as the other
        /// GetModified calls, creds plus ModifiedParameters.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedWorkflowItemHistories", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfWorkflowItemHistory GetModifiedWorkflowItemHistories(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // The creds argument travels inside the SOAP body as the first wrapped element; it is
            // separate from the HTTP-level Credentials property inherited from the client base
            // class.
            object[] results = this.Invoke("GetModifiedWorkflowItemHistories", new object[] {
                        creds,
                        modifiedParameters});
            // The cast targets the reply type named in the method signature, which the serializer
            // builds from the response element.
            return ((GetModifiedResponseOfWorkflowItemHistory)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedWorkflowItemHistoriesAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedWorkflowItemHistoriesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// The callback field for this operation is separate from the others, so each operation's
        /// completions go only to its own handler and event.
        /// </summary>
        public void GetModifiedWorkflowItemHistoriesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedWorkflowItemHistoriesOperationCompleted == null))
            {
                this.GetModifiedWorkflowItemHistoriesOperationCompleted = new SendOrPostCallback(this.OnGetModifiedWorkflowItemHistoriesOperationCompleted);
            }
            // The operation name here and in the blocking method must stay identical; a typo would
            // make the lookup fail at run time instead of at compile time.
            this.InvokeAsync("GetModifiedWorkflowItemHistories", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedWorkflowItemHistoriesOperationCompleted, userState);
        }

        /// <summary>
        /// Raised on the captured context, so a handler started from the UI thread can update views
        /// directly.
        /// </summary>
        private void OnGetModifiedWorkflowItemHistoriesOperationCompleted(object arg)
        {
            if ((this.GetModifiedWorkflowItemHistoriesCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetModifiedWorkflowItemHistoriesCompleted(this, new GetModifiedWorkflowItemHistoriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Unlike the GetModified calls, this sends one WorkflowItemHistory record instead of
        /// ModifiedParameters, pushing a single record up rather than pulling changes down. The
        /// reply type wraps the outcome of that insert or update.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/InsertUpdateWorkflowItemHistory", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfWorkflowItemHistory InsertUpdateWorkflowItemHistory(Credentials creds, WorkflowItemHistory workflowItemHistory)
        {
            // The record is serialized from its public members by XmlSerializer, so only what
            // those members expose reaches the server.
            object[] results = this.Invoke("InsertUpdateWorkflowItemHistory", new object[] {
                        creds,
                        workflowItemHistory});
            return ((InsertUpdateResponseOfWorkflowItemHistory)(results[0]));
        }

        /// <summary>
        /// Convenience form with no userState.
        /// </summary>
        public void InsertUpdateWorkflowItemHistoryAsync(Credentials creds, WorkflowItemHistory workflowItemHistory)
        {
            this.InsertUpdateWorkflowItemHistoryAsync(creds, workflowItemHistory, null);
        }

        /// <summary>
        /// Only one request is sent per call; several records need several calls, each with its own
        /// userState if their completions must be told apart.
        /// </summary>
        public void InsertUpdateWorkflowItemHistoryAsync(Credentials creds, WorkflowItemHistory workflowItemHistory, object userState)
        {
            if ((this.InsertUpdateWorkflowItemHistoryOperationCompleted == null))
            {
                this.InsertUpdateWorkflowItemHistoryOperationCompleted = new SendOrPostCallback(this.OnInsertUpdateWorkflowItemHistoryOperationCompleted);
            }
            // The request array mirrors the blocking method: creds, then workflowItemHistory.
            this.InvokeAsync("InsertUpdateWorkflowItemHistory", new object[] {
                        creds,
                        workflowItemHistory}, this.InsertUpdateWorkflowItemHistoryOperationCompleted, userState);
        }

        /// <summary>
        /// Delivers the insert/update outcome as InsertUpdateWorkflowItemHistoryCompletedEventArgs.
        /// </summary>
        private void OnInsertUpdateWorkflowItemHistoryOperationCompleted(object arg)
        {
            if ((this.InsertUpdateWorkflowItemHistoryCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.InsertUpdateWorkflowItemHistoryCompleted(this, new InsertUpdateWorkflowItemHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed workflow item movements with the standard creds-plus-ModifiedParameters
        /// request.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedWorkflowItemMovements", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfWorkflowItemMovement GetModifiedWorkflowItemMovements(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // This blocks, so calling it from the UI thread freezes the interface until the reply
            // or the timeout; the Async form avoids that.
            object[] results = this.Invoke("GetModifiedWorkflowItemMovements", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfWorkflowItemMovement)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedWorkflowItemMovementsAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedWorkflowItemMovementsAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// An outstanding call started here can be stopped with the client's CancelAsync using the
        /// same userState, after which the completion reports Cancelled.
        /// </summary>
        public void GetModifiedWorkflowItemMovementsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedWorkflowItemMovementsOperationCompleted == null))
            {
                this.GetModifiedWorkflowItemMovementsOperationCompleted = new SendOrPostCallback(this.OnGetModifiedWorkflowItemMovementsOperationCompleted);
            }
            this.InvokeAsync("GetModifiedWorkflowItemMovements", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedWorkflowItemMovementsOperationCompleted, userState);
        }

        /// <summary>
        /// Wraps the completion for GetModifiedWorkflowItemMovementsCompleted subscribers.
        /// </summary>
        private void OnGetModifiedWorkflowItemMovementsOperationCompleted(object arg)
        {
            if ((this.GetModifiedWorkflowItemMovementsCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetModifiedWorkflowItemMovementsCompleted(this, new GetModifiedWorkflowItemMovementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Asks the server to e-mail a job PDF and returns a plain bool; a false reply is an
        /// ordinary result rather than an exception, so callers must test the value as well as
        /// catch faults.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/SendJobPDFToEmail", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SendJobPDFToEmail(Credentials creds, int jobID, string timezoneID, string emailAddress, bool includeCustomFields, bool includeTimesheets)
        {
            // The elements are matched to the method's parameters by position. For example,
            // SendJobPDFToEmail(c, 42, tz, addr, true, false) sends jobID 42 with custom fields
            // included and timesheets left out; swapping the two bools here would swap their
            // meaning without any error.
            object[] results = this.Invoke("SendJobPDFToEmail", new object[] {
                        creds,
                        jobID,
                        timezoneID,
                        emailAddress,
                        includeCustomFields,
                        includeTimesheets});
            // The bool comes back boxed in the object array and is unboxed here.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Forwards all six values with a null userState.
        /// </summary>
        public void SendJobPDFToEmailAsync(Credentials creds, int jobID, string timezoneID, string emailAddress, bool includeCustomFields, bool includeTimesheets)
        {
            this.SendJobPDFToEmailAsync(creds, jobID, timezoneID, emailAddress, includeCustomFields, includeTimesheets, null);
        }

        public void SendJobPDFToEmailAsync(Credentials creds, int jobID, string timezoneID, string emailAddress, bool includeCustomFields, bool includeTimesheets, object userState)
        {
            if ((this.SendJobPDFToEmailOperationCompleted == null))
            {
                this.SendJobPDFToEmailOperationCompleted = new SendOrPostCallback(this.OnSendJobPDFToEmailOperationCompleted);
            }
            // This array repeats the blocking method's six-element order and must be kept in step
            // with it if parameters change.
            this.InvokeAsync("SendJobPDFToEmail", new object[] {
                        creds,
                        jobID,
                        timezoneID,
                        emailAddress,
                        includeCustomFields,
                        includeTimesheets}, this.SendJobPDFToEmailOperationCompleted, userState);
        }

        /// <summary>
        /// Raises SendJobPDFToEmailCompleted, whose args carry the bool reply or the error.
        /// </summary>
        private void OnSendJobPDFToEmailOperationCompleted(object arg)
        {
            if ((this.SendJobPDFToEmailCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.SendJobPDFToEmailCompleted(this, new SendJobPDFToEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// inspectionID is nullable and marked IsNullable, so a null is written as an element with
        /// xsi:nil="true" instead of being left out; inspectionGroupID is a plain int and is always
        /// sent. For example, (c, null, 7, tz, addr) sends a nil inspection id with group 7.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/SendInspectionPDFToEmail", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SendInspectionPDFToEmail(Credentials creds, [XmlElement(IsNullable = true)] System.Nullable<int> inspectionID, int inspectionGroupID, string timezoneID, string emailAddress)
        {
            // A null inspectionID goes into the array as a null reference, and the serializer
            // turns it into the nil element.
            object[] results = this.Invoke("SendInspectionPDFToEmail", new object[] {
                        creds,
                        inspectionID,
                        inspectionGroupID,
                        timezoneID,
                        emailAddress});
            // As with the job PDF call, false is a normal reply that callers must check.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// The Async forms lack the XmlElement attribute, but that does not matter: the message
        /// layout comes from the attributed method named in InvokeAsync, so a null inspectionID is
        /// still sent as nil.
        /// </summary>
        public void SendInspectionPDFToEmailAsync(Credentials creds, System.Nullable<int> inspectionID, int inspectionGroupID, string timezoneID, string emailAddress)
        {
            this.SendInspectionPDFToEmailAsync(creds, inspectionID, inspectionGroupID, timezoneID, emailAddress, null);
        }

        public void SendInspectionPDFToEmailAsync(Credentials creds, System.Nullable<int> inspectionID, int inspectionGroupID, string timezoneID, string emailAddress, object userState)
        {
            if ((this.SendInspectionPDFToEmailOperationCompleted == null))
            {
                this.SendInspectionPDFToEmailOperationCompleted = new SendOrPostCallback(this.OnSendInspectionPDFToEmailOperationCompleted);
            }
            // The order is creds, inspectionID, inspectionGroupID, timezoneID, emailAddress,
            // matching the blocking method.
            this.InvokeAsync("SendInspectionPDFToEmail", new object[] {
                        creds,
                        inspectionID,
                        inspectionGroupID,
                        timezoneID,
                        emailAddress}, this.SendInspectionPDFToEmailOperationCompleted, userState);
        }

        /// <summary>
        /// Wraps the bool reply for SendInspectionPDFToEmailCompleted.
        /// </summary>
        private void OnSendInspectionPDFToEmailOperationCompleted(object arg)
        {
            if ((this.SendInspectionPDFToEmailCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.SendInspectionPDFToEmailCompleted(this, new SendInspectionPDFToEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Sends one ProcessAutoPilotPhotosRequest object and returns a
        /// ProcessAutoPilotPhotosResponse; everything beyond creds is carried inside that request
        /// object.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/ProcessAutoPilotPhotos", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ProcessAutoPilotPhotosResponse ProcessAutoPilotPhotos(Credentials creds, ProcessAutoPilotPhotosRequest request)
        {
            // Any photo data held in the request is serialized into this one message, so its size
            // directly affects how long this blocking call takes.
            object[] results = this.Invoke("ProcessAutoPilotPhotos", new object[] {
                        creds,
                        request});
            return ((ProcessAutoPilotPhotosResponse)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void ProcessAutoPilotPhotosAsync(Credentials creds, ProcessAutoPilotPhotosRequest request)
        {
            this.ProcessAutoPilotPhotosAsync(creds, request, null);
        }

        /// <summary>
        /// Returns as soon as the request is queued; the response object arrives through
        /// ProcessAutoPilotPhotosCompleted.
        /// </summary>
        public void ProcessAutoPilotPhotosAsync(Credentials creds, ProcessAutoPilotPhotosRequest request, object userState)
        {
            if ((this.ProcessAutoPilotPhotosOperationCompleted == null))
            {
                this.ProcessAutoPilotPhotosOperationCompleted = new SendOrPostCallback(this.OnProcessAutoPilotPhotosOperationCompleted);
            }
            this.InvokeAsync("ProcessAutoPilotPhotos", new object[] {
                        creds,
                        request}, this.ProcessAutoPilotPhotosOperationCompleted, userState);
        }

        /// <summary>
        /// Builds ProcessAutoPilotPhotosCompletedEventArgs from the completion data.
        /// </summary>
        private void OnProcessAutoPilotPhotosOperationCompleted(object arg)
        {
            if ((this.ProcessAutoPilotPhotosCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.ProcessAutoPilotPhotosCompleted(this, new ProcessAutoPilotPhotosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Inserts or updates a single RoadClass record, mirroring InsertUpdateWorkflowItemHistory
        /// in shape.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/InsertUpdateRoadClass", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfRoadClass InsertUpdateRoadClass(Credentials creds, RoadClass roadClass)
        {
            // A SOAP fault from the server, such as a rejected record, reaches the caller as a
            // thrown exception rather than inside the reply.
            object[] results = this.Invoke("InsertUpdateRoadClass", new object[] {
                        creds,
                        roadClass});
            return ((InsertUpdateResponseOfRoadClass)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void InsertUpdateRoadClassAsync(Credentials creds, RoadClass roadClass)
        {
            this.InsertUpdateRoadClassAsync(creds, roadClass, null);
        }

        /// <summary>
        /// The async form reports the same failure through Error on InsertUpdateRoadClassCompleted
        /// instead of throwing.
        /// </summary>
        public void InsertUpdateRoadClassAsync(Credentials creds, RoadClass roadClass, object userState)
        {
            if ((this.InsertUpdateRoadClassOperationCompleted == null))
            {
                this.InsertUpdateRoadClassOperationCompleted = new SendOrPostCallback(this.OnInsertUpdateRoadClassOperationCompleted);
            }
            this.InvokeAsync("InsertUpdateRoadClass", new object[] {
                        creds,
                        roadClass}, this.InsertUpdateRoadClassOperationCompleted, userState);
        }

        /// <summary>
        /// Raises InsertUpdateRoadClassCompleted.
        /// </summary>
        private void OnInsertUpdateRoadClassOperationCompleted(object arg)
        {
            if ((this.InsertUpdateRoadClassCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.InsertUpdateRoadClassCompleted(this, new InsertUpdateRoadClassCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed road carriageways using the common ModifiedParameters request.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedRoadCarriageways", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfRoadCarriageway GetModifiedRoadCarriageways(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // Same wrapped document/literal exchange as the other GetModified calls; only the
            // operation name and reply type differ.
            object[] results = this.Invoke("GetModifiedRoadCarriageways", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfRoadCarriageway)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedRoadCarriagewaysAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedRoadCarriagewaysAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Each operation caches its own callback, so a first call here allocates once even if
        /// other operations have already run.
        /// </summary>
        public void GetModifiedRoadCarriagewaysAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedRoadCarriagewaysOperationCompleted == null))
            {
                this.GetModifiedRoadCarriagewaysOperationCompleted = new SendOrPostCallback(this.OnGetModifiedRoadCarriagewaysOperationCompleted);
            }
            this.InvokeAsync("GetModifiedRoadCarriageways", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedRoadCarriagewaysOperationCompleted, userState);
        }

        /// <summary>
        /// Wraps the completion for GetModifiedRoadCarriagewaysCompleted.
        /// </summary>
        private void OnGetModifiedRoadCarriagewaysOperationCompleted(object arg)
        {
            if ((this.GetModifiedRoadCarriagewaysCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetModifiedRoadCarriagewaysCompleted(this, new GetModifiedRoadCarriagewaysCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pushes one RoadCarriageway record, the write counterpart to GetModifiedRoadCarriageways.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/InsertUpdateRoadCarriageway", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfRoadCarriageway InsertUpdateRoadCarriageway(Credentials creds, RoadCarriageway roadCarriageway)
        {
            // The arguments are creds, then the record.
            object[] results = this.Invoke("InsertUpdateRoadCarriageway", new object[] {
                        creds,
                        roadCarriageway});
            return ((InsertUpdateResponseOfRoadCarriageway)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void InsertUpdateRoadCarriagewayAsync(Credentials creds, RoadCarriageway roadCarriageway)
        {
            this.InsertUpdateRoadCarriagewayAsync(creds, roadCarriageway, null);
        }

        public void InsertUpdateRoadCarriagewayAsync(Credentials creds, RoadCarriageway roadCarriageway, object userState)
        {
            if ((this.InsertUpdateRoadCarriagewayOperationCompleted == null))
            {
                this.InsertUpdateRoadCarriagewayOperationCompleted = new SendOrPostCallback(this.OnInsertUpdateRoadCarriagewayOperationCompleted);
            }
            // The name must match InsertUpdateRoadCarriageway exactly so that its attribute
            // governs the message.
            this.InvokeAsync("InsertUpdateRoadCarriageway", new object[] {
                        creds,
                        roadCarriageway}, this.InsertUpdateRoadCarriagewayOperationCompleted, userState);
        }

        /// <summary>
        /// Raises InsertUpdateRoadCarriagewayCompleted with the insert/update outcome or error.
        /// </summary>
        private void OnInsertUpdateRoadCarriagewayOperationCompleted(object arg)
        {
            if ((this.InsertUpdateRoadCarriagewayCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.InsertUpdateRoadCarriagewayCompleted(this, new InsertUpdateRoadCarriagewayCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed ramps with the standard ModifiedParameters request.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedRamps", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfRamp GetModifiedRamps(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // Blocks until the reply or the timeout.
            object[] results = this.Invoke("GetModifiedRamps", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfRamp)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedRampsAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedRampsAsync(creds, modifiedParameters, null);
        }

        public void GetModifiedRampsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedRampsOperationCompleted == null))
            {
                this.GetModifiedRampsOperationCompleted = new SendOrPostCallback(this.OnGetModifiedRampsOperationCompleted);
            }
            // Reuses the cached GetModifiedRamps callback on every call after the first.
            this.InvokeAsync("GetModifiedRamps", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedRampsOperationCompleted, userState);
        }

        /// <summary>
        /// Wraps the completion for GetModifiedRampsCompleted.
        /// </summary>
        private void OnGetModifiedRampsOperationCompleted(object arg)
        {
            if ((this.GetModifiedRampsCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetModifiedRampsCompleted(this, new GetModifiedRampsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed specifications.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedSpecifications", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfSpecification GetModifiedSpecifications(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // The reply's element 0 is cast to GetModifiedResponseOfSpecification.
            object[] results = this.Invoke("GetModifiedSpecifications", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfSpecification)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedSpecificationsAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedSpecificationsAsync(creds, modifiedParameters, null);
        }

        public void GetModifiedSpecificationsAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedSpecificationsOperationCompleted == null))
            {
                this.GetModifiedSpecificationsOperationCompleted = new SendOrPostCallback(this.OnGetModifiedSpecificationsOperationCompleted);
            }
            // The argument order is creds, then modifiedParameters.
            this.InvokeAsync("GetModifiedSpecifications", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedSpecificationsOperationCompleted, userState);
        }

        /// <summary>
        /// Raises GetModifiedSpecificationsCompleted on the captured context.
        /// </summary>
        private void OnGetModifiedSpecificationsOperationCompleted(object arg)
        {
            if ((this.GetModifiedSpecificationsCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetModifiedSpecificationsCompleted(this, new GetModifiedSpecificationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed activities.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedActivities", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfActivity GetModifiedActivities(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // Same blocking Invoke path; call it off the UI thread or use the Async form.
            object[] results = this.Invoke("GetModifiedActivities", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfActivity)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedActivitiesAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedActivitiesAsync(creds, modifiedParameters, null);
        }

        public void GetModifiedActivitiesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedActivitiesOperationCompleted == null))
            {
                this.GetModifiedActivitiesOperationCompleted = new SendOrPostCallback(this.OnGetModifiedActivitiesOperationCompleted);
            }
            // Queues the request and returns; the reply comes through
            // GetModifiedActivitiesCompleted.
            this.InvokeAsync("GetModifiedActivities", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedActivitiesOperationCompleted, userState);
        }

        /// <summary>
        /// Builds GetModifiedActivitiesCompletedEventArgs from the completion data.
        /// </summary>
        private void OnGetModifiedActivitiesOperationCompleted(object arg)
        {
            if ((this.GetModifiedActivitiesCompleted != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetModifiedActivitiesCompleted(this, new GetModifiedActivitiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Pulls changed activity categories with the standard ModifiedParameters request.
        /// </summary>
        [SoapDocumentMethod("http://www.normetix.com.au/GetModifiedActivityCategories", RequestNamespace = "http://www.normetix.com.au", ResponseNamespace = "http://www.normetix.com.au", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfActivityCategory GetModifiedActivityCategories(Credentials creds, ModifiedParameters modifiedParameters)
        {
            // Element 0 of the result array holds the reply.
            object[] results = this.Invoke("GetModifiedActivityCategories", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfActivityCategory)(results[0]));
        }

        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetModifiedActivityCategoriesAsync(Credentials creds, ModifiedParameters modifiedParameters)
        {
            this.GetModifiedActivityCategoriesAsync(creds, modifiedParameters, null);
        }

        /// <summary>
        /// Creates the callback on first use and reuses it afterwards, like every other Async
        /// overload here.
        /// </summary>
        public void GetModifiedActivityCategoriesAsync(Credentials creds, ModifiedParameters modifiedParameters, object userState)
        {
            if ((this.GetModifiedActivityCategoriesOperationCompleted == null))
            {
                this.GetModifiedActivityCategoriesOperationCompleted = new SendOrPostCallback(this.OnGetModifiedActivityCategoriesOperationCompleted);
            }
            // The name string ties this request to GetModifiedActivityCategories' attribute, and
            // the array follows its parameter order.
            this.InvokeAsync("GetModifiedActivityCategories", new object[] {
                        creds,
                        modifiedParameters}, this.GetModifiedActivityCategoriesOperationCompleted, userState);
        }
    }
}
