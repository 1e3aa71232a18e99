/*
 * Synchronous calls to a SOAP web service: a family of "GetModified" queries that each return one
 * kind of record, plus calls that send a device location, device licence info, a notification, a
 * point or a road. Every method takes the same path: it puts its two arguments into an object
 * array in parameter order, passes that array and its own name to the inherited Invoke, and casts
 * the first element of the returned array to its return type. Invoke reads the SoapDocumentMethod
 * attribute on the named method to build the request, posts it over HTTP, and blocks the calling
 * thread until the reply is deserialized or an exception is thrown. Nothing here keeps state
 * between calls beyond the base protocol object's settings, and this code itself imposes no order
 * of calls.
 */
namespace NormeTix.Droid.SynchronisationWS {
    
    
    public partial class Synchronisation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The first argument becomes the SOAPAction HTTP header. RequestNamespace and
        /// ResponseNamespace set the XML namespace of the wrapper elements. Literal use with
        /// Wrapped parameters means the body is one element named after the operation, whose
        /// children are the parameters, written by the XML serializer without SOAP encoding. All of
        /// these must match the service description exactly, or the request will not line up with
        /// the operation the server expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclGroupMemberships", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfACLGroupMembership GetModifiedAclGroupMemberships(Credentials creds, ModifiedParameters modifiedParameters) {
            // The string must equal this method's name, because Invoke looks up the attribute and
            // parameter metadata by that name. The array order must follow the parameter order,
            // since each element is written as the child element for the parameter in the same
            // position.
            object[] results = this.Invoke("GetModifiedAclGroupMemberships", new object[] {
                        creds,
                        modifiedParameters});
            // Index 0 holds the deserialized return value. There are no ref or out parameters, so
            // no later entries exist. The deserializer already built an object of the declared
            // return type, so the cast matches on a normal reply.
            return ((GetModifiedResponseOfACLGroupMembership)(results[0]));
        }
        
        /// <summary>
        /// Same shape as the call above. Only the action, the Invoke string and the response type
        /// differ, so a new operation is added by copying a block and changing all three together.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclGroups", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfACLGroup GetModifiedAclGroups(Credentials creds, ModifiedParameters modifiedParameters) {
            // A fault reply from the server is raised by Invoke as a SoapException, so this line
            // throws instead of returning. Callers must catch it to tell service errors apart from
            // results.
            object[] results = this.Invoke("GetModifiedAclGroups", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfACLGroup)(results[0]));
        }
        
        /// <summary>
        /// Letter case varies between names: "Acl" in operation names, "ACL" or "Acl" in response
        /// type names. Each spelling must stay exactly as it is, because operation names are
        /// matched as XML and SOAPAction text and type names bind to the generated classes.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclItemActionCompanies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfAclItemActionCompany GetModifiedAclItemActionCompanies(Credentials creds, ModifiedParameters modifiedParameters) {
            // Transport problems, such as no connection or an HTTP error status, surface from
            // Invoke as a WebException rather than as a SoapException.
            object[] results = this.Invoke("GetModifiedAclItemActionCompanies", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfAclItemActionCompany)(results[0]));
        }
        
        /// <summary>
        /// The attribute alone drives the wire format. Editing its action without editing the
        /// server side leaves the method compiling but failing at run time.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclItemActionPermissionCompanies", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfACLItemActionPermissionCompany GetModifiedAclItemActionPermissionCompanies(Credentials creds, ModifiedParameters modifiedParameters) {
            // Each call sends a complete HTTP request and waits for its reply. Nothing is cached,
            // so two calls in a row reach the server twice.
            object[] results = this.Invoke("GetModifiedAclItemActionPermissionCompanies", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfACLItemActionPermissionCompany)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclItemActionPermissions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfACLItemActionPermission GetModifiedAclItemActionPermissions(Credentials creds, ModifiedParameters modifiedParameters) {
            // If no reply arrives within the inherited Timeout, which defaults to 100000
            // milliseconds (100 seconds), Invoke throws a WebException for this call as for any
            // other.
            object[] results = this.Invoke("GetModifiedAclItemActionPermissions", new object[] {
                        creds,
                        modifiedParameters});
            // Because the call blocks, running it on a thread that must stay responsive stalls
            // that thread for the whole round trip, which can last up to the Timeout.
            return ((GetModifiedResponseOfACLItemActionPermission)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclItemActions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfACLItemAction GetModifiedAclItemActions(Credentials creds, ModifiedParameters modifiedParameters) {
            // The Credentials object travels inside the SOAP body as an ordinary parameter, not as
            // an HTTP authentication header, so it is serialized into every request.
            object[] results = this.Invoke("GetModifiedAclItemActions", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfACLItemAction)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedAclItems", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfACLItem GetModifiedAclItems(Credentials creds, ModifiedParameters modifiedParameters) {
            // The creds and modifiedParameters names become the child element names of the request
            // wrapper, so renaming a parameter changes the XML the server receives.
            object[] results = this.Invoke("GetModifiedAclItems", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfACLItem)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedContractInspectionTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfContractInspectionType GetModifiedContractInspectionTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // ModifiedParameters is passed through untouched. Its fields are read only by the
            // server; this client never inspects them.
            object[] results = this.Invoke("GetModifiedContractInspectionTypes", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfContractInspectionType)(results[0]));
        }
        
        /// <summary>
        /// A method can be renamed only together with its Invoke string, because Invoke reflects on
        /// the method whose name it is given. A rename that misses the string compiles but fails
        /// when called.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCouncilRoads", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCouncilRoad GetModifiedCouncilRoads(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedCouncilRoads", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfCouncilRoad)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedCouncils", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfCouncil GetModifiedCouncils(Credentials creds, ModifiedParameters modifiedParameters) {
            // The response type is fixed by the method's return type. The server reply must
            // deserialize into it, or Invoke throws before the cast is reached.
            object[] results = this.Invoke("GetModifiedCouncils", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfCouncil)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionTaskLogs", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionTaskLog GetModifiedInspectionTaskLogs(Credentials creds, ModifiedParameters modifiedParameters) {
            // Log entries come from their own operation and are not bundled with the tasks fetched
            // by the next method, so a caller that needs both makes two round trips.
            object[] results = this.Invoke("GetModifiedInspectionTaskLogs", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionTaskLog)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionTasks", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionTask GetModifiedInspectionTasks(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspectionTasks", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionTask)(results[0]));
        }
        
        /// <summary>
        /// The operation name is singular, unlike its neighbours. The method name, the Invoke
        /// string, the action and the server operation must all keep that exact spelling.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionTypeLink", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionTypeLink GetModifiedInspectionTypeLink(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedInspectionTypeLink", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionTypeLink)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedInspectionTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfInspectionType GetModifiedInspectionTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Same two-argument request as the other queries. Only the operation name carried in
            // the wrapper element and in SOAPAction tells the server which record kind to return.
            object[] results = this.Invoke("GetModifiedInspectionTypes", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfInspectionType)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedNotifications", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfNotification GetModifiedNotifications(Credentials creds, ModifiedParameters modifiedParameters) {
            // Notifications can be read here and written through InsertUpdateNotification below.
            // The two use different wrapper types for their results.
            object[] results = this.Invoke("GetModifiedNotifications", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfNotification)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPlanners", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPlanner GetModifiedPlanners(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedPlanners", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfPlanner)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPointTypes", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPointType GetModifiedPointTypes(Credentials creds, ModifiedParameters modifiedParameters) {
            // Point types and points are separate operations with separate response types, so one
            // call never returns both.
            object[] results = this.Invoke("GetModifiedPointTypes", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfPointType)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPoints", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPoint GetModifiedPoints(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedPoints", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfPoint)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPublicHolidayContracts", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPublicHolidayContract GetModifiedPublicHolidayContracts(Credentials creds, ModifiedParameters modifiedParameters) {
            // Public holiday contracts and public holidays are also fetched separately. Combining
            // them is left to the caller.
            object[] results = this.Invoke("GetModifiedPublicHolidayContracts", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfPublicHolidayContract)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedPublicHolidays", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfPublicHoliday GetModifiedPublicHolidays(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedPublicHolidays", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfPublicHoliday)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedRegions", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfRegion GetModifiedRegions(Credentials creds, ModifiedParameters modifiedParameters) {
            // Regions, road classes and roads each need their own call. Three queries mean three
            // sequential blocking round trips when called one after another.
            object[] results = this.Invoke("GetModifiedRegions", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfRegion)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedRoadClasses", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfRoadClass GetModifiedRoadClasses(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedRoadClasses", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfRoadClass)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedRoads", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfRoad GetModifiedRoads(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedRoads", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfRoad)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedSettingLists", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfSettingList GetModifiedSettingLists(Credentials creds, ModifiedParameters modifiedParameters) {
            // Setting lists and settings are separate operations. Each has its own response type
            // with no shared base shown here.
            object[] results = this.Invoke("GetModifiedSettingLists", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfSettingList)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/GetModifiedSettings", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetModifiedResponseOfSetting GetModifiedSettings(Credentials creds, ModifiedParameters modifiedParameters) {
            object[] results = this.Invoke("GetModifiedSettings", new object[] {
                        creds,
                        modifiedParameters});
            return ((GetModifiedResponseOfSetting)(results[0]));
        }
        
        /// <summary>
        /// The first parameter is named credentials, not creds as elsewhere. With wrapped literal
        /// style the parameter name becomes the request element name, so this spelling must match
        /// what the server expects for this operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertDeviceLocation", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeviceLocation InsertDeviceLocation(Credentials credentials, DeviceLocation deviceLocation) {
            // Unlike the queries above, the second argument is a record sent to the server rather
            // than query parameters.
            object[] results = this.Invoke("InsertDeviceLocation", new object[] {
                        credentials,
                        deviceLocation});
            // The method returns a DeviceLocation directly rather than a response wrapper. The
            // object comes from the reply XML, so it is a different instance from the
            // deviceLocation argument.
            return ((DeviceLocation)(results[0]));
        }
        
        /// <summary>
        /// Takes and returns arrays. The whole array is serialized into one request, so one call
        /// covers any number of entries, and an empty array still makes a full round trip.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateDeviceLicenseInfo", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeviceLicenseInfo[] InsertUpdateDeviceLicenseInfo(Credentials creds, DeviceLicenseInfo[] deviceLicenseInfos) {
            object[] results = this.Invoke("InsertUpdateDeviceLicenseInfo", new object[] {
                        creds,
                        deviceLicenseInfos});
            // The returned array is built from the reply. Its length and order are whatever the
            // server sends back, and this code does not compare them with the input array.
            return ((DeviceLicenseInfo[])(results[0]));
        }
        
        /// <summary>
        /// Insert and update share one operation. The server's reply is wrapped in an
        /// InsertUpdateResponseOfNotification rather than returned as the bare notification.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateNotification", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfNotification InsertUpdateNotification(Credentials creds, Notification notification) {
            object[] results = this.Invoke("InsertUpdateNotification", new object[] {
                        creds,
                        notification});
            return ((InsertUpdateResponseOfNotification)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdatePoint", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfPoint InsertUpdatePoint(Credentials creds, Point point) {
            // Sends a single point per call, so saving many points means one blocking round trip
            // each.
            object[] results = this.Invoke("InsertUpdatePoint", new object[] {
                        creds,
                        point});
            return ((InsertUpdateResponseOfPoint)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.normetix.com.au/InsertUpdateRoad", RequestNamespace="http://www.normetix.com.au", ResponseNamespace="http://www.normetix.com.au", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InsertUpdateResponseOfRoad InsertUpdateRoad(Credentials creds, Road road) {
            // Follows the same single-record pattern as InsertUpdatePoint, with its own response
            // wrapper type.
            object[] results = this.Invoke("InsertUpdateRoad", new object[] {
                        creds,
                        road});
            // The cast is the last step. Any fault or transport error has already been thrown from
            // Invoke by this point.
            return ((InsertUpdateResponseOfRoad)(results[0]));
        }
    }
}
