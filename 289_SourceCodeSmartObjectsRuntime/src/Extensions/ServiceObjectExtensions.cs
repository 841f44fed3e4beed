/*
 * Builds a simple-mode SmartObject from a service object by converting its properties first and
 * then its methods. Each method gets one execution block, and the block's mappings tie SmartObject
 * properties and parameters back to service object elements. Method processing reads the converted
 * property list to find mapping targets and to avoid parameter names that clash with properties,
 * so properties must be filled before methods. Each added method is passed to
 * UpdateDefaultMethods, which sets the default Read, List and report methods.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System;
    using System.Linq;
    using ServiceBrokerStore;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;

    internal static class ServiceObjectExtensions
    {
        public static SmartObject Create(this ServiceObject serviceObject, string serviceInstanceName, string serviceType)
        {
            serviceObject.ThrowIfNull("serviceObject");
            serviceInstanceName.ThrowIfNullOrWhiteSpace("serviceInstanceName");
            serviceType.ThrowIfNull("serviceType");

            // The name goes through FormatToSystemName, so "#Sales Order" becomes "_Sales_Order"
            // and then "Sales_Order" once leading underscores are trimmed.
            var smartObject = new SmartObject
            {
                Name = serviceObject.Name.FormatToSystemName(),
                DisplayName = serviceObject.DisplayName ?? string.Empty,
                Description = serviceObject.Description ?? string.Empty,
                Guid = Guid.NewGuid(),
                IsExtendible = false,
                CreatedFromLocal = false,
                Mode = SmartObjectMode.Simple,
                Types = new SmartObjectType[1],
            };

            // The instance key holds the GUID as XmlConvert text. The object key keeps the raw,
            // unformatted name, which is what ContainsBaseServiceObject compares against in
            // GetSmartObjectDefinition.
            smartObject.AddServiceKey(new ServiceKey("serviceinstance", System.Xml.XmlConvert.ToString(serviceObject.ServiceInstanceGuid)));
            smartObject.AddServiceKey(new ServiceKey("serviceobject", serviceObject.Name));

            if (serviceObject.Properties != null)
            {
                smartObject.Properties = new System.Collections.Generic.List<SmartObjectProperty>();
                var properties = smartObject.Properties;

                foreach (var serviceObjectProperty in serviceObject.Properties)
                {
                    var property = serviceObjectProperty.CreateProperty();
                    // If an earlier property has the same name ignoring case, it is removed, so
                    // the last such service property wins: Id followed by ID leaves only ID,
                    // placed at the end of the list.
                    var smartProperty = smartObject.Properties.GetPropertyIgnoreCase(property.Name);

                    if (smartProperty != null)
                    {
                        smartObject.Properties.Remove(smartProperty);
                    }

                    properties.Add(property);
                }
            }

            if (serviceObject.Methods != null)
            {
                smartObject.Methods = new System.Collections.Generic.List<SmartObjectMethod>();
                var methods = smartObject.Methods;

                foreach (var serviceObjectMethod in serviceObject.Methods.EmptyIfNull())
                {
                    var method = serviceObjectMethod.Create();

                    // Unlike properties, the first method with a given converted name is kept and
                    // later ones are skipped.
                    if (smartObject.Methods.ContainsMethodIgnoreCase(method.Name))
                    {
                        continue;
                    }
                    
                    var executionBlocks = new System.Collections.Generic.List<ExecutionBlock>();
                    method.ExecutionBlocks = executionBlocks;

                    // Each method gets one execution block that points back at the service
                    // instance and object. MethodName keeps the service method's own name, not the
                    // converted SmartObject method name.
                    var executionBlock = new ExecutionBlock
                    {
                        ServiceInstanceName = serviceInstanceName,
                        ServiceInstanceGuid = serviceObject.ServiceInstanceGuid,
                        ServiceType = serviceType,
                        ServiceObjectName = serviceObject.Name,
                        ServiceObjectVersion = serviceObject.Version,
                        MethodName = serviceObjectMethod.Name,
                    };
                    executionBlocks.Add(executionBlock);

                    // Union drops exact repeats across the required, input and return lists. Names
                    // that differ only in case still get through and are caught by ContainsMapping
                    // below.
                    foreach (var property in serviceObjectMethod.RequiredProperties.Union(serviceObjectMethod.InputProperties).Union(serviceObjectMethod.ReturnProperties))
                    {
                        var smartObjectProperty = smartObject.Properties.FirstOrDefault(i => i.Name.EqualsIgnoreCase(property));

                        if (smartObjectProperty == null)
                        {
                            continue;
                        }

                        // A match is always found here when one was found above, because every
                        // converted property keeps its service property's name.
                        var serviceObjectProperty = serviceObject.Properties.FirstOrDefault(i => i.Name.EqualsIgnoreCase(property));

                        var mapping = new Mapping
                        {
                            ServiceObjectElementType = ElementType.Property,
                            ServiceObjectElementName = serviceObjectProperty.Name,
                            MappingType = MappingType.Property,
                            SmartObjectElementName = smartObjectProperty.Name,
                        };

                        // XML values are stored as Text properties, and the XPath "." takes the
                        // whole value.
                        if (serviceObjectProperty.SoType == SmartObjectDataType.Xml)
                        {
                            mapping.XPathValue = ".";
                        }

                        if (!executionBlock.ContainsMapping(mapping))
                        {
                            executionBlock.Mappings.Add(mapping);
                        }
                    }

                    if (serviceObjectMethod.Parameters != null)
                    {
                        // A new list is made only when the service method has parameters, and the
                        // loop below adds each parameter, renamed if needed, to it.
                        method.Parameters = new System.Collections.Generic.List<SmartObjectMethodParameter>();
                    }

                    var methodParameters = method.Parameters;

                    foreach (var serviceObjectMethodParameter in serviceObjectMethod.Parameters.EmptyIfNull())
                    {
                        var name = serviceObjectMethodParameter.Name;
                        var displayName = serviceObjectMethodParameter.DisplayName;
                        var servicePropertyNameIndex = 1;
                        // The set is rebuilt for each parameter from every property name and
                        // display name plus the parameters already added to this method, compared
                        // ignoring case.
                        var existingNames = new System.Collections.Generic.HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

                        foreach (var existingProperty in smartObject.Properties.EmptyIfNull())
                        {
                            existingNames.Add(existingProperty.Name);
                            existingNames.Add(existingProperty.DisplayName);
                        }

                        foreach (var existingParameter in method.Parameters.EmptyIfNull())
                        {
                            existingNames.Add(existingParameter.Name);
                            existingNames.Add(existingParameter.DisplayName);
                        }

                        // Take parameter Id with display ID when a property named ID exists: it
                        // first becomes Id_1 and ID (1), then Id_2 and ID (2) if either is still
                        // taken. A clash on either form renames both.
                        while (existingNames.Contains(name) || existingNames.Contains(displayName))
                        {
                            name = $"{serviceObjectMethodParameter.Name}_{servicePropertyNameIndex}";
                            displayName = $"{serviceObjectMethodParameter.DisplayName} ({servicePropertyNameIndex})";
                            servicePropertyNameIndex++;
                        }

                        var methodParameter = serviceObjectMethodParameter.CreateParameter(name, displayName);
                        methodParameters.Add(methodParameter);

                        // The mapping links the original service parameter name to the possibly
                        // renamed SmartObject parameter.
                        var mapping = new Mapping
                        {
                            ServiceObjectElementType = ElementType.Parameter,
                            ServiceObjectElementName = serviceObjectMethodParameter.Name,
                            MappingType = MappingType.Parameter,
                            SmartObjectElementName = methodParameter.Name,
                        };

                        if (serviceObjectMethodParameter.SoType == SmartObjectDataType.Xml)
                        {
                            mapping.XPathValue = ".";
                        }

                        if (!executionBlock.ContainsMapping(mapping))
                        {
                            executionBlock.Mappings.Add(mapping);
                        }
                    }

                    // The call comes before the method is added, and duplicate methods were
                    // skipped above, so the first Read method and the first List method become the
                    // defaults.
                    smartObject.UpdateDefaultMethods(method);
                    methods.Add(method);
                }
            }

            return smartObject;
        }
    }
}
