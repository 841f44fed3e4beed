/*
 * Holds a smart object definition: its properties, methods, associations, defaults, lookup, types
 * and metadata. It serializes all of these to and from a "smartobjectroot" element, and reading
 * also accepts a "smartobject" root. Several settings are not fields but service elements inside
 * Metadata: the base service instance and object, the deployment category and guid, and the
 * use-category flag. The publishing writers and the stream builders temporarily strip metadata or
 * filter associations, write, then put the saved state back, so the object changes while they run.
 * Service instances and service objects are not stored but derived on each call from the methods'
 * execution blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class SmartObjectDefinition : ContainerXmlTextSerializable, IMetadata, ISmartObjectDefinition
    {
        /// <summary>
        /// These constants are the service element names under which the deployment settings are
        /// kept in Metadata.
        /// </summary>
        public const string DEPLOYMENTCATEGORY = "deploymentcategory";
        public const string DEPLOYMENTGUID = "deploymentguid";
        public const string USEDEPLOYMENTCATEGORY = "usecategory";
        private AssociationDefinitionCollection _associations;
        private bool _createFromLocal;
        private SmartObjectDefault _default;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        private bool _deleteAllAssociations = true;

        private bool _doPropertyUpdate;

        private ExtendObject _extendingObject;
        private bool _isExtendible;
        private LookupDefinition _lookup;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private SmartMethodDefinitionCollection _methods;
        private SmartObjectDefinitionMode _mode;
        private SmartPropertyDefinitionCollection _properties;
        private bool _published;
        /// <summary>
        /// The setter on Types replaces the whole list. Lookup and IsDeployable read whichever list
        /// is current.
        /// </summary>
        private List<SmartObjectDefinitionType> _types = new List<SmartObjectDefinitionType>();
        private int _version;

        /// <summary>
        /// Every child collection and helper receives this definition as its owner. Default's
        /// ReadXml depends on that owner to resolve method names, and ReadXml assumes Lookup and
        /// Default are non-null.
        /// </summary>
        public SmartObjectDefinition()
        {
            _properties = new SmartPropertyDefinitionCollection(this);
            _methods = new SmartMethodDefinitionCollection(this);
            _associations = new AssociationDefinitionCollection(this);
            _lookup = new LookupDefinition(this);
            _default = new SmartObjectDefault(this);
        }

        #region IExecutable Members

        /// <summary>
        /// Flattens the execution blocks of all methods into one sequence, in method order.
        /// </summary>
        public IEnumerable<ExecutionBlock> ExecutionBlocks => Methods.SelectMany(m => m.ExecutionBlocks, (m, e) => e);

        #endregion

        #region IDeployable Members

        /// <summary>
        /// Definitions that carry a System, Internal or OutOfBoxReport type are not deployable. Any
        /// other combination of types, including none, is deployable.
        /// </summary>
        public bool IsDeployable => !Types.Contains(SmartObjectDefinitionType.System) && !Types.Contains(SmartObjectDefinitionType.Internal) && !Types.Contains(SmartObjectDefinitionType.OutOfBoxReport);

        public bool Exists => true;

        #endregion

        #region Properties

        /// <summary>
        ///     This condition is used to check what will happen when deploying a smart object to Data Deployment
        /// </summary>
        public bool CanDataDeploy => BaseServiceInstanceGuid != Constants.SmartBoxServiceInstanceGuid ? false : !ServiceInstances.Any(i => i.Guid != Constants.SmartBoxServiceInstanceGuid || ((ServiceInstance)i).ServiceObjects[0].Name != BaseServiceObjectName);

        /// <summary>
        /// Re-runs GetAllServiceInstances on each enumeration and yields the results as the
        /// interface type.
        /// </summary>
        public IEnumerable<IServiceInstance> ServiceInstances
        {
            get
            {
                foreach (var i in GetAllServiceInstances())
                    yield return i;
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the concrete method collection as the
        /// interface element type.
        /// </summary>
        IEnumerable<ISmartMethodDefinition> ISmartObjectDefinition.Methods
        {
            get
            {
                foreach (SmartMethodDefinition m in Methods)
                    yield return m;
            }
        }

        /// <summary>
        /// Deferred wrapper over GetSmartBoxServiceObjectNames, so the names are recomputed on each
        /// enumeration.
        /// </summary>
        public IEnumerable<string> SmartBoxServiceObjectNames
        {
            get
            {
                foreach (var n in GetSmartBoxServiceObjectNames())
                    yield return n;
            }
        }

        /// <summary>
        ///     Gets the extend objects of all the associations of the smart object.
        /// </summary>
        public IEnumerable<ExtendObject> AssociationExtendObjects
        {
            // Yields the extend objects of each association in collection order, one association
            // after another.
            get
            {
                foreach (var a in Associations)
                    foreach (var e in a.AssociationObjectExtender.ExtendObjects)
                        yield return e;
            }
        }

        /// <value>The associations.</value>
        public AssociationDefinitionCollection Associations
        {
            get => _associations;
            internal set => _associations = value;
        }

        /// <summary>
        /// Exposes the same collection instance as the interface type, without copying.
        /// </summary>
        IEnumerable<IAssociationDefinition> ISmartObjectDefinition.Associations => _associations;

        public Guid BaseServiceInstanceGuid
        {
            get
            {
                // Stored as the "serviceinstance" service element. A missing element reads as
                // Guid.Empty, and a present element goes through the Guid constructor, which
                // throws on text that is not a guid.
                var e = Metadata.ServiceElements["serviceinstance"];
                if (e != null)
                    return new Guid(e.Value);
                return Guid.Empty;
            }
            // Stored as the guid's string form. The getter parses that form back.
            set => AddServiceElement("serviceinstance", value.ToString());
        }

        public string BaseServiceObjectName
        {
            get
            {
                // A missing element reads as an empty string. HasBaseServiceObject and
                // CanSmartObjectExtend treat that value as "not set".
                var e = Metadata.ServiceElements["serviceobject"];
                if (e != null)
                    return e.Value;
                return string.Empty;
            }
            set => AddServiceElement("serviceobject", value.ToString());
        }

        public bool CreatedFromLocal
        {
            get => _createFromLocal;
            internal set => _createFromLocal = value;
        }

        public SmartObjectDefault Default
        {
            get => _default;
            set => _default = value;
        }

        public bool DeleteAllAssociations
        {
            get => _deleteAllAssociations;
            set => _deleteAllAssociations = value;
        }

        public string DeploymentCategory
        {
            get
            {
                // Same storage pattern as the base service object: a missing element reads as an
                // empty string.
                var e = Metadata.ServiceElements[DEPLOYMENTCATEGORY];
                if (e != null)
                    return e.Value;
                return string.Empty;
            }
            set => AddServiceElement(DEPLOYMENTCATEGORY, value.ToString());
        }

        public Guid DeploymentGuid
        {
            get
            {
                // A missing element reads as Guid.Empty. A present value must parse as a guid.
                var e = Metadata.ServiceElements[DEPLOYMENTGUID];
                if (e != null)
                    return new Guid(e.Value);
                return Guid.Empty;
            }
            set => AddServiceElement(DEPLOYMENTGUID, value.ToString());
        }

        public bool DoPropertyUpdate
        {
            get => _doPropertyUpdate;
            set => _doPropertyUpdate = value;
        }

        public ExtendObject ExtendingObject
        {
            get => _extendingObject;
            internal set => _extendingObject = value;
        }

        public bool IsExtendible
        {
            get => _isExtendible;
            set => _isExtendible = value;
        }

        public LookupDefinition Lookup
        {
            get => _lookup;
            // Assigning null also drops the LookUp type, so the type list no longer claims a
            // lookup. A non-null value is stored without touching Types.
            set
            {
                if (value == null)
                {
                    _lookup = null;
                    if (Types.Contains(SmartObjectDefinitionType.LookUp))
                        Types.Remove(SmartObjectDefinitionType.LookUp);
                }
                else
                {
                    // A non-null value replaces the lookup but does not add the LookUp type.
                    _lookup = value;
                }
            }
        }

        /// <summary>
        ///     Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public MetaDataDefinition Metadata
        {
            get => _metadata;
            protected set => _metadata = value;
        }

        /// <summary>
        ///     Gets the methods.
        /// </summary>
        /// <value>The methods.</value>
        public SmartMethodDefinitionCollection Methods
        {
            get => _methods;
            protected set => _methods = value;
        }

        public SmartObjectDefinitionMode Mode
        {
            get => _mode;
            set => _mode = value;
        }

        /// <summary>
        ///     Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public SmartPropertyDefinitionCollection Properties
        {
            get => _properties;
            protected set => _properties = value;
        }

        IEnumerable<ISmartPropertyDefinition> ISmartObjectDefinition.Properties => _properties;

        /// <summary>
        ///     Indicates if the Smart Object has been published or not
        /// </summary>
        /// <value><c>true</c> if published; otherwise, <c>false</c>.</value>
        public bool Published
        {
            get => _published;
            internal set => _published = value;
        }

        /// <value>The service join details array.</value>
        public IEnumerable<ServiceJoinDetails> ServiceJoinDetailsArray => Methods.Select(m => m.JoinDetails);

        /// <value>The service objects.</value>
        public IEnumerable<ServiceObject> ServiceObjects => Methods.Cast<SmartMethodDefinition>().SelectMany(m => m.ServiceObjects.Cast<ServiceObject>(), (m, s) => s);

        public List<SmartObjectDefinitionType> Types
        {
            get => _types;
            set => _types = value;
        }

        public bool UseDeploymentCategory
        {
            get
            {
                var e = Metadata.ServiceElements[USEDEPLOYMENTCATEGORY];
                // A missing element reads as true; the setter stores only false and removes the
                // element when set to true.
                return e == null || bool.Parse(e.Value);
            }
            set
            {
                //Since it's True by default we only add/modify it if it's False.
                if (!value)
                    AddServiceElement(USEDEPLOYMENTCATEGORY, value.ToString());
                else
                    RemoveServiceElement(USEDEPLOYMENTCATEGORY);
            }
        }

        /// <value>The version.</value>
        public int Version
        {
            // Only code inside the assembly can set the version; ReadXml sets it from the
            // "version" attribute.
            get => _version;
            internal set => _version = value;
        }

        #endregion

        #region Publish formatting

        /// <summary>
        ///     Throws when the smart object has no base service instance, base service object or extending object.
        /// </summary>
        public void CanSmartObjectExtend()
        {
            // Extending requires all three: a base service instance guid, a base service object
            // name, and an ExtendingObject.
            if (BaseServiceInstanceGuid == Guid.Empty || string.IsNullOrEmpty(BaseServiceObjectName) || ExtendingObject == null)
                throw new Exception(Resources.ErrorSODefHasNoExtendObject);
        }

        #endregion

        /// <summary>
        ///     Cretes the specified XML string and inits the Object properties from it
        /// </summary>
        /// <param name="XmlString">The XML string.</param>
        /// <returns>
        ///     Returns a SmartObjectDefinition object
        /// </returns>
        public static SmartObjectDefinition Create(string XmlString)
        {
            // Null or empty input returns null rather than an empty definition.
            if (string.IsNullOrEmpty(XmlString))
                return null;
            var so = new SmartObjectDefinition();
            // Filling the new instance is delegated to FromXml.
            so.FromXml(XmlString);

            return so;
        }

        public IEnumerable<ServiceInstance> GetAllServiceInstances()
        {
            // Yields one instance per execution block, so an instance shared by several blocks is
            // repeated.
            return Methods.SelectMany(m => m.ExecutionBlocks, (m, e) => e.ServiceInstance);
        }

        public IEnumerable<ServiceInstance> GetAllServiceInstances(string serviceType)
        {
            // ServiceType is compared case-insensitively, so differently cased type names still
            // match.
            return GetAllServiceInstances().Where(i => string.Compare(i.ServiceType, serviceType, true) == 0);
        }

        /// <summary>
        ///     Gets just the definition stream of an association on a smart object in its most compact form.
        /// </summary>
        /// <param name="associationName"></param>
        public Stream GetDefinitionWithAssociation(string associationName)
        {
            // Every deployment association is saved before removals start, so the collection can
            // be rebuilt after writing.
            var assocs = new List<AssociationDefinition>();
            foreach (var a in Associations.GetDeploymentAssociations())
            {
                assocs.Add(a);
                // Names are compared case-insensitively. Only associations whose name matches stay
                // in the live collection for the write.
                if (string.Compare(a.Name, associationName, true) != 0)
                    Associations.Remove(a);
            }

            var results = new MemoryStream();
            var w = new XmlTextWriter(results, System.Text.Encoding.UTF8);
            // Writes the association-only form: root attributes, display name, composite type and
            // associations.
            WriteAssociationsPublishXml(w);
            w.Flush();
            // The writer is flushed and the stream rewound so the caller reads the XML from the
            // start.
            results.Seek(0, SeekOrigin.Begin);

            Associations.Clear();
            // The saved associations are added back into the cleared collection.
            assocs.ForEach(i => Associations.Add(i));

            return results;
        }

        public Stream GetItemDefinition()
        {
            // The flag is stored as a "false" service element before writing and is not reset
            // afterwards, so the change remains on the object after the call.
            UseDeploymentCategory = false;
            // Snapshot of all associations, used to filter for the write and to restore
            // afterwards.
            var assocs = new List<AssociationDefinition>(Associations);
            Associations.Clear();
            foreach (var a in assocs)
            {
                // Only associations that have an extender with at least one extend object are
                // written.
                if (a.AssociationObjectExtender != null)
                    if (a.AssociationObjectExtender.ExtendObjects.Count > 0)
                        Associations.Add(a);
            }

            var results = new MemoryStream();
            var w = new XmlTextWriter(results, System.Text.Encoding.UTF8);
            // Uses the full WriteXml, not the publish form, so the deployment service elements
            // remain in the output.
            WriteXml(w);
            w.Flush();
            results.Seek(0, SeekOrigin.Begin);

            // Restores the snapshot, including the associations filtered out above.
            Associations.Clear();
            foreach (var a in assocs)
                Associations.Add(a);

            return results;
        }

        /// <summary>
        /// Takes the name of the first service object of each SmartBox service instance and removes
        /// duplicate names.
        /// </summary>
        public IEnumerable<string> GetSmartBoxServiceObjectNames()
        {
            //We need to get back the list of SmartBox services configured in ALL SmartObjects from all methods
            return GetAllServiceInstances("SourceCode.SmartObjects.Services.SmartBox.SBService").Select(i => ((ServiceInstance)i).ServiceObjects[0].Name).Distinct();
        }

        public bool HasBaseServiceObject()
        {
            // Requires the definition to be extendible and both base service settings to be
            // non-empty.
            return IsExtendible && BaseServiceInstanceGuid != Guid.Empty && BaseServiceObjectName != string.Empty;
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // MoveToContent skips the declaration and whitespace. Either root name is accepted,
            // and the name is kept so the loop below can find the matching end tag.
            reader.MoveToContent();
            var n = string.Empty;
            if (reader.Name == "smartobjectroot" || reader.Name == "smartobject")
                n = reader.Name;
            else
                return;

            //If it's Empty (meaning generated by a previous version and there's no properties/methods), we skip it
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            #region Read/Convert Metadata

            Name = reader.GetAttribute("name");
            // The guid attribute must be present and valid, because the Guid constructor throws
            // otherwise. A missing version attribute also throws, since ToString is called on a
            // null value.
            Guid = new Guid(reader.GetAttribute("guid"));
            Version = Convert.ToInt32((reader.GetAttribute("version")).ToString());
            // Convert.ToBoolean returns false for a missing attribute and throws on text other
            // than true or false.
            IsExtendible = Convert.ToBoolean(reader.GetAttribute("isextendible"));
            if (reader.GetAttribute("mode") != null)
                Mode = (SmartObjectDefinitionMode)Enum.Parse(typeof(SmartObjectDefinitionMode), reader.GetAttribute("mode"), true);
            // Any definition read from XML is marked as published.
            Published = true;

            #endregion

            // Read the root smartobject node
            reader.ReadStartElement(n);

            // Each pass tries every known child element in a fixed order, so children in any order
            // are consumed across several passes. The loop stops when the reader reaches the
            // root's end tag.
            while (reader.Name != n)
            {
                // The position before the pass is recorded to detect a pass that consumed nothing.
                var tmpLinePos = reader.LinePosition;
                var tmpLineNum = reader.LineNumber;

                if (reader.IsStartElement("metadata"))
                    Metadata.ReadXml(reader);

                if (reader.IsStartElement("types"))
                {
                    reader.ReadStartElement("types");
                    while (reader.IsStartElement("type"))
                    {
                        // Type names are parsed case-insensitively, which matches the lowercase
                        // names WriteXml emits.
                        Types.Add((SmartObjectDefinitionType)Enum.Parse(typeof(SmartObjectDefinitionType), reader.GetAttribute("name"), true));
                        reader.Skip();
                    }

                    reader.ReadEndElement();
                }

                if (reader.IsStartElement("properties"))
                    Properties.ReadXml(reader);

                if (reader.IsStartElement("methods"))
                    Methods.ReadXml(reader);

                // Consecutive "defaults" elements are all read into the same Default, so their
                // entries accumulate.
                if (reader.IsStartElement("defaults"))
                    while (reader.IsStartElement("defaults"))
                        Default.ReadXml(reader);

                // Every consecutive "lookup" element is read into the same Lookup instance.
                if (reader.IsStartElement("lookup"))
                    while (reader.IsStartElement("lookup"))
                        Lookup.ReadXml(reader);

                if (reader.IsStartElement("associations"))
                    Associations.ReadXml(reader);

                if (reader.IsStartElement("categories") || reader.IsStartElement("category"))
                {
                    // We don't extend Smartobjects anymore we create new services for them.
                    reader.Skip();
                }

                // An empty "extendingobject" element is skipped and leaves ExtendingObject
                // unchanged. A non-empty one replaces it with a newly read object.
                if (reader.IsStartElement("extendingobject"))
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("extendingobject");
                        ExtendingObject = new ExtendObject();
                        ExtendingObject.ReadXml(reader);
                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Skip();
                    }

                //If we didn't move forward that mean we don't know what to do with the current position so we throw an exception
                if (tmpLinePos == reader.LinePosition && tmpLineNum == reader.LineNumber)
                    throw new Exception(string.Format("Error intenal loop", Name));
            }

            // Consumes the root end tag that stopped the loop.
            reader.ReadEndElement();
        }

        /// <summary>
        ///     Removes the xml element from the smartobject serialized metadata.
        /// </summary>
        /// <param name="name">The element name.</param>
        public void RemoveServiceElement(string name)
        {
            // Does nothing when the element is absent.
            var sElement = Metadata.ServiceElements[name];
            if (sElement != null)
                Metadata.RemoveServiceElement(sElement);
        }

        public string ToAssociationXml()
        {
            StringWriter output = null;
            XmlTextWriter writer = null;
            try
            {
                output = new StringWriter();
                writer = new XmlTextWriter(output);
                // WriteAssociationsPublishXml writes the association-only form into the string
                // writer.
                WriteAssociationsPublishXml(writer);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (output != null)
                    output.Close();
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }

            // A StringWriter keeps its text after Close, so ToString still returns the written XML
            // here.
            return output.ToString();
        }

        /// <summary>
        /// Converts the Smart Object to it's xml representation so it can be published
        /// </summary>
        /// <returns></returns>
        public string ToPublishXml()
        {
            using (var o = new StringWriter())
            using (var w = new XmlTextWriter(o))
            {
                // The StringWriter is read while it is still open, inside the using blocks.
                WritePublishXml(w);
                return o.ToString();
            }
        }

        /// <summary>
        ///     The system name on the Service Object is the logical name for this SmartObject on the server
        ///     There are two cases where we will need to update the way this logical name is configured:
        ///     1- External Mode: The logical name is the same as the service object logical name
        ///     2- Extending Mode: The logical name is the same as the extend logical object name
        /// </summary>
        /// <param name="systemName"></param>
        public void UpdateSmartObjectSystemName(string systemName)
        {
            // A null or empty name, or one equal to the current name, changes nothing.
            if (!string.IsNullOrEmpty(systemName))
                if (Name != systemName)
                {
                    // Only values equal to the old name are renamed. For example, with Name "A",
                    // base service object "A" and service objects "A" and "B", renaming to "C"
                    // updates the element and the "A" object and leaves "B".
                    var currentSystemName = Name;
                    Name = systemName;
                    // For extendible objects, the base service object element, the service
                    // objects and the extending object that match the old name take the new name.
                    if (IsExtendible)
                    {
                        var sElement = Metadata.ServiceElements["serviceobject"];
                        if (sElement != null && sElement.Value == currentSystemName)
                            sElement.Value = systemName;

                        //We update all ServiceObject names that match the current name
                        foreach (ServiceObject s in ServiceObjects)
                            if (s.Name == currentSystemName)
                                s.Name = systemName;

                        //We update all the ExtendObjects names that match the current name
                        if (ExtendingObject != null && ExtendingObject.Name == currentSystemName)
                            ExtendingObject.Name = systemName;
                    }
                }
        }

        public void WriteAssociationsPublishXml(XmlTextWriter writer)
        {
            // WriteAttributes opens the root element and leaves it open. It is closed at the end
            // of this method.
            WriteAttributes(writer);

            //Displayname
            writer.WriteAttributeString("displayname", Metadata.DisplayName);

            //To publish only the Composite type metadata for the parent smartobject
            foreach (var t in Types)
                if (t == SmartObjectDefinitionType.Composite)
                    writer.WriteAttributeString("type", t.ToString().ToLower());

            Associations.WriteXml(writer);

            writer.WriteEndElement();
        }

        public void WriteAttributes(XmlTextWriter writer)
        {
            writer.WriteStartElement("smartobjectroot");
            writer.WriteAttributeString("name", Name);
            // A definition without a guid is given a new one here, and the new guid stays on the
            // object after writing.
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            writer.WriteAttributeString("guid", Guid.ToString());
            writer.WriteAttributeString("version", Version.ToString());
            // Boolean and enum values are written in lowercase.
            writer.WriteAttributeString("isextendible", IsExtendible.ToString().ToLower());
            writer.WriteAttributeString("mode", Mode.ToString().ToLower());
            writer.WriteAttributeString("createdfromlocal", CreatedFromLocal.ToString().ToLower());
        }

        public void WritePublishXml(XmlTextWriter writer)
        {
            // The deployment values, the associations and the extending object are saved first so
            // they can be restored after the write.
            var deploymentGuid = DeploymentGuid;
            var deploymentCat = DeploymentCategory;
            var useDeployCat = UseDeploymentCategory;
            var assocs = new List<AssociationDefinition>(Associations);
            var extObj = ExtendingObject;

            // The deployment elements are removed so they do not appear in the published XML.
            RemoveServiceElement(DEPLOYMENTCATEGORY);
            RemoveServiceElement(DEPLOYMENTGUID);
            RemoveServiceElement(USEDEPLOYMENTCATEGORY);
            ExtendingObject = null;
            // A new collection replaces the current one. Afterwards the saved associations are
            // copied into this new collection, so the collection object held before the call is no
            // longer the attached one.
            Associations = new AssociationDefinitionCollection(this);
            //We only write associations that are marked to be deployed (ignores the delete ones)
            foreach (var a in assocs)
                if ((!a.Delete) && (a.AssociationObjectExtender != null) && (a.AssociationObjectExtender.ExtendObjects != null) && (a.AssociationObjectExtender.ExtendObjects.Count > 0))
                    Associations.Add(a);

            // ExtendingObject is null during this write, so no "extendingobject" element is
            // emitted.
            WriteXml(writer);
            // The deployment values are restored through the property setters.
            // UseDeploymentCategory set to true removes its element again.
            DeploymentCategory = deploymentCat;
            DeploymentGuid = deploymentGuid;
            UseDeploymentCategory = useDeployCat;
            Associations.Clear();
            Associations.AddRange(assocs);

            // The extending object is put back last, after the associations.
            ExtendingObject = extObj;
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            WriteAttributes(writer);

            // Metadata is written first, directly after the root attributes.
            Metadata.WriteXml(writer);

            //This method write all the Smartobject types
            if (Types.Count > 0)
            {
                // Each type becomes a "type" element with its lowercase name. ReadXml parses these
                // case-insensitively.
                writer.WriteStartElement("types");
                foreach (var t in Types)
                {
                    writer.WriteStartElement("type");
                    writer.WriteAttributeString("name", t.ToString().ToLower());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            Properties.WriteXml(writer);
            Methods.WriteXml(writer);
            // Default always writes a "defaults" element, even when no default methods exist.
            Default.WriteXml(writer);

            // A lookup is written only when it has a method set.
            if (Lookup != null && Lookup.Method != null)
                Lookup.WriteXml(writer);

            Associations.WriteXml(writer);

            //To save an extendable smart object by an extended smart object
            if (ExtendingObject != null)
            {
                writer.WriteStartElement("extendingobject");
                ExtendingObject.WriteXml(writer);
                writer.WriteEndElement();
            }
            // Closes the root element opened by WriteAttributes.
            writer.WriteEndElement();
        }

        #region IMetadata Members

        public void AddServiceElement(string element, string category)
        {
            // The second argument becomes the element's value. The property setters pass their
            // values through it.
            Metadata.AddServiceElement(element, category);
        }

        #endregion
    }
}
