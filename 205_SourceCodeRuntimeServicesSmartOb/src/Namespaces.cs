/*
 * Builds the URN-style namespace strings that identify SmartObject-related items: associations,
 * services, service instances and their configuration, service objects, SmartObjects with their
 * methods, properties and data, and workflow activities and events. Most builders first reject
 * null or empty names, then wrap a root constant and one or more name or atom segments in
 * FormalNamespace and return its string form. Deeper namespaces are made by calling a shallower
 * builder, parsing its string back into a FormalNamespace and appending one more segment. A change
 * to a shallow builder therefore carries through to every builder layered on it.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public static class Namespaces
    {
        #region Public Constants

        /// <summary>
        /// Root for association members; GetAssociationMemberNamespace appends the association name
        /// to it.
        /// </summary>
        public const string AssociationNamespace = "urn:SourceCode/SmartObjects/Association";
        public const string AssociationType = "SmartObject Association";
        public const string BaseNamespace = "urn:SourceCode/SmartObjects";
        /// <summary>
        /// Alias of BaseNamespace, so both constants always hold the same value.
        /// </summary>
        public const string SmartObjects = BaseNamespace;

        /// <summary>
        /// Atoms are single segments appended beneath a member namespace rather than roots;
        /// Configuration goes under a service instance member namespace.
        /// </summary>
        public const string ServiceInstanceConfigurationAtom = "Configuration";
        public const string ServiceInstanceNamespace = "urn:SourceCode/SmartObjects/ServiceInstance";
        public const string ServiceInstancesAtom = "ServiceInstances";
        public const string ServiceInstanceType = "Service Instance";

        public const string ServiceNamespace = "urn:SourceCode/SmartObjects/Service";

        public const string ServiceObjectNamespace = "urn:SourceCode/SmartObjects/ServiceObject";
        public const string ServiceObjectType = "ServiceObject";

        public const string ServiceType = "Service";

        public const string SmartObjectDataNamespace = "urn:SourceCode/SmartObjects/SmartObjectData";
        public const string SmartObjectDataRowNamespace = "urn:SourceCode/SmartObjects/SmartObject/DataRow";
        public const string SmartObjectDataRowType = "SmartObjectDataRow";
        public const string SmartObjectDataType = "SmartObjectData";
        /// <summary>
        /// ReturnType and InputType are appended after a method name, and Methods after a
        /// SmartObject or service object member namespace.
        /// </summary>
        public const string SmartObjectMethodReturnTypeAtom = "ReturnType";
        public const string SmartObjectMethodInputTypeAtom = "InputType";
        public const string SmartObjectMethodsAtom = "Methods";
        public const string SmartObjectNamespace = "urn:SourceCode/SmartObjects/SmartObject";
        public const string SmartObjectPropertiesAtom = "Properties";
        public const string SmartObjectType = "SmartObject";

        public const string WorkflowReferenceActivityAtom = "Activity";
        public const string WorkflowReferenceEventAtom = "Event";

        #endregion

        /// <summary>
        /// Empty names raise ArgumentNullException just as null ones do, here and in the other
        /// builders that check their arguments.
        /// </summary>
        public static string GetAssociationMemberNamespace(string associationName)
        {
            if (string.IsNullOrEmpty(associationName))
                throw new System.ArgumentNullException(nameof(associationName));

            return new FormalNamespace(AssociationNamespace, associationName).ToString();
        }

        /// <summary>
        /// Takes an already built member namespace, so the current and old service instance
        /// configuration builders both end here and differ only in how that member namespace was
        /// formed.
        /// </summary>
        public static string GetServiceInstanceConfigurationNamespace(FormalNamespace serviceInstanceMemberNamespace)
        {
            if (serviceInstanceMemberNamespace == null)
                throw new System.ArgumentNullException(nameof(serviceInstanceMemberNamespace));

            return new FormalNamespace(serviceInstanceMemberNamespace, ServiceInstanceConfigurationAtom).ToString();
        }

        public static string GetServiceInstanceConfigurationNamespace(string serviceInstanceName)
        {
            if (string.IsNullOrEmpty(serviceInstanceName))
                throw new System.ArgumentNullException(nameof(serviceInstanceName));

            // Builds the member namespace as a string, parses it back into a FormalNamespace, then
            // appends the Configuration atom, giving ServiceInstanceNamespace, instance name,
            // Configuration.
            return GetServiceInstanceConfigurationNamespace(FormalNamespace.Parse(GetServiceInstanceMemberNamespace(serviceInstanceName)));
        }

        public static string GetServiceInstanceMemberNamespace(string serviceInstanceName)
        {
            if (string.IsNullOrEmpty(serviceInstanceName))
                throw new System.ArgumentNullException(nameof(serviceInstanceName));

            return new FormalNamespace(ServiceInstanceNamespace, serviceInstanceName).ToString();
        }

        public static string GetServiceMemberNamespace(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new System.ArgumentNullException(nameof(serviceName));

            return new FormalNamespace(ServiceNamespace, serviceName).ToString();
        }

        public static string GetServiceObjectMemberNamespace(string serviceObjectName)
        {
            if (string.IsNullOrEmpty(serviceObjectName))
                throw new System.ArgumentNullException(nameof(serviceObjectName));

            return new FormalNamespace(ServiceObjectNamespace, serviceObjectName).ToString();
        }

        public static string GetSmartMethodNamespace(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            // Three levels: SmartObjectNamespace, the SmartObject name, then the Methods atom.
            return new FormalNamespace(FormalNamespace.Parse(GetSmartObjectMemberNamespace(smartObjectName)), SmartObjectMethodsAtom).ToString();
        }

        public static string GetServiceMethodNamespace(string serviceObjectName)
        {
            if (string.IsNullOrEmpty(serviceObjectName))
                throw new System.ArgumentNullException(nameof(serviceObjectName));

            // Service objects reuse the SmartObject Methods atom, so their method namespaces have
            // the same shape as SmartObject ones but are rooted at ServiceObjectNamespace.
            return new FormalNamespace(FormalNamespace.Parse(GetServiceObjectMemberNamespace(serviceObjectName)), SmartObjectMethodsAtom).ToString();
        }

        public static string GetSmartMethodReturnTypeNamespace(string smartObjectName, string smartMethodName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            if (string.IsNullOrEmpty(smartMethodName))
                throw new System.ArgumentNullException(nameof(smartMethodName));

            // Nests five segments: SmartObjectNamespace, object name, Methods, method name,
            // ReturnType; the inner FormalNamespace adds the method name before the atom is
            // appended.
            return new FormalNamespace(new FormalNamespace(FormalNamespace.Parse(GetSmartMethodNamespace(smartObjectName)), smartMethodName), SmartObjectMethodReturnTypeAtom).ToString();
        }

        public static string GetSmartMethodInputTypeNamespace(string smartObjectName, string smartMethodName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            if (string.IsNullOrEmpty(smartMethodName))
                throw new System.ArgumentNullException(nameof(smartMethodName));

            // Same path as the return type builder except that the last segment is the InputType
            // atom.
            return new FormalNamespace(new FormalNamespace(FormalNamespace.Parse(GetSmartMethodNamespace(smartObjectName)), smartMethodName), SmartObjectMethodInputTypeAtom).ToString();
        }

        public static string GetServiceMethodReturnTypeNamespace(string serviceObjectName, string serviceMethodName)
        {
            if (string.IsNullOrEmpty(serviceObjectName))
                throw new System.ArgumentNullException(nameof(serviceObjectName));

            if (string.IsNullOrEmpty(serviceMethodName))
                throw new System.ArgumentNullException(nameof(serviceMethodName));

            // Service object counterpart of the SmartObject return type builder:
            // ServiceObjectNamespace, object name, Methods, method name, ReturnType.
            return new FormalNamespace(new FormalNamespace(FormalNamespace.Parse(GetServiceMethodNamespace(serviceObjectName)), serviceMethodName), SmartObjectMethodReturnTypeAtom).ToString();
        }

        public static string GetSmartMethodReturnTypePropertyNamespace(string smartObjectName, string smartMethodName, string returnTypeName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            if (string.IsNullOrEmpty(smartMethodName))
                throw new System.ArgumentNullException(nameof(smartMethodName));

            if (string.IsNullOrEmpty(returnTypeName))
                throw new System.ArgumentNullException(nameof(returnTypeName));

            // Appends the given name as a sixth segment beneath the method's ReturnType namespace.
            return new FormalNamespace(FormalNamespace.Parse(GetSmartMethodReturnTypeNamespace(smartObjectName, smartMethodName)), returnTypeName).ToString();
        }

        public static string GetSmartMethodInputTypePropertyNamespace(string smartObjectName, string smartMethodName, string returnTypeName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            if (string.IsNullOrEmpty(smartMethodName))
                throw new System.ArgumentNullException(nameof(smartMethodName));

            if (string.IsNullOrEmpty(returnTypeName))
                throw new System.ArgumentNullException(nameof(returnTypeName));

            // The returnTypeName argument is appended beneath the method's InputType namespace.
            return new FormalNamespace(FormalNamespace.Parse(GetSmartMethodInputTypeNamespace(smartObjectName, smartMethodName)), returnTypeName).ToString();
        }

        public static string GetServiceMethodReturnTypePropertyNamespace(string serviceObjectName, string serviceMethodName, string returnTypeName)
        {
            if (string.IsNullOrEmpty(serviceObjectName))
                throw new System.ArgumentNullException(nameof(serviceObjectName));

            if (string.IsNullOrEmpty(serviceMethodName))
                throw new System.ArgumentNullException(nameof(serviceMethodName));

            if (string.IsNullOrEmpty(returnTypeName))
                throw new System.ArgumentNullException(nameof(returnTypeName));

            return new FormalNamespace(FormalNamespace.Parse(GetServiceMethodReturnTypeNamespace(serviceObjectName, serviceMethodName)), returnTypeName).ToString();
        }

        public static string GetSmartObjectDataNamespace(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            // Wraps the data root in its own FormalNamespace before appending the SmartObject
            // name, where most builders pass the root constant as a string.
            return new FormalNamespace(new FormalNamespace(SmartObjectDataNamespace), smartObjectName).ToString();
        }

        public static string GetSmartObjectDataRowNamespace(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            return new FormalNamespace("urn:SourceCode/SmartObjects/SmartObjectDataRow", smartObjectName).ToString();
        }

        public static string GetSmartObjectMemberNamespace(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            // Parses the SmartObjectNamespace constant rather than passing it as a string; the
            // method and property builders both extend this result.
            return new FormalNamespace(FormalNamespace.Parse(SmartObjectNamespace), smartObjectName).ToString();
        }

        public static string GetSmartPropertyNamespace(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
                throw new System.ArgumentNullException(nameof(smartObjectName));

            // SmartObjectNamespace, SmartObject name, then the Properties atom.
            return new FormalNamespace(FormalNamespace.Parse(GetSmartObjectMemberNamespace(smartObjectName)), SmartObjectPropertiesAtom).ToString();
        }

        /// <summary>
        /// Has no argument check, so processName reaches FormalNamespace as given; the result is
        /// the workflow root, the process name, then the Activity atom.
        /// </summary>
        public static string GetWorkflowActivityNamespace(string processName)
        {
            return new FormalNamespace(new FormalNamespace(FormalNamespace.Parse(GetWorkflowProcessNamespace()), processName), WorkflowReferenceActivityAtom).ToString();
        }

        public static string GetWorkflowEventNamespace(string processName, string activityName)
        {
            // Extends the activity namespace with the activity name and the Event atom, giving
            // workflow root, process, Activity, activity name, Event.
            return new FormalNamespace(new FormalNamespace(FormalNamespace.Parse(GetWorkflowActivityNamespace(processName)), activityName), WorkflowReferenceEventAtom).ToString();
        }

        public static string GetWorkflowProcessNamespace()
        {
            // Returned as a literal rather than a constant; both workflow builders parse it as
            // their root.
            return "urn:SourceCode/Workflows";
        }

        public static string GetServiceObjectNamespace(string serviceInstanceName)
        {
            if (string.IsNullOrEmpty(serviceInstanceName))
                throw new System.ArgumentNullException(nameof(serviceInstanceName));

            // Uses the same root and construction as GetServiceObjectMemberNamespace, so the given
            // name lands directly under ServiceObjectNamespace.
            return new FormalNamespace(ServiceObjectNamespace, serviceInstanceName).ToString();
        }

        public static string GetServiceInstanceOldNamespace(string serviceName)
        {
            // Has no argument check; the service name takes the position directly under
            // ServiceInstanceNamespace that the instance name takes in
            // GetServiceInstanceMemberNamespace.
            return new FormalNamespace(ServiceInstanceNamespace, serviceName).ToString();
        }

        internal static string GetOldServiceInstanceMemberNamespace(string serviceInstanceName, string serviceName)
        {
            if (string.IsNullOrEmpty(serviceInstanceName))
                throw new System.ArgumentNullException(nameof(serviceInstanceName));

            if (string.IsNullOrEmpty(serviceName))
                throw new System.ArgumentNullException(nameof(serviceName));

            // The old layout puts the service name between ServiceInstanceNamespace and the
            // instance name, one level deeper than GetServiceInstanceMemberNamespace.
            return new FormalNamespace(new FormalNamespace(ServiceInstanceNamespace, serviceName), serviceInstanceName).ToString();
        }

        internal static string GetOldServiceInstanceConfigurationNamespace(string serviceInstanceName, string serviceName)
        {
            if (string.IsNullOrEmpty(serviceInstanceName))
                throw new System.ArgumentNullException(nameof(serviceInstanceName));

            if (string.IsNullOrEmpty(serviceName))
                throw new System.ArgumentNullException(nameof(serviceName));

            // Old member namespace followed by the Configuration atom, produced through the
            // FormalNamespace overload.
            return GetServiceInstanceConfigurationNamespace(FormalNamespace.Parse(GetOldServiceInstanceMemberNamespace(serviceInstanceName, serviceName)));
        }
    }
}
