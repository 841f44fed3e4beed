/*
 * Prepares the broker's service objects as soon as it is constructed, then turns reflected REST
 * methods into SmartObject methods on those objects. The constructor takes the service instance
 * and endpoint formatter from the broker and normalizes every service object: it drops the first
 * object named RequestMethods, trims identifier prefixes from object and property names, settles
 * display names and fills in a blank Type. RegisterMethods is called afterwards with the REST
 * methods. It maps each method to its owning service object and, depending on the method type,
 * runs one or more builders. Every builder receives the formatter taken from the broker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    public class DescribeAsObjects
    {        
        /// <summary>
        /// Taken from the broker once. Every method built in RegisterMethods is added to objects
        /// reachable from this instance.
        /// </summary>
        private readonly ServiceInstance _serviceInstance;
        /// <summary>
        /// Used for two things: resolving each object's .NET type so its DisplayNameAttribute can
        /// be read, and passing to every builder created in RegisterMethods.
        /// </summary>
        private readonly JsonSerializerEndpointFormatter _endpointFormatter;

        public DescribeAsObjects(Broker broker)
        {
            // Checked before the broker's Service and EndpointFormatter are read, so a null broker
            // gives ArgumentNullException rather than NullReferenceException.
            if (broker == null)
            {
                throw new ArgumentNullException(nameof(broker));
            }

            _serviceInstance = broker.Service;
            _endpointFormatter = broker.EndpointFormatter;
            // Runs here, before any RegisterMethods call can add methods to these objects.
            EnsureServiceObjectMembers(_serviceInstance.ServiceObjects);
        }
                
        private void EnsureServiceObjectMembers(ServiceObjects serviceObjects)
        {
            // Only the first match is removed. It is removed before the loop starts, so the loop
            // below never visits it.
            var requestMethods = serviceObjects.FirstOrDefault(so => so.Name == "RequestMethods");
            if (requestMethods != null)
            {
                serviceObjects.Remove(requestMethods);
            }

            foreach (ServiceObject serviceObject in serviceObjects)
            {
                var objectName = serviceObject.Name;
                // The rename happens only when the trim reports a change through its bool result.
                // The trimmed name is then made unique within the instance, and the object is also
                // added to the object-types folder.
                if (TypeNameGenerator.TrimIdentifierPrefix(ref objectName))
                {
                    var serviceInstance = serviceObject.GetServiceInstance();
                    serviceObject.Name = serviceInstance.GetUniqueServiceObjectName(objectName);
                    serviceInstance.GetEndpointServiceObjectFolder(Common.Properties.Resources.ObjectTypes_Folder_DisplayName).Add(serviceObject);
                }

                // A non-blank DisplayNameAttribute on the resolved type takes precedence and is
                // HTML-decoded. Otherwise the existing display name is replaced only when prefix
                // trimming reports a change.
                var displayableTypeAttribute = serviceObject.GetResolvedType(_endpointFormatter).GetCustomAttribute<DisplayNameAttribute>();
                if (!string.IsNullOrWhiteSpace(displayableTypeAttribute?.DisplayName))
                {
                    serviceObject.MetaData.DisplayName = displayableTypeAttribute.DisplayName.HtmlDecode();
                }
                else
                {
                    var displayName = serviceObject.MetaData.DisplayName;
                    if (TypeNameGenerator.TrimIdentifierPrefix(ref displayName))
                    {
                        serviceObject.MetaData.DisplayName = displayName;
                    }
                }

                // Applied after either branch above. For example, "Sales_Order" becomes "Sales
                // Order".
                if (serviceObject.MetaData.DisplayName.Contains("_"))
                {
                    serviceObject.MetaData.DisplayName = serviceObject.MetaData.DisplayName.Replace("_", " ");
                }

                if (string.IsNullOrWhiteSpace(serviceObject.Type))
                {
                    // Name at this point may already be the trimmed, unique name assigned above.
                    serviceObject.Type = serviceObject.Name;
                }
                
                foreach (var property in serviceObject.Properties)
                {                    
                    // objectName is reused as scratch space. Each property name is replaced only
                    // when prefix trimming reports a change.
                    objectName = property.Name;
                    if (TypeNameGenerator.TrimIdentifierPrefix(ref objectName))
                    {
                        property.Name = objectName;
                    }

                    objectName = property.MetaData.DisplayName;
                    // Display names go through TrimIdentifier, whereas names use
                    // TrimIdentifierPrefix.
                    if (TypeNameGenerator.TrimIdentifier(ref objectName))
                    {
                        property.MetaData.DisplayName = objectName;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a list of REST methods supplied by <paramref name="restMethods"/> into SmartObject methods
        /// and adds them to their relevant SmartObject.
        /// </summary>
        /// <param name="restMethods">The REST methods to convert.</param>
        internal void RegisterMethods(IEnumerable<MethodInfo> restMethods)
        {
            // Checked before enumerating, so null fails immediately rather than partway through
            // the loop.
            if (restMethods == null)
            {
                throw new ArgumentNullException(nameof(restMethods));
            }
            
            foreach (MethodInfo methodInfo in restMethods)
            {
                var methodName = methodInfo.Name;

                // If any method cannot be mapped to a service object, the whole call stops with
                // RestBrokerException naming that method. Methods earlier in the sequence keep the
                // SmartObject methods already added for them.
                ServiceObject methodEntity = methodInfo.GetEntityServiceObject(_serviceInstance, _endpointFormatter);
                if (methodEntity == null)
                {
                    throw new RestBrokerException(Resources.Error_CannotDetermineServiceObject, methodName, null);
                }

                var methodType = methodInfo.GetMethodType();
                // Method types not listed in this switch add nothing.
                switch (methodType)
                {
                    case MethodType.Create:
                    case MethodType.Delete:
                    case MethodType.Update:
                    case MethodType.Execute:
                    case MethodType.Read:
                        // All five scalar kinds share this builder. It places the method first and
                        // names it after the method type.
                        ScalarMethodBuilder.Create(methodInfo, _endpointFormatter)
                            .AddToServiceObject(methodEntity, MethodPosition.First)
                            .SetName(methodType)
                            .AddParameters(methodEntity)
                            .AddReturnProperties();
                        break;

                    case MethodType.List:
                        // A List REST method yields up to four SmartObject methods. The list
                        // method is placed first. ListToSerializedItem and ReadToSerializedItem
                        // are always placed before the serialize method. ReadItem is added as
                        // well, but only when the return type is an array.
                        ListMethodBuilder.Create(methodInfo, _endpointFormatter)
                            .AddToServiceObject(methodEntity, MethodPosition.First)
                            .SetName(MethodType.List, Common.Properties.Resources.List_Method_DisplayName)
                            .AddParameters(methodEntity)
                            .AddReturnProperties();

                        ListToSerializedItemMethodBuilder.Create(methodInfo, _endpointFormatter)
                            .AddToServiceObject(methodEntity, MethodPosition.BeforeSerializeMethod)
                            .AddParameters(methodEntity)
                            .AddReturnProperties();

                        ReadToSerializedItemMethodBuilder.Create(methodInfo, _endpointFormatter)
                            .AddToServiceObject(methodEntity, MethodPosition.BeforeSerializeMethod)
                            .AddParameters(methodEntity)
                            .AddReturnProperties();

                        // Only a true array return type qualifies. A list or other enumerable
                        // return type gets no ReadItem method.
                        if (methodInfo.ReturnType.IsArray)
                        {
                            ReadItemMethodBuilder.Create(methodInfo, _endpointFormatter)
                                .AddToServiceObject(methodEntity, MethodPosition.BeforeSerializeMethod)
                                .AddParameters(methodEntity)
                                .AddReturnProperties();
                        }

                        break;
                }
            }
        }    
    }
}
