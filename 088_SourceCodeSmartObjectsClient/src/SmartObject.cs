/*
 * Holds one SmartObject definition (metadata, types, properties, scalar and list methods,
 * defaults, associations and an optional lookup) together with the state of a single execution:
 * the method to run, its alias and the property values that come back. Definitions arrive as XML
 * through Load and LoadDefinition or as a binary ArchiveX through LoadInstance. They leave through
 * ToXml, Save and SaveInstance, and LoadInstance reads the SaveInstance layout back field for
 * field. An execution sets MethodToExecute, passes a Validate overload and is written by
 * SerializeInstance or SetRuntimeData; results flow back through GetRuntimeData, the list variants
 * and the Deserialize methods into the property objects. Inside a SmartObjectList, the Properties,
 * JoinedProperties, Methods and ListMethods getters refresh or rebuild themselves from the list's
 * executing SmartObject and shared result table on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Linq;
using System.Web;
using System.Diagnostics.CodeAnalysis;
using System.Data;

using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;

using Resources = SourceCode.SmartObjects.Client.Properties.Resources;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Defines a single SmartObject Instance
    /// </summary>
    [Serializable]
    public class SmartObject : BaseContainer
    {
        #region Fields (15)

        /// <summary>
        /// When filled by LoadDefinition, each association whose mapped property exists on this
        /// object also has its name recorded in that property's AssociationsTo list; LoadInstance
        /// adds associations without that step.
        /// </summary>
        AssociationCollection _associations;
        /// <summary>
        /// Holds the read, list and report default methods; ToXml and SaveInstance use this field
        /// directly rather than the lazy getter, so it must be non-null when they run.
        /// </summary>
        Defaults _defaults;
        /// <summary>
        /// This class only stores this text and clears it in Reset, Dispose and ClearForList.
        /// </summary>
        string _executionData = string.Empty;
        /// <summary>
        /// Written as a guid attribute by ToXml, GetInstanceXml and SerializeInstance, and as a
        /// string by SaveInstance and SetRuntimeData; LoadDefinition and LoadInstance parse it back
        /// with the Guid constructor, which throws on malformed text.
        /// </summary>
        Guid _guid = Guid.Empty;
        /// <summary>
        /// Row position of this object in its SmartObjectList's result table; the Properties and
        /// JoinedProperties getters pass it to FindValue, and a value of -1 makes IsListSmartObject
        /// false.
        /// </summary>
        int _index = 0;
        /// <summary>
        /// Starts true; GetRuntimeData sets it to true when the archive's first string is null and
        /// to false once a result header has been read.
        /// </summary>
        bool _isEmpty = true;
        /// <summary>
        /// Parsed from the isextendible attribute by LoadDefinition and written back by ToXml as
        /// True or False, which Boolean.Parse accepts on the next load.
        /// </summary>
        bool _isExtendible = false;
        bool _isJoin = false;
        /// <summary>
        /// Receives clones of properties that belong to other SmartObjects in a join;
        /// DeserializeInstanceForJoin and GetJoinedRuntimeData append them tagged with the source
        /// object's name, guid and alias.
        /// </summary>
        SmartPropertyCollection _joinedProperties;
        SmartListMethodCollection _listMethods;
        Lookup _lookup;
        MetaData _metaData;
        /// <summary>
        /// Scalar methods only; list methods live in _listMethods, and AllMethods concatenates the
        /// two with the scalar ones first.
        /// </summary>
        SmartMethodCollection _methods;
        /// <summary>
        /// Name of the method chosen for the next execution; the property setter accepts only names
        /// found in Methods or ListMethods, while Reset, Dispose and ClearForList write null
        /// straight into the field.
        /// </summary>
        string _methodToExecute = string.Empty;
        string _name = string.Empty;
        SmartPropertyCollection _properties;
        /// <summary>
        /// Alias used in joins: GetRuntimeData reads it from a result archive,
        /// SerializeInstanceForJoin writes it as the resultname attribute, and GetJoinedRuntimeData
        /// compares incoming aliases against it to decide which values belong to this object.
        /// </summary>
        string _resultName = string.Empty;
        /// <summary>
        /// ToXml writes these lower-cased and SaveInstance writes them as enum names; both readers
        /// parse them ignoring case. FormatSmartObject may remove entries before a save.
        /// </summary>
        List<SmartObjectType> _types;
        long _version;
        /// <summary>
        /// Set by LoadDefinition only after it finishes parsing, and returned by Describe; an
        /// object built by the constructor or filled by LoadInstance keeps the empty string here.
        /// </summary>
        string _xml = string.Empty;
        //server String representation for null values
        const string SCNULL = "scnull";
        //Parent SmartObject Instance ID constant
        public const string SERVICEINSTANCEGUID = @"serviceinstance";
        //Parent SmartObject ServiceObject Name constant
        public const string SERVICEOBJECTNAME = @"serviceobject";

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Creates an empty SmartObject
        /// </summary>
        public SmartObject()
        {
            // Every collection is created up front because LoadDefinition, LoadInstance, ToXml and
            // SaveInstance use _types, _metaData, _defaults and _associations directly instead of
            // the lazy getters. Each collection is given this object as its owner.
            _types = new List<SmartObjectType>();
            _listMethods = new SmartListMethodCollection(this);
            _methods = new SmartMethodCollection(this);
            _properties = new SmartPropertyCollection(this);
            _defaults = new Defaults(this);
            _joinedProperties = new SmartPropertyCollection(this);
            _associations = new AssociationCollection(this);
            _metaData = new MetaData();
        }

        #endregion Constructors

        #region Properties (23)

        /// <summary>
        /// Builds a new list on each read by copying the scalar methods and then the list methods
        /// straight from the fields. It bypasses the Methods and ListMethods getters, so reading it
        /// never triggers their list-mode rebuild; GetMethod relies on the scalar-first order.
        /// </summary>
        public List<SmartMethodBase> AllMethods
        {
            get
            {
                List<SmartMethodBase> allMethods = new List<SmartMethodBase>();
                foreach (SmartMethodBase methodBase in this._methods)
                {
                    allMethods.Add(methodBase);
                }
                foreach (SmartMethodBase methodBase in this._listMethods)
                {
                    allMethods.Add(methodBase);
                }
                return allMethods;
            }
        }

        /// <summary>
        /// Gets a collection of Associated SmartObject definitions
        /// </summary>
        public AssociationCollection Associations
        {
            get
            {
                // Recreated lazily so the getter still returns a usable collection after Dispose
                // or ClearForList has set the field to null.
                if (_associations == null)
                {
                    _associations = new AssociationCollection(this);
                }
                return _associations;
            }
        }

        protected internal override IEnumerable ContainedList
        {
            get
            {
                // Gives the base container the owning list's SmartObjectsList, or null when this
                // object is not inside a SmartObjectList.
                return SmartObjectList == null ? null : (IEnumerable)SmartObjectList.SmartObjectsList;
            }
        }

        public Defaults Default
        {
            get
            {
                // The lazy creation matters after Dispose has nulled _defaults; the internal
                // setter just assigns the field.
                if (_defaults == null)
                {
                    Default = new Defaults(this);
                }
                return _defaults;
            }
            internal set
            {
                _defaults = value;
            }
        }

        public string ExecutionData
        {
            get
            {
                return _executionData;
            }
            set
            {
                _executionData = value;
            }
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
            internal set
            {
                _guid = value;
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
            set
            {
                _isEmpty = value;
            }
        }

        public bool IsExtendible
        {
            get
            {
                return _isExtendible;
            }
            internal set
            {
                _isExtendible = value;
            }
        }

        internal bool IsJoin
        {
            get
            {
                return _isJoin;
            }
            set
            {
                _isJoin = value;
            }
        }

        public bool IsListSmartObject
        {
            get
            {
                // Four checks must all hold: a container exists, it is a SmartObjectList, that
                // list has an executing SmartObject, and Index is not -1. Example: an item at
                // Index 3 of a list that has executed reports true; the same item after Reset
                // reports false because Reset clears Container.
                return Container != null && Container is SmartObjectList && ((SmartObjectList)Container).ExecutingSmartObject != null && Index != -1;
            }
        }

        public SmartPropertyCollection JoinedProperties
        {
            get
            {
                if (_joinedProperties == null)
                {
                    _joinedProperties = new SmartPropertyCollection(this);
                }
                // In list mode every read loads each joined property's value for this row from the
                // list's ResultTable, then points the collection at that table and row, so the
                // values are current on each read and the refresh runs again each time.
                if (IsListSmartObject)
                {
                    SmartObjectList list = Container as SmartObjectList;

                    //must go through all of the properties to update their runtime value because results are loaded into
                    //a table in the container.  lazy load it
                    foreach (SmartProperty property in _joinedProperties)
                    {
                        property.GetRuntimeData(list.ResultTable.FindValue(Index, property));
                    }
                    _joinedProperties.ResultTable = list.ResultTable;
                    _joinedProperties.Index = Index;
                }
                return _joinedProperties;
            }
        }

        /// <summary>
        /// Gets the collection of SmartListMethods
        /// </summary>
        public SmartListMethodCollection ListMethods
        {
            get
            {
                if (_listMethods == null)
                {
                    _listMethods = new SmartListMethodCollection(this);
                }
                // Unlike Methods, this test does not look at Index, so an object inside an
                // executing list rebuilds its list methods even when Index is -1.
                if (Container != null && Container is SmartObjectList && ((SmartObjectList)Container).ExecutingSmartObject != null)
                {
                    SmartObject so = ((SmartObjectList)Container).ExecutingSmartObject;

                    // Every read in list mode throws away the current collection and clones the
                    // executing SmartObject's list methods onto this object. A method taken from
                    // an earlier read is therefore not the one a later read returns, and a Filter
                    // or OrderBy set through the old reference is not present on the new clones.
                    _listMethods = new SmartListMethodCollection(this);
                    foreach (SmartListMethod method in so.ListMethods)
                    {
                        SmartListMethod listMethod = new SmartListMethod(this);
                        // ListClone fills the fresh SmartListMethod that this object owns; the
                        // instance it returns replaces the local and is the one added.
                        listMethod = ((SmartListMethod)method.ListClone(listMethod));
                        _listMethods.Add(listMethod);
                    }
                }
                return _listMethods;
            }
        }

        /// <summary>
        /// Gets the Lookup definition containing its properties and method
        /// </summary>
        public Lookup Lookup
        {
            get
            {
                return _lookup;
            }
            internal set
            {
                _lookup = value;
            }
        }

        /// <summary>
        /// Gets the catalog defintion of the SmartObject
        /// </summary>
        public MetaData Metadata
        {
            get
            {
                // Recreated lazily, which matters after Dispose has set the field to null.
                if (_metaData == null)
                {
                    Metadata = new MetaData();
                }
                return _metaData;
            }
            internal set
            {
                _metaData = value;
            }
        }

        /// <summary>
        /// Gets the collection of SmartMethods
        /// </summary>
        public SmartMethodCollection Methods
        {
            get
            {
                if (_methods == null)
                {
                    _methods = new SmartMethodCollection(this);
                }

                // Same rebuild as ListMethods, but gated by IsListSmartObject, so an item at Index
                // -1 keeps and returns its own collection here.
                if (IsListSmartObject)
                {
                    SmartObject executingSO = ((SmartObjectList)Container).ExecutingSmartObject;

                    // Each read in list mode produces new SmartMethod clones owned by this object,
                    // so a reference held from an earlier read is detached from the collection
                    // that later reads return.
                    _methods = new SmartMethodCollection(this);
                    foreach (SmartMethod method in executingSO.Methods)
                    {
                        SmartMethod innerMethod = new SmartMethod(this);
                        innerMethod = ((SmartMethod)(method.ListClone(innerMethod)));
                        _methods.Add(innerMethod);
                    }
                }
                return _methods;
            }
        }

        public string MethodToExecute
        {
            get
            {
                return _methodToExecute;
            }
            set
            {
                // Both lookups always run, and a name is accepted when either one returns
                // something other than -1. Example: GetList found only among list methods gives -1
                // and 0 and is stored; an unknown name gives -1 and -1 and throws with
                // ErrorExecMethodNotExist. In list mode both getters rebuild their collections
                // during this check.
                int scalarMethodIndex = Methods.GetIndexByName(value);
                int listMethodIndex = ListMethods.GetIndexByName(value);

                if (scalarMethodIndex == -1 && listMethodIndex == -1)
                {
                    throw new Exception(string.Format(Resources.ErrorExecMethodNotExist, value));
                }
                _methodToExecute = value;
            }
        }

        /// <summary>
        /// The System Name which uniquely identifies this SmartObject
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            internal set
            {
                _name = value;
            }
        }

        public SmartPropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new SmartPropertyCollection(this);
                }
                // FindValue(Index, property) gives this row's cell for the property, and
                // GetRuntimeData stores it in the shared property object. The collection's
                // ResultTable and Index are then set so that its own lookups use the same row.
                if (IsListSmartObject)
                {
                    SmartObjectList list = Container as SmartObjectList;

                    //must go through all of the properties to update their runtime value because results are loaded into
                    //a table in the container.  lazy load it
                    foreach (SmartProperty property in _properties)
                    {
                        property.GetRuntimeData(list.ResultTable.FindValue(Index, property));
                    }
                    _properties.ResultTable = list.ResultTable;
                    _properties.Index = Index;
                }
                return _properties;
            }
        }

        /// <summary>
        /// Gets/Sets a String value representing the alias of the executed SmartObject
        /// for use in JOINs
        /// </summary>
        public string ResultName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
            }
        }

        /// <summary>
        /// Used to determine the original ServiceInstanceGuid for the SmartObject being used in a SmartList
        /// </summary>
        public Guid ServiceInstanceGuid
        {
            get
            {
                // Looks for the serviceinstance entry among the metadata's service elements; if it
                // is absent the result is Guid.Empty, and if its value is not text the Guid
                // constructor accepts, the constructor throws FormatException.
                int serviceInstanceIndex = Metadata.ServiceElements.GetIndexByName(SERVICEINSTANCEGUID);
                if (serviceInstanceIndex < 0)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(Metadata.ServiceElements[serviceInstanceIndex].Value);
                }
            }
        }

        /// <summary>
        /// Used to determing the original ServiceObjectName for the SmartObject being used in a SmartList
        /// </summary>
        public string ServiceObjectName
        {
            get
            {
                // An absent serviceobject entry gives null rather than an empty string, so callers
                // must check for null.
                int serviceObjectIndex = Metadata.ServiceElements.GetIndexByName(SERVICEOBJECTNAME);
                if (serviceObjectIndex < 0)
                {
                    return null;
                }
                else
                {
                    return Metadata.ServiceElements[serviceObjectIndex].Value;
                }
            }
        }

        public SmartObjectList SmartObjectList
        {
            get
            {
                // The as cast yields null when there is no container or the container is of
                // another type; ContainedList relies on that null.
                return Container as SmartObjectList;
            }
        }

        public List<SmartObjectType> Types
        {
            get
            {
                if (_types == null)
                {
                    // Recreated lazily after Dispose, through the internal setter.
                    Types = new List<SmartObjectType>();
                }
                return _types;
            }
            internal set
            {
                _types = value;
            }
        }

        public long Version
        {
            get
            {
                return _version;
            }
            internal set
            {
                _version = value;
            }
        }

        protected String Xml
        {
            get
            {
                return _xml;
            }
            set
            {
                _xml = value;
            }
        }

        #endregion Properties

        #region Indexers (2)

        #endregion Indexers

        #region Methods (33)

        // Public Methods (17) 

        public void Reset()
        {
            // Clears only execution state; the definition itself stays in place. Container is
            // nulled before the loops, so the Properties, Methods and ListMethods getters below
            // take their plain path and clear this object's own collections instead of rebuilding
            // clones from a list.
            _resultName = null;
            _executionData = null;
            _methodToExecute = null;
            Container = null;
            
            //properties
            foreach (SmartProperty property in Properties)
            {
                // With Container already null, no row values are reloaded before each property is
                // cleared.
                property.Clear();
            }

            //scalar methods
            foreach (SmartMethodBase method in this.Methods)
            {
                foreach (SmartParameter parameter in method.Parameters)
                {
                    parameter.Clear();
                }
            }

            //list methods
            foreach (SmartListMethod listMethod in this.ListMethods)
            {
                // Sort order, filter and selected return properties are per-execution choices on a
                // list method, so they are reset along with its parameter values.
                listMethod.OrderBy.Clear();
                listMethod.Filter = null;
                listMethod.SelectReturnProperties.Clear();

                foreach (SmartParameter parameter in listMethod.Parameters)
                {
                    parameter.Clear();
                }
            }
        }

        /// <summary>
        /// Resets all Properties to null and sets their value behavior to Default(empty)
        /// </summary>
        public void ClearPropertyValues()
        {
            // In list mode the Properties getter first loads this row's values, and those are then
            // cleared.
            foreach (SmartProperty prop in this.Properties)
            {
                prop.Clear();
            }
        }

        /// <summary>
        /// Resets the specified Properties to null and sets their value behavior to Default(empty)
        /// </summary>
        public void ClearPropertyValues(SmartProperty[] properties)
        {
            foreach (SmartProperty prop in properties)
            {
                // The name check looks in this object's collection, but Clear runs on the instance
                // passed in, which may be a different object with the same name. Items are handled
                // in array order, so the ones before the first unknown name are already cleared
                // when the exception is thrown; a null array fails in the foreach.
                if (this.Properties.GetIndexbyName(prop.Name) != -1)
                {
                    prop.Clear();
                }
                else
                {
                    throw new Exception(string.Format(Resources.ErrorPropertyNotFound, prop.Name));
                }
            }
        }

        /// <summary>
        /// This is used internally by the SQL OLEDB Provider.  Shouldn't be used
        /// </summary>
        /// <returns></returns>
        public SmartObject Clone()
        {
            // Copies by writing this object into a fresh ArchiveX with SaveInstance and reading
            // that buffer into a new SmartObject with LoadInstance. Both use
            // SmartObjectVersion.R1_4612, so the lookup section is written and read under the same
            // rule. includePropertyValues is false, so the copy receives the definition without
            // values. SaveInstance first runs FormatSmartObject on this object, so any type it
            // removes is removed from the source as well.
            SmartObject tmpSO = new SmartObject();
            ArchiveX ax = new ArchiveX();
            this.SaveInstance(ax, SmartObjectVersion.R1_4612, false);
            ArchiveX ax2 = new ArchiveX(ax.Buffer);
            tmpSO.LoadInstance(ax2, SmartObjectVersion.R1_4612);
            return tmpSO;
        }

        public override object DeepClone()
        {
            // MemberwiseClone shares every collection reference, so each block below replaces one
            // shared collection with a new one owned by the clone. Container is cleared so that
            // the clone's getters never take the list path and every Add goes into the fresh
            // collections.
            SmartObject so = ShallowClone();
            if (so.Container != null)
            {
                so.Container = null;
            }

            so._properties = new SmartPropertyCollection(so);
            // The source's getters run here, so an item in a list copies the values freshly loaded
            // for its row.
            foreach (SmartProperty sp in Properties)
            {
                so.Properties.Add((SmartProperty)sp.DeepClone());
            }

            so._listMethods = new SmartListMethodCollection(so);
            foreach (SmartListMethod sm in ListMethods)
            {
                // The new owner is passed to each method's DeepClone, which ties the copies to the
                // clone rather than to this object.
                so.ListMethods.Add((SmartListMethod)sm.DeepClone(so));
            }

            so._methods = new SmartMethodCollection(so);
            foreach (SmartMethod sm in Methods)
            {
                so.Methods.Add((SmartMethod)sm.DeepClone(so));
            }

            so._joinedProperties = new SmartPropertyCollection(so);
            foreach (SmartProperty sp in JoinedProperties)
            {
                so.JoinedProperties.Add((SmartProperty)sp.DeepClone());
            }

            so._associations = new AssociationCollection(so);
            foreach (Association aso in Associations)
            {
                so.Associations.Add((Association)aso.DeepClone());
            }

            // The Default and Metadata getters create an instance when the field is null, so those
            // copies always happen. Lookup has no lazy creation, so a null Lookup stays null in
            // the clone.
            if (Default != null)
            {
                so._defaults = Default.DeepClone(so);
            }

            if (Lookup != null)
            {
                so._lookup = Lookup.DeepClone(so);
            }

            if (Metadata != null)
            {
                so._metaData = (MetaData)Metadata.DeepClone();
            }

            // SmartObjectType entries are enum values, so copying them one by one gives the clone
            // an independent list.
            so._types = new List<SmartObjectType>();
            foreach (SmartObjectType type in Types)
            {
                so.Types.Add(type);
            }
            return so;
        }

        /// <summary>
        /// Returns the SmartObject definition in the same format as the SmartBroker Describe response
        /// </summary>
        /// <returns>SmartObject Definition</returns>
        public String Describe()
        {
            // Gives back the XML kept by LoadDefinition: the empty string after construction or
            // LoadInstance, and null after Dispose or ClearForList.
            return Xml;
        }

        /// <summary>
        /// Sets all internal references to Null
        /// </summary>
        public override void Dispose()
        {
            // Nulls every string field, and disposes and then nulls every collection. Lazy getters
            // such as Properties and Methods create fresh empty collections if they are read
            // afterwards.
            _name = string.Empty;
            _name = null;
            _executionData = string.Empty;
            _executionData = null;
            _xml = string.Empty;
            _xml = null;
            _resultName = string.Empty;
            _resultName = null;
            _methodToExecute = string.Empty;
            _methodToExecute = null;
            if (_types != null)
            {
                _types.Clear();
                _types = null;
            }

            if (_listMethods != null)
            {
                _listMethods.Dispose();
                _listMethods = null;
            }
            if (_methods != null)
            {
                _methods.Dispose();
                _methods = null;
            }
            if (_properties != null)
            {
                _properties.Dispose();
                _properties = null;
            }
            if (_defaults != null)
            {
                _defaults.Dispose();
                _defaults = null;
            }
            if (_joinedProperties != null)
            {
                _joinedProperties.Dispose();
                _joinedProperties = null;
            }
            if (_associations != null)
            {
                _associations.Dispose();
                _associations = null;
            }
            if (_metaData != null)
            {
                _metaData.Dispose();
                _metaData = null;
            }
        }

        public DataTable GetInputTable()
        {
            // The table is named after the SmartObject. ValidateMethod throws unless
            // MethodToExecute names a scalar method, so a list method never reaches the switch.
            // Read methods, and any type other than create, update, delete and execute, throw with
            // the display-name prefix.
            DataTable dt = new DataTable(Name);
            SmartMethod meth = ValidateMethod();

            switch (meth.Type)
            {
                case MethodType.create:
                case MethodType.update:
                case MethodType.delete:
                case MethodType.execute:
                    // One column per entry of InputProperties, in that order, typed by
                    // ConvertToType. Example: an update method with inputs Name (Text) and Age
                    // (Number) gives columns Name:String and Age:Int64. Method parameters are in
                    // InputProperties as well, so they get columns too.
                    foreach (SmartProperty prop in meth.InputProperties)
                    {
                        DataColumn c = new DataColumn(prop.Name);
                        c.DataType = ConvertToType(prop.Type);
                        dt.Columns.Add(c);
                    }
                    break;
                default:
                    // invalid
                    string msg = PrependSmartObjectNameForException();
                    string msgFinal = "Not a valid method type '{0}'";
                    throw new Exception(msg + string.Format(msgFinal, meth.Type.ToString()));

            }

            return dt;
        }

        /// <summary>
        /// Convenience Method; Mainly for Visual Studio DesignTime Support
        /// </summary>
        /// <param name="methodToExecute">System name of the method that will be executed</param>
        /// <returns>Empty DataTable with the proper column names, types and order in which to insert data</returns>
        public DataTable GetInputTable(string methodToExecute)
        {
            // The setter accepts a name found in either collection, but GetInputTable then
            // requires a scalar method, so a list method name passes here and throws in
            // ValidateMethod.
            this.MethodToExecute = methodToExecute;
            return GetInputTable();
        }

        /// <summary>
        /// Builds a small XML of the current values: a smartobject root with name and guid, one
        /// child per property, then the joined properties tagged with the object they came from.
        /// </summary>
        public string GetInstanceXml()
        {
            // use XmlDocument, it's easier to work with
            XmlDocument doc = new XmlDocument();

            // create the root, <smartobject>
            XmlElement soRoot = doc.CreateElement("smartobject");
            soRoot.SetAttribute("name", _name);
            soRoot.SetAttribute("guid", _guid.ToString());
            doc.AppendChild(soRoot);

            foreach (SmartProperty sp in this.Properties)
            {
                #region [assign property values to the xml]

                // These are exact type comparisons, so a subclass of one of these types takes the
                // plain-value branch. An image property gets an element named after the property,
                // with an image child only when FileName and Content are both non-null; otherwise
                // the element is left empty.
                if (sp.GetType() == typeof(SmartImageProperty))
                {
                    XmlElement propNode = doc.CreateElement(sp.Name);
                    SmartImageProperty imageProperty = (SmartImageProperty)sp;

                    if (imageProperty.FileName != null && imageProperty.Content != null)
                    {
                        XmlElement imageNode = doc.CreateElement("image");
                        imageNode.InnerXml = imageProperty.SerializeValue();
                        propNode.AppendChild(imageNode);
                    }

                    soRoot.AppendChild(propNode);
                }
                else if (sp.GetType() == typeof(SmartFileProperty))
                {
                    // File and hyperlink properties are written under an element named property
                    // rather than the property's own name, with a file or link child only when
                    // both parts are non-null.
                    XmlElement propNode = doc.CreateElement("property");
                    SmartFileProperty fileProperty = (SmartFileProperty)sp;

                    if (fileProperty.FileName != null && fileProperty.Content != null)
                    {
                        XmlElement fileNode = doc.CreateElement("file");
                        fileNode.InnerXml = fileProperty.SerializeValue();
                        propNode.AppendChild(fileNode);
                    }

                    soRoot.AppendChild(propNode);
                }
                else if (sp.GetType() == typeof(SmartHyperlinkProperty))
                {
                    XmlElement propNode = doc.CreateElement("property");
                    SmartHyperlinkProperty hpc = (SmartHyperlinkProperty)sp;

                    if (hpc.Link != null && hpc.Display != null)
                    {
                        XmlElement hyperNode = doc.CreateElement("link");
                        hyperNode.InnerXml = hpc.SerializeValue();
                        propNode.AppendChild(hyperNode);
                    }

                    soRoot.AppendChild(propNode);
                }
                else
                {
                    // A plain property with a null Value produces no element, while an empty Value
                    // produces an empty element, so the two can be told apart.
                    if (sp.Value != null)
                    {
                        XmlElement propNode = doc.CreateElement(sp.Name);
                        propNode.InnerText = sp.Value;
                        soRoot.AppendChild(propNode);
                    }
                }

                #endregion
            }

            //SmartObjects can be joined associatively. If thats the case, the SmartObject needs to return
            //the corresponding SmartProperty Values by the ResultName(Alias) that was specified in the
            //SmartObject tag in the request
            if (JoinedProperties.Count > 0)
            {
                foreach (SmartProperty sp in JoinedProperties)
                {
                    // Every joined element carries a sid attribute, which is empty when the
                    // property has no joined object name. Special types place their SerializeValue
                    // output as inner XML; plain values are set as text, so a value such as A<B is
                    // escaped on output.
                    XmlElement propNode = doc.CreateElement(sp.Name);
                    if (string.IsNullOrEmpty(sp.JoinedSmartObjectName))
                    {
                        propNode.SetAttribute("sid", string.Empty);
                    }
                    else
                    {
                        propNode.SetAttribute("sid", sp.JoinedSmartObjectName);
                    }
                    if (sp.GetType() == typeof(SmartImageProperty))
                    {
                        SmartImageProperty imageProperty = (SmartImageProperty)sp;
                        propNode.InnerXml = imageProperty.SerializeValue();
                    }
                    else if (sp.GetType() == typeof(SmartFileProperty))
                    {
                        SmartFileProperty fileProperty = (SmartFileProperty)sp;
                        propNode.InnerXml = fileProperty.SerializeValue();
                    }
                    else if (sp.GetType() == typeof(SmartHyperlinkProperty))
                    {
                        SmartHyperlinkProperty hpc = (SmartHyperlinkProperty)sp;
                        propNode.InnerXml = hpc.SerializeValue();
                    }
                    else
                    {
                        propNode.InnerText = sp.Value;
                    }
                    soRoot.AppendChild(propNode);
                }
            }

            // Only the root element's XML is returned; no declaration was added to the document.
            return doc.DocumentElement.OuterXml;
        }

        public SmartMethodBase GetMethod(string systemName)
        {
            // Compares names case-insensitively in the current culture and returns the first
            // match. Because AllMethods lists scalar methods first, a scalar method wins over a
            // list method with the same name. Returns null when nothing matches.
            foreach (SmartMethodBase method in AllMethods)
            {
                if (string.Compare(method.Name, systemName, true, System.Globalization.CultureInfo.CurrentCulture) == 0)
                {
                    return method;
                }
            }
            return null;
        }

        public void Load(Stream stream)
        {
            try
            {
                // The stream is rewound to the start, so it must support seeking, and the null
                // XmlResolver stops the reader from fetching external resources. The navigator's
                // OuterXml is handed to LoadDefinition as text and parsed again there.
                // LoadDefinition adds to the existing collections, so this expects a fresh
                // SmartObject. Any failure is rethrown with ErrorLoadOfObjectFailed and the
                // original as inner exception.
                stream.Seek(0, SeekOrigin.Begin);
                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                XPathDocument doc = new XPathDocument(reader);
                LoadDefinition(doc.CreateNavigator().OuterXml);
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.ErrorLoadOfObjectFailed, ex);
            }
        }

        public void LoadPropertyValues(string fileName)
        {
            // FileMode.OpenOrCreate creates an empty file when none exists, and an empty stream
            // leaves every property value unchanged.
            using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate))
            {
                LoadPropertyValues(fs);
            }
        }

        public void LoadPropertyValues(Stream stream)
        {
            // A null stream raises NullReferenceException and an unreadable one raises Exception;
            // both messages name this type.
            if (stream == null)
            {
                throw new NullReferenceException("Stream can not be null: " + GetType().ToString());
            }
            if (!stream.CanRead)
            {
                throw new Exception("Stream must be readable: " + GetType().ToString());
            }
            if (stream.Length != 0)
            {
                // Reads the whole stream into one buffer, and the using block disposes the
                // caller's stream. Values come back as one string per property in Properties
                // order, the order SavePropertyValues writes, so the object must have the same
                // properties in the same order as when the values were saved.
                byte[] buffer = new byte[stream.Length];
                using (stream)
                {
                    stream.Read(buffer, 0, (int)stream.Length);
                }
                ArchiveX ax = new ArchiveX(buffer);
                foreach (SmartProperty prop in this.Properties)
                {
                    prop.Value = ax.GetString();
                }
            }
        }

        public void Save(Stream stream)
        {
            StreamWriter sw = null;
            try
            {
                // Writes the ToXml output with type and assembly attributes added to the root
                // element. The StreamWriter is flushed but not disposed, so the caller's stream
                // stays open; setting sw to null in finally only drops the reference.
                sw = new StreamWriter(stream);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ToXml());
                doc.DocumentElement.SetAttribute("type", GetType().FullName);
                doc.DocumentElement.SetAttribute("assembly", GetType().Assembly.FullName);
                sw.Write(doc.DocumentElement.OuterXml);
                sw.Flush();
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.ErrorSaveOfObjectFailed, ex);
            }
            finally
            {
                sw = null;
            }
        }

        public void SavePropertyValues(string fileName)
        {
            // The file is deleted first because OpenOrCreate does not truncate, so a shorter
            // archive written over an older, longer file would leave old bytes at the end.
            // File.Delete does not throw when the file does not exist.
            File.Delete(fileName);
            using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate))
            {
                SavePropertyValues(fs);
            }
        }

        public void SavePropertyValues(Stream stream)
        {
            if (stream == null)
            {
                throw new NullReferenceException("Stream can not be null: " + GetType().ToString());
            }
            if (!stream.CanWrite)
            {
                throw new Exception("Stream must be writable: " + GetType().ToString());
            }
            // The using block disposes the stream, so the caller cannot reuse it afterwards. One
            // string is written per property in Properties order, the layout LoadPropertyValues
            // reads.
            stream.Flush();
            using (stream)
            {
                ArchiveX ax = new ArchiveX();
                foreach (SmartProperty prop in this.Properties)
                {
                    ax.AddString(prop.Value);
                }
                stream.Write(ax.Buffer, 0, ax.Buffer.Length);
            }
        }

        /// <summary>
        /// Get the SmartObject name for display purposes
        /// </summary>
        /// <returns>Display Name for this SmartObject</returns>
        public override string ToString()
        {
            // use the description!
            return this.Metadata.DisplayName;
        }

        /// <summary>
        /// Writes the root attributes, then metadata, types, properties, one methods element
        /// holding the scalar methods followed by the list methods, defaults, associations and the
        /// optional lookup. LoadDefinition reads this shape back and separates list methods from
        /// scalar ones by each method's type attribute. _metaData, _defaults and _associations are
        /// used directly and must be non-null.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter xw = XmlWriter.Create(sb, settings))
            {
                xw.WriteStartElement("smartobjectroot");
                xw.WriteAttributeString("name", _name);
                xw.WriteAttributeString("guid", _guid.ToString());
                xw.WriteAttributeString("version", _version.ToString());
                xw.WriteAttributeString("isextendible", IsExtendible.ToString());

                //metadata
                this._metaData.WriteXml(xw);

                //types
                xw.WriteStartElement("types");
                for (int i = 0; i < _types.Count; i++)
                {
                    xw.WriteStartElement("type");
                    // Lower-cased here; LoadDefinition parses type names ignoring case, so the
                    // value round-trips.
                    xw.WriteAttributeString("name", _types[i].ToString().ToLowerInvariant());
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();

                //properties
                xw.WriteStartElement("properties");
                for (int i = 0; i < this.Properties.Count; i++)
                {
                    this.Properties[i].WriteXml(xw);
                }
                xw.WriteEndElement();

                //methods
                xw.WriteStartElement("methods");
                for (int i = 0; i < this.Methods.Count; i++)
                {
                    this.Methods[i].WriteXml(xw);
                }
                for (int i = 0; i < this.ListMethods.Count; i++)
                {
                    this.ListMethods[i].WriteXml(xw);
                }
                xw.WriteEndElement();

                //defaults
                xw.WriteStartElement("defaults");
                this._defaults.WriteXml(xw);
                xw.WriteEndElement();

                //associations
                xw.WriteStartElement("associations");
                for (int i = 0; i < this._associations.Count; i++)
                {
                    this._associations[i].WriteXml(xw);
                }
                xw.WriteEndElement();

                // The lookup is written only when present; LoadDefinition creates one only when it
                // finds a lookup element with children.
                if (this._lookup != null)
                {
                    this._lookup.WriteXml(xw);
                }

                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        #endregion Methods

        #region Methods (14)

        // Private Methods (7) 

        //Adjust types of extra properties depending on the version of the platform
        private void FormatSmartObject(SmartObjectVersion serverVersion)
        {
            // ToArray takes a snapshot, so Remove can change the live list inside the loop.
            // OutOfBoxReport is dropped when the target version is below SP1_806, and the removal
            // stays on this object, not just in the archive being written.
            foreach (var type in this.Types.ToArray())
            {
                if (type == SmartObjectType.OutOfBoxReport && serverVersion < SmartObjectVersion.SP1_806)
                {
                    this.Types.Remove(type);
                }
            }
        }

        /// <summary>
        /// Clears out the internal structures of this SmartObject.  ONLY call this if you require the
        /// SmartObject to release all of its allocated memory, ie, SmartObjectList Dispose or for pagination
        /// </summary>
        internal void ClearForList()
        {
            // Performs the same field teardown as Dispose; a change to what Dispose releases needs
            // the same change here.
            _name = string.Empty;
            _name = null;
            _executionData = string.Empty;
            _executionData = null;
            _xml = string.Empty;
            _xml = null;
            _resultName = string.Empty;
            _resultName = null;
            _methodToExecute = string.Empty;
            _methodToExecute = null;
            if (_types != null)
            {
                _types.Clear();
                _types = null;
            }

            if (_listMethods != null)
            {
                _listMethods.Dispose();
                _listMethods = null;
            }
            if (_methods != null)
            {
                _methods.Dispose();
                _methods = null;
            }
            if (_properties != null)
            {
                _properties.Dispose();
                _properties = null;
            }
            if (_defaults != null)
            {
                _defaults.Dispose();
                _defaults = null;
            }
            if (_joinedProperties != null)
            {
                _joinedProperties.Dispose();
                _joinedProperties = null;
            }
            if (_associations != null)
            {
                _associations.Dispose();
                _associations = null;
            }
            if (_metaData != null)
            {
                _metaData.Dispose();
                _metaData = null;
            }
        }

        /// <summary>
        /// Gives the CLR type used for DataTable columns. Example: Autonumber and Number both give
        /// Int64, Time gives TimeSpan, and a type not listed, such as Text or Memo, falls through
        /// to String.
        /// </summary>
        internal static Type ConvertToType(PropertyType propertyType)
        {
            switch (propertyType)
            {
                case PropertyType.YesNo:
                    return typeof(Boolean);
                case PropertyType.AutoGuid:
                case PropertyType.Guid:
                    return typeof(Guid);
                case PropertyType.Autonumber:
                case PropertyType.Number:
                    return typeof(Int64);
                case PropertyType.Decimal:
                    return typeof(Decimal);
                case PropertyType.Date:
                case PropertyType.DateTime:
                    return typeof(DateTime);
                case PropertyType.Time:
                    return typeof(TimeSpan);
                default:
                    return typeof(String);
            }
        }

        /// <summary>
        /// Deserializes XML validation method result instance (DSD) and populate the SmartProperties
        /// </summary>
        /// <param name="soInstanceNode">Result XML</param>
        internal void DeserializeInstance(XPathNavigator soInstanceNode)
        {
            // Each child element's local name picks the property to fill, so every element must
            // name a property of this object. A null navigator leaves everything untouched.
            if (soInstanceNode != null)
            {
                foreach (XPathNavigator soPropNode in soInstanceNode.Select("*"))
                {
                    SmartProperty sp = this.Properties[soPropNode.LocalName];
                    if (sp.GetType() == typeof(SmartImageProperty))
                    {
                        // The test uses the property's current Value, not the incoming node, and
                        // the image is parsed only when that current value differs from SCNULL.
                        if (sp.Value != SCNULL)
                        {                            
                            try
                            {
                                // The inner XML is HTML-decoded and parsed as a document of its
                                // own, and image/name and image/content are read from it, with no
                                // XmlResolver set. An exception from parsing or from a missing
                                // child element is caught and leaves the property as it was.
                                string value = HttpUtility.HtmlDecode(soPropNode.InnerXml);
                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                doc.LoadXml(value);

                                XmlNode imageNode = doc.SelectSingleNode("image");
                                if (imageNode != null)
                                {
                                    SmartImageProperty sip = (SmartImageProperty)sp;
                                    sip.FileName = imageNode.SelectSingleNode("./name").InnerText;
                                    sip.Content = imageNode.SelectSingleNode("./content").InnerText;
                                }
                            }
                            catch 
                            {
                            }
                        }
                    }
                    else if (sp.GetType() == typeof(SmartFileProperty))
                    {
                        try
                        {
                            // Same decode-and-parse path as for images, reading file/name and
                            // file/content; any exception leaves the property unchanged.
                            string value = HttpUtility.HtmlDecode(soPropNode.InnerXml);
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(value);

                            XmlNode fileNode = doc.SelectSingleNode("file");
                            if (fileNode != null)
                            {
                                SmartFileProperty sfp = (SmartFileProperty)sp;
                                sfp.FileName = fileNode.SelectSingleNode("./name").InnerText;
                                sfp.Content = fileNode.SelectSingleNode("./content").InnerText;
                            }
                        }
                        catch 
                        {
                        }
                    }
                    else if (sp.GetType() == typeof(SmartHyperlinkProperty))
                    {
                        try
                        {
                            // Same path again, reading hyperlink/link and hyperlink/display; any
                            // exception leaves the property unchanged.
                            string value = HttpUtility.HtmlDecode(soPropNode.InnerXml);
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(value);

                            XmlNode hyperlinkNode = doc.SelectSingleNode("hyperlink");
                            if (hyperlinkNode != null)
                            {
                                SmartHyperlinkProperty hpc = (SmartHyperlinkProperty)sp;
                                hpc.Link = hyperlinkNode.SelectSingleNode("./link").InnerText;
                                hpc.Display = hyperlinkNode.SelectSingleNode("./display").InnerText;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // A case-insensitive match with SCNULL stores the empty string; any other
                        // text is entity-decoded first. Example: the inner XML Tom &amp; Jerry is
                        // stored as Tom & Jerry.
                        if (String.Compare(soPropNode.InnerXml, SCNULL, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            sp.Value = string.Empty;
                        }
                        else
                        {
                            sp.Value = HttpUtility.HtmlDecode(soPropNode.InnerXml);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes XML validation method result instance (DSD) and populate the SmartProperties
        /// </summary>
        /// <param name="soNode">Result XML</param>
        /// <param name="smartObjects">SmartObjects collection.</param>
        /// <param name="serverVersion">SmartObject version.</param>
        internal void DeserializeInstanceForJoin(XPathNavigator soNode, SmartObjectCollection smartObjects, SmartObjectVersion serverVersion)
        {
            // Each child element carries a sid attribute naming the SmartObject the value belongs
            // to and a resultname alias. Values of another SmartObject are cloned into
            // JoinedProperties; values of this object fill its own properties.
            if (soNode != null)
            {
                foreach (XPathNavigator node in soNode.Select("*"))
                {
                    string sid = node.GetAttribute("sid", string.Empty);
                    string name = node.GetAttribute("resultname", string.Empty);

                    // An empty sid, or one equal to this Name, marks the value as this object's
                    // own. Example: this object is Customer and a node Name has sid Order and
                    // resultname o; Order's Name property is cloned, filled and appended to
                    // JoinedProperties with ResultName o.
                    if (!string.IsNullOrEmpty(sid) && sid != this.Name)
                    {
                        SmartObject so = smartObjects[node.GetAttribute("sid", string.Empty)];
                        // The alias is also set on the joined SmartObject and on its original
                        // property, so those shared objects change as well, not only the clone.
                        so.ResultName = name;
                        SmartProperty internalProperty = so.Properties[node.LocalName];
                        internalProperty.ResultName = name;
                        SmartProperty sp;
                        if (internalProperty.GetType() == typeof(SmartImageProperty))
                        {
                            sp = ((SmartImageProperty)internalProperty).Clone();
                            try
                            {
                                // Special types read their child elements through InnerXml,
                                // without the HTML decoding that DeserializeInstance applies; an
                                // exception leaves the values copied into the clone.
                                XPathNavigator imageNode = node.SelectSingleNode("image");
                                if (imageNode != null)
                                {
                                    SmartImageProperty sip = (SmartImageProperty)sp;
                                    sip.FileName = imageNode.SelectSingleNode("name").InnerXml;
                                    sip.Content = imageNode.SelectSingleNode("content").InnerXml;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (internalProperty.GetType() == typeof(SmartFileProperty))
                        {
                            sp = ((SmartFileProperty)internalProperty).Clone();
                            try
                            {
                                XPathNavigator fileNode = node.SelectSingleNode("file");
                                if (fileNode != null)
                                {
                                    SmartFileProperty sfp = (SmartFileProperty)sp;
                                    sfp.FileName = fileNode.SelectSingleNode("name").InnerXml;
                                    sfp.Content = fileNode.SelectSingleNode("content").InnerXml;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (internalProperty.GetType() == typeof(SmartHyperlinkProperty))
                        {
                            sp = ((SmartHyperlinkProperty)internalProperty).Clone();
                            try
                            {
                                XPathNavigator hyperlinkNode = node.SelectSingleNode("hyperlink");
                                if (hyperlinkNode != null)
                                {
                                    SmartHyperlinkProperty hpc = (SmartHyperlinkProperty)sp;
                                    hpc.Link = hyperlinkNode.SelectSingleNode("link").InnerXml;
                                    hpc.Display = hyperlinkNode.SelectSingleNode("display").InnerXml;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            sp = internalProperty.Clone();
                            // For plain values, SCNULL in any letter case becomes the empty
                            // string; other text is stored as the raw inner XML with entities left
                            // encoded.
                            if (String.Compare(node.InnerXml, SCNULL, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                sp.Value = string.Empty;
                            }
                            else
                            {
                                sp.Value = node.InnerXml;
                            }
                        }
                        // Tags the clone with its source object's name, guid and alias;
                        // GetInstanceXml writes the name out as sid, and GetJoinedRuntimeData
                        // finds the clone again by Name and ResultName.
                        sp.JoinedSmartObjectName = node.GetAttribute("sid", string.Empty);
                        sp.JoinedSmartObjectGuid = so.Guid.ToString();
                        sp.ResultName = node.GetAttribute("resultname", string.Empty);
                        JoinedProperties.Add(sp);
                    }
                    else
                    {
                        // For this object's own values, the alias is set on the object and on the
                        // property before the value is stored.
                        ResultName = name;
                        SmartProperty sp = this.Properties[node.LocalName];
                        sp.ResultName = name;
                        if (sp.GetType() == typeof(SmartImageProperty))
                        {
                            SmartImageProperty im = (SmartImageProperty)sp;
                            try
                            {
                                XPathNavigator imageNode = node.SelectSingleNode("image");
                                if (imageNode != null)
                                {
                                    im.FileName = imageNode.SelectSingleNode("name").InnerXml;
                                    im.Content = imageNode.SelectSingleNode("content").InnerXml;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (sp.GetType() == typeof(SmartFileProperty))
                        {
                            SmartFileProperty sfp = (SmartFileProperty)sp;
                            try
                            {
                                XPathNavigator fileNode = node.SelectSingleNode("file");
                                if (fileNode != null)
                                {
                                    sfp.FileName = fileNode.SelectSingleNode("name").InnerXml;
                                    sfp.Content = fileNode.SelectSingleNode("content").InnerXml;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (sp.GetType() == typeof(SmartHyperlinkProperty))
                        {
                            SmartHyperlinkProperty hpc = (SmartHyperlinkProperty)sp;
                            try
                            {
                                XPathNavigator hyperlinkNode = node.SelectSingleNode("hyperlink");
                                if (hyperlinkNode != null)
                                {
                                    SmartHyperlinkProperty tmp = (SmartHyperlinkProperty)sp;
                                    tmp.Link = hyperlinkNode.SelectSingleNode("link").InnerXml;
                                    tmp.Display = hyperlinkNode.SelectSingleNode("display").InnerXml;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            if (String.Compare(node.InnerXml, SCNULL, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                sp.Value = string.Empty;
                            }
                            else
                            {
                                sp.Value = node.InnerXml;
                            }
                        }                            
                    }
                }
            }
        }

        internal void GetJoinedRuntimeData(ArchiveX ax, SmartObjectCollection smartObjects)
        {
            // The two leading strings are read and discarded to reach the count. Each of the count
            // records then holds four strings: property name, value, joined SmartObject name and
            // alias. The reads must stay in this order for the archive to stay aligned.
            ax.GetString();
            ax.GetString();

            long count = ax.GetInt64();
            for (long i = 0; i < count; i++)
            {
                string propertyName = ax.GetString();
                string propertyValue = ax.GetString();
                string joinedSmartObjectName = ax.GetString();
                string joinedEntityName = ax.GetString();

                SmartProperty p = null;
                // An existing joined property with the same name and alias is reused, so repeated
                // records update one clone instead of adding duplicates.
                foreach (SmartProperty sp in JoinedProperties)
                {
                    if (sp.Name == propertyName && sp.ResultName == joinedEntityName)
                    {
                        p = sp;
                        break;
                    }
                }

                if (p != null)
                {
                    // The value is written to the joined property matched above by name and alias.
                    p.GetRuntimeData(propertyValue);
                }
                else
                {
                    // A record belongs to another object when it names a joined SmartObject and
                    // its alias differs from this object's _resultName. Example: own alias c and
                    // record (Name, Bob, Order, o) with no match produces a clone of Order's Name
                    // holding Bob; a later record (Name, Ann, Order, o) finds that clone and
                    // overwrites it with Ann.
                    if (!string.IsNullOrEmpty(joinedSmartObjectName) && joinedEntityName != _resultName)
                    {
                        SmartObject so = smartObjects[joinedSmartObjectName];

                        //set the alias property on the SmartObject as well
                        so.ResultName = joinedEntityName;
                        SmartProperty originalProperty = so.Properties[propertyName];
                        originalProperty.ResultName = joinedEntityName;

                        // The joined object's property is cloned, filled with the record's value
                        // and tagged as in DeserializeInstanceForJoin, then appended.
                        SmartProperty newJoinedProperty = originalProperty.Clone();
                        newJoinedProperty.GetRuntimeData(propertyValue);

                        newJoinedProperty.JoinedSmartObjectName = joinedSmartObjectName;
                        newJoinedProperty.JoinedSmartObjectGuid = so.Guid.ToString();
                        newJoinedProperty.ResultName = joinedEntityName;
                        JoinedProperties.Add(newJoinedProperty);
                    }
                    else
                    {
                        //set the alias property on the SmartObject as well
                        SmartProperty originalProperty = this.Properties[propertyName];
                        originalProperty.ResultName = joinedEntityName;

                        SmartProperty internalProperty = originalProperty;
                        // Each branch casts to the exact subtype before calling GetRuntimeData, so
                        // a subtype's method runs even if it hides rather than overrides the base
                        // one; the plain branch calls through SmartProperty.
                        if (internalProperty.GetType() == typeof(SmartImageProperty))
                        {
                            (internalProperty as SmartImageProperty).GetRuntimeData(propertyValue);
                        }
                        else if (internalProperty.GetType() == typeof(SmartFileProperty))
                        {
                            (internalProperty as SmartFileProperty).GetRuntimeData(propertyValue);
                        }
                        else if (internalProperty.GetType() == typeof(SmartHyperlinkProperty))
                        {
                            (internalProperty as SmartHyperlinkProperty).GetRuntimeData(propertyValue);
                        }
                        else
                        {
                            internalProperty.GetRuntimeData(propertyValue);
                        }
                    }
                }
            }
        }

        internal void GetJoinedRuntimeDataList(ArchiveX ax, Dictionary<long, SmartProperty> referenceProperties)
        {
            // Layout is positional: a count, then that many values, with value i going to
            // referenceProperties[i]. The dictionary is keyed by column position, and a position
            // without an entry throws KeyNotFoundException, so the map must cover every column in
            // the archive. Values land on the mapped property objects themselves.
            long count = ax.GetInt64();
            for (long i = 0; i < count; i++)
            {
                string propertyValue = ax.GetString();
                SmartProperty p = referenceProperties[i];

                //set the value
                if (p.GetType() == typeof(SmartImageProperty))
                {
                    (p as SmartImageProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartFileProperty))
                {
                    (p as SmartFileProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartHyperlinkProperty))
                {
                    (p as SmartHyperlinkProperty).GetRuntimeData(propertyValue);
                }
                else
                {
                    p.GetRuntimeData(propertyValue);
                }
            }
        }

        internal void GetJoinedRuntimeDataList(SmartObjectReader reader, Dictionary<long, SmartProperty> propertyReference)
        {
            // Reads one reader column per map entry, for keys 0 to Count-1, and writes each value
            // into the mapped property object itself.
            for (int i = 0; i < propertyReference.Count; i++)
            {
                string propertyValue = reader[i].ToString();
                SmartProperty p = propertyReference[i];

                if (p.GetType() == typeof(SmartImageProperty))
                {
                    (p as SmartImageProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartFileProperty))
                {
                    (p as SmartFileProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartHyperlinkProperty))
                {
                    (p as SmartHyperlinkProperty).GetRuntimeData(propertyValue);
                }
                else
                {
                    p.GetRuntimeData(propertyValue);
                }
            }
        }

        internal void GetRuntimeData(ArchiveX ax)
        {
            // A null first string marks an empty result: IsEmpty becomes true and nothing more is
            // read. Otherwise the method name is read only to move past it, then the alias, then a
            // count of name/value pairs.
            string serviceName = ax.GetString();

            if (serviceName == null)
            {
                IsEmpty = true;
                return;
            }

            IsEmpty = false;
            string methodName = ax.GetString();
            _resultName = ax.GetString();

            long m = ax.GetInt64();
            for (long i = 0; i < m; i++)
            {
                string propName = ax.GetString();
                string sPropValue = ax.GetString();

                // A name that is not found (-1) is skipped, but both of its strings have already
                // been read, so the archive stays aligned for the next pair.
                int propIndex = this.Properties.GetIndexbyName(propName);
                if (propIndex != -1)
                {
                    this.Properties[propIndex].GetRuntimeData(sPropValue);
                }
            }
        }

        internal void GetRuntimeDataList(ArchiveX ax, Dictionary<long, SmartProperty> propertyReference)
        {
            // Same positional layout as GetJoinedRuntimeDataList: a count, then value i for
            // propertyReference[i], written into that mapped object.
            long count = ax.GetInt64();
            for (long i = 0; i < count; i++)
            {
                string propertyValue = ax.GetString();
                SmartProperty p = propertyReference[i];

                //set the value
                if (p.GetType() == typeof(SmartImageProperty))
                {
                    (p as SmartImageProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartFileProperty))
                {
                    (p as SmartFileProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartHyperlinkProperty))
                {
                    (p as SmartHyperlinkProperty).GetRuntimeData(propertyValue);
                }
                else
                {
                    p.GetRuntimeData(propertyValue);
                }
            }
        }

        internal void GetRuntimeDataList(SmartObjectReader reader, Dictionary<long, SmartProperty> propertyReference)
        {
            for (int i = 0; i < propertyReference.Count; i++)
            {
                string propertyValue = reader[i].ToString();

                // Unlike the ArchiveX overload, the map only supplies a name, and the value goes
                // to this object's property with that name. Example: if entry 2 maps to a property
                // named Total, column 2's text is stored in this object's Total property.
                SmartProperty p = this.Properties[propertyReference[i].Name];
                if (p.GetType() == typeof(SmartImageProperty))
                {
                    (p as SmartImageProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartFileProperty))
                {
                    (p as SmartFileProperty).GetRuntimeData(propertyValue);
                }
                else if (p.GetType() == typeof(SmartHyperlinkProperty))
                {
                    (p as SmartHyperlinkProperty).GetRuntimeData(propertyValue);
                }
                else
                {
                    p.GetRuntimeData(propertyValue);
                }
            }
        }

        internal static object GetSystemTypedValue(SmartProperty smartProperty)
        {
            // A typed value is produced only when Value is non-null and ValueBehaviour is None.
            // Every other case, an empty Value, or a type not named in the switch returns
            // DBNull.Value.
            if (smartProperty.Value != null && smartProperty.ValueBehaviour == ValueBehaviour.None)
            {
                switch (smartProperty.Type)
                {
                    case PropertyType.AutoGuid:
                    case PropertyType.Guid:
                        if (!string.IsNullOrEmpty(smartProperty.Value))
                        {
                            // The Guid constructor throws FormatException on malformed text.
                            return new Guid(smartProperty.Value);
                        }
                        break;
                    case PropertyType.DateTime:
                        if (!string.IsNullOrEmpty(smartProperty.Value))
                        {
                            // Convert.ToDateTime parses using the current culture and throws
                            // FormatException on unreadable text.
                            return Convert.ToDateTime(smartProperty.Value);
                        }
                        break;
                    case PropertyType.YesNo:
                        if (!string.IsNullOrEmpty(smartProperty.Value))
                        {
                            // The value is lower-cased before matching. Example: Yes gives true, 0
                            // gives false and TRUE gives true; any other text goes to
                            // Convert.ToBoolean, so 2 throws FormatException.
                            switch (smartProperty.Value.ToLowerInvariant())
                            {
                                case "0":
                                case "no":
                                case "false":
                                    return false;
                                case "1":
                                case "yes":
                                case "true":
                                    return true;
                                default:
                                    return Convert.ToBoolean(smartProperty.Value);
                            }
                        }
                        break;
                    case PropertyType.Number:
                    case PropertyType.Autonumber:
                        if (!string.IsNullOrEmpty(smartProperty.Value))
                        {
                            // Int64.Parse and Decimal.Parse use the current culture and throw on
                            // bad text or overflow.
                            return Int64.Parse(smartProperty.Value);
                        }
                        break;
                    case PropertyType.Decimal:
                        if (!string.IsNullOrEmpty(smartProperty.Value))
                        {
                            return Decimal.Parse(smartProperty.Value);
                        }
                        break;
                    case PropertyType.Text:
                    case PropertyType.Memo:
                    case PropertyType.Image:
                    case PropertyType.File:
                    case PropertyType.MultiValue:
                    case PropertyType.HyperLink:
                        // Text-like and file-like types return the raw string unchanged.
                        return smartProperty.Value;
                }
            }
            return DBNull.Value;
        }

        internal void LoadDefinition(string xml)
        {
            // The text is parsed with no XmlResolver. The root must be smartobjectroot, and the
            // guid and version attributes must be present and valid, otherwise loading fails
            // before anything past the metadata is read.
            XmlTextReader definitionReader = new XmlTextReader(new StringReader(xml));
            definitionReader.XmlResolver = null;
            XPathDocument doc = new XPathDocument(definitionReader);
            XPathNavigator soRoot = doc.CreateNavigator().SelectSingleNode("smartobjectroot");

            _name = soRoot.GetAttribute("name", string.Empty);
            _guid = new Guid(soRoot.GetAttribute("guid", string.Empty));
            try
            {
                // XPathNavigator.GetAttribute returns the empty string for a missing attribute, so
                // Boolean.Parse throws and the catch applies; a missing or invalid isextendible
                // ends up false.
                if (soRoot.GetAttribute("isextendible", string.Empty) != null)
                {
                    _isExtendible = Boolean.Parse(soRoot.GetAttribute("isextendible", string.Empty));
                }
            }
            catch
            {
                _isExtendible = false;
            }
            _version = long.Parse(soRoot.GetAttribute("version", string.Empty));

            // Metadata is read into the _metaData instance created by the constructor.
            _metaData.GetMetaData(soRoot.SelectSingleNode("metadata"));

            XPathNavigator soTypesNode = soRoot.SelectSingleNode("types");
            if (soTypesNode != null && soTypesNode.HasChildren)
            {
                foreach (XPathNavigator xn in soTypesNode.Select("type"))
                {
                    SmartObjectType type = (SmartObjectType)Enum.Parse(typeof(SmartObjectType), xn.GetAttribute("name", string.Empty), true);
                    _types.Add(type);
                }
            }

            // Properties are loaded before methods because each method's input, return and
            // required lists look property names up in this.Properties. Properties marked required
            // at object level are gathered here for use after each method is read.
            XPathNodeIterator soPropertyNode = soRoot.Select(@"properties/property");
            List<SmartProperty> requiredProperties = new List<SmartProperty>();
            if (soPropertyNode != null)
            {
                foreach (XPathNavigator property in soPropertyNode)
                {
                    PropertyType pt = (PropertyType)Enum.Parse(typeof(PropertyType), property.GetAttribute("type", string.Empty), true);

                    SmartProperty sp;
                    // The type attribute, parsed ignoring case, picks the concrete property
                    // subclass.
                    if (pt == PropertyType.Image)
                    {
                        sp = new SmartImageProperty();
                    }
                    else if (pt == PropertyType.File)
                    {
                        sp = new SmartFileProperty();
                    }
                    else if (pt == PropertyType.HyperLink)
                    {
                        sp = new SmartHyperlinkProperty();
                    }
                    else
                    {
                        sp = new SmartProperty();
                    }

                    sp.Name = property.GetAttribute("name", string.Empty);
                    sp.Metadata.GetMetaData(property.SelectSingleNode("metadata"));
                    sp.Type = (PropertyType)Enum.Parse(typeof(PropertyType), property.GetAttribute("type", string.Empty), true);
                    // unique must parse as a boolean, so a missing unique attribute throws; a
                    // missing or invalid system attribute falls back to false.
                    sp.IsUnique = Boolean.Parse(property.GetAttribute("unique", string.Empty));
                    try
                    {
                        sp.IsSystem = Boolean.Parse(property.GetAttribute("system", string.Empty));
                    }
                    catch
                    {
                        sp.IsSystem = false;
                    }

                    // An empty required attribute means not required; any other text must parse as
                    // a boolean, and only true adds the property to the object-level list.
                    string required = property.GetAttribute("required", string.Empty);
                    if (required != string.Empty && Boolean.Parse(required))
                    {
                        requiredProperties.Add(sp);
                    }

                    XPathNavigator defaultValueNode = property.SelectSingleNode("defaultvalue");
                    if (defaultValueNode != null)
                    {
                        sp.DefaultValue = defaultValueNode.Value;
                    }

                    this.Properties.Add(sp);
                }
            }

            XPathNodeIterator soMethodNode = soRoot.Select("methods/method");
            if (soMethodNode != null)
            {
                foreach (XPathNavigator method in soMethodNode)
                {
                    SmartMethodBase sm;
                    // A type of list, compared lower-cased, makes a list method; any other type
                    // must be a MethodType name, matched ignoring case.
                    if (method.GetAttribute("type", string.Empty).ToLowerInvariant() == "list")
                    {
                        sm = new SmartListMethod(this);
                        sm.Type = MethodType.list;
                    }
                    else
                    {
                        sm = new SmartMethod(this);
                        sm.Type = (MethodType)Enum.Parse(typeof(MethodType), method.GetAttribute("type", string.Empty), true);
                    }
                    sm.Name = method.GetAttribute("name", string.Empty);

                    string transactionType = method.GetAttribute("transaction", string.Empty);
                    // The literals true and false map to Rollback and Continue; anything else must
                    // be a TransactionType name, so a missing transaction attribute, read as the
                    // empty string, makes Enum.Parse throw.
                    if (transactionType == "true")
                    {
                        sm.Transaction = TransactionType.Rollback;
                    }
                    else if (transactionType == "false")
                    {
                        sm.Transaction = TransactionType.Continue;
                    }
                    else
                    {
                        sm.Transaction = (TransactionType)Enum.Parse(typeof(TransactionType), transactionType, true);
                    }

                    sm.Metadata.GetMetaData(method.SelectSingleNode("metadata"));

                    XPathNavigator soMethodParameters = method.SelectSingleNode("parameters");
                    if (soMethodParameters != null)
                    {
                        // Each parameter goes into Parameters and InputProperties, and also into
                        // RequiredProperties when it is required. The required attribute accepts
                        // optional or false and required or true; any other value leaves
                        // IsRequired at its starting value.
                        foreach (XPathNavigator parameter in soMethodParameters.Select("parameter"))
                        {
                            SmartParameter newSmartParameter = new SmartParameter();
                            newSmartParameter.Name = parameter.GetAttribute("name", string.Empty);
                            newSmartParameter.Type = (PropertyType)Enum.Parse(typeof(PropertyType), parameter.GetAttribute("type", string.Empty), true);
                            newSmartParameter.Metadata.GetMetaData(parameter.SelectSingleNode("metadata"));

                            XPathNavigator defaultValueNode = parameter.SelectSingleNode("defaultvalue");
                            if (defaultValueNode != null)
                            {
                                newSmartParameter.DefaultValue = defaultValueNode.Value;
                            }

                            sm.Parameters.Add(newSmartParameter);

                            switch (parameter.GetAttribute("required", string.Empty))
                            {
                                case "optional":
                                case "false":
                                    newSmartParameter.IsRequired = false;
                                    break;
                                case "required":
                                case "true":
                                    newSmartParameter.IsRequired = true;
                                    break;
                            }
                            if (newSmartParameter.IsRequired)
                            {
                                sm.RequiredProperties.Add(newSmartParameter);
                            }

                            sm.InputProperties.Add(newSmartParameter);
                        }
                    }

                    XPathNavigator soMethodInput = method.SelectSingleNode("input");
                    if (soMethodInput != null && soMethodInput.HasChildren)
                    {
                        foreach (XPathNavigator prop in soMethodInput.Select("property"))
                        {
                            // Names that give no property are skipped by the null check.
                            SmartProperty internalProperty = this.Properties[prop.GetAttribute("name", string.Empty)];
                            if (internalProperty != null)
                            {
                                sm.InputProperties.Add(internalProperty);
                            }
                        }
                    }

                    XPathNavigator soMethodReturns = method.SelectSingleNode("returnproperties");
                    if (soMethodReturns != null && soMethodReturns.HasChildren)
                    {
                        foreach (XPathNavigator prop in soMethodReturns.Select("property"))
                        {
                            SmartProperty internalProperty = this.Properties[prop.GetAttribute("name", string.Empty)];
                            if (internalProperty != null)
                            {
                                sm.ReturnProperties.Add(internalProperty);
                            }
                        }
                    }

                    // A required name is accepted only if it is already in InputProperties, so the
                    // input block must be read first. Example: if requiredproperties lists Id but
                    // input does not, Id is not required for this method.
                    XPathNavigator soMethodRequired = method.SelectSingleNode("requiredproperties");
                    if (soMethodRequired != null && soMethodRequired.HasChildren)
                    {
                        foreach (XPathNavigator prop in soMethodRequired.Select("property"))
                        {
                            SmartProperty internalProperty = this.Properties[prop.GetAttribute("name", string.Empty)];
                            if (internalProperty != null)
                            {
                                if (sm.InputProperties.Contains(internalProperty))
                                {
                                    sm.RequiredProperties.Add(internalProperty);
                                }
                            }
                        }
                    }

                    // Create, update and execute methods also receive every object-level required
                    // property they do not already list by name. Example: property Id is marked
                    // required and update method Save declares no requiredproperties; Id is added
                    // to Save's RequiredProperties. Read, delete and list methods do not receive
                    // these.
                    bool isAdditionRequired = false;
                    switch (sm.Type)
                    {
                        case MethodType.create:
                            isAdditionRequired = true;
                            break;
                        case MethodType.update:
                            isAdditionRequired = true;
                            break;
                        case MethodType.execute:
                            isAdditionRequired = true;
                            break;
                    }

                    if (isAdditionRequired)
                    {
                        foreach (SmartProperty sp in requiredProperties)
                        {
                            if (!sm.RequiredProperties.Contains(sp.Name))
                            {
                                sm.RequiredProperties.Add(sp);
                            }
                        }
                    }

                    // The exact runtime type decides whether the method goes to Methods or to
                    // ListMethods.
                    if (sm.GetType() == typeof(SmartMethod))
                    {
                        SmartMethod tempMethod = (SmartMethod)sm;
                        this.Methods.Add(tempMethod);
                    }
                    else if (sm.GetType() == typeof(SmartListMethod))
                    {
                        SmartListMethod tempMethod = (SmartListMethod)sm;
                        this.ListMethods.Add(tempMethod);
                    }
                }
            }

            // Defaults are resolved by name after all methods are loaded: read searches Methods,
            // while list and report search ListMethods. A name that matches no method is dropped.
            XPathNavigator soDefaultsNode = soRoot.SelectSingleNode("defaults");
            if (soDefaultsNode != null)
            {
                XPathNavigator soDefaultsRead = soDefaultsNode.SelectSingleNode("methods/read");
                if (soDefaultsRead != null)
                {
                    string readMethodName = soDefaultsRead.GetAttribute("name", string.Empty);
                    int readMethodIndex = this.Methods.GetIndexByName(readMethodName);
                    if (readMethodIndex != -1)
                    {
                        SmartMethod readMethod = this.Methods[readMethodIndex];
                        _defaults.AddDefaultMethod(DefaultsMethodType.Read, readMethod);
                    }
                }

                XPathNavigator soDefaultsList = soDefaultsNode.SelectSingleNode("methods/list");
                if (soDefaultsList != null)
                {
                    string listMethodName = soDefaultsList.GetAttribute("name", string.Empty);
                    int listMethodIndex = this.ListMethods.GetIndexByName(listMethodName);
                    if (listMethodIndex != -1)
                    {
                        SmartListMethod listMethod = this.ListMethods[listMethodIndex];
                        _defaults.AddDefaultMethod(DefaultsMethodType.List, listMethod);
                    }
                }

                XPathNavigator soDefaultsReport = soDefaultsNode.SelectSingleNode("methods/report");
                if (soDefaultsReport != null)
                {
                    string reportMethodName = soDefaultsReport.GetAttribute("name", string.Empty);
                    int reportMethodIndex = this.ListMethods.GetIndexByName(reportMethodName);
                    if (reportMethodIndex != -1)
                    {
                        SmartListMethod reportMethod = this.ListMethods[reportMethodIndex];
                        this.Default.AddDefaultMethod(DefaultsMethodType.Report, reportMethod);
                    }
                }
            }

            XPathNavigator soAssociations = soRoot.SelectSingleNode("associations");
            if (soAssociations != null && soAssociations.HasChildren)
            {
                foreach (XPathNavigator association in soAssociations.Select("association"))
                {
                    Association tempAssociation = new Association();
                    tempAssociation.Name = association.GetAttribute("name", string.Empty);
                    // Every association needs a valid guid attribute and an associationtype that
                    // parses ignoring case; version is read only when present.
                    tempAssociation.Guid = new Guid(association.GetAttribute("guid", string.Empty));

                    //for backward compatibility with pre SP3
                    if (!string.IsNullOrEmpty(association.GetAttribute("version", string.Empty)))
                    {
                        tempAssociation.Version = long.Parse(association.GetAttribute("version", string.Empty));
                    }

                    tempAssociation.Type = (AssociationType)Enum.Parse(typeof(AssociationType), association.GetAttribute("associationtype", string.Empty), true);

                    XPathNavigator soAssociationMetadata = association.SelectSingleNode("display");
                    if (soAssociationMetadata != null)
                    {
                        XPathNavigator soDisplayName = soAssociationMetadata.SelectSingleNode("displayname");
                        if (soDisplayName != null)
                        {
                            tempAssociation.DisplayName = soDisplayName.InnerXml;
                        }

                        XPathNavigator soDescription = soAssociationMetadata.SelectSingleNode("description");
                        if (soDescription != null)
                        {
                            tempAssociation.Description = soDescription.InnerXml;
                        }
                    }

                    // soname falls back to the association's own Name when it is missing or empty.
                    string soname = association.GetAttribute("soname", string.Empty);
                    if (!string.IsNullOrEmpty(soname))
                    {
                        tempAssociation.SoName = soname;
                    }
                    else
                    {
                        tempAssociation.SoName = tempAssociation.Name;
                    }

                    foreach (XPathNavigator prop in association.Select("properties/property"))
                    {
                        AssociatedProperty ap = new AssociatedProperty();
                        ap.Name = prop.GetAttribute("name", string.Empty);
                        ap.MapTo = prop.GetAttribute("mapto", string.Empty);

                        tempAssociation.AssociatedProperties.Add(ap);

                        //because the property itself is very obscure, set the association name on the property to which it
                        //will be associated statically
                        if (this.Properties.GetIndexbyName(ap.MapTo) != -1)
                        {
                            this.Properties[ap.MapTo].AssociationsTo.Add(tempAssociation.Name);
                        }
                    }

                    _associations.Add(tempAssociation);
                }
            }

            XPathNavigator soLookup = soRoot.SelectSingleNode("lookup");
            if (soLookup != null && soLookup.HasChildren)
            {
                // A Lookup is created only for a lookup element with children; otherwise _lookup
                // keeps its current value.
                _lookup = new Lookup(this);
                _lookup.LoadDefinition(soLookup);
            }

            // Stored last, so a failure earlier in the load leaves _xml unchanged while
            // collections may already be partly filled.
            _xml = xml;
        }

        internal void LoadInstance(ArchiveX ax)
        {
            // With no version given, SP1_807 is used, the same default that SaveInstance(ArchiveX)
            // writes with.
            LoadInstance(ax, SmartObjectVersion.SP1_807);
        }

        internal void LoadInstance(ArchiveX ax, SmartObjectVersion serverVersion)
        {
            long i;
            long j;
            // Reads in exactly the order SaveInstance(ArchiveX, SmartObjectVersion, bool) writes:
            // name, guid, version, metadata, types, value flag, properties, scalar methods, list
            // methods, default methods, associations, then the lookup. A change on either side
            // must be mirrored on the other.
            _name = ax.GetString();
            _guid = new Guid(ax.GetString());
            _version = ax.GetInt64();

            _metaData.LoadInstance(ax);

            j = ax.GetInt64();
            if (j > 0)
            {
                for (i = 0; i < j; i++)
                {
                    // Type names are parsed ignoring case.
                    _types.Add((SmartObjectType)Enum.Parse(typeof(SmartObjectType), ax.GetString(), true));
                }
            }
            // This flag, written by SaveInstance, tells each property's LoadInstance whether
            // values follow its definition.
            bool includePropertyValues = ax.GetBool();
            j = ax.GetInt64();
            if (j > 0)
            {
                for (i = 0; i < j; i++)
                {
                    SmartProperty sp = null;
                    // Each property is preceded by the type name written by GetType().ToString(),
                    // which carries no assembly name. Type.GetType resolves such a name only in
                    // the calling assembly and mscorlib, and an unresolved name returns null,
                    // which leads to a plain SmartProperty.
                    Type type = Type.GetType(ax.GetString());
                    if (type == typeof(SmartImageProperty))
                    {
                        sp = new SmartImageProperty();
                    }
                    else if (type == typeof(SmartFileProperty))
                    {
                        sp = new SmartFileProperty();
                    }
                    else if (type == typeof(SmartHyperlinkProperty))
                    {
                        sp = new SmartHyperlinkProperty();
                    }
                    else
                    {
                        sp = new SmartProperty();
                    }
                    sp.LoadInstance(ax, serverVersion, includePropertyValues);
                    this.Properties.Add(sp);
                }
            }

            j = ax.GetInt64();
            if (j > 0)
            {
                for (i = 0; i < j; i++)
                {
                    SmartMethod sm = new SmartMethod(this);
                    sm.LoadInstance(ax);
                    this.Methods.Add(sm);
                }
            }

            j = ax.GetInt64();
            if (j > 0)
            {
                for (i = 0; i < j; i++)
                {
                    SmartListMethod slm = new SmartListMethod(this);
                    slm.LoadInstance(ax);
                    this.ListMethods.Add(slm);
                }
            }

            j = ax.GetInt64();
            if (j > 0)
            {
                for (i = 0; i < j; i++)
                {
                    // Default methods are added straight to DefaultMethods and then linked by
                    // name: List and Report search ListMethods, Read searches Methods, and no
                    // match leaves Method unset. This needs the methods to have been read before
                    // the defaults.
                    DefaultMethod dm = new DefaultMethod();
                    dm.LoadInstance(ax);
                    _defaults.DefaultMethods.Add(dm);
                    int methodIndex;
                    if (dm.Type == DefaultsMethodType.List || dm.Type == DefaultsMethodType.Report)
                    {
                        methodIndex = this.ListMethods.GetIndexByName(dm.MethodName);
                        if (methodIndex != -1)
                        {
                            dm.Method = this.ListMethods[methodIndex];
                        }
                    }
                    else if (dm.Type == DefaultsMethodType.Read)
                    {
                        methodIndex = this.Methods.GetIndexByName(dm.MethodName);
                        if (methodIndex != -1)
                        {
                            dm.Method = this.Methods[methodIndex];
                        }
                    }
                }
            }

            j = ax.GetInt64();
            if (j > 0)
            {
                for (i = 0; i < j; i++)
                {
                    Association a = new Association();
                    a.LoadInstance(ax);
                    _associations.Add(a);
                }
            }

            // A Lookup is always created, but its data is read only for SP1_806 or later, the same
            // condition under which SaveInstance writes it.
            _lookup = new Lookup(this);
            if (serverVersion >= SmartObjectVersion.SP1_806)
            {
                _lookup.LoadInstance(ax);
            }
        }

        internal String PrependSmartObjectNameForException()
        {
            // Example: a display name of Customer gives SmartObject 'Customer': which
            // GetInputTable, Validate and ValidateMethod put in front of their messages.
            return string.Format("SmartObject '{0}': ", this.Metadata.DisplayName);
        }

        internal void SaveInstance(ArchiveX ax)
        {
            // Uses SP1_807 and writes no property values.
            SaveInstance(ax, SmartObjectVersion.SP1_807);
        }

        internal void SaveInstance(ArchiveX ax, bool includePropertyValues)
        {
            // Uses SP1_807 with the caller's choice of property values.
            SaveInstance(ax, SmartObjectVersion.SP1_807, includePropertyValues);
        }

        internal void SaveInstance(ArchiveX ax, SmartObjectVersion smartObjectVersion)
        {
            // Uses the caller's version and writes no property values.
            SaveInstance(ax, smartObjectVersion, false);
        }

        /// <summary>
        /// FormatSmartObject runs before anything is written, so the type count written below
        /// matches the names that follow it. Each section is a count followed by that many items,
        /// which lets LoadInstance loop without end markers.
        /// </summary>
        internal void SaveInstance(ArchiveX ax, SmartObjectVersion serverVersion, bool includePropertyValues)
        {
            //don't send SSPM if the platform is older
            FormatSmartObject(serverVersion);

            ax.AddString(this.Name);
            ax.AddString(this.Guid.ToString());
            ax.AddInt64(this.Version);

            this.Metadata.SaveInstance(ax);

            // The count goes through the Types getter and the names through _types; both refer to
            // the same list unless the field was null.
            ax.AddInt64(this.Types.Count);
            if (_types.Count > 0)
            {
                for (int i = 0; i < this.Types.Count; i++)
                {
                    ax.AddString(_types[i].ToString());
                }
            }
            ax.AddBool(includePropertyValues);

            ax.AddInt64(this.Properties.Count);
            if (this.Properties.Count > 0)
            {
                for (int i = 0; i < this.Properties.Count; i++)
                {
                    // The type name written before each property lets LoadInstance construct the
                    // matching subclass.
                    ax.AddString(this.Properties[i].GetType().ToString());
                    this.Properties[i].SaveInstance(ax, serverVersion, includePropertyValues);
                }
            }

            ax.AddInt64(this.Methods.Count);
            if (this.Methods.Count > 0)
            {
                for (int i = 0; i < this.Methods.Count; i++)
                {
                    this.Methods[i].SaveInstance(ax);
                }
            }

            ax.AddInt64(this.ListMethods.Count);
            if (this.ListMethods.Count > 0)
            {
                for (int i = 0; i < this.ListMethods.Count; i++)
                {
                    this.ListMethods[i].SaveInstance(ax);
                }
            }

            // Only the DefaultMethods entries are saved; LoadInstance links them back to methods
            // by name.
            ax.AddInt64(this._defaults.DefaultMethods.Count);
            if (this._defaults.DefaultMethods.Count > 0)
            {
                for (int i = 0; i < this._defaults.DefaultMethods.Count; i++)
                {
                    this._defaults.DefaultMethods[i].SaveInstance(ax);
                }
            }

            ax.AddInt64(this._associations.Count);
            if (this._associations.Count > 0)
            {
                for (int i = 0; i < this._associations.Count; i++)
                {
                    this._associations[i].SaveInstance(ax);
                }
            }

            //we can just wrap the end of the archive like this because we're backwards compatible.  If we upgrade the
            //version, then it must be tagged to the end of the archive.
            if (serverVersion >= SmartObjectVersion.SP1_806)
            {
                // Without a lookup a single null string is written at that position, so the
                // archive still has an entry there for the reader.
                if (this._lookup == null)
                {
                    ax.AddString(null);
                }
                else
                {
                    this._lookup.SaveInstance(ax);
                }
            }
        }

        /// <summary>
        /// Builds the XML request: a smartobject root with name, guid and version, one property
        /// element per selected property, then a method element with an optional filter and the
        /// parameters.
        /// </summary>
        internal string SerializeInstance()
        {
            XmlDocument xmlDoc = new XmlDocument();

            //create <smartobject> element
            XmlElement soRoot = xmlDoc.CreateElement("smartobject");
            xmlDoc.AppendChild(soRoot);
            soRoot.SetAttribute("name", _name);
            soRoot.SetAttribute("guid", _guid.ToString());
            soRoot.SetAttribute("version", _version.ToString());

            // List execution is chosen when the ListMethods indexer returns for _methodToExecute
            // without throwing; any exception means the scalar path.
            bool isListExecution = false;
            SmartListMethod m = null;
            try
            {
                m = this.ListMethods[this._methodToExecute];
                isListExecution = true;
            }
            catch
            {
                isListExecution = false;
            }

            // Uses the chosen method's SelectReturnProperties when it has any, otherwise every
            // property of the object.
            IEnumerable properties = null;
            if (isListExecution)
            {
                if (m.SelectReturnProperties.Count > 0)
                {
                    properties = m.SelectReturnProperties;
                }
            }
            else
            {
                if (this.Methods[this._methodToExecute].SelectReturnProperties.Count > 0)
                {
                    properties = this.Methods[this._methodToExecute].SelectReturnProperties;
                }
            }
            if (properties == null)
            {
                properties = this.Properties;
            }

            foreach (SmartProperty prop in properties)
            {
                XmlElement e = xmlDoc.CreateElement("property");
                e.SetAttribute("name", prop.Name);
                XmlElement pValue = xmlDoc.CreateElement("value");
                // Special types get nested elements only when neither part equals the empty
                // string, and a null part gives an empty child. If either part is the empty
                // string, the value is SCNULL. Example: FileName a.png with an empty Content gives
                // a value of SCNULL.
                if (prop.GetType() == typeof(SmartImageProperty))
                {
                    SmartImageProperty imageProp = (SmartImageProperty)prop;

                    if (imageProp.FileName != string.Empty && imageProp.Content != string.Empty)
                    {
                        XmlElement i = xmlDoc.CreateElement("image");
                        XmlElement n = xmlDoc.CreateElement("name");
                        if (imageProp.FileName != null)
                        {
                            n.InnerText = imageProp.FileName;
                        }
                        if (imageProp.FileName == string.Empty)
                        {
                            n.InnerXml = SCNULL;
                        }
                        i.AppendChild(n);
                        XmlElement c = xmlDoc.CreateElement("content");
                        if (imageProp.Content != null)
                        {
                            c.InnerText = imageProp.Content;
                        }
                        if (imageProp.Content == string.Empty)
                        {
                            c.InnerXml = SCNULL;
                        }
                        i.AppendChild(c);
                        pValue.AppendChild(i);
                    }
                    else
                    {
                        pValue.InnerXml = SCNULL;
                    }
                }
                else if (prop.GetType() == typeof(SmartFileProperty))
                {
                    SmartFileProperty fileProp = (SmartFileProperty)prop;

                    if (fileProp.FileName != string.Empty && fileProp.Content != string.Empty)
                    {
                        XmlElement f = xmlDoc.CreateElement("file");
                        XmlElement n = xmlDoc.CreateElement("name");
                        if (fileProp.FileName != null)
                        {
                            n.InnerText = fileProp.FileName;
                        }
                        if (fileProp.FileName == string.Empty)
                        {
                            n.InnerXml = SCNULL;
                        }
                        f.AppendChild(n);
                        XmlElement c = xmlDoc.CreateElement("content");
                        if (fileProp.Content != null)
                        {
                            c.InnerText = fileProp.Content;
                        }
                        if (fileProp.Content == string.Empty)
                        {
                            c.InnerXml = SCNULL;
                        }
                        f.AppendChild(c);
                        pValue.AppendChild(f);
                    }
                    else
                    {
                        pValue.InnerXml = SCNULL;
                    }
                }
                else if (prop.GetType() == typeof(SmartHyperlinkProperty))
                {
                    SmartHyperlinkProperty hyperlinkContainer = (SmartHyperlinkProperty)prop;

                    if (hyperlinkContainer.Link != string.Empty && hyperlinkContainer.Display != string.Empty)
                    {
                        XmlElement hpc = xmlDoc.CreateElement("hyperlink");
                        XmlElement link = xmlDoc.CreateElement("link");
                        if (hyperlinkContainer.Link != null)
                        {
                            link.InnerText = hyperlinkContainer.Link;
                        }
                        if (hyperlinkContainer.Link == string.Empty)
                        {
                            link.InnerXml = SCNULL;
                        }
                        hpc.AppendChild(link);
                        XmlElement display = xmlDoc.CreateElement("display");
                        if (hyperlinkContainer.Display != null)
                        {
                            display.InnerText = hyperlinkContainer.Display;
                        }
                        if (hyperlinkContainer.Display == string.Empty)
                        {
                            display.InnerXml = SCNULL;
                        }
                        hpc.AppendChild(display); 
                        pValue.AppendChild(hpc);
                    }
                    else
                    {
                        pValue.InnerXml = SCNULL;
                    }
                }
                else
                {
                    // A plain non-null value is HTML-encoded into InnerXml, the empty string
                    // becomes SCNULL, and null leaves the value element empty. Example: A<B
                    // encodes to A&lt;B, which InnerXml parses back into the text A<B.
                    if (prop.Value != null)
                    {
                        pValue.InnerXml = HttpUtility.HtmlEncode(prop.Value);
                    }
                    if (prop.Value == string.Empty)
                    {
                        pValue.InnerXml = SCNULL;
                    }
                }
                e.AppendChild(pValue);
                soRoot.AppendChild(e);
            }

            //create <method> element
            XmlElement methodNode = xmlDoc.CreateElement("method");
            // The method element carries _methodToExecute as its name, followed by the filter and
            // parameters where they apply.
            methodNode.SetAttribute("name", this._methodToExecute);

            if (isListExecution && m != null)
            {
                try
                {
                    // The filter object is serialized with XmlSerializer for its runtime type,
                    // wrapped in a filterexp element and imported into the request document.
                    // InvalidOperationException, which XmlSerializer raises when serialization
                    // fails, passes through unchanged; any other exception becomes
                    // ErrorInvalidListMethodSelected.
                    if (m.Filter != null)
                    {
                        StringBuilder filterExp = new StringBuilder();
                        XmlWriterSettings xmlfeSettings = new XmlWriterSettings();
                        xmlfeSettings.OmitXmlDeclaration = true;
                        XmlWriter xmlfeWriter = XmlWriter.Create(filterExp, xmlfeSettings);
                        XmlSerializer xmlfeSerializer = new XmlSerializer(m.Filter.GetType());
                        xmlfeSerializer.Serialize(xmlfeWriter, m.Filter);
                        string filter = filterExp.ToString();
                        xmlfeWriter.Close();

                        if (filter != string.Empty)
                        {
                            XmlDocument filterDoc = new XmlDocument();
                            XmlElement filterNode = filterDoc.CreateElement("filterexp");
                            filterNode.InnerXml = filter;
                            filterDoc.AppendChild(filterNode);

                            XmlNode shortCutNode = xmlDoc.ImportNode(filterDoc.DocumentElement, true);
                            methodNode.AppendChild(shortCutNode);
                        }
                    }
                }
                catch(InvalidOperationException)
                {
                    throw;
                }
                catch
                {
                    throw new Exception(Resources.ErrorInvalidListMethodSelected);
                }
            }

            SmartMethodBase selectedMethod = null;
            if (isListExecution)
            {
                selectedMethod = m;
            }
            else
            {
                selectedMethod = this.Methods[this.MethodToExecute];
            }

            // The parameters element is written only when the method has parameters.
            if (selectedMethod.Parameters.Count > 0)
            {
                XmlElement shortCut = xmlDoc.CreateElement("parameters");
                foreach (SmartParameter parameter in selectedMethod.Parameters)
                {
                    XmlElement parm = xmlDoc.CreateElement("parameter");
                    parm.SetAttribute("name", parameter.Name);

                    XmlElement parmValue = xmlDoc.CreateElement("value");
                    // For a parameter resolved by value, the empty string gives SCNULL, other
                    // non-null text is encoded, and null leaves the element empty. Otherwise Value
                    // holds a property name and that property's current value is sent as text; an
                    // unknown name throws. Example: Value CustomerId sends this object's
                    // CustomerId property value.
                    if (parameter.ResolveType == SmartParameterResolveType.Value)
                    {
                        if (parameter.Value == string.Empty)
                        {
                            parmValue.InnerXml = SCNULL;
                        }
                        else if (parameter.Value != null)
                        {
                            parmValue.InnerXml = HttpUtility.HtmlEncode(parameter.Value);
                        }
                    }
                    else
                    {
                        int propIndex = this.Properties.GetIndexbyName(parameter.Value);

                        if (propIndex != -1)
                        {
                            parmValue.InnerText = this.Properties[propIndex].Value;
                        }
                        else
                        {
                            throw new Exception("Property name could not resolve to a SmartProperty contained in this SmartObject");
                        }
                    }
                    parm.AppendChild(parmValue);
                    shortCut.AppendChild(parm);
                }
                methodNode.AppendChild(shortCut);
            }

            soRoot.AppendChild(methodNode);

            return xmlDoc.OuterXml;
        }

        internal string SerializeInstanceForJoin()
        {
            XmlDocument doc = new XmlDocument();
            // Reuses SerializeInstance and adds the object's alias as a resultname attribute on
            // the root.
            doc.LoadXml(this.SerializeInstance());
            doc.DocumentElement.SetAttribute("resultname", _resultName);
            return doc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Writes an execution request in a fixed order: an Int64 zero, name, guid, version and
        /// alias, each selected property, a null string, the method name, a filter flag with
        /// optional filter text, an Int32 order-by count with name and direction pairs, then the
        /// count and data of the parameters that have values. The reader must take the fields in
        /// this same order.
        /// </summary>
        internal void SetRuntimeData(ArchiveX ax)
        {
            //for null events we need to write an empty SmartObject
            ax.AddInt64(0);
            ax.AddString(this.Name);
            ax.AddString(this.Guid.ToString());
            ax.AddInt64(this.Version);
            ax.AddString(this.ResultName);

            bool isListMethodSet = false;
            SmartListMethod listMethod = null;
            // -1 from ListMethods means the scalar path, where the Methods indexer must then find
            // the name.
            int methodChoice = this.ListMethods.GetIndexByName(this._methodToExecute);
            if (methodChoice != -1)
            {
                listMethod = this.ListMethods[methodChoice];
                isListMethodSet = true;
            }
            else
            {
                isListMethodSet = false;
            }

            // The same selection rule as SerializeInstance: the method's SelectReturnProperties
            // when non-empty, otherwise all properties.
            IList properties = null;
            if (isListMethodSet)
            {
                if (listMethod.SelectReturnProperties.Count > 0)
                {
                    properties = listMethod.SelectReturnProperties;
                }
            }
            else
            {
                if (this.Methods[this._methodToExecute].SelectReturnProperties.Count > 0)
                {
                    properties = this.Methods[this._methodToExecute].SelectReturnProperties;
                }
            }
            if (properties == null)
            {
                properties = this.Properties;
            }

            SmartMethodBase methodToExec = null;
            if (isListMethodSet)
            {
                methodToExec = listMethod;
            }
            else
            {
                methodToExec = this.Methods[this._methodToExecute];
            }

            foreach (SmartProperty p in properties)
            {
                // Each property writes its own runtime data, with the chosen method passed as
                // context.
                p.SetRuntimeData(ax, methodToExec);
            }

            //note that the SmartProperty class is meant to work against the DSD.  However, when SmartObjects are sent to the runtime
            //they conform to the SmartObjectInstance.xsd.  We need to differentiate between sot hat the runtime knows how to
            //deserialize each
            ax.AddString(null);

            ax.AddString(this._methodToExecute);
            if (isListMethodSet)
            {
                if (listMethod.Filter != null)
                {
                    StringBuilder filterExp = new StringBuilder();
                    XmlWriterSettings xmlfeSettings = new XmlWriterSettings();
                    xmlfeSettings.OmitXmlDeclaration = true;
                    string filterExpString = string.Empty;
                    using (XmlWriter xmlfeWriter = XmlWriter.Create(filterExp, xmlfeSettings))
                    {
                        XmlSerializer xmlfeSerializer = new XmlSerializer(listMethod.Filter.GetType());
                        xmlfeSerializer.Serialize(xmlfeWriter, listMethod.Filter);
                        // The serializer output is wrapped in filterexp tags inside the builder;
                        // the flag true and then the text are written.
                        filterExp.Insert(0, @"<filterexp>");
                        filterExp.Append(@"</filterexp>");
                        filterExpString = filterExp.ToString();
                    }

                    if (filterExpString != string.Empty)
                    {
                        ax.AddBool(true);
                        ax.AddString(filterExpString);
                    }
                    else
                    {
                        ax.AddBool(false);
                    }
                }
                else
                {
                    ax.AddBool(false);
                }

                // The count is followed by each property name and its direction's enum name. A
                // scalar request still writes false and 0 below, so the layout stays the same for
                // both paths.
                ax.AddInt32(listMethod.OrderBy.Count);
                foreach (KeyValuePair<SmartProperty, OrderByDirection> smartPropertyOrderByPair in listMethod.OrderBy)
                {
                    ax.AddString(smartPropertyOrderByPair.Key.Name);
                    ax.AddString(smartPropertyOrderByPair.Value.ToString());
                }
            }
            else
            {
                ax.AddBool(false);
                ax.AddInt32(0);
            }

            //write out input parameters to execution
            SmartParameter[] inputParameters = methodToExec.Parameters.Cast<SmartParameter>().Where(i => i.HasValue(methodToExec)).ToArray<SmartParameter>();
            // Only parameters whose HasValue is true for this method are written, and the count
            // comes from the filtered array, so it matches the entries that follow.
            ax.AddInt64(inputParameters.Length);
            foreach (SmartParameter p in inputParameters)
            {
                //the only property we actually need to set the runtime for is the value property
                p.SetRuntimeData(ax, methodToExec);
            }
        }

        /// <summary>
        /// MemberwiseClone shares every collection reference and the Container with this object;
        /// DeepClone is the method that replaces them.
        /// </summary>
        internal SmartObject ShallowClone()
        {
            //just clones a top level object, does not contain fields
            return (SmartObject)this.MemberwiseClone();
        }

        internal void Validate(string methodName)
        {

            try
            {
                // check defaults!
                SmartMethod s = new SmartMethod(this);
                // This SmartMethod serves only as the probe for the Contains check by name.
                s.Name = methodName;

                if (this.Methods.Contains((SmartMethod)s))
                {
                    // check required properties have values.
                    foreach (SmartProperty m in this.Methods[methodName].RequiredProperties)
                    {
                        // Only a Value equal to the empty string counts as missing here; a null
                        // Value does not match.
                        if (m.Value == "")
                        {
                            throw new Exception(string.Format(Resources.ErrorValidationFailed, m.Name));
                        }
                    }
                }
                s = null;
            }
            catch
            {
            }
        }

        internal void Validate(DataTable insertTable)
        {
            // check that the method to be executed exists on the service object
            int index = this.Methods.GetIndexByName(this.MethodToExecute);
            // Only a scalar method passes; ValidateMethod then repeats the lookup and also rejects
            // an empty name.
            if (index == -1)
            {
                throw new Exception(string.Format("Method '{0}' does not exist on SmartObject '{1}'", this.MethodToExecute, this.Metadata.DisplayName));
            }
            SmartMethod methodToExecute = this.Methods[index];

            SmartMethod sm = this.ValidateMethod();

            // Only create, update, execute and delete can take a table of input rows.
            switch (sm.Type)
            {
                case MethodType.create:
                case MethodType.update:
                case MethodType.execute:
                case MethodType.delete:
                    break;
                default:
                    // invalid
                    string msg = PrependSmartObjectNameForException();
                    string msgFinal = "Method '{0}'. Incorrect type. Only certain types are supported.  Method type '{1}'";
                    throw new Exception(msg + string.Format(msgFinal, this.MethodToExecute, sm.Type.ToString()));
            }

            // check if required properties are present in the datatable
            foreach (SmartProperty req in sm.RequiredProperties)
            {
                // Every required property must be a column, and no row may hold null or DBNull in
                // that column. Example: a required Name column with DBNull in the second row
                // throws ValidateExceptionMsgRequiredPropertyValueMissing.
                int columnIndex = insertTable.Columns.IndexOf(req.Name);

                if (columnIndex == -1)
                {
                    string failMsg = Resources.ValidateExceptionMsgRequiredPropertyNotInDataTable;
                    throw new Exception(String.Format(failMsg, this.MethodToExecute, this.Metadata.DisplayName, sm.Type.ToString(), req.Name));
                }
                else
                {
                    foreach (DataRow dr in insertTable.Rows)
                    {
                        if (dr[columnIndex] == null || dr[columnIndex] is DBNull)
                        {
                            string failMsg = Resources.ValidateExceptionMsgRequiredPropertyValueMissing;
                            throw new Exception(String.Format(failMsg, this.MethodToExecute, this.Metadata.DisplayName, sm.Type.ToString(), req.Name));
                        }
                    }
                }
            }

            // check if all the column names in the datatable are valid input properties
            foreach (DataColumn dc in insertTable.Columns)
            {
                // Every column must be an input property of the method; a table built by
                // GetInputTable meets this.
                if (sm.InputProperties.GetItemIndexByName(dc.ColumnName) == -1)
                {
                    throw new Exception(string.Format("Property '{0}' is not an input property on SmartObject '{1}'", dc.ColumnName, this.Metadata.DisplayName));
                }
            }
        }

        internal void Validate(bool isList)
        {
            // Only the empty string is rejected here; the Contains checks below reject other names
            // that are not in the matching collection.
            if (this.MethodToExecute == string.Empty)
            {
                throw new Exception(Resources.ErrorMethodToExecuteNotFound);
            }

            SmartMethodBase smBase;
            if (isList)
            {
                if (!this.ListMethods.Contains(MethodToExecute))
                {
                    throw new Exception(Resources.ErrorMethodToExecuteNotFound);
                }
                smBase = this.ListMethods[this.MethodToExecute];
            }
            else
            {
                if (!this.Methods.Contains(MethodToExecute))
                {
                    throw new Exception(Resources.ErrorMethodToExecuteNotFound);
                }
                smBase = this.Methods[this.MethodToExecute];
            }

            if (smBase == null)
            {
                if (isList)
                {
                    throw new Exception(string.Format(Resources.ErrorInvalidMethodTypeList, this.MethodToExecute));
                }
                else
                {
                    throw new Exception(string.Format(Resources.ErrorInvalidMethodTypeScalar, this.MethodToExecute));
                }
            }

            // check required properties have values.
            foreach (SmartProperty m in smBase.RequiredProperties)
            {
                // HasValue for the method is checked first, then a rule for each subtype: file and
                // image properties need a FileName, hyperlinks need a Display, and plain
                // properties need a non-empty Value. Each failure raises NullReferenceException
                // with a resource message.
                if (!m.HasValue(smBase))
                {
                    throw new NullReferenceException(string.Format(Resources.ErrorPropValueNotSet, m.Name, this.MethodToExecute));
                }
                else if (m.GetType() == typeof(SmartFileProperty))
                {
                    if (string.IsNullOrEmpty(((SmartFileProperty)m).FileName))
                    {
                        throw new NullReferenceException(string.Format(Resources.ErrorFileNamePropNotSet, m.Name, this.MethodToExecute));
                    }
                }
                else if (m.GetType() == typeof(SmartImageProperty))
                {
                    if (string.IsNullOrEmpty(((SmartImageProperty)m).FileName))
                    {
                        throw new NullReferenceException(string.Format(Resources.ErrorFileNamePropNotSet, m.Name, this.MethodToExecute));
                    }
                }
                else if (m.GetType() == typeof(SmartHyperlinkProperty))
                {
                    if (string.IsNullOrEmpty(((SmartHyperlinkProperty)m).Display))
                    {
                        throw new NullReferenceException(string.Format(Resources.ErrorDisplayPropNotSet, m.Name, this.MethodToExecute));
                    }
                }
                else if (string.IsNullOrEmpty(m.Value))
                {
                    throw new NullReferenceException(string.Format(Resources.ErrorPropValueNotSet, m.Name, this.MethodToExecute));
                }
            }

            //validate that the OrderBy property is in the ReturnProperties
            if (isList)
            {
                // Each OrderBy key must be in the list method's ReturnProperties by name, or the
                // execution is rejected.
                SmartListMethod slm = this.ListMethods[this.MethodToExecute];
                foreach (KeyValuePair<SmartProperty, OrderByDirection> orderByPair in slm.OrderBy)
                {
                    if (!slm.ReturnProperties.Contains(orderByPair.Key.Name))
                    {
                        throw new Exception(string.Format(Resources.ErrorOrderByProperty, orderByPair.Key.Name, Metadata.DisplayName));
                    }
                }
            }

            // Finishes with the name-based required-value check.
            Validate(this.MethodToExecute);
        }

        /// <returns>Returns the scalar method that will be executed</returns>
        internal SmartMethod ValidateMethod()
        {
            // make sure methodtoexecute has been set
            if (String.IsNullOrEmpty(MethodToExecute))
            {
                throw new Exception(PrependSmartObjectNameForException() + "MethodToExecute must be set");
            }
            // Only Methods is searched, so a list method name fails here. Example: GetList,
            // defined only as a list method, gives -1 and the message MethodToExecute 'GetList' is
            // not a valid method.
            int theMethodIndex = this.Methods.GetIndexByName(MethodToExecute);

            // check method to be executed is valid
            if (theMethodIndex == -1)
            {
                throw new Exception(PrependSmartObjectNameForException() + string.Format("MethodToExecute '{0}' is not a valid method ", MethodToExecute));
            }
            SmartMethod myMethod = (SmartMethod)this.Methods[theMethodIndex];
            return myMethod;
        }
        #endregion Methods
    }
}
