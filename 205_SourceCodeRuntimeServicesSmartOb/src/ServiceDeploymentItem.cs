/*
 * Handles the service deployment item type: it deploys a service from a serialized definition,
 * finds services by exact name or wildcard pattern, and describes a service as a ComplexType or a
 * PropertyRef. Lookups and registration go through ServerLayer. Every TypeRef or ComplexType it
 * returns uses ServiceNamespace with a base TypeRef of ServiceType in BaseNamespace. GetItem
 * resolves the service and hands it to GetComplexItem, which adds Guid and Path properties and a
 * file definition only when the requested options ask for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.IO;

namespace SourceCode.Runtime.Services.SmartObjects
{
    internal class ServiceDeploymentItem : DeploymentItemBase
    {
        #region Constructors

        public ServiceDeploymentItem(RuntimeService runtimeService)
            : base(runtimeService, DeploymentItemType.Service)
        {
        }

        #endregion Constructors

        #region Public Methods

        public override DeploymentResult DeployItem(IQueryContext queryContext, Stream stream, ComplexType complexType)
        {
            // Rewinds first so the whole definition is read even if the caller has already
            // consumed part of the stream.
            stream.Seek(0, SeekOrigin.Begin);

            Service service;

            // Disposing the StreamReader also disposes the passed-in stream, so the caller cannot
            // reuse it after this call.
            using (var reader = new StreamReader(stream))
            {
                service = Service.Create(reader.ReadToEnd());
            }

            // Name, Guid, display name and path are set from the complexType after Create, so they
            // replace whatever Create set from the definition text.
            service.Name = complexType.Name;
            service.Guid = complexType.GetDefaultMemberValue<Guid>(PropertyNames.Guid);
            service.DisplayName = complexType.DisplayName;
            service.Path = complexType.GetDefaultMemberValue<string>(PropertyNames.Path);

            ServerLayer.RegisterServiceType(service);

            // No failure status is produced here; the result is Success whenever
            // RegisterServiceType returns.
            return new DeploymentResult(DeploymentResultStatus.Success);
        }

        /// <summary>
        /// Iterator method: ServerLayer is not queried until the caller enumerates the result.
        /// </summary>
        public override IEnumerable<TypeRef> Find(TypeRef typeRef)
        {
            string serviceName = typeRef.Name;

            // A '*' anywhere in the name switches to pattern matching over every service;
            // otherwise an exact lookup yields zero or one TypeRef.
            if (serviceName.Contains("*"))
            {
                var services = ServerLayer.GetServices();

                foreach (var service in services)
                {
                    if (service.Name.WildcardCompare(serviceName))
                    {
                        yield return new TypeRef(service.Name, Namespaces.ServiceNamespace, new TypeRef(Namespaces.ServiceType, Namespaces.BaseNamespace));
                    }
                }
            }
            else
            {
                var service = ServerLayer.GetService(serviceName);

                // An unknown name ends the sequence empty rather than producing null.
                if (service == null)
                    yield break;

                yield return new TypeRef(service.Name, Namespaces.ServiceNamespace, new TypeRef(Namespaces.ServiceType, Namespaces.BaseNamespace));
            }
        }

        public override ComplexType GetItem(GetItemOptions getOptions)
        {
            // The explicit cast throws InvalidCastException if Item is not a TypeRef.
            var serviceName = ((TypeRef)getOptions.Item).Name;

            var service = ServerLayer.GetService(serviceName);

            // Null when no service has that name.
            return service != null ? GetComplexItem(service, getOptions) : null;
        }

        public override Stream GetItemDefinition(TypeRef typeRef)
        {
            var serviceName = typeRef.Name;

            var service = ServerLayer.GetService(serviceName);

            if (service == null)
                return null;

            return service.GetItemDefinition();
        }

        public override PropertyRef GetPropertyRef(Guid guid)
        {
            // Looks the service up by Guid; the result references its Guid property carrying that
            // same value, or is null when nothing matches.
            var service = ServerLayer.GetService(guid);

            return service != null ?
                new PropertyRef(
                    new ComplexType(service.Name, Namespaces.ServiceNamespace, new TypeRef(Namespaces.ServiceType, Namespaces.BaseNamespace)),
                    PropertyNames.Guid,
                    new TypeRef(DataType.Guid),
                    new ValueRef(guid)
                )
                : null;
        }

        #endregion Public Methods

        #region Private Methods

        private ComplexType GetComplexItem(IService service, GetItemOptions getOptions)
        {
            if (service == null)
                return null;

            var complexItem = new ComplexType(service.Name, Namespaces.ServiceNamespace, new TypeRef(Namespaces.ServiceType, Namespaces.BaseNamespace))
            {
                DisplayName = service.DisplayName
            };

            const AssignableModifiers assignableModifiers = AssignableModifiers.WriteOnly | AssignableModifiers.ReadOnly;

            // Guid and Path are added only when Properties is requested, both under the service's
            // member namespace.
            if (getOptions.Contains(GetOptionFlags.Properties))
            {
                complexItem.AddGuidProperty(service.Guid, Namespaces.GetServiceMemberNamespace(service.Name));

                var pathProperty = new Property(PropertyNames.Path, Namespaces.GetServiceMemberNamespace(service.Name), new TypeRef(DataType.String), assignableModifiers, new ValueRef(DataType.String, service.Path));
                complexItem.Members.Add(pathProperty);
            }

            if (getOptions.Contains(GetOptionFlags.Definition) && service != null)
            {
                // The definition stream is disposed once hashed; only the ComputeSHA result is
                // kept on the FileItem.
                using (Stream serviceStream = service.GetItemDefinition())
                {

                    // The FileItem namespace nests the item's namespace, its name, then
                    // FileDefinitions.
                    var serviceFormalNamespace = new FormalNamespace(new FormalNamespace(complexItem.Namespace, complexItem.Name), "FileDefinitions");

                    complexItem.Definition = new FileItem(complexItem.Name, serviceFormalNamespace.ToString(), serviceStream.ComputeSHA());
                }
            }

            // Services are leaf items and are not deployed on their own, so the Serializable flag
            // is always cleared.
            complexItem.Flags &= ~ComplexTypeFlags.Serializable;

            return complexItem;
        }

        #endregion Private Methods
    }
}
