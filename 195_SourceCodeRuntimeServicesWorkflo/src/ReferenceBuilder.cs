/*
 * Builds typed reference objects that name service instances, smart objects with their methods and
 * properties, list settings, forms, form states and views under fixed URN namespaces. Each
 * reference is a chain in which the most specific type points to a more general base type. Search
 * references are property references on such a chain, with "*" as a wildcard name or an "Unknown
 * …" name in place of a concrete item. Every method is static and stateless, and the method
 * builders reuse the smart object and return-type builders.
 */
using System;
using System.Globalization;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Workflow
{
    public class ReferenceBuilder
    {
        /// <summary>
        /// Null or empty arguments skip their level. With serviceType "X" and name "Y", the result
        /// is Y (ServiceInstance) → X (Service) → "Service Instance" (SmartObjects).
        /// </summary>
        public static TypeRef CreateServiceInstanceReference(string serviceInstanceName = null, string serviceType = null)
        {
            TypeRef reference = new TypeRef("Service Instance", "urn:SourceCode/SmartObjects");
            if (!string.IsNullOrEmpty(serviceType))
            {
                reference = new TypeRef(serviceType, "urn:SourceCode/SmartObjects/Service", reference);
            }

            if (!string.IsNullOrEmpty(serviceInstanceName))
            {
                reference = new TypeRef(serviceInstanceName, "urn:SourceCode/SmartObjects/ServiceInstance", reference);
            }

            return reference;
        }

        public static PropertyRef CreateServiceInstanceSearchReference(
            string propertyName,
            ValueRef propertyValue,
            string serviceInstanceName = null,
            string serviceType = null)
        {
            // A null name becomes "*", so the instance level is always added as a wildcard. An
            // empty string still skips that level, because the builder tests IsNullOrEmpty.
            var reference = CreateServiceInstanceReference(serviceInstanceName ?? "*", serviceType);
            // The property's type is taken from the value's own DataType, so the value cannot be
            // null here.
            return new PropertyRef(reference, propertyName, new TypeRef(propertyValue.DataType), propertyValue);
        }

        /// <summary>
        /// Repeats the base chain of CreateServiceInstanceReference, but the instance level is
        /// always present: "*" matches any instance, and unknown selects the fixed "Unknown
        /// ServiceInstance" name.
        /// </summary>
        public static PropertyRef CreateServiceInstanceSearchReference(Guid guid, string serviceType = null, bool unknown = false)
        {
            TypeRef reference = new TypeRef("Service Instance", "urn:SourceCode/SmartObjects");
            if (!string.IsNullOrEmpty(serviceType))
            {
                reference = new TypeRef(serviceType, "urn:SourceCode/SmartObjects/Service", reference);
            }

            reference = new TypeRef(unknown ? "Unknown ServiceInstance" : "*", "urn:SourceCode/SmartObjects/ServiceInstance", reference);
            return new PropertyRef(reference, "Guid", new TypeRef(DataType.Guid), new ValueRef(guid));
        }

        /// <summary>
        /// The method namespace is the object's namespace with a "Methods" atom. The declaring type
        /// and the return type come from the two helper builders below.
        /// </summary>
        public static MethodRef CreateSmartObjectMethodReference(string objectName, string methodName, string methodType)
        {
            var objNamespace = new FormalNamespace("urn:SourceCode/SmartObjects/SmartObject", objectName, new FormalNamespaceAtom("Methods"));
            var smoRef = CreateSmartObjectReference(objectName);
            var returnType = CreateSmartObjectReturnType(objectName, methodName, methodType);
            return new MethodRef(smoRef, methodName, objNamespace.ToString(), returnType);
        }

        /// <summary>
        /// Same as the overload above, but it reuses a smart object reference the caller already
        /// has and takes the object name from its Name.
        /// </summary>
        public static MethodRef CreateSmartObjectMethodReference(TypeRef smartObjectReference, string methodName, string methodType)
        {
            var objNamespace = new FormalNamespace("urn:SourceCode/SmartObjects/SmartObject", smartObjectReference.Name, new FormalNamespaceAtom("Methods"));
            var returnType = CreateSmartObjectReturnType(smartObjectReference.Name, methodName, methodType);
            return new MethodRef(smartObjectReference, methodName, objNamespace.ToString(), returnType);
        }

        public static PropertyRef CreateFieldReference(TypeRef smartObject, string fieldName)
        {
            var objNamespace = new FormalNamespace("urn:SourceCode/SmartObjects/SmartObject", smartObject.Name, new FormalNamespaceAtom("Properties"));
            // Every field is typed as String, whatever its actual type.
            return new PropertyRef(smartObject, fieldName, objNamespace.ToString(), new TypeRef(DataType.String));
        }

        public static TypeRef CreateSmartObjectReference(string objectName)
        {
            return new TypeRef(objectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));
        }

        /// <summary>
        /// Uses "*" to match any smart object by Guid, or the fixed "Unknown SmartObject" name when
        /// unknown is set.
        /// </summary>
        public static PropertyRef CreateSmartObjectSearchReference(Guid guid, bool unknown = false)
        {
            return new PropertyRef(CreateSmartObjectReference(unknown ? "Unknown SmartObject" : "*"), "Guid", new TypeRef(DataType.Guid), new ValueRef(guid));
        }

        /// <summary>
        /// The return type's name is the method type in lower case, for example "List" becomes
        /// "list". Its namespace carries the method name in the Methods atom, followed by a plain
        /// ReturnType atom.
        /// </summary>
        public static TypeRef CreateSmartObjectReturnType(string objectName, string methodName, string methodType)
        {
            var returnType = new FormalNamespace(
                "urn:SourceCode/SmartObjects/SmartObject",
                objectName,
                new FormalNamespaceAtom("Methods", methodName),
                new FormalNamespaceAtom("ReturnType"));

            return new TypeRef(methodType.ToLowerInvariant(), returnType.ToString());
        }

        /// <summary>
        /// The property namespace puts methodType, with its case kept, in the ReturnType atom. The
        /// declaring type it hangs on is the lower-cased return type from
        /// CreateSmartObjectReturnType.
        /// </summary>
        public static RefBase CreateSmartObjectPropertyReferenceOnMethod(string objectName, string methodName, string methodType, string propertyName, TypeRef returnType)
        {
            var ns = new FormalNamespace(
                "urn:SourceCode/SmartObjects/SmartObject",
                objectName,
                new FormalNamespaceAtom("Methods", methodName),
                new FormalNamespaceAtom("ReturnType", methodType));

            return new PropertyRef(CreateSmartObjectReturnType(objectName, methodName, methodType), propertyName, ns.ToString(), returnType);
        }

        public static TypeRef CreateSharepointListReferenceSearch(string listIdOrName, string sharepointSiteUrl)
        {
            // Throws for a null or malformed URL, because Uri validates its input.
            var siteUri = new Uri(sharepointSiteUrl);
            string siteHost = siteUri.IsDefaultPort ?
                string.Format(CultureInfo.InvariantCulture, "{0}://{1}", siteUri.Scheme, siteUri.Host) :
                string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}", siteUri.Scheme, siteUri.Host, siteUri.Port);

            // A list id written as a GUID in any accepted format is normalised to the lower-case
            // hyphenated form, so the same list always yields the same namespace. A name that does
            // not parse is used as given.
            if (Guid.TryParse(listIdOrName, out Guid listId))
            {
                listIdOrName = listId.ToString();
            }

            string path = siteUri.AbsolutePath;

            // The namespaces nest three levels. The site host sits under the Items root, that
            // string becomes the root for the site path, and that result becomes the root for the
            // list id or name.
            var namespc = new FormalNamespace(
                new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", siteHost).ToString(), path).ToString(),
                listIdOrName).ToString();

            return new TypeRef("ListSetting", namespc, CreateSharepointListSettingBaseType());
        }

        public static PropertyRef CreateSharepointSiteUrlSearchReference(string siteUrl, bool unknown = false)
        {
            // When unknown is set, both the list setting and the property use the literal
            // namespace "Unknown". Otherwise both use "*", which matches any list.
            if (unknown)
            {
                var listType = CreateSharepointListSettingBaseType();
                return new PropertyRef(new TypeRef("ListSetting", "Unknown", listType), "ListSiteRootwebUrl", "Unknown", new TypeRef(DataType.String), new ValueRef(siteUrl));
            }

            var unknownBaseType = CreateSharepointListSettingBaseType();
            var unknownList = new TypeRef("ListSetting", "*", unknownBaseType);

            return new PropertyRef(unknownList, "ListSiteRootwebUrl", "*", new TypeRef(DataType.String), new ValueRef(siteUrl));
        }

        public static TypeRef CreateSharepointListSettingBaseType()
        {
            return new TypeRef("ListSetting", "urn:SourceCode/SharePoint");
        }

        public static TypeRef CreateFormReference(string formName)
        {
            return new TypeRef(formName, "urn:SourceCode/SmartForms/Form", new TypeRef("Form", "urn:SourceCode/SmartForms"));
        }

        /// <summary>
        /// A state is addressed under its form's namespace with a "States" atom, and its base type
        /// is the generic State type.
        /// </summary>
        public static TypeRef CreateFormStateReference(string formName, string stateName)
        {
            var objNamespace = new FormalNamespace("urn:SourceCode/SmartForms/Form", formName, new FormalNamespaceAtom("States"));
            return new TypeRef(stateName, objNamespace.ToString(), new TypeRef("State", "urn:SourceCode/SmartForms"));
        }

        public static TypeRef CreateViewReference(string viewName)
        {
            return new TypeRef(viewName, "urn:SourceCode/SmartForms/View", CreateViewBaseReference());
        }

        public static TypeRef CreateViewBaseReference()
        {
            return new TypeRef("View", "urn:SourceCode/SmartForms");
        }
    }
}
