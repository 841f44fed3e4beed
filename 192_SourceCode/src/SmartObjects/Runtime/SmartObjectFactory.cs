/*
 * Builds client-side SmartObject definitions from a Store, which is held in _store from
 * construction until Dispose clears it and is the only state the members share. The core
 * GetSmartObject loads the stored definition and the service object definitions behind its
 * methods. It then copies the properties, turns service keys into property metadata, works out
 * each method's input, required and return properties from the execution-block mappings, and
 * attaches default methods, associations and the lookup. Every public GetSmartObject and
 * GetSmartObjectAx overload goes into that method with a name or a Guid and an optional version.
 * The remaining members pass graph and dependency requests to the Store, or to SmartObjectGraph,
 * which is handed this factory.
 */
namespace SourceCode.SmartObjects.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.XPath;
    using Extensions;
    using SourceCode.Serialization;
    using SourceCode.SmartObjects.ServiceBroker;
    using SourceCode.SmartObjects.ServiceBrokerStore;
    using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
    using Client;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;
    using DirectSmartObject = ServiceBrokerStore.Model.DirectSmartObject;
    using Association = ServiceBrokerStore.Association;
    using Discovery;
    using MethodType = Client.MethodType;
    using Model;
    using SmartMethodBase = Client.SmartMethodBase;
    using SmartParameter = Client.SmartParameter;
    using SmartProperty = Client.SmartProperty;
    using MappingType = ServiceBrokerStore.MappingType;

    /// <summary>
    /// Thin layer over a Store: every query goes through _store, so an instance can only be used
    /// between construction and Dispose.
    /// </summary>
    public class SmartObjectFactory : IDisposable
    {
        /// <summary>
        /// Set once by the constructor and cleared by Dispose; no member checks it for null before
        /// use.
        /// </summary>
        Store _store;

        public SmartObjectFactory(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// Parses the association XML the store returns for name into lightweight GraphSmartObject
        /// entries, one per smartobjectroot element.
        /// </summary>
        public GraphSmartObject[] GetAssociationDependancies(string name, AssociationDependencyType dependancyType, bool returnFullSmartObject)
        {
            string resultString = string.Empty;

            // MyChildren asks for the objects that depend on name, and Parent asks for the objects
            // name depends on; any other value leaves resultString empty.
            if (dependancyType == AssociationDependencyType.MyChildren)
            {
                resultString = _store.GetSmartObjectsDependingOnMeInfo(name);
            }
            else if (dependancyType == AssociationDependencyType.Parent)
            {
                resultString = _store.GetSmartObjectsIDependOnInfo(name);
            }

            GraphSmartObject[] returnValues = GetAssociationSmartObjects(resultString);

            if (returnFullSmartObject)
            {
                for (var i = 0; i < returnValues.Length; i++)
                {
                    var returnValue = returnValues[i];
                    GetSmartObject(returnValue.Guid, returnValue.Version);
                }
            }

            return returnValues;
        }

        public string GetCachedSmartObjectGraph(string smartObjectName)
        {
            return _store.GetCachedSmartObjectGraph(smartObjectName);
        }

        /// <summary>
        /// Same as GetSmartObjectGraph but passes level on to SmartObjectGraph, which receives this
        /// factory and reads the Graph string from it.
        /// </summary>
        public string GetDesignSmartObjectGraph(string[] names, int level)
        {
            SmartObjectGraph soGraph = new SmartObjectGraph(names, this, level);
            string returnVal = soGraph.Graph;
            return returnVal;
        }

        /// <summary>
        /// Throws ArgumentNullException for both null and empty names, not only for null.
        /// </summary>
        public DirectSmartObject GetDirectSmartObject(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName)) throw new ArgumentNullException(nameof(smartObjectName));
            DirectSmartObject returnValue = _store.GetDirectSmartObject(smartObjectName);
            // Returns null both when the store returns null and when it returns an object whose
            // Exists is false, so callers only need a null check.
            return returnValue?.Exists == true ? returnValue : null;
        }

        /// <summary>
        /// Returns null when the object does not exist or when the store produces no graph XML for
        /// it; otherwise parses that XML.
        /// </summary>
        public GraphSmartObject GetGraphSmartObject(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName)) throw new ArgumentNullException(nameof(smartObjectName));

            DirectSmartObject so = GetDirectSmartObject(smartObjectName);

            if (so != null)
            {
                // The store works on XML: the direct object's definition is serialized with ToXml
                // and the store returns the graph form as another XML string.
                var soXml = _store.GetGraphSmartObject(so.SmartObject.ToXml());
                if (!String.IsNullOrEmpty(soXml))
                {
                    return GraphSmartObject.Create(soXml);
                }
            }
            return null;
        }

        /// <summary>
        /// Guid.Empty makes the core overload look the object up by name, and -1 is passed to the
        /// store as the version; associations are always included.
        /// </summary>
        public Client.SmartObject GetSmartObject(string name)
        {
            return GetSmartObject(name, Guid.Empty, -1, true);
        }

        /// <summary>
        /// An empty name with a real Guid makes the core overload look the object up by Guid
        /// instead of by name.
        /// </summary>
        public Client.SmartObject GetSmartObject(Guid guid)
        {
            return GetSmartObject(string.Empty, guid, -1, true);
        }

        public Client.SmartObject GetSmartObject(Guid guid, long version)
        {
            return GetSmartObject(string.Empty, guid, version, true);
        }

        /// <summary>
        /// Writes the named object into axPackage with SaveInstance and returns true, or returns
        /// false without touching the package when the object does not exist.
        /// </summary>
        public bool GetSmartObjectAx(string name, ArchiveX axPackage, SmartObjectVersion smartObjectVersion)
        {
            var smartObject = GetSmartObject(name, Guid.Empty, -1, true);
            if (smartObject == null) return false;
            smartObject.SaveInstance(axPackage, smartObjectVersion);
            return true;
        }

        /// <summary>
        /// Same as the name overload, but the object is found by Guid; -1 is passed to the store as
        /// the version.
        /// </summary>
        public bool GetSmartObjectAx(Guid guid, ArchiveX axPackage, SmartObjectVersion smartObjectVersion)
        {
            var smartObject = GetSmartObject(string.Empty, guid, -1, true);
            if (smartObject == null) return false;
            smartObject.SaveInstance(axPackage, smartObjectVersion);
            return true;
        }

        /// <summary>
        /// Version-specific lookup by name: version goes straight to the store, and a missing
        /// object returns false.
        /// </summary>
        public bool GetSmartObjectAx(string name, long version, ArchiveX axPackage, SmartObjectVersion smartObjectVersion)
        {
            var smartObject = GetSmartObject(name, Guid.Empty, version, true);
            if (smartObject == null) return false;
            smartObject.SaveInstance(axPackage, smartObjectVersion);
            return true;
        }

        /// <summary>
        /// Version-specific lookup by Guid: version goes straight to the store, and a missing
        /// object returns false.
        /// </summary>
        public bool GetSmartObjectAx(Guid guid, long version, ArchiveX axPackage, SmartObjectVersion smartObjectVersion)
        {
            var smartObject = GetSmartObject(string.Empty, guid, version, true);
            if (smartObject == null) return false;
            smartObject.SaveInstance(axPackage, smartObjectVersion);
            return true;
        }

        /// <summary>
        /// Builds the graph without a level argument; SmartObjectGraph is given this factory so it
        /// can load the named objects.
        /// </summary>
        public string GetSmartObjectGraph(string[] names)
        {
            SmartObjectGraph soGraph;
            soGraph = new SmartObjectGraph(names, this);
            string returnVal = soGraph.Graph;
            return returnVal;
        }

        /// <summary>
        /// Passes the store's integer result straight back to the caller.
        /// </summary>
        public int InsertCachedSmartObjectGraph(string smartObjectsKey, string smartObjectGraph)
        {
            return _store.InsertCachedSmartObjectGraph(smartObjectsKey, smartObjectGraph);
        }

        /// <summary>
        /// Finds smartobjectroot elements at any depth of the XML string, reads each subtree into a
        /// new GraphSmartObject, and returns them in document order, or an empty array when there
        /// are none.
        /// </summary>
        GraphSmartObject[] GetAssociationSmartObjects(string resultString)
        {
            using (StringReader stringReader = new StringReader(resultString))
            {
                XPathDocument document = new XPathDocument(stringReader);
                var soList = new List<GraphSmartObject>();

                foreach (XPathNavigator node in document.CreateNavigator().Select("//smartobjectroot"))
                {
                    GraphSmartObject assoSo = new GraphSmartObject();
                    // ReadSubtree limits the reader to this one element, so each GraphSmartObject
                    // sees only its own root and children.
                    assoSo.ReadAssociationXml(node.ReadSubtree());
                    soList.Add(assoSo);
                }

                return soList.ToArray();
            }
        }

        /// <summary>
        /// Name lookup with no version (-1) that lets the caller skip associations.
        /// </summary>
        internal Client.SmartObject GetSmartObject(string name, bool includeAssociations)
        {
            return GetSmartObject(name, Guid.Empty, -1, includeAssociations);
        }

        /// <summary>
        /// Converts one stored SmartObject into a Client.SmartObject, or returns null when the
        /// store reports it does not exist. The name is used only when guid is Guid.Empty.
        /// Execution blocks whose service object method is missing make it throw.
        /// </summary>
        internal Client.SmartObject GetSmartObject(string name, Guid guid, long version, bool includeAssociations)
        {
            // Declared once and reused: every method iteration passes these as out arguments to
            // TryParse.
            MethodType methodType = default(MethodType);
            Client.TransactionType transactionType = default(Client.TransactionType);

            DirectSmartObject smartObject = guid == Guid.Empty ? _store.GetSmartObjectForExecute(name, version) : _store.GetSmartObjectForExecute(guid, version);
            // Exists is read without a null check, so the store must return an object here even
            // when nothing is found.
            if (!smartObject.Exists) return null;

            // Loads the service objects used by this object's methods; a null SmartObject or
            // Methods list passes null to the store.
            ServiceBrokerStore.Model.ServiceObject[] serviceObjectDefinitions =
                _store.GetServiceObjectForExecuteCollection(smartObject.SmartObject?.Methods?.ToArray());

            var smartObjectComponents = new Client.SmartObject
            {
                Name = smartObject.SmartObject.Name,
                Guid = smartObject.SmartObject.Guid,
                Version = smartObject.SmartObject.Version,
                IsExtendible = smartObject.SmartObject.IsExtendible
            };

            smartObjectComponents.Metadata.Copy(smartObject.SmartObject.Metadata);
            // Store enums become client enums through their names, so each stored value must have
            // a client member with the same name or Parse fails.
            smartObjectComponents.Types.AddRange(smartObject.SmartObject.Types.Select(i => EnumLookupCache<Client.SmartObjectType>.Parse(i.ToString())));

            // Keyed by property name so later steps can find a SmartProperty from a mapping,
            // association or lookup name; Dictionary.Add throws ArgumentException if two
            // properties share a name.
            var smartObjectPropertyComponentsLookup = new Dictionary<string, Client.SmartProperty>();
            foreach (SmartObjectProperty mobjectPropertyDefinition in smartObject.SmartObject.Properties)
            {
                // Image, File and HyperLink get their own SmartProperty subclasses, and every
                // other type gets the base class; the parsed type is also stored on Type below.
                var propertyType = EnumLookupCache<Client.PropertyType>.Parse(mobjectPropertyDefinition.Type.ToString());
                Client.SmartProperty smartObjectPropertyComponents;
                if (propertyType == Client.PropertyType.Image)
                {
                    smartObjectPropertyComponents = new SmartImageProperty();
                }
                else if (propertyType == Client.PropertyType.File)
                {
                    smartObjectPropertyComponents = new SmartFileProperty();
                }
                else if (propertyType == Client.PropertyType.HyperLink)
                {
                    smartObjectPropertyComponents = new SmartHyperlinkProperty();
                }
                else
                {
                    smartObjectPropertyComponents = new Client.SmartProperty();
                }

                smartObjectPropertyComponents.Name = mobjectPropertyDefinition.Name;
                smartObjectPropertyComponents.Metadata.Copy(mobjectPropertyDefinition.Metadata);
                smartObjectPropertyComponents.Type = propertyType;
                smartObjectPropertyComponents.IsUnique = mobjectPropertyDefinition.Unique;
                smartObjectPropertyComponents.IsSystem = mobjectPropertyDefinition.System;
                smartObjectPropertyComponents.DefaultValue = mobjectPropertyDefinition.DefaultValue;
                smartObjectComponents.Properties.Add(smartObjectPropertyComponents);
                smartObjectPropertyComponentsLookup.Add(smartObjectPropertyComponents.Name, smartObjectPropertyComponents);
            }

            //
            //  Task #65404
            //
            // Each execution block of a method runs one service object method; its property
            // mappings name the SmartObject property that each service object property fills.
            var smartObjectPropertyKeyMappingDictionary = smartObject.SmartObject
                .Methods
                .SelectMany(i => Extensions.EnumerableExtensions.EmptyIfNull(i.ExecutionBlocks))
                .SelectMany(executionBlock => executionBlock.Mappings, (executionBlock, mapping) => new
                {
                    executionBlock,
                    mapping
                })
                .Where(g => g.mapping.MappingType == MappingType.Property && g.mapping.ServiceObjectElementType == ElementType.Property)
                .Select(g => new
                {
                    ServiceObjectPropertyKey = new
                    {
                        ServiceObjectInstanceGuid = g.executionBlock.ServiceInstanceGuid,
                        ServiceObjectName = g.executionBlock.ServiceObjectName,
                        ServiceObjectPropertyName = g.mapping.ServiceObjectElementName
                    },
                    SmartPropertyName = g.mapping.SmartObjectElementName
                })
                .GroupBy(p => new
                {
                    p.SmartPropertyName
                })
                .Select(g => g.First())
                .ToDictionary(i => i.SmartPropertyName, i => i.ServiceObjectPropertyKey);

            // The dictionary above maps each SmartObject property name to the service object
            // property, keyed by instance Guid, service object name and property name, that fills
            // it through a Property-to-Property mapping. When several blocks map the same
            // SmartObject property, only the first mapping found is kept. This section adds
            // service keys to the properties, and it is skipped when no such mapping exists.
            if (smartObjectPropertyKeyMappingDictionary.Any())
            {
                //
                //  Construct a dictionary of Service Object Properties to Mapped SmartObjectProperty Names.
                //
                var dictionaryServiceObjectPropertiesMapped = serviceObjectDefinitions
                   .SelectMany(serviceObject => serviceObject.Properties, (serviceObject, serviceObjectProperty) => new
                   {
                       serviceObject,
                       serviceObjectProperty
                   })
                   .Where(i => i.serviceObjectProperty.ServiceKeys.Any())
                   .Select(i => new
                   {
                       ServiceObjectPropertyKey = new
                       {
                           ServiceObjectInstanceGuid = i.serviceObject.ServiceInstanceGuid,
                           ServiceObjectName = i.serviceObject.Name,
                           ServiceObjectPropertyName = i.serviceObjectProperty.Name
                       },
                       i.serviceObjectProperty
                   })
                   .GroupBy(p => new
                   {
                       p.ServiceObjectPropertyKey
                   })
                   .Select(g => g.First())
                   .ToDictionary(i => i.ServiceObjectPropertyKey, i => i.serviceObjectProperty);

                // The dictionary above holds only service object properties that carry service
                // keys, one per key triple. Its anonymous key has the same member names, types and
                // order as the values of the mapping dictionary. C# treats such anonymous types as
                // one type with value equality, so a key taken from the mapping dictionary finds
                // the matching entry here.
                if (dictionaryServiceObjectPropertiesMapped.Any())
                {
                    //
                    //  Convert ServiceKeys to SmartPropertyMetaData
                    //
                    foreach (Client.SmartProperty smartProperty in smartObjectComponents.Properties)
                    {
                        // The placeholder values are never used; they only give the compiler the
                        // anonymous type for the out argument, and TryGetValue overwrites them.
                        var serviceObjectPropertykey = new
                        {
                            ServiceObjectInstanceGuid = Guid.Empty,
                            ServiceObjectName = string.Empty,
                            ServiceObjectPropertyName = string.Empty
                        };

                        ServiceBrokerStore.Model.ServiceObjectProperty serviceObjectProperty;
                        // A property with no mapping, or one whose service property has no service
                        // keys, gets no extra metadata.
                        if (smartObjectPropertyKeyMappingDictionary.TryGetValue(smartProperty.Name, out serviceObjectPropertykey))
                        {
                            if (dictionaryServiceObjectPropertiesMapped
                                .TryGetValue(serviceObjectPropertykey, out serviceObjectProperty))
                            {
                                foreach (var serviceKey in serviceObjectProperty.ServiceKeys)
                                {
                                    // Each service key of the backing property becomes a service
                                    // element on the SmartProperty's metadata, with its name and
                                    // value.
                                    smartProperty.Metadata.AddServiceElementWithValueFormat(serviceKey.Name, serviceKey.Value);
                                }
                            }
                        }

                    }
                }
            }
            //
            string[] requiredSmartObjectPropertyNames = smartObject.SmartObject.Properties.Where(i => i.Required).Select(i => i.Name).ToArray();

            // requiredSmartObjectPropertyNames above lists the properties marked Required. This
            // dictionary finds service object methods by instance Guid, name, version and method
            // name. ToDictionary throws if two loaded methods share all four parts. The same key
            // shape is rebuilt from each execution block below.
            var serviceObjectMethodDefinitions = serviceObjectDefinitions
                .SelectMany(serviceObject => serviceObject.Methods, (serviceObject, method) => new
                {
                    serviceObject,
                    method
                })
                .Select(i => new
                {
                    ServiceObjectMethodKey = new
                    {
                        ServiceObjectInstanceGuid = i.serviceObject.ServiceInstanceGuid,
                        ServiceObjectName = i.serviceObject.Name,
                        ServiceObjectVersion = i.serviceObject.Version,
                        ServiceObjectMethodName = i.method.Name,
                    },
                    serviceObjectMethod = i.method
                })
                .ToDictionary(i => i.ServiceObjectMethodKey, i => i.serviceObjectMethod);

            // 
            //  Build SmartObjectMethod childComposition.
            //
            foreach (SmartObjectMethod smartObjectMethodDefinition in smartObject.SmartObject.Methods)
            {
                // The TryParse result is ignored, so methodType is whatever value the out argument
                // receives, even for an unrecognized type.
                EnumLookupCache<MethodType>.TryParse(smartObjectMethodDefinition.Type.ToString(), out methodType);
                SmartMethodBase mobMethodComponents;
                // List methods are kept in ListMethods and all others in Methods; the
                // default-method lookups below rely on this split.
                if (methodType == MethodType.list)
                {
                    var smartObjectListMethodComponents = new SmartListMethod(smartObjectComponents);
                    smartObjectComponents.ListMethods.Add(smartObjectListMethodComponents);
                    mobMethodComponents = smartObjectListMethodComponents;
                }
                else
                {
                    var smartMethodComponents = new SmartMethod(smartObjectComponents);
                    smartObjectComponents.Methods.Add(smartMethodComponents);
                    mobMethodComponents = smartMethodComponents;
                }

                mobMethodComponents.Type = methodType;
                mobMethodComponents.Name = smartObjectMethodDefinition.Name;
                // An unparseable Transaction value leaves the method's Transaction at its
                // constructor default.
                if (EnumLookupCache<Client.TransactionType>.TryParse(smartObjectMethodDefinition.Transaction.ToString(), out transactionType))
                {
                    mobMethodComponents.Transaction = transactionType;
                }

                // A method without metadata gets a null display name and description.
                mobMethodComponents.Metadata.DisplayName = smartObjectMethodDefinition.Metadata?.DisplayName;
                mobMethodComponents.Metadata.Description = smartObjectMethodDefinition.Metadata?.Description;

                // These three lists accumulate across all execution blocks of this SmartObject
                // method, so they depend on order. Outputs from an earlier service call hide
                // matching inputs of later calls, because a value one call returns feeds the next
                // call and is not user input.
                var mappedInputPropertiesCollection = new List<ServiceBrokerStore.Model.Mapping>();
                var mappedRequiredPropertiesCollection = new List<ServiceBrokerStore.Model.Mapping>();
                var mappedOutputPropertiesCollection = new List<ServiceBrokerStore.Model.Mapping>();
                // Two mappings count as the same element when their MappingType and SmartObject
                // element name match; the service side of the mapping is not compared.
                Func<ServiceBrokerStore.Model.Mapping, ServiceBrokerStore.Model.Mapping, bool> sameElement = (i, j) => j.MappingType == i.MappingType && j.SmartObjectElementName == i.SmartObjectElementName;
                // Execution blocks are visited in stored order; a null block list gives the method
                // no mapped inputs, required properties or outputs.
                foreach (var executionBlock in Extensions.EnumerableExtensions.EmptyIfNull(smartObjectMethodDefinition.ExecutionBlocks))
                {
                    // Must keep the member names, types and order of the key built for
                    // serviceObjectMethodDefinitions, or the anonymous types differ and every
                    // lookup fails.
                    var serviceObjectMethodKey = new
                    {
                        ServiceObjectInstanceGuid = executionBlock.ServiceInstanceGuid,
                        ServiceObjectName = executionBlock.ServiceObjectName,
                        ServiceObjectVersion = executionBlock.ServiceObjectVersion,
                        ServiceObjectMethodName = executionBlock.MethodName
                    };

                    ServiceBrokerStore.Model.ServiceObjectMethod serviceObjectMethodDefinition;
                    // Every execution block must name a service object method that was loaded for
                    // this object; otherwise the whole build fails with an exception.
                    if (!serviceObjectMethodDefinitions.TryGetValue(serviceObjectMethodKey, out serviceObjectMethodDefinition))
                    {
                        //
                        //  Validation Check - ensure all SmartObject Methods are backed by valid Service Object Methods.
                        //
                        throw new Exception(string.Format(BrokerResource.ErrorMethodNotInServiceObject, executionBlock.ServiceObjectName, executionBlock.MethodName));
                    }

                    // The mappings of one service object property or parameter of this block.
                    Func<string, ElementType, ServiceBrokerStore.Model.Mapping[]> mappingsOf = (elementName, elementType) => executionBlock.Mappings
                        .Where(i => i.ServiceObjectElementType == elementType && i.ServiceObjectElementName == elementName).ToArray();

                    // Input mappings are added unless an earlier block already returns the same
                    // SmartObject element. For example, if block one returns a property mapped to
                    // SmartObject property ID and block two takes ID as an input, block two's ID
                    // mapping is not added as an input.
                    foreach (var inputProperty in Extensions.EnumerableExtensions.EmptyIfNull(serviceObjectMethodDefinition.InputProperties))
                    {
                        var mappings = mappingsOf(inputProperty, ElementType.Property);
                        if (!mappedOutputPropertiesCollection.Any(i => mappings.Any(j => sameElement(i, j))))
                        {
                            mappedInputPropertiesCollection.AddRange(mappings);
                        }
                    }

                    // A required service property counts only if the same SmartObject element is
                    // already an input, from this block or an earlier one, so required mappings
                    // hidden by an earlier output are dropped.
                    foreach (var requiredProperty in Extensions.EnumerableExtensions.EmptyIfNull(serviceObjectMethodDefinition.RequiredProperties))
                    {
                        var mappings = mappingsOf(requiredProperty, ElementType.Property);
                        if (mappedInputPropertiesCollection.Any(i => mappings.Any(j => sameElement(i, j))))
                        {
                            mappedRequiredPropertiesCollection.AddRange(mappings);
                        }
                    }

                    // Parameters with no mapping in this block are skipped. Repeated entries can
                    // reach these lists; the readers below only test them with Any or check
                    // Contains before adding.
                    foreach (var parameter in Extensions.EnumerableExtensions.EmptyIfNull(serviceObjectMethodDefinition.Parameters))
                    {
                        var mappings = mappingsOf(parameter.Name, ElementType.Parameter);
                        if (mappings.Length == 0)
                        {
                            continue;
                        }

                        // A required parameter whose element is already an input from an earlier
                        // block or parameter stays required even when an earlier output hides it
                        // as an input.
                        if (parameter.IsRequired && mappedInputPropertiesCollection.Any(i => mappings.Any(j => sameElement(i, j))))
                        {
                            mappedRequiredPropertiesCollection.AddRange(mappings);
                        }

                        if (!mappedOutputPropertiesCollection.Any(i => mappings.Any(j => sameElement(i, j))))
                        {
                            mappedInputPropertiesCollection.AddRange(mappings);
                            if (parameter.IsRequired)
                            {
                                mappedRequiredPropertiesCollection.AddRange(mappings);
                            }
                        }
                    }

                    // Outputs are added after the block's inputs are handled, so a block's own
                    // return properties never hide its own inputs, only those of later blocks.
                    foreach (var returnProperty in Extensions.EnumerableExtensions.EmptyIfNull(serviceObjectMethodDefinition.ReturnProperties))
                    {
                        mappedOutputPropertiesCollection.AddRange(mappingsOf(returnProperty, ElementType.Property));
                    }
                }

                // SmartObject-level parameters; a null list counts as empty.
                foreach (SmartObjectMethodParameter smartObjectMethodParameter in smartObjectMethodDefinition.Parameters ??
                                                                                  Enumerable.Empty<SmartObjectMethodParameter>())
                {
                    SmartParameter smartObjectPropertyComponents = new SmartParameter();
                    smartObjectPropertyComponents.Name = smartObjectMethodParameter.Name;
                    smartObjectPropertyComponents.Type =
                        EnumLookupCache<Client.PropertyType>.Parse(smartObjectMethodParameter.Type.ToString());
                    smartObjectPropertyComponents.Metadata.DisplayName = smartObjectMethodParameter.DisplayName;
                    smartObjectPropertyComponents.Metadata.Description = smartObjectMethodParameter.Description;
                    smartObjectPropertyComponents.DefaultValue = smartObjectMethodParameter.DefaultValue;

                    bool? isRequiredParameter = null;
                    // The parameter's own Required value decides first. Default leaves it
                    // undecided, and the service-side required mappings decide instead.
                    switch (smartObjectMethodParameter.Required)
                    {
                        case ServiceBrokerStore.RequiredType.Required:
                            isRequiredParameter = true;
                            break;
                        case ServiceBrokerStore.RequiredType.Optional:
                            isRequiredParameter = false;
                            break;
                    }

                    var mappings = mappedInputPropertiesCollection
                        .Where(i => i.SmartObjectElementName == smartObjectMethodParameter.Name).ToArray();

                    // A parameter that no input mapping targets by name is left out of the method
                    // completely. A mapped one becomes both a parameter and an input. Optional
                    // sets IsRequired to false, Required adds it to RequiredProperties, and
                    // Default follows the collected required mappings for the same element.
                    if (mappings.Any())
                    {
                        mobMethodComponents.Parameters.Add(smartObjectPropertyComponents);
                        mobMethodComponents.InputProperties.Add(smartObjectPropertyComponents);
                        if (isRequiredParameter == false)
                        {
                            smartObjectPropertyComponents.IsRequired = false;
                        }
                        else if (isRequiredParameter == true)
                        {
                            mobMethodComponents.RequiredProperties.Add(smartObjectPropertyComponents);
                        }
                        else if (mappedRequiredPropertiesCollection.Any(i => mappings.Any(j => sameElement(i, j))))
                        {
                            mobMethodComponents.RequiredProperties.Add(smartObjectPropertyComponents);
                        }
                        else
                        {
                            smartObjectPropertyComponents.IsRequired = false;
                        }
                    }
                }

                // Turns the input mappings that name a SmartObject property into method inputs,
                // each property at most once; names not found in the property lookup are skipped.
                foreach (var constantMappingInputProperty in mappedInputPropertiesCollection)
                {
                    SourceCode.SmartObjects.Client.SmartProperty mobPropertyComponents;
                    if (!string.IsNullOrEmpty(constantMappingInputProperty.SmartObjectElementName) && smartObjectPropertyComponentsLookup.TryGetValue(constantMappingInputProperty.SmartObjectElementName, out mobPropertyComponents) && !mobMethodComponents.InputProperties.Contains(mobPropertyComponents.Name))
                    {
                        mobMethodComponents.InputProperties.Add(mobPropertyComponents);
                    }
                }

                // A required mapping only marks a property required if the property is already one
                // of the method's inputs, so the input loop above must run first.
                foreach (var constantMappingRequiredProperty in mappedRequiredPropertiesCollection)
                {
                    SourceCode.SmartObjects.Client.SmartProperty mobPropertyComponents;
                    if (!string.IsNullOrEmpty(constantMappingRequiredProperty.SmartObjectElementName) &&
                        smartObjectPropertyComponentsLookup.TryGetValue(constantMappingRequiredProperty.SmartObjectElementName,
                            out mobPropertyComponents) &&
                        !mobMethodComponents.RequiredProperties.Contains(mobPropertyComponents.Name) &&
                        mobMethodComponents.InputProperties.Contains(mobPropertyComponents.Name))
                    {
                        mobMethodComponents.RequiredProperties.Add(mobPropertyComponents);
                    }
                }

                // Each SmartObject property named by a return mapping becomes a return property
                // once; names not in the property lookup are skipped.
                foreach (var constantMappingReturnProperty in mappedOutputPropertiesCollection)
                {
                    SourceCode.SmartObjects.Client.SmartProperty mobPropertyComponents;
                    if (!string.IsNullOrEmpty(constantMappingReturnProperty.SmartObjectElementName) &&
                        smartObjectPropertyComponentsLookup.TryGetValue(constantMappingReturnProperty.SmartObjectElementName,
                            out mobPropertyComponents) &&
                        !mobMethodComponents.ReturnProperties.Contains(mobPropertyComponents.Name))
                    {
                        mobMethodComponents.ReturnProperties.Add(mobPropertyComponents);
                    }
                }

                //
                //  Make sure required properties are set
                //
                if (requiredSmartObjectPropertyNames.Any())
                {
                    // For every method type except execute, list and read, each property marked
                    // Required is added to RequiredProperties if it is not already there. Because
                    // the required names come from the same property list that filled the lookup,
                    // the lookup finds each of them, so the property is added even if no mapping
                    // makes it an input.
                    if (mobMethodComponents.Type != MethodType.execute
                        && mobMethodComponents.Type != MethodType.list
                        && mobMethodComponents.Type != MethodType.read)
                    {
                        foreach (string requiredSmartObjectPropertyName in requiredSmartObjectPropertyNames)
                        {
                            SourceCode.SmartObjects.Client.SmartProperty smartObjectPropertyComponents;
                            if (smartObjectPropertyComponentsLookup.TryGetValue(requiredSmartObjectPropertyName
                                    , out smartObjectPropertyComponents) ||
                                mobMethodComponents.InputProperties.Contains(requiredSmartObjectPropertyName))
                            {
                                if (!mobMethodComponents.RequiredProperties.Contains(requiredSmartObjectPropertyName))
                                {
                                    mobMethodComponents.RequiredProperties.Add(smartObjectPropertyComponents);
                                }
                            }
                        }
                    }
                }
            }

            //
            //  Task 102870 - <DefaultSmartObjectMethod>
            //
            SmartMethod smartObjectMethodDefaultRead;
            // Read defaults are looked up among Methods and List and Report defaults among
            // ListMethods. A null default name is changed to an empty string before the lookup,
            // and a name that matches no method leaves that default unset.
            SmartListMethod smartObjectListMethodDefaultList;
            SmartListMethod smartObjectListMethodDefaultReport;
            if (smartObjectComponents.Methods.TryGetValue(smartObject.SmartObject.DefaultMethodRead ?? string.Empty, out smartObjectMethodDefaultRead))
            {
                smartObjectComponents.Default.AddDefaultMethod(DefaultsMethodType.Read, smartObjectMethodDefaultRead);
            }
            if (smartObjectComponents.ListMethods.TryGetValue(smartObject.SmartObject.DefaultMethodList ?? string.Empty, out smartObjectListMethodDefaultList))
            {
                smartObjectComponents.Default.AddDefaultMethod(DefaultsMethodType.List, smartObjectListMethodDefaultList);
            }
            if (smartObjectComponents.ListMethods.TryGetValue(smartObject.SmartObject.DefaultMethodReport ?? string.Empty, out smartObjectListMethodDefaultReport))
            {
                smartObjectComponents.Default.AddDefaultMethod(DefaultsMethodType.Report, smartObjectListMethodDefaultReport);
            }

            // Associations are loaded with the Guid of the direct object returned by the store,
            // not with the Guid copied onto smartObjectComponents.
            if (includeAssociations)
            {
                foreach (var association in _store.GetAssociations(smartObject.Guid))
                {
                    Client.Association smartObjectAssociationComponents = new Client.Association();
                    smartObjectAssociationComponents.Name = association.AssociationName;

                    // The client association always points at the other object. When this object
                    // is the referenced side, the target is the owning object, and its name falls
                    // back to the association name when missing. In every other case, including a
                    // self-association, the target is the referenced object.
                    if (association.RefSmartObjectGuid == smartObjectComponents.Guid
                        && association.SmartObjectGuid != association.RefSmartObjectGuid)
                    {
                        smartObjectAssociationComponents.Guid = association.SmartObjectGuid;
                        smartObjectAssociationComponents.SoName = association.SmartObjectName ??
                                                                  smartObjectAssociationComponents.Name;
                    }
                    else
                    {
                        smartObjectAssociationComponents.Guid = association.RefSmartObjectGuid;
                        smartObjectAssociationComponents.SoName = association.RefSmartObjectName;
                    }

                    smartObjectAssociationComponents.Type =
                        EnumLookupCache<Client.AssociationType>.Parse(association.AssociationType.ToString());
                    smartObjectAssociationComponents.DisplayName = association.DisplayName;
                    smartObjectAssociationComponents.Description = association.Description ?? string.Empty;
                    foreach (SmartObjectAssociationProperty associationProperty in association.Properties)
                    {
                        Client.AssociatedProperty associatedProperty = new Client.AssociatedProperty();
                        // Orients each property pair so that MapTo is this object's own property:
                        // when this object is the owner, From is local and To is remote, and the
                        // reverse applies otherwise.
                        if (association.SmartObjectGuid == smartObjectComponents.Guid)
                        {
                            associatedProperty.Name = associationProperty.To;
                            associatedProperty.MapTo = associationProperty.From;
                        }
                        else
                        {
                            associatedProperty.Name = associationProperty.From;
                            associatedProperty.MapTo = associationProperty.To;
                        }

                        smartObjectAssociationComponents.AssociatedProperties.Add(associatedProperty);
                        SourceCode.SmartObjects.Client.SmartProperty localPropertyComponents;
                        // A local property matching MapTo records the association name in
                        // AssociationsTo, so a property can list several associations.
                        if (smartObjectPropertyComponentsLookup.TryGetValue(associatedProperty.MapTo, out localPropertyComponents))
                        {
                            localPropertyComponents.AssociationsTo.Add(smartObjectAssociationComponents.Name);

                        }
                    }

                    smartObjectComponents.Associations.Add(smartObjectAssociationComponents);
                }
            }

            // The lookup method is matched by name across all methods, list and non-list, and is
            // null when no name matches. Key and display property names that are not SmartObject
            // properties are skipped.
            if (smartObject.SmartObject.Lookup != null)
            {
                smartObjectComponents.Lookup =
                    new Client.Lookup(smartObjectComponents)
                    {
                        Method =
                            smartObjectComponents.AllMethods
                                .FirstOrDefault(i => i.Name == smartObject.SmartObject.Lookup.MethodName)
                    };
                foreach (string lookupProperty in Extensions.EnumerableExtensions.EmptyIfNull(smartObject.SmartObject.Lookup.KeyProperties))
                {
                    SourceCode.SmartObjects.Client.SmartProperty smartObjectPropertyComponents;
                    if (smartObjectPropertyComponentsLookup.TryGetValue(lookupProperty, out smartObjectPropertyComponents))
                    {
                        smartObjectComponents.Lookup.LookupKeyProperties.Add(smartObjectPropertyComponents);
                    }
                }

                foreach (string lookupProperty in Extensions.EnumerableExtensions.EmptyIfNull(smartObject.SmartObject.Lookup.DisplayProperties))
                {
                    SourceCode.SmartObjects.Client.SmartProperty smartObjectPropertyComponents;
                    if (smartObjectPropertyComponentsLookup.TryGetValue(lookupProperty, out smartObjectPropertyComponents))
                    {
                        smartObjectComponents.Lookup.LookupDisplayProperties.Add(smartObjectPropertyComponents);
                    }
                }
            }

            return smartObjectComponents;
        }


        /// <summary>
        /// Internal graph entry point that takes a list instead of an array and returns the graph
        /// object itself rather than its Graph string.
        /// </summary>
        internal SmartObjectGraph GetSmartObjectGraph(List<string> names)
        {
            return new SmartObjectGraph(names.ToArray(), this);
        }

        /// <summary>
        /// Only drops the store reference and does not dispose the store; any later call that
        /// reaches _store throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _store = null;
        }
    }
}
