/*
 * Holds a SmartObject definition and reads it from a <smartobjectroot> or <smartobject> element.
 * ReadXml takes the name, guid, version, extensibility and mode from attributes. It then loops
 * over the child elements in any order, handing each recognised one to the matching reader. The
 * property, method and association collections and the defaults are created in the constructor
 * with this definition as owner. Several values are not fields but service elements in Metadata,
 * read and written by key: the base service instance and object, the deployment category and guid,
 * and the use-category flag. The internal helpers then check extension, rename the object, update
 * extension versions or apply a deployment guid across the loaded methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Authoring.SPBCompat;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    [ComVisible(true)]
    public class SmartObjectDefinition : ContainerXmlTextSerializable, IMetadata
    {
        #region Constants

        /// <summary>
        /// Keys of the service elements in Metadata under which the deployment values below are
        /// stored.
        /// </summary>
        internal const string DEPLOYMENTCATEGORY = "deploymentcategory";
        internal const string DEPLOYMENTGUID = "deploymentguid";
        internal const string USEDEPLOYMENTCATEGORY = "usecategory";

        #endregion

        #region Fields

        private List<SmartObjectType> _types = new List<SmartObjectType>();
        private bool _isExtendible;
        private ExtendObject _extendingObject;
        private AssociationDefinitionCollection _associations;
        private int _version;
        private SmartObjectMode _mode;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private SmartObjectDefault _defaults;
        private LookupDefinition _lookup;
        private SmartMethodDefinitionCollection _methods;
        private SmartPropertyDefinitionCollection _properties;
        #endregion

        public SmartObjectDefinition()
        {
            _properties = new SmartPropertyDefinitionCollection(this);
            _methods = new SmartMethodDefinitionCollection(this);
            _associations = new AssociationDefinitionCollection(this);
            _lookup = new LookupDefinition();
            // Defaults gets this definition as owner because it resolves method names against
            // Methods.
            _defaults = new SmartObjectDefault(this);
        }

        #region Properties

        /// <summary>
        /// Flattens the extend objects of every association into one array, in association order;
        /// with no associations the array is empty.
        /// </summary>
        [Obsolete]
        public ExtendObject[] AssociationExtendObjects
        {
            get
            {
                System.Collections.ArrayList extendobjects = new System.Collections.ArrayList();
                foreach (var asso in Associations)
                {
                    foreach (var obj in asso.AssociationObjectExtender.ExtendObjects)
                    {
                        extendobjects.Add(obj);
                    }
                }

                return (ExtendObject[])extendobjects.ToArray(typeof(ExtendObject));
            }
        }

        public AssociationDefinitionCollection Associations { get => _associations; internal set => _associations = value; }

        public Guid BaseServiceInstanceGuid
        {
            get
            {
                // Reads the serviceinstance service element. A missing element gives Guid.Empty,
                // and a value that is not a guid makes new Guid throw.
                var definition = Metadata.ServiceElements["serviceinstance"];

                return definition != null
                    ? new Guid(definition.Value)
                    : Guid.Empty;
            }
        }

        public string BaseServiceObjectName
        {
            get
            {
                var definition = Metadata.ServiceElements["serviceobject"];

                return definition != null
                    ? definition.Value
                    : string.Empty;
            }
        }

        public SmartObjectDefault Default
        {
            get { return _defaults; }
            set { _defaults = value; }
        }

        internal string DeploymentCategory
        {
            get
            {
                var definition = Metadata.ServiceElements[DEPLOYMENTCATEGORY];

                return definition != null
                    ? definition.Value
                    : string.Empty;
            }
            set
            {
                AddServiceElement(DEPLOYMENTCATEGORY, value.ToString());
            }
        }

        internal Guid DeploymentGuid
        {
            get
            {
                var definition = Metadata.ServiceElements[DEPLOYMENTGUID];

                return definition != null
                    ? new Guid(definition.Value)
                    : Guid.Empty;
            }
            set
            {
                AddServiceElement(DEPLOYMENTGUID, value.ToString());
            }
        }

        public ExtendObject ExtendingObject { get => _extendingObject; internal set => _extendingObject = value; }

        public bool IsExtendible { get => _isExtendible; set => _isExtendible = value; }

        public LookupDefinition Lookup => _lookup;

        public MetaDataDefinition Metadata { get => _metadata; protected set => _metadata = value; }

        public SmartMethodDefinitionCollection Methods { get => _methods; protected set => _methods = value; }

        public SmartObjectMode Mode { get => _mode; set => _mode = value; }

        public SmartPropertyDefinitionCollection Properties { get => _properties; protected set => _properties = value; }

        public List<SmartObjectType> Types { get => _types; set => _types = value; }

        public bool UseDeploymentCategory
        {
            get
            {
                var definition = Metadata.ServiceElements[USEDEPLOYMENTCATEGORY];

                // A missing element counts as true; a stored value must be accepted by bool.Parse,
                // or the getter throws.
                return definition == null
                    ? true
                    : bool.Parse(definition.Value);
            }
            set
            {
                // Only false is written. Setting true does not touch Metadata, so a false stored
                // earlier stays; when nothing is stored, the getter already reads true.
                if (!value)
                {
                    AddServiceElement(USEDEPLOYMENTCATEGORY, value.ToString());
                }
            }
        }

        public int Version { get => _version; internal set => _version = value; }

        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            // MoveToContent skips the declaration and whitespace so the name check sees the first
            // element.
            reader.MoveToContent();

            // Otherwise we got to check if this is the root or something else...
            var elementName = string.Empty;

            // Either root name is accepted and remembered, so the loop condition and the final end
            // tag match the same element.
            if (reader.Name == "smartobjectroot" || reader.Name == "smartobject")
            {
                elementName = reader.Name;
            }
            else
            {
                return;
            }
            
            // A self-closing root has no body, so it is skipped before any attribute is read, and
            // the definition keeps its defaults.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            Name = reader.GetAttribute("name");
            // guid and version are required: a missing guid throws in the Guid constructor and a
            // missing version throws on ToString. A missing isextendible becomes false through
            // Convert.ToBoolean.
            Guid = new Guid(reader.GetAttribute("guid"));
            Version = Convert.ToInt32(reader.GetAttribute("version").ToString());
            IsExtendible = Convert.ToBoolean(reader.GetAttribute("isextendible"));

            if (reader.GetAttribute("mode") != null)
            {
                Mode = (SmartObjectMode)Enum.Parse(typeof(SmartObjectMode), reader.GetAttribute("mode"), true);
            }

            reader.ReadStartElement(elementName);

            // Mapping tables make assumptions about the xml order which is not very good...
            while (reader.Name != elementName)
            {
                // The position is recorded so that the end of the pass can tell whether any branch
                // consumed input.
                var position = reader.LinePosition;
                var line = reader.LineNumber;

                if (reader.IsStartElement("metadata"))
                {
                    Metadata.ReadXml(reader);
                }

                if (reader.IsStartElement("types"))
                {
                    reader.ReadStartElement("types");
                    while (reader.IsStartElement("type"))
                    {
                        // Type names are matched case-insensitively, and each <type> is skipped
                        // once its name is taken; for example, <types><type
                        // name="Custom"/></types> adds SmartObjectType.Custom.
                        Types.Add((SmartObjectType)Enum.Parse(typeof(SmartObjectType), reader.GetAttribute("name"), true));
                        reader.Skip();
                    }

                    reader.ReadEndElement();
                }

                if (reader.IsStartElement("properties"))
                {
                    Properties.ReadXml(reader);
                }

                if (reader.IsStartElement("methods"))
                {
                    Methods.ReadXml(reader);
                }

                if (reader.IsStartElement("defaults"))
                {
                    // Repeated defaults elements are all read into the same Default object.
                    while (reader.IsStartElement("defaults"))
                    {
                        Default.ReadXml(reader);
                    }
                }

                if (reader.IsStartElement("lookup"))
                {
                    while (reader.IsStartElement("lookup"))
                    {
                        Lookup.ReadXml(reader);
                    }
                }

                if (reader.IsStartElement("associations"))
                {
                    Associations.ReadXml(reader);
                }

                // Category elements are passed over without being stored.
                if (reader.IsStartElement("categories") || reader.IsStartElement("category"))
                {
                    reader.Skip();
                }

                if (reader.IsStartElement("extendingobject"))
                {
                    // An empty extendingobject leaves ExtendingObject null.
                    if (reader.IsEmptyElement)
                    {
                        reader.Skip();
                    }
                    else
                    {
                        reader.ReadStartElement("extendingobject");
                        ExtendingObject = new ExtendObject();
                        ExtendingObject.ReadXml(reader);
                        reader.ReadEndElement();
                    }
                }

                // If no branch moved the reader, an unrecognised element is at the cursor, and
                // throwing here stops the loop from spinning forever on it.
                if (position == reader.LinePosition && line == reader.LineNumber)
                {
                    throw new Exception(string.Format("Error intenal loop", Name));
                }
            }

            // Consumes the root end tag that ended the loop.
            reader.ReadEndElement();

        }

        /// <summary>
        /// Throws unless a base service instance guid, a base service object name and an extending
        /// object are all present; it returns nothing and serves only as this check.
        /// </summary>
        internal void CanSmartObjectExtend()
        {
            if (BaseServiceInstanceGuid == Guid.Empty || string.IsNullOrEmpty(BaseServiceObjectName) || ExtendingObject == null)
            {
                throw new Exception(global::SourceCode.SmartObjects.Runtime.Properties.Resources.ErrorSODefHasNoExtendObject);
            }
        }

        /// <summary>
        /// Unlike CanSmartObjectExtend, this also requires IsExtendible and does not look at
        /// ExtendingObject.
        /// </summary>
        internal bool HasBaseServiceObject()
        {
            if (this.IsExtendible && BaseServiceInstanceGuid != Guid.Empty && BaseServiceObjectName != string.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces Guid with the deployment guid only when one is stored; otherwise the guid read
        /// from XML stays.
        /// </summary>
        internal void SetGuid()
        {
            if (DeploymentGuid != Guid.Empty)
            {
                Guid = DeploymentGuid;
            }
        }

        /// <summary>
        /// Acts only on extendible objects. It sets the extending object's version and the version
        /// of every service object, across every execution block of every method, whose name
        /// matches the extending object's. ExtendingObject must be set when IsExtendible is true,
        /// or the first assignment throws.
        /// </summary>
        internal void UpdateExtendObjectVersion(string version)
        {
            if (IsExtendible == true)
            {
                ExtendingObject.Version = version;

                // Update Service Objects extension version
                foreach (var item in Methods.SelectMany(e => e.ExecutionBlocks).SelectMany(s => s.ServiceInstance.ServiceObjects))
                {
                    if (item.Name == ExtendingObject.Name)
                    {
                        item.Version = version;
                    }
                }
            }
        }

        /// <summary>
        /// Renames the definition; a null or empty name, or the current name, changes nothing. For
        /// an extendible object it also renames every reference still carrying the old name: the
        /// serviceobject service element, matching service objects in every method's execution
        /// blocks, and the extending object. For example, renaming Customer to Customer_1 changes
        /// only entries whose value is exactly Customer.
        /// </summary>
        internal void UpdateSmartObjectSystemName(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
            {
                return;
            }

            if (Name != systemName)
            {
                var oldName = Name;
                Name = systemName;

                if (IsExtendible)
                {
                    var serviceElement = Metadata.ServiceElements["serviceobject"];
                    if (serviceElement != null && serviceElement.Value == oldName)
                    {
                        serviceElement.Value = systemName;
                    }

                    // Update Service Objects extension
                    foreach (var item in Methods.SelectMany(e => e.ExecutionBlocks).SelectMany(s => s.ServiceInstance.ServiceObjects))
                    {
                        if (item.Name == oldName)
                        {
                            item.Name = systemName;
                        }
                    }

                    if (ExtendingObject != null && ExtendingObject.Name == oldName)
                    {
                        ExtendingObject.Name = systemName;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to Metadata; the deployment setters store their values through this method.
        /// </summary>
        public void AddServiceElement(string element, string category)
        {
            this.Metadata.AddServiceElement(element, category);
        }

        /// <summary>
        /// Builds a new definition and fills it from the XML text with FromXml.
        /// </summary>
        public static SmartObjectDefinition Create(string XmlString)
        {
            var so = new SmartObjectDefinition();
            so.FromXml(XmlString);

            return so;
        }
    }
}
