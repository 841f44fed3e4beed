/*
 * Holds the in-memory model the service broker uses to run a SmartObject method. The model is a
 * list of execution blocks, each naming a service instance, service object and method, with its
 * own parameters and properties, each of which carries a list of mappings. Every level has a
 * protected copy constructor reached through an internal DeepClone, so cloning an
 * ExecutionBlockCollection walks down through blocks, properties, parameters and mappings and
 * builds new lists at each level. Blocks read their service instance definition, service type
 * definition and authorisation settings from a Store supplied at construction, on first use, and
 * cache each result. The GetItemIndexByName lookups compare names ignoring case under the
 * invariant culture and report -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;

using SourceCode.Data.AssemblyDB;
using SourceCode.Diagnostics.Extensions;
using SourceCode.Logging;
using SourceCode.Logging.Extensions;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.XmlSerialization.Extensions;

namespace SourceCode.SmartObjects.ServiceBroker
{
  /// <summary>
  ///   Allows mapping from the client proxy method type to the expected string
  /// </summary>
  public static class MethodTypeMapper
  {
    /// <summary>
    /// Maps each of the six MethodType enum values to the matching constant string in
    /// Constants.MethodType; reading a value that is not in the table through the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<MethodType, string> LookupMethodTypeName = new Dictionary<MethodType, string>
                                                                        {
                                                                          {
                                                                            MethodType.Create,
                                                                            Constants.MethodType.Create
                                                                          },
                                                                          {
                                                                            MethodType.Delete,
                                                                            Constants.MethodType.Delete
                                                                          },
                                                                          {
                                                                            MethodType.Execute,
                                                                            Constants.MethodType.Execute
                                                                          },
                                                                          {
                                                                            MethodType.List,
                                                                            Constants.MethodType.List
                                                                          },
                                                                          {
                                                                            MethodType.Read,
                                                                            Constants.MethodType.Read
                                                                          },
                                                                          {
                                                                            MethodType.Update,
                                                                            Constants.MethodType.Update
                                                                          }
                                                                        };

    /// <summary>
    /// Groups the string constants so callers write Constants.MethodType.Read; the structs hold no
    /// instance data, only compile-time constants.
    /// </summary>
    public struct Constants
    {
      public struct MethodType
      {
        public const string Create = "Create";
        public const string Delete = "Delete";
        public const string Execute = "Execute";
        public const string List = "List";
        public const string Read = "Read";
        public const string Update = "Update";
      }
    }
  }

  /// <summary>
  /// Logging scope that records which SmartObject and which of its methods the logged work belongs
  /// to; both names are fixed at construction because the properties are get-only.
  /// </summary>
  public class SmartObjectLoggingScope : LoggingScope
  {
    public string SmartObjectName { get; }

    public string SmartObjectMethodName { get; }

    public SmartObjectLoggingScope(string smartObjectName, string smartObjectMethodName)
    {
      this.SmartObjectName = smartObjectName;
      this.SmartObjectMethodName = smartObjectMethodName;
    }
  }

  /// <summary>
  /// One input parameter of an execution block: its name, system type name, SmartObject property
  /// type, current value and attached mappings. Name and Type have internal setters, so code
  /// outside this assembly can set them only through the three-argument constructor.
  /// </summary>
  public class ExecutionBlockParameter
  {
    private MappingCollection _mappings;
    private PropertyType _propertytype;
    private string _type;
    /// <summary>
    /// Name and value start as empty strings, while the system type stays null and the property
    /// type stays at its enum default until set.
    /// </summary>
    private string _name = string.Empty;
    private string _value = string.Empty;

    public ExecutionBlockParameter(string Name, string SystemType, PropertyType SmartObjectType)
    {
      this.Name = Name;
      this.SystemType = SystemType;
      this.Type = SmartObjectType;
    }

    public ExecutionBlockParameter()
    {
    }

    /// <summary>
    /// Copy constructor behind DeepClone: scalar fields are assigned directly, and the mappings are
    /// cloned item by item so edits to the copy's mappings leave the source untouched. A source
    /// with no mappings yields an empty collection rather than null.
    /// </summary>
    protected ExecutionBlockParameter(ExecutionBlockParameter progenitor)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      this._name = progenitor._name;
      this._type = progenitor._type;
      this._value = progenitor._value;
      this._propertytype = progenitor._propertytype;

      if (progenitor._mappings != null)
        this._mappings = progenitor._mappings.DeepClone();
      else
        this._mappings = new MappingCollection();
    }

    /// <summary>
    /// Created on first read, so callers can add to Mappings without a null check; the setter
    /// accepts null, and the next read then replaces it with a new empty collection.
    /// </summary>
    public MappingCollection Mappings
    {
      get
      {
        if (this._mappings == null)
          this._mappings = new MappingCollection();

        return this._mappings;
      }
      set
      {
        this._mappings = value;
      }
    }

    public string Name
    {
      get
      {
        return this._name;
      }
      internal set
      {
        this._name = value;
      }
    }

    public string SystemType
    {
      get
      {
        return this._type;
      }
      set
      {
        this._type = value;
      }
    }

    public PropertyType Type
    {
      get
      {
        return this._propertytype;
      }
      internal set
      {
        this._propertytype = value;
      }
    }

    public string Value
    {
      get
      {
        return this._value;
      }
      set
      {
        this._value = value;
      }
    }

    /// <summary>
    /// Resets Value to null, not to the empty string a new instance starts with, so a caller
    /// testing for an unset value after Clear sees null.
    /// </summary>
    public void Clear()
    {
      Value = null;
    }

    #region Overrides of Object

    /// <summary>
    /// Returns Name, so a parameter shows as its name in debuggers and string formatting.
    /// </summary>
    public override string ToString()
    {
      return Name;
    }

    #endregion

    internal ExecutionBlockParameter DeepClone()
    {
      return new ExecutionBlockParameter(this);
    }
  }

  public class ExecutionBlockParameterCollection : ICollection<ExecutionBlockParameter>
  {
    private List<ExecutionBlockParameter> _parameters;

    /// <summary>
    /// The list passed in becomes the backing store as is, so later changes made through either
    /// reference are seen by both; a null argument gives an empty list.
    /// </summary>
    public ExecutionBlockParameterCollection(List<ExecutionBlockParameter> properties)
    {
      _parameters = properties ?? new List<ExecutionBlockParameter>();
    }

    public ExecutionBlockParameterCollection() : this(new List<ExecutionBlockParameter>())
    {
    }

    /// <summary>
    /// Deep copy: builds a new list and adds the DeepClone of each parameter in order, so the copy
    /// shares no parameter objects with the source.
    /// </summary>
    protected ExecutionBlockParameterCollection(ExecutionBlockParameterCollection progenitor)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      _parameters = new List<ExecutionBlockParameter>();
      foreach (ExecutionBlockParameter p in progenitor)
        _parameters.Add(p.DeepClone());
    }

    #region Implementation of ICollection<ExecutionBlockParameter>

    public int Count
    {
      get
      {
        return _parameters.Count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
      }
    }

    public ExecutionBlockParameter this[int index]
    {
      get
      {
        return _parameters[index];
      }
      set
      {
        _parameters[index] = value;
      }
    }

    /// <summary>
    /// Resolves the name through GetItemIndexByName, so the match ignores case under the invariant
    /// culture and the first matching parameter in list order is returned.
    /// </summary>
    public ExecutionBlockParameter this[string name]
    {
      get
      {
        int i = GetItemIndexByName(name);
        return _parameters[i];
      }
    }

    public void Add(ExecutionBlockParameter item)
    {
      if (_parameters == null)
        _parameters = new List<ExecutionBlockParameter>();
      else
        _parameters.Add(item);
    }

    public void Clear()
    {
      _parameters.Clear();
    }

    public bool Contains(ExecutionBlockParameter item)
    {
      return _parameters.Contains(item);
    }

    public void CopyTo(ExecutionBlockParameter[] array, int arrayIndex)
    {
      throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
    }

    public IEnumerator<ExecutionBlockParameter> GetEnumerator()
    {
      return _parameters.GetEnumerator();
    }

    public int IndexOf(ExecutionBlockParameter item)
    {
      return _parameters.IndexOf(item);
    }

    public void Insert(int index, ExecutionBlockParameter item)
    {
      _parameters.Insert(index, item);
    }

    public bool Remove(ExecutionBlockParameter item)
    {
      return _parameters.Remove(item);
    }

    public void RemoveAt(int index)
    {
      _parameters.RemoveAt(index);
    }

    /// <summary>
    /// The non-generic enumerator walks a snapshot array taken with ToArray. The generic
    /// GetEnumerator walks the live list, whose enumerator throws InvalidOperationException if the
    /// list changes during the loop.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _parameters.ToArray().GetEnumerator();
    }

    #endregion

    internal ExecutionBlockParameterCollection DeepClone()
    {
      return new ExecutionBlockParameterCollection(this);
    }

    /// <summary>
    /// Linear scan that returns the index of the first parameter whose Name equals name ignoring
    /// case, or -1. For example, with parameters Id and Title, passing "title" gives 1.
    /// </summary>
    internal int GetItemIndexByName(string name)
    {
      for (int i = 0; i < _parameters.Count; i++)
      {
        if (String.Compare(this[i].Name, name, true, CultureInfo.InvariantCulture) == 0)
        {
          return i;
        }
      }
      return -1;
    }
  }

  /// <summary>
  /// One mapping entry attached to a parameter or property: its mapping type, name, XPath, value
  /// and XML mapping type.
  /// </summary>
  public class Mapping
  {
    private MappingType _type;
    private string _value;
    private XmlMappingType _xmlMappingType;
    private string _xpath;
    private string _name = string.Empty;

    /// <summary>
    /// Empty strings for name, XPath or value are stored as null, so a mapping built with Name ""
    /// reads back a null Name. These three arguments must not be null, since their Length is read.
    /// </summary>
    public Mapping(MappingType Type, string Name, string Xpath, string Value, XmlMappingType xmlMappingType)
    {
      this.Name = Name.Length > 0 ? Name : null;
      this.XPath = Xpath.Length > 0 ? Xpath : null;
      this.XmlMappingType = xmlMappingType;
      this.Type = Type;
      this.Value = Value.Length > 0 ? Value : null;
    }

    public Mapping()
    {
    }

    /// <summary>
    /// Copies all five fields one by one; they are strings and enum values, so nothing mutable is
    /// shared with the source.
    /// </summary>
    protected Mapping(Mapping progenitor)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      this._name = progenitor._name;
      this._type = progenitor._type;
      this._value = progenitor._value;
      this._xmlMappingType = progenitor._xmlMappingType;
      this._xpath = progenitor._xpath;
    }

    public string Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this._name = value;
      }
    }

    public MappingType Type
    {
      get
      {
        return this._type;
      }
      set
      {
        this._type = value;
      }
    }

    public string Value
    {
      get
      {
        return this._value;
      }
      set
      {
        this._value = value;
      }
    }

    public XmlMappingType XmlMappingType
    {
      get
      {
        return this._xmlMappingType;
      }
      set
      {
        this._xmlMappingType = value;
      }
    }

    public string XPath
    {
      get
      {
        return this._xpath;
      }
      set
      {
        this._xpath = value;
      }
    }

    #region Overrides of Object

    /// <summary>
    /// Clears only Value, to null; the name, XPath and both types keep their values.
    /// </summary>
    public void Clear()
    {
      Value = null;
    }

    public override string ToString()
    {
      return Name;
    }

    #endregion

    internal Mapping DeepClone()
    {
      return new Mapping(this);
    }
  }

  public class MappingCollection : ICollection<Mapping>
  {
    private List<Mapping> _mappings;

    /// <summary>
    /// Same list-wrapper shape as ExecutionBlockParameterCollection: the list passed in becomes the
    /// backing store, and null gives an empty one.
    /// </summary>
    public MappingCollection(List<Mapping> mappings)
    {
      _mappings = mappings ?? new List<Mapping>();
    }

    public MappingCollection() : this(new List<Mapping>())
    {
    }

    /// <summary>
    /// Deep copy used when parameters and properties are cloned: each mapping is cloned into a
    /// fresh list in the same order.
    /// </summary>
    protected MappingCollection(MappingCollection progenitor)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      _mappings = new List<Mapping>();
      foreach (var m in progenitor)
        _mappings.Add(m.DeepClone());
    }

    #region Implementation of ICollection<Mapping>

    public int Count
    {
      get
      {
        return _mappings.Count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
      }
    }

    public Mapping this[int index]
    {
      get
      {
        return _mappings[index];
      }
      set
      {
        _mappings[index] = value;
      }
    }

    /// <summary>
    /// Resolves the name through GetItemIndexByName, so the lookup ignores case and takes the first
    /// match in list order.
    /// </summary>
    public Mapping this[string name]
    {
      get
      {
        int i = GetItemIndexByName(name);
        return _mappings[i];
      }
    }

    public void Add(Mapping item)
    {
      if (_mappings == null)
        _mappings = new List<Mapping>();
      else
        _mappings.Add(item);
    }

    public void Clear()
    {
      _mappings.Clear();
    }

    public bool Contains(Mapping item)
    {
      return _mappings.Contains(item);
    }

    public void CopyTo(Mapping[] array, int arrayIndex)
    {
      throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
    }

    public IEnumerator<Mapping> GetEnumerator()
    {
      return _mappings.GetEnumerator();
    }

    public int IndexOf(Mapping item)
    {
      return _mappings.IndexOf(item);
    }

    public void Insert(int index, Mapping item)
    {
      _mappings.Insert(index, item);
    }

    public bool Remove(Mapping item)
    {
      return _mappings.Remove(item);
    }

    public void RemoveAt(int index)
    {
      _mappings.RemoveAt(index);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _mappings.ToArray().GetEnumerator();
    }

    #endregion

    internal MappingCollection DeepClone()
    {
      return new MappingCollection(this);
    }

    /// <summary>
    /// Returns the first index whose Name equals name ignoring case, or -1. String.Compare treats
    /// two nulls as equal, so passing null finds the first mapping whose name was empty at
    /// construction and was therefore stored as null.
    /// </summary>
    internal int GetItemIndexByName(string name)
    {
      for (var i = 0; i < _mappings.Count; i++)
      {
        if (String.Compare(this[i].Name, name, true, CultureInfo.InvariantCulture) == 0)
        {
          return i;
        }
      }
      return -1;
    }
  }

  /// <summary>
  /// A SmartObject property that takes part in an execution block. It has the same fields, lazy
  /// mappings and copy rules as ExecutionBlockParameter, but no Clear method.
  /// </summary>
  public class ExecutionBlockProperty
  {
    private MappingCollection _mappings;
    private PropertyType _propertytype;
    private string _type;
    private string _name = string.Empty;
    private string _value = string.Empty;

    public ExecutionBlockProperty(string Name, string SystemType, PropertyType SmartObjectType)
    {
      this.Name = Name;
      this.SystemType = SystemType;
      this.Type = SmartObjectType;
    }

    public ExecutionBlockProperty()
    {
    }

    /// <summary>
    /// Copies the scalars and deep-clones the mappings; a missing mappings collection becomes an
    /// empty one, so the clone always has a usable list.
    /// </summary>
    protected ExecutionBlockProperty(ExecutionBlockProperty progenitor)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      this._name = progenitor._name;
      this._type = progenitor._type;
      this._value = progenitor._value;
      this._propertytype = progenitor._propertytype;

      if (progenitor._mappings != null)
        this._mappings = progenitor._mappings.DeepClone();
      else
        this._mappings = new MappingCollection();
    }

    /// <summary>
    /// Created on first read, so mappings can be added without a null check; assigning null is
    /// replaced by an empty collection on the next read.
    /// </summary>
    public MappingCollection Mappings
    {
      get
      {
        if (this._mappings == null)
          this._mappings = new MappingCollection();

        return this._mappings;
      }
      set
      {
        this._mappings = value;
      }
    }

    public string Name
    {
      get
      {
        return this._name;
      }
      internal set
      {
        this._name = value;
      }
    }

    public string SystemType
    {
      get
      {
        return this._type;
      }
      set
      {
        this._type = value;
      }
    }

    public PropertyType Type
    {
      get
      {
        return this._propertytype;
      }
      internal set
      {
        this._propertytype = value;
      }
    }

    public string Value
    {
      get
      {
        return this._value;
      }
      set
      {
        this._value = value;
      }
    }

    #region Overrides of Object

    public override string ToString()
    {
      return Name;
    }

    #endregion

    internal ExecutionBlockProperty DeepClone()
    {
      return new ExecutionBlockProperty(this);
    }
  }

  public class ExecutionBlockPropertyCollection : ICollection<ExecutionBlockProperty>
  {
    private List<ExecutionBlockProperty> _properties;

    /// <summary>
    /// The given list is kept as the backing store rather than copied into a new one; null becomes
    /// an empty list.
    /// </summary>
    public ExecutionBlockPropertyCollection(List<ExecutionBlockProperty> properties)
    {
      _properties = properties ?? new List<ExecutionBlockProperty>();
    }

    public ExecutionBlockPropertyCollection() : this(new List<ExecutionBlockProperty>())
    {
    }

    /// <summary>
    /// Builds a new list holding the DeepClone of each property in order, so the parameters of a
    /// cloned block and its properties are both independent of the source.
    /// </summary>
    protected ExecutionBlockPropertyCollection(ExecutionBlockPropertyCollection progenitor)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      _properties = new List<ExecutionBlockProperty>();
      foreach (ExecutionBlockProperty p in progenitor)
        _properties.Add(p.DeepClone());
    }

    #region Implementation of ICollection<ExecutionBlockProperty>

    public int Count
    {
      get
      {
        return _properties.Count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
      }
    }

    public ExecutionBlockProperty this[int index]
    {
      get
      {
        return _properties[index];
      }
      set
      {
        _properties[index] = value;
      }
    }

    public ExecutionBlockProperty this[string name]
    {
      get
      {
        int i = GetItemIndexByName(name);
        return _properties[i];
      }
    }

    public void Add(ExecutionBlockProperty item)
    {
      if (_properties == null)
        _properties = new List<ExecutionBlockProperty>();
      else
        _properties.Add(item);
    }

    public void Clear()
    {
      _properties.Clear();
    }

    public bool Contains(ExecutionBlockProperty item)
    {
      return _properties.Contains(item);
    }

    /// <summary>
    /// Tests by exact, case-sensitive Name equality with the == operator, unlike
    /// GetItemIndexByName, which ignores case. If only "Id" exists, Contains("ID") is false while
    /// the name indexer still finds it. The loop runs through the whole list even after a match.
    /// </summary>
    public bool Contains(string Name)
    {
      bool returnValue = false;
      for (int i = 0; i < _properties.Count; i++)
      {
        if (_properties[i].Name == Name)
        {
          returnValue = true;
        }
      }
      return returnValue;
    }

    public void CopyTo(ExecutionBlockProperty[] array, int arrayIndex)
    {
      throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
    }

    public IEnumerator<ExecutionBlockProperty> GetEnumerator()
    {
      return _properties.GetEnumerator();
    }

    public int IndexOf(ExecutionBlockProperty item)
    {
      return _properties.IndexOf(item);
    }

    public void Insert(int index, ExecutionBlockProperty item)
    {
      _properties.Insert(index, item);
    }

    public bool Remove(ExecutionBlockProperty item)
    {
      return _properties.Remove(item);
    }

    public void RemoveAt(int index)
    {
      _properties.RemoveAt(index);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _properties.ToArray().GetEnumerator();
    }

    #endregion

    internal ExecutionBlockPropertyCollection DeepClone()
    {
      return new ExecutionBlockPropertyCollection(this);
    }

    /// <summary>
    /// Returns the first index whose Name matches ignoring case under the invariant culture, or -1;
    /// the string indexer relies on this scan.
    /// </summary>
    internal int GetItemIndexByName(string name)
    {
      for (int i = 0; i < _properties.Count; i++)
      {
        if (String.Compare(this[i].Name, name, true, CultureInfo.InvariantCulture) == 0)
        {
          return i;
        }
      }
      return -1;
    }
  }


  /// <summary>
  /// One step of a SmartObject execution: which service instance (by GUID, name and type), which
  /// service object, method and version to call, and the parameters and properties fed to it.
  /// Service definitions and authorisation data are not read at construction. They are fetched from
  /// the Store on first use and cached in the fields below.
  /// </summary>
  public class ExecutionBlock
  {
    private string _application;
    /// <summary>
    /// Null means authorisation has not been looked up yet; GetAuthorisationRequired fills it
    /// together with the application, domain and provider fields.
    /// </summary>
    private bool? _authrequired;
    private string _domain;
    private ExecutionBlockParameterCollection _parameters;
    private ExecutionBlockPropertyCollection _properties;
    private string _provider;
    /// <summary>
    /// Each definition is kept both as text and as a parsed document; the load methods assign the
    /// pair together so both describe the same XML.
    /// </summary>
    private string _serviceInstanceDefinitionAsString;
    private XmlDocument _serviceInstanceDefinition;
    private string _serviceTypeDefinitionAsString;
    private XmlDocument _serviceTypeDefinition;
    private string _serviceClassName;
    private string _serviceFilePath;
    /// <summary>
    /// Source for all lazy lookups. It is set only by the constructor, so a clone reads from
    /// whatever store its DeepClone caller supplied.
    /// </summary>
    private Store _store;

    /// <summary>
    /// Copy used by DeepClone: strings, the GUID and the authorisation flag are assigned, and the
    /// parsed XmlDocument fields point at the same document objects as the source. The parameter
    /// and property collections are deep-cloned. Because the cached authorisation values are
    /// copied, a clone made after the source's lookup does not query its new store again.
    /// </summary>
    protected ExecutionBlock(ExecutionBlock progenitor, Store store) : this (store)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      this._application = progenitor._application;
      this._authrequired = progenitor._authrequired;
      this._domain = progenitor._domain;
      this._executionblockno = progenitor._executionblockno;
      this._provider = progenitor._provider;
      this._serviceguid = progenitor._serviceguid;
      this._serviceInstanceDefinition = progenitor._serviceInstanceDefinition;
      this._serviceInstanceDefinitionAsString = progenitor._serviceInstanceDefinitionAsString;
      this._serviceTypeDefinition = progenitor._serviceTypeDefinition;
      this._servicename = progenitor._servicename;
      this._serviceobject = progenitor._serviceobject;
      this._serviceobjectmethod = progenitor._serviceobjectmethod;
      this._serviceObjectMethodType = progenitor._serviceObjectMethodType;
      this._serviceobjectversion = progenitor._serviceobjectversion;
      this._servicetype = progenitor._servicetype;
      this._serviceClassName = progenitor._serviceClassName;
      this._serviceFilePath = progenitor._serviceFilePath;

      if (progenitor._parameters != null)
        this._parameters = progenitor._parameters.DeepClone();
      else
        this._parameters = new ExecutionBlockParameterCollection();

      if (progenitor._properties != null)
        this._properties = progenitor._properties.DeepClone();
      else
        this._properties = new ExecutionBlockPropertyCollection();
    }

    /// <summary>
    /// Sets only the identity fields. Block number, method type, file path and class name stay at
    /// their defaults until their setters run, and nothing is read from the store yet.
    /// </summary>
    public ExecutionBlock(Guid ServiceInstanceGuid, string ServiceInstanceName, string ServiceInstanceType, string ServiceObject, string ServiceObjectMethod, string ServiceObjectVersion, Store store) : this (store)
    {
      this._serviceguid = ServiceInstanceGuid;
      this._servicename = ServiceInstanceName;
      this._servicetype = ServiceInstanceType;
      this._serviceobject = ServiceObject;
      this._serviceobjectmethod = ServiceObjectMethod;
      this._serviceobjectversion = ServiceObjectVersion;
    }

    /// <summary>
    /// These initializers run before any constructor body even though they follow the constructors
    /// in the file, so every instance starts with empty strings and Guid.Empty here.
    /// </summary>
    private string _executionblockno = string.Empty;
    private Guid _serviceguid = Guid.Empty;
    private string _servicename = string.Empty;
    private string _serviceobject = string.Empty;
    private string _serviceobjectmethod = string.Empty;
    private string _serviceObjectMethodType = string.Empty;
    private string _serviceobjectversion = string.Empty;
    private string _servicetype = string.Empty;

    /// <summary>
    /// Every other constructor chains here, so the store is set before any field is copied or
    /// assigned.
    /// </summary>
    private ExecutionBlock(Store store)
    {
      this._store = store;
    }

    /// <summary>
    /// Application, Domain and SecurityProvider stay null until GetAuthorisationRequired has run
    /// once, because only that method and the copy constructor assign them.
    /// </summary>
    public string Application
    {
      get
      {
        return _application;
      }
    }

    public string Domain
    {
      get
      {
        return _domain;
      }
    }

    public string ExecutionBlockNo
    {
      get
      {
        return _executionblockno;
      }
      set
      {
        _executionblockno = value;
      }
    }

    /// <summary>
    /// Parameters and Properties are created on first read; their setters accept any collection,
    /// including null, which the next read replaces with an empty one.
    /// </summary>
    public ExecutionBlockParameterCollection Parameters
    {
      get
      {
        if (_parameters == null)
          _parameters = new ExecutionBlockParameterCollection();
        return _parameters;
      }
      set
      {
        _parameters = value;
      }
    }

    public ExecutionBlockPropertyCollection Properties
    {
      get
      {
        if (this._properties == null)
          this._properties = new ExecutionBlockPropertyCollection();
        return _properties;
      }
      set
      {
        _properties = value;
      }
    }

    public string SecurityProvider
    {
      get
      {
        return _provider;
      }
    }

    /// <summary>
    /// The getter loads from the store on first read. The setter replaces both the parsed and text
    /// forms, and setting null makes it fetch from the store at once.
    /// </summary>
    public XmlDocument ServiceDefinition
    {
      get
      {
        if (this._serviceInstanceDefinition == null)
          LoadServiceDefinition();
        return _serviceInstanceDefinition;
      }
      set
      {
        LoadServiceDefinition(value);
      }
    }

    /// <summary>
    /// Reading loads the definition when the text is missing, and that load fills the document as
    /// well. Setting a string parses it at once with LoadXml, so malformed XML throws in the
    /// setter. Setting null fetches from the store.
    /// </summary>
    public string ServiceDefinitionAsString
    {
      get
      {
        if (this._serviceInstanceDefinitionAsString == null)
          LoadServiceDefinition();
        return _serviceInstanceDefinitionAsString;
      }
      set
      {
        LoadServiceDefinition(null, value);
      }
    }

    /// <summary>
    /// Loaded on first read from the store's type definition for this instance GUID. Setting a
    /// document keeps it along with its OuterXml text, and setting null reloads from the store.
    /// </summary>
    public XmlDocument ServiceTypeDefinition
    {
      get
      {
        if (this._serviceTypeDefinition == null)
          LoadServiceTypeDefinition();
        return this._serviceTypeDefinition;
      }
      set
      {
        LoadServiceTypeDefinition(value);
      }
    }

    public Guid ServiceInstanceGuid
    {
      get
      {
        return _serviceguid;
      }
      set
      {
        _serviceguid = value;
      }
    }

    public string ServiceInstanceName
    {
      get
      {
        return _servicename;
      }
      set
      {
        _servicename = value;
      }
    }

    public string ServiceInstanceType
    {
      get
      {
        return _servicetype;
      }
      set
      {
        _servicetype = value;
      }
    }

    public string ServiceObjectMethod
    {
      get
      {
        return _serviceobjectmethod;
      }
      set
      {
        _serviceobjectmethod = value;
      }
    }

    public string ServiceObjectMethodType
    {
      get
      {
        return _serviceObjectMethodType;
      }
      set
      {
        _serviceObjectMethodType = value;
      }
    }

    public string ServiceObjectName
    {
      get
      {
        return _serviceobject;
      }
      set
      {
        _serviceobject = value;
      }
    }

    public string ServiceObjectVersion
    {
      get
      {
        return _serviceobjectversion;
      }
      set
      {
        _serviceobjectversion = value;
      }
    }

    public string ServiceFilePath
    {
      get
      {
        return _serviceFilePath;
      }
      set
      {
        _serviceFilePath = value;
      }
    }

    public string ServiceClassName
    {
      get
      {
        return _serviceClassName;
      }
      set
      {
        _serviceClassName = value;
      }
    }

    /// <summary>
    /// Looks up the authorisation mapping once per block. On the first call it reads the store's
    /// table for this instance GUID into an AuthorizationServiceInstance, then caches its flag,
    /// application, provider and domain. Later calls return the cached flag without touching the
    /// store. When the store returns no table, the cached values are those of a fresh
    /// AuthorizationServiceInstance that read nothing.
    /// </summary>
    public bool GetAuthorisationRequired()
    {
      if (!this._authrequired.HasValue)
      {
        AuthorizationServiceInstance authService = new AuthorizationServiceInstance();
        DataTable dtAuthService = this._store.GetServiceInstanceAuthAppMapping(ServiceInstanceGuid);
        if (dtAuthService != null)
          authService.ReadDataTable(dtAuthService);

        _authrequired = authService.Authorization;
        _application = authService.ApplicationName;
        _provider = authService.SecurityProvider;
        _domain = authService.Domain;
      }

      return _authrequired.Value;
    }

    #region Overrides of Object

    /// <summary>
    /// Joins the GUID, instance name, object name and method with no separators between them.
    /// </summary>
    public override string ToString()
    {
      return ServiceInstanceGuid.ToString() + ServiceInstanceName + ServiceObjectName + ServiceObjectMethod;
    }

    #endregion

    /// <summary>
    /// The store argument becomes the clone's store, so a cloned block can be bound to a different
    /// store than its source.
    /// </summary>
    internal ExecutionBlock DeepClone(Store store)
    {
      return new ExecutionBlock(this, store);
    }

    /// <summary>
    ///   Loads the service instance's definition, either from a string or by fetching from the store.
    /// </summary>
    /// <param name="value">The document to use as the service instance's definition.</param>
    /// <param name="asString">
    ///   The <see cref="string"/> to use as the service instance's definition, if <paramref name="value"/> is <see langword="null"/>.
    /// </param>
    private void LoadServiceDefinition(XmlDocument value = null, string asString = null)
    {
      // A document takes priority over text: with value set, its OuterXml becomes the text form.
      // With only asString set, that text is parsed. With both null, the definition is fetched
      // from the store using the instance GUID, object name, version and method.
      if (value == null)
      {
        string s = asString;
        if (s == null)
        {
          // get ServiceDefinition from store
          s = _store.GetServiceDefinitionForExecute(ServiceInstanceGuid, ServiceObjectName, ServiceObjectVersion, ServiceObjectMethod);
          // An empty definition from the store throws, and the message names the instance, object
          // and method.
          if (s.Length < 1)
            throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSvcDefInStore, ServiceInstanceName, ServiceObjectName, ServiceObjectMethod));
        }

        // The text and a new document are assigned before LoadXml runs, so if parsing throws, the
        // text field holds the new string while the document field holds an empty document.
        this._serviceInstanceDefinitionAsString = s;
        this._serviceInstanceDefinition = new XmlDocument();
        this._serviceInstanceDefinition.LoadXml(s);
      }
      else
      {
        this._serviceInstanceDefinitionAsString = value.OuterXml;
        this._serviceInstanceDefinition = value;
      }
    }

    /// <summary>
    /// Same pattern as LoadServiceDefinition but keyed only by the instance GUID. A null or empty
    /// store result throws with the instance name, and a supplied document is kept as given with
    /// its OuterXml cached as text.
    /// </summary>
    private void LoadServiceTypeDefinition(XmlDocument value = null)
    {
      if (value == null)
      {
        // get ServiceTypeDefinition for instance
        string strServiceTypeDefinition = _store.GetServiceTypeForInstance(ServiceInstanceGuid);
        if (String.IsNullOrEmpty(strServiceTypeDefinition))
          throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSvcTypeDefInStore, ServiceInstanceName));

        this._serviceTypeDefinitionAsString = strServiceTypeDefinition;
        this._serviceTypeDefinition = new XmlDocument();
        this._serviceTypeDefinition.LoadXml(strServiceTypeDefinition);
      }
      else
      {
        this._serviceTypeDefinition = value;
        this._serviceTypeDefinitionAsString = this._serviceTypeDefinition.OuterXml;
      }
    }
  }

  /// <summary>
  /// Ordered list of execution blocks. Blocks are found three ways: by GUID, object name and method
  /// (Contains, Remove and the three-key indexer); by object name joined with block number (string
  /// indexer); and by block number alone (Exists and GetExecutionBlock).
  /// </summary>
  public class ExecutionBlockCollection : ICollection<ExecutionBlock>
  {
    private List<ExecutionBlock> _executionblocks;

    public ExecutionBlockCollection(List<ExecutionBlock> executionblocks)
    {
      this._executionblocks = executionblocks ?? new List<ExecutionBlock>();
    }

    public ExecutionBlockCollection() : this(new List<ExecutionBlock>())
    {
    }

    /// <summary>
    /// Deep copy that clones each block against the given store, keeping the list order.
    /// </summary>
    protected ExecutionBlockCollection(ExecutionBlockCollection progenitor, Store store)
    {
      if (progenitor == null)
        throw new ArgumentNullException("progenitor");

      _executionblocks = new List<ExecutionBlock>();
      foreach (ExecutionBlock e in progenitor)
        _executionblocks.Add(e.DeepClone(store));
    }

    #region Implementation of ICollection<ExecutionBlock>

    public int Count
    {
      get
      {
        return _executionblocks.Count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
      }
    }

    public ExecutionBlock this[int index]
    {
      get
      {
        return _executionblocks[index];
      }
      set
      {
        _executionblocks[index] = value;
      }
    }

    /// <summary>
    /// Resolves through the three-key GetItemIndexByName, so object and method names match ignoring
    /// case and the first matching block is returned.
    /// </summary>
    public ExecutionBlock this[Guid ServiceInstanceGuid, string ServiceObjectName, string ServiceObjectMethod]
    {
      get
      {
        int i = GetItemIndexByName(ServiceInstanceGuid, ServiceObjectName, ServiceObjectMethod);
        return _executionblocks[i];
      }
    }

    public ExecutionBlock this[string ServiceObjectExecBlockNoCombo]
    {
      get
      {
        int i = GetItemIndexByName(ServiceObjectExecBlockNoCombo);
        return _executionblocks[i];
      }
    }

    public void Add(ExecutionBlock item)
    {
      if (_executionblocks == null)
        _executionblocks = new List<ExecutionBlock>();
      else
        _executionblocks.Add(item);
    }

    public void Clear()
    {
      _executionblocks.Clear();
    }

    /// <summary>
    /// Matches on GUID, object name and method with exact, case-sensitive equality, not on
    /// reference, so a different instance with the same three keys counts as contained.
    /// </summary>
    public bool Contains(ExecutionBlock item)
    {
      bool returnValue = false;
      for (int i = 0; i < _executionblocks.Count; i++)
      {
        if (_executionblocks[i].ServiceInstanceGuid == item.ServiceInstanceGuid &&
            _executionblocks[i].ServiceObjectName == item.ServiceObjectName &&
            _executionblocks[i].ServiceObjectMethod == item.ServiceObjectMethod)
        {
          returnValue = true;
        }
      }

      return returnValue;
    }

    public bool Contains(Guid ServiceInstanceGuid, string ServiceObjectName, string ServiceObjectMethod)
    {
      bool returnValue = false;
      for (int i = 0; i < _executionblocks.Count; i++)
      {
        if (_executionblocks[i].ServiceInstanceGuid == ServiceInstanceGuid &&
            _executionblocks[i].ServiceObjectName == ServiceObjectName &&
            _executionblocks[i].ServiceObjectMethod == ServiceObjectMethod)
        {
          returnValue = true;
        }
      }
      return returnValue;
    }

    public void CopyTo(ExecutionBlock[] array, int arrayIndex)
    {
      throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
    }

    public IEnumerator<ExecutionBlock> GetEnumerator()
    {
      return _executionblocks.GetEnumerator();
    }

    public int IndexOf(ExecutionBlock item)
    {
      return _executionblocks.IndexOf(item);
    }

    public void Insert(int index, ExecutionBlock item)
    {
      _executionblocks.Insert(index, item);
    }

    public bool Remove(ExecutionBlock item)
    {
      return _executionblocks.Remove(item);
    }

    /// <summary>
    /// Removes every block whose GUID, object name and method match ignoring case, comparing the
    /// GUIDs through their string forms. After RemoveAt the index steps back with i-- so the
    /// element that slid into slot i is checked too. With matches at 0 and 1, removing 0 moves the
    /// second one to slot 0; i becomes -1, the loop raises it to 0, and that block is removed as
    /// well.
    /// </summary>
    public bool Remove(Guid ServiceInstanceGuid, string ServiceObjectName, string ServiceObjectMethod)
    {
      bool returnValue = false;
      for (int i = 0; i < _executionblocks.Count; i++)
      {
        if (
          String.Compare(_executionblocks[i].ServiceInstanceGuid.ToString(), ServiceInstanceGuid.ToString(), true,
            CultureInfo.InvariantCulture) == 0 &&
          String.Compare(_executionblocks[i].ServiceObjectName, ServiceObjectName, true, CultureInfo.InvariantCulture) == 0 &&
          String.Compare(_executionblocks[i].ServiceObjectMethod, ServiceObjectMethod, true, CultureInfo.InvariantCulture) == 0)
        {
          _executionblocks.RemoveAt(i--);
          returnValue = true;
        }
      }

      return returnValue;
    }

    public void RemoveAt(int index)
    {
      _executionblocks.RemoveAt(index);
    }

    #endregion

    #region Implementation of IEnumerable

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _executionblocks.ToArray().GetEnumerator();
    }

    #endregion

    internal ExecutionBlockCollection DeepClone(Store store)
    {
      return new ExecutionBlockCollection(this, store);
    }

    /// <summary>
    /// Exists and GetExecutionBlock compare block numbers exactly and case-sensitively;
    /// GetExecutionBlock returns the first match in list order, or null when none matches.
    /// </summary>
    internal bool Exists(string executionBlockNo)
    {
      return _executionblocks.Exists(exec => exec.ExecutionBlockNo == executionBlockNo);
    }

    internal ExecutionBlock GetExecutionBlock(string executionBlockNo)
    {
      return _executionblocks.Find(exec => exec.ExecutionBlockNo == executionBlockNo);
    }

    /// <summary>
    /// Compares the object name and block number written back to back, ignoring case: a block for
    /// object Customer with number 2 matches "customer2". There is no separator, so object
    /// Customer1 with number 2 and object Customer with number 12 both give Customer12, and the
    /// first in list order is returned.
    /// </summary>
    internal int GetItemIndexByName(string ServiceObjectExecBlockNoCombo)
    {
      for (int i = 0; i < _executionblocks.Count; i++)
      {
        if (
          String.Compare(
            string.Format("{0}{1}", _executionblocks[i].ServiceObjectName, _executionblocks[i].ExecutionBlockNo),
            ServiceObjectExecBlockNoCombo, true, CultureInfo.InvariantCulture) == 0)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns the first index matching all three keys ignoring case, or -1. Guid.ToString gives
    /// lowercase hex with hyphens for both sides, so the GUID comparison acts as plain equality.
    /// </summary>
    internal int GetItemIndexByName(Guid ServiceInstanceGuid, string ServiceObjectName, string ServiceObjectMethod)
    {
      for (int i = 0; i < _executionblocks.Count; i++)
      {
        if (String.Compare(_executionblocks[i].ServiceInstanceGuid.ToString(), ServiceInstanceGuid.ToString(), true,
              CultureInfo.InvariantCulture) == 0 &&
            String.Compare(_executionblocks[i].ServiceObjectName, ServiceObjectName, true, CultureInfo.InvariantCulture) == 0 &&
            String.Compare(_executionblocks[i].ServiceObjectMethod, ServiceObjectMethod, true, CultureInfo.InvariantCulture) == 0)
        {
          return i;
        }
      }
      return -1;
    }
  }

  /// <summary>
  /// List of graph association properties that adds a name lookup ignoring case and an
  /// element-by-element Clone.
  /// </summary>
  public class GraphAssociationPropertyCollection : List<GraphAssociationProperty>, ICloneable
  {
    /// <summary>
    /// Compares the upper-cased invariant forms of both names and returns the first match. It
    /// returns null when no name matches, where the other collections' name lookups go through an
    /// index of -1.
    /// </summary>
    public GraphAssociationProperty this[string name]
    {
      get
      {
        foreach (GraphAssociationProperty p in this)
        {
          if (p.Name.ToUpperInvariant() == name.ToUpperInvariant())
            return p;
        }
        return null;
      }
    }

    #region Implementation of ICloneable

    /// <summary>
    /// Builds a new collection holding each element's own Clone result in the same order, so the
    /// outer list is never shared; how deep each element's copy goes depends on
    /// GraphAssociationProperty.Clone.
    /// </summary>
    public object Clone()
    {
      GraphAssociationPropertyCollection copy = new GraphAssociationPropertyCollection();
      foreach (GraphAssociationProperty gap in this)
        copy.Add((GraphAssociationProperty)gap.Clone());

      return copy;
    }

    #endregion
  }
}
