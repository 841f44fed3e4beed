/*
 * Converts a SmartObjectDefinition into the service broker store SmartObject model, building the
 * full object graph. The internal CreateFrom is the only entry point. It walks properties,
 * methods, the lookup, metadata and default methods through private CreateFrom overloads, picked
 * by argument type. Methods recurse into parameters, execution blocks with their property and
 * parameter mappings, and service join details with their joins and conditions. No state is shared
 * between calls, and every call builds new model objects. Associations on the result hold only the
 * name and service-extend-object data taken from each association's extender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Runtime
{
    internal static class SmartObjectConverter
    {
        /// <summary>
        /// Properties and Methods use null-conditional access, so a null source list gives a null
        /// array. Types is copied with ToArray, so later edits to the definition's list do not
        /// change the result. CreatedFromLocal is always set to false here.
        /// </summary>
        internal static SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject CreateFrom(SmartObjectDefinition smartObjectDefinition)
        {
            var serviceBrokerSmartObject = new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject
            {
                Guid = smartObjectDefinition.Guid,
                Name = smartObjectDefinition.Name,
                Version = smartObjectDefinition.Version,
                IsExtendible = smartObjectDefinition.IsExtendible,
                Mode = smartObjectDefinition.Mode,
                CreatedFromLocal = false,
                Lookup = CreateFrom(smartObjectDefinition.Lookup),
                Types = smartObjectDefinition.Types.ToArray(),
                Properties =
                    smartObjectDefinition.Properties?.Select(i => CreateFrom(i)).ToArray(),
                Methods =
                    smartObjectDefinition.Methods?.Select(i => CreateFrom(i)).ToArray()
            };
           
            // Metadata is built inline instead of through the MetaDataDefinition overload.
            // DisplayName comes from the definition itself rather than from its Metadata, and some
            // service keys are filtered out.
            serviceBrokerSmartObject.Metadata = new SourceCode.SmartObjects.ServiceBrokerStore.Model.Metadata
            {
                Description = smartObjectDefinition.Metadata.Description,
                DisplayName = smartObjectDefinition.DisplayName
            };
            // Elements named deploymentcategory, deploymentguid or usecategory are removed before
            // the rest are passed on as name/value ServiceKey pairs. The comparison is ordinal and
            // case sensitive, so an element named DeploymentGuid would still be passed through.
            serviceBrokerSmartObject.Metadata.ReplaceServiceKeys(smartObjectDefinition.Metadata.ServiceElements.Where(i => i.Name != "deploymentcategory" && i.Name != "deploymentguid" && i.Name != "usecategory")
                .Select(i => new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey(i.Name, i.
                    Value)));

            // An empty Types array is replaced by a one-element array holding the enum's zero
            // value. The result therefore always has at least one type. Any is safe to call here
            // because Types was produced by ToArray.
            if (!serviceBrokerSmartObject.Types.Any())
            {
                serviceBrokerSmartObject.Types = new SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectType[] { default(SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectType) };
            }

            // Each default method fills the slot that matches its type. If two entries share a
            // type, the later one overwrites the earlier one. Types other than Read, List and
            // Report are ignored.
            foreach (var defaultMethod in smartObjectDefinition.Default.DefaultMethods)
            {
                switch (defaultMethod.Type)
                {
                    case DefaultMethodType.Read:
                        serviceBrokerSmartObject.DefaultMethodRead = defaultMethod.MethodName;
                        break;
                    case DefaultMethodType.List:
                        serviceBrokerSmartObject.DefaultMethodList = defaultMethod.MethodName;
                        break;
                    case DefaultMethodType.Report:
                        serviceBrokerSmartObject.DefaultMethodReport = defaultMethod.MethodName;
                        break;

                }
            }

            // An association is skipped if it is flagged for Delete, has no extender, or has null
            // ExtendObjects. Each remaining association produces one entry per extend object. For
            // example, an association with three extend objects gives three entries with the same
            // AssociationName, each with a different instance GUID and name.
            serviceBrokerSmartObject.Associations =
            smartObjectDefinition.Associations
                .Where(a => !a.Delete && a.AssociationObjectExtender?.ExtendObjects != null)
                .SelectMany(a => a.AssociationObjectExtender.ExtendObjects,
                (a, e) => new SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation
                {
                    AssociationName = a.Name,
                    ServiceExtendObjectServiceInstanceGuid = e.ServiceInstanceGuid,
                    ServiceExtendObjectName = e.Name
                }).ToArray();

            return serviceBrokerSmartObject;
        }

        /// <summary>
        /// The block number stored on the method comes from LastExecutionBlockNumber. Transaction
        /// is converted by cast, so it depends on the two enum types having the same underlying
        /// values. If JoinDetails has no joins, ServiceJoinDetailsFrom ends up null.
        /// </summary>
        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectMethod
            CreateFrom(SmartMethodDefinition smartMethodDefinition)
        {
            return new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectMethod
            {
                Name = smartMethodDefinition.Name,
                Metadata = CreateFrom(smartMethodDefinition.Metadata),
                ExecutionBlockNumber =
                    smartMethodDefinition.LastExecutionBlockNumber,
                Transaction = (SourceCode.SmartObjects.ServiceBrokerStore.TransactionType)smartMethodDefinition.Transaction,
                Type = smartMethodDefinition.Type,
                Parameters =
                    smartMethodDefinition.Parameters.Select(i => CreateFrom(i))
                        .ToArray(),
                ExecutionBlocks =
                    smartMethodDefinition.ExecutionBlocks.Select(i => CreateFrom(i))
                        .ToArray(),
                ServiceJoinDetailsFrom =
                    CreateFrom(smartMethodDefinition.JoinDetails)
            };
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model
                .ServiceJoinDetailsFrom CreateFrom(ServiceJoinDetails joinDetails)
        {
            // A method without joins gets no join details at all, rather than an empty object. A
            // null joinDetails is covered by the null-conditional check.
            if (joinDetails?.ServiceJoins == null || joinDetails.ServiceJoins.Count <= 0)
            {
                return null;
            }

            var serviceDetailsFrom =
                new SourceCode.SmartObjects.ServiceBrokerStore.Model.
                    ServiceJoinDetailsFrom
                    {
                        Name = joinDetails.Name
                    };

            if (joinDetails.ServiceJoins.Count > 0)
            {
                // The result name of the whole join chain is taken from the FromResultName of the
                // first join.
                serviceDetailsFrom.ResultName =
                    joinDetails.ServiceJoins[0].FromResultName;
            }
            else
            {
                serviceDetailsFrom.ResultName = string.Empty;
            }

            // These fields describe the starting service object of the chain. Its execution block
            // number is read through the service instance, so From and its ServiceInstance must
            // both be set.
            serviceDetailsFrom.ServiceName = joinDetails.From.ServiceInstance.Name;
            serviceDetailsFrom.ServiceGuid = joinDetails.From.ServiceInstance.Guid;
            serviceDetailsFrom.ServiceObject = joinDetails.From.Name;
            serviceDetailsFrom.ExecutionBlock =
                joinDetails.From.ServiceInstance.ExecutionBlock.ExecutionBlockNumber;

            serviceDetailsFrom.Joins =
                joinDetails.ServiceJoins.Select(i => CreateFrom(i)).ToArray();

            return serviceDetailsFrom;
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceJoin
            CreateFrom(ServiceJoin serviceJoin)
        {
            // The "from" side always comes from a service instance. The target table starts with
            // only the service object name and is filled further below.
            var joinsFrom =
                new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceJoin
                {
                    Name = serviceJoin.Name,
                    Type = serviceJoin.JoinType,
                    Scope = serviceJoin.JoinScope,
                    FromServiceName = serviceJoin.From.ServiceInstance.Name,
                    FromServiceGuid = serviceJoin.From.ServiceInstance.Guid,
                    FromServiceObject = serviceJoin.From.Name,
                    FromResultName = serviceJoin.FromResultName,
                    ExecutionBlock =
                        serviceJoin.From.ServiceInstance.ExecutionBlock
                            .ExecutionBlockNumber,
                    Table =
                        new
                        SourceCode.SmartObjects.ServiceBrokerStore.Model.
                            ServiceJoinTable
                        {
                            ServiceObject = serviceJoin.To.Name,
                        }
                };

            // When the target has no service instance, the table keeps only its ServiceObject
            // name. Its ServiceName, ServiceGuid, ExecutionBlock and ResultName are left at their
            // defaults.
            if (serviceJoin.To.ServiceInstance != null)
            {
                joinsFrom.Table.ServiceName = serviceJoin.To.ServiceInstance.Name;
                joinsFrom.Table.ServiceGuid = serviceJoin.To.ServiceInstance.Guid;
                joinsFrom.Table.ExecutionBlock =
                    serviceJoin.To.ServiceInstance.ExecutionBlock.ExecutionBlockNumber;
                joinsFrom.Table.ResultName = serviceJoin.ToResultName;
            }

            // The conditions are attached whether or not the target service instance exists.
            joinsFrom.Table.Conditions =
              serviceJoin.Conditions.Select(i => CreateFrom(i)).ToArray();

            return joinsFrom;
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceJoinCondition
            CreateFrom(ServiceJoinCondition serviceJoinCondition)
        {
            // On is always set to an empty string. The condition is carried only by its property
            // name pair, FromPropertyname on the source and PropertyName on the target.
            return new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceJoinCondition
            {
                Name = serviceJoinCondition.Name,
                PropertyName = serviceJoinCondition.PropertyName,
                FromPropertyName = serviceJoinCondition.FromPropertyname,
                On = string.Empty
            };
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.ExecutionBlock
            CreateFrom(ExecutionBlock executionBlock)
        {
            // An execution block reads only the first service object of its instance, and only
            // that object's first method. Any further service objects or methods are not
            // converted.
            var serviceBrokerExecutionBlock =
                new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.ExecutionBlock
                {
                    ServiceInstanceName = executionBlock.ServiceInstance.Name,
                    ServiceInstanceGuid = executionBlock.ServiceInstanceGuid,
                    ExecutionBlockNumber = executionBlock.ExecutionBlockNumber,
                    ServiceType = executionBlock.ServiceType
                };

            serviceBrokerExecutionBlock.ServiceObjectName =
                executionBlock.ServiceInstance.ServiceObjects[0].Name;
            serviceBrokerExecutionBlock.ServiceObjectVersion =
                executionBlock.ServiceInstance.ServiceObjects[0].Version;
            serviceBrokerExecutionBlock.MethodName =
                executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Name;

            // Property mappings are added before method parameter mappings, so mapping order
            // follows the service object's property order and then its parameter order. A plain
            // property adds at most one mapping, and none when its Map is null. An XML property
            // adds one mapping per entry in its Mappings.
            foreach (var serviceObjectProperty in executionBlock.ServiceInstance
                .ServiceObjects[0].Properties)
            {
                // XML properties keep several XPath mappings in Mappings instead of a single Map,
                // which is why they take a separate branch.
                if (!(serviceObjectProperty is XmlServiceObjectProperty))
                {
                    var serviceBrokerMapping =
                      CreateFrom(serviceObjectProperty.Map,
                           serviceBrokerExecutionBlock,
                           SourceCode.SmartObjects.ServiceBrokerStore.ElementType.Property,
                           serviceObjectProperty.Name);

                    if (serviceBrokerMapping != null)
                        serviceBrokerExecutionBlock.Mappings.Add(serviceBrokerMapping);
                }
                else
                {
                    var xmlServiceObjectProperty =
                        serviceObjectProperty as XmlServiceObjectProperty;

                    foreach (var mapping in xmlServiceObjectProperty.Mappings)
                    {
                        serviceBrokerExecutionBlock.Mappings.Add(
                            CreateFrom(mapping,
                           serviceBrokerExecutionBlock,
                           SourceCode.SmartObjects.ServiceBrokerStore.ElementType.Property,
                           serviceObjectProperty.Name));
                    }
                }
            }

            // Parameters follow the same plain-versus-XML split as the properties above, but are
            // tagged with ElementType.Parameter.
            foreach (var mparam in executionBlock.ServiceInstance.ServiceObjects[0]
                .Methods[0].Parameters)
            {
                if (!(mparam is XmlServiceObjectMethodParameter))
                {
                    var serviceBrokerMapping =
                      CreateFrom(mparam.Map,
                          serviceBrokerExecutionBlock,
                          SourceCode.SmartObjects.ServiceBrokerStore.ElementType.Parameter,
                          mparam.Name);

                    if (serviceBrokerMapping != null)
                        serviceBrokerExecutionBlock.Mappings.Add(serviceBrokerMapping);
                }
                else
                {
                    var xmlServiceObjectMethodParameter =
                        mparam as XmlServiceObjectMethodParameter;

                    foreach (var mapping in xmlServiceObjectMethodParameter.Mappings)
                    {
                        serviceBrokerExecutionBlock.Mappings.Add(
                            CreateFrom(mapping,
                           serviceBrokerExecutionBlock,
                           SourceCode.SmartObjects.ServiceBrokerStore.ElementType.Parameter,
                           mparam.Name));
                    }
                }
            }

            return serviceBrokerExecutionBlock;
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.Mapping
            CreateFrom(Mapping map,
                SourceCode.SmartObjects.ServiceBrokerStore.Model.ExecutionBlock
                    executionBlock,
                SourceCode.SmartObjects.ServiceBrokerStore.ElementType elementType,
                string serviceObjectElementName)
        {
            // A null map yields null. The plain-property and plain-parameter branches rely on this
            // to skip unmapped elements.
            if (map == null)
            {
                return null;
            }

            var propertyMapping =
                new SourceCode.SmartObjects.ServiceBrokerStore.Model.Mapping
                {
                    ServiceObjectElementName = serviceObjectElementName,
                    ServiceObjectElementType = elementType,
                    MappingType = map.MappingType
                };

            // Property and Parameter mappings store map.Name as the SmartObject element name. Value
            // stores it as the literal value. Any other type sets neither.
            switch (map.MappingType)
            {
                case SourceCode.SmartObjects.ServiceBrokerStore.MappingType.Property:
                case SourceCode.SmartObjects.ServiceBrokerStore.MappingType.Parameter:
                    propertyMapping.SmartObjectElementName = map.Name;
                    break;

                case SourceCode.SmartObjects.ServiceBrokerStore.MappingType.Value:
                    propertyMapping.MappedValue = map.Name;
                    break;
            }

            // The XPath fields are set only when XPath is non-empty. Otherwise XPathXmlMappingType
            // keeps its default even if map.XmlMappingType holds another value.
            if (!string.IsNullOrEmpty(map.XPath))
            {
                propertyMapping.XPathXmlMappingType = map.XmlMappingType;
                propertyMapping.XPathValue = map.XPath;
            }

            return propertyMapping;
        }

        /// <summary>
        /// Required is converted from UserRequired by cast, so it depends on matching numeric enum
        /// values. Property Required, by contrast, is assigned directly.
        /// </summary>
        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectMethodParameter
            CreateFrom(
                SmartMethodParameterDefinition smartMethodParameterDefinition)
        {
            return new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectMethodParameter
            {
                Name = smartMethodParameterDefinition.Name,
                Metadata = CreateFrom(smartMethodParameterDefinition.Metadata),
                Required = (SourceCode.SmartObjects.ServiceBrokerStore.RequiredType)smartMethodParameterDefinition.UserRequired,
                Type = smartMethodParameterDefinition.Type,
                DefaultValue = smartMethodParameterDefinition.DefaultValue
            };
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectProperty
            CreateFrom(SmartPropertyDefinition smartPropertyDefinition)
        {
            return new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectProperty
            {
                Name = smartPropertyDefinition.Name,
                Metadata = CreateFrom(smartPropertyDefinition.Metadata),
                Required = smartPropertyDefinition.UserRequired,
                System = smartPropertyDefinition.IsSystem,
                Type = smartPropertyDefinition.Type,
                Unique = smartPropertyDefinition.IsUnique,
                DefaultValue = smartPropertyDefinition.DefaultValue
            };
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.Lookup CreateFrom(
                LookupDefinition lookup)
        {
            // A missing lookup, or a lookup with no Method, yields a null Lookup rather than an
            // empty one.
            if (lookup?.Method == null)
            {
                return null;
            }

            // MethodType is converted through its name with ToString and Parse, not by numeric
            // cast. This works only if the target enum has a member with the same name. The
            // display and key property lists are copied to arrays.
            return new
                SourceCode.SmartObjects.ServiceBrokerStore.Model.Lookup
            {
                MethodName = lookup.Method,
                MethodType = SourceCode.SmartObjects.ServiceBrokerStore.Tools.EnumLookupCache<SourceCode.SmartObjects.ServiceBrokerStore.MethodType>.Parse(lookup.MethodType.ToString()),
                DisplayProperties = lookup.LookupDisplayProperties.ToArray(),
                KeyProperties = lookup.LookupKeyProperties.ToArray()
            };
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model
            .Metadata CreateFrom(MetaDataDefinition metadata)
        {
            // This overload copies every service element with no filtering. Only the
            // SmartObject-level metadata above drops deployment and usecategory keys.
            var metaDataFrom = new SourceCode.SmartObjects.ServiceBrokerStore.Model.Metadata
            {
                Description = metadata.Description,
                DisplayName = metadata.DisplayName
            };

            metaDataFrom.ReplaceServiceKeys(metadata.ServiceElements.Select(i => new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey(i.Name, i.Value)));

            return metaDataFrom;
        }
    }
}
