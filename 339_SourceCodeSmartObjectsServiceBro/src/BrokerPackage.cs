/*
 * Represents one SmartObject method call to be run: the object's name, guid, version, method and
 * property values, plus one execution block per service instance the method uses. Init loads the
 * execution definition from the broker's store and parses it into execution blocks. It uses a
 * static cache keyed by name, version and method name, which is dropped whenever the store's
 * checksum changes. GetServiceFilter rewrites the method filter in service property names, and
 * CloneForInputTable builds a separate package from one that has already been initialised.
 * GetInstanceXml serialises the identity and property values.
 */
using System;
using System.Xml;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Globalization;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SPName = System.Tuple<string, long, string>;

namespace SourceCode.SmartObjects.ServiceBroker
{
	internal class BrokerPackage
	{
		/// <summary>
		/// Supplies the store used to load definitions, which is also handed to each execution
		/// block; it is null only for the cache copies made in Init.
		/// </summary>
		private Broker _broker;
		private ExecuteSmartObject _executesmartobject;

		#region Fields
		private ExecutionBlockCollection _executionblocks = new ExecutionBlockCollection();
		/// <summary>
		/// Each instance starts with a fresh guid and a version of -1 until a caller sets them.
		/// </summary>
		private Guid _guid = Guid.NewGuid();
		private BrokerMethod _method = new BrokerMethod();
		private string _name = string.Empty;
		private BrokerPropertyCollection _properties = new BrokerPropertyCollection();
		private string _resultName = string.Empty;
		private long _version = -1;
		private string _xml = string.Empty;
		#endregion

		#region Constructors
		public BrokerPackage(Broker broker)
		{
			_broker = broker;
		}
		#endregion

		#region Properties
		public ExecuteSmartObject ExecuteSmartObject {
			get {
				return _executesmartobject;
			}
			internal set {
				_executesmartobject = value;
			}
		}

		public ExecutionBlockCollection ExecutionBlocks {
			get {
				return _executionblocks;
			}
			private set {
				_executionblocks = value;
			}
		}

		public Guid Guid {
			get {
				return _guid;
			}
			set {
				_guid = value;
			}
		}

		public BrokerMethod Method {
			get {
				return _method;
			}
			set {
				_method = value;
			}
		}

		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public BrokerPropertyCollection Properties {
			get {
				return _properties;
			}
			set {
				_properties = value;
			}
		}

		public string ResultName {
			get {
				return _resultName;
			}
			set {
				_resultName = value;
			}
		}

		public long Version {
			get {
				return _version;
			}
			set {
				_version = value;
			}
		}

		protected string Xml {
			get {
				return _xml;
			}
			set {
				_xml = value;
			}
		}
		#endregion

		public string Describe()
		{
			return Xml;
		}

		/// <summary>
		/// Builds one smartobject element with name, guid and version attributes, the version
		/// written in invariant culture, plus one property child per entry in Properties carrying
		/// its value as text. For example, name "Customer", version 3 and a property "Id" with "7"
		/// give &lt;smartobject name="Customer" guid="..." version="3"&gt;&lt;property
		/// name="Id"&gt;7&lt;/property&gt;&lt;/smartobject&gt;.
		/// </summary>
		public string GetInstanceXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement node = doc.CreateElement("smartobject");
			node.SetAttribute("name", Name);
			node.SetAttribute("guid", Guid.ToString());
			node.SetAttribute("version", Version.ToString(CultureInfo.InvariantCulture));
			doc.AppendChild(node);
			foreach (BrokerProperty property in _properties) {
				XmlElement n = doc.CreateElement("property");
				n.SetAttribute("name", property.Name);
				n.InnerText = (string) property.Value;
				node.AppendChild(n);
			}
			return doc.DocumentElement.OuterXml;
		}

		public string GetServiceFilter()
		{
			// A null or empty filter is returned as it is, without parsing.
			if (string.IsNullOrEmpty(Method.Filter)) {
				return Method.Filter;
			}
			// Maps each named mapping source to the service property it feeds. When several
			// properties map from the same name, the first one is used.
			Dictionary<string, string> dictionary = (from e in ExecutionBlocks.SelectMany(e => e.Properties, (e, p) => new
			{
				e,
				p
			}).SelectMany(e => e.p.Mappings, (e, m) => new
			{
				e,
				m
			})
			where !string.IsNullOrEmpty(e.m.Name)
			select new
			{
				SmartProperty = e.m.Name,
				ServiceProperty = e.e.p.Name
			}).GroupBy(i => i.SmartProperty).ToDictionary(g => g.Key, g => g.First().ServiceProperty);
			// Every propertyexp element at any depth has its name attribute replaced when that
			// name is a mapping source; unmapped names stay. For example, a block property
			// "CustId" with a property mapping named "CustomerID" turns <propertyexp
			// name="CustomerID"/> into <propertyexp name="CustId"/>. Mappings with an empty Name,
			// which GetExecutionBlocks builds for value, constant and system mappings, never enter
			// the map.
			XDocument document = XDocument.Parse(Method.Filter);
			foreach (XElement element in document.XPathSelectElements("//propertyexp")) {
				XAttribute attribute = element.Attribute("name");
				string value;
				if (dictionary.TryGetValue(attribute.Value, out value)) {
					attribute.SetValue(value);
				}
			}
			// Serialised without indentation, so the filter text stays on one line.
			return document.ToString(SaveOptions.DisableFormatting);
		}

		public override string ToString()
		{
			return Name;
		}

		public string ToXml()
		{
			return Xml;
		}

		/// <summary>
		/// Fetches the stored definition for this name, version and method name. An empty or null
		/// answer raises an error naming all three; otherwise it becomes the ExecuteSmartObject
		/// that GetExecutionBlocks parses.
		/// </summary>
		private void GetExecuteDefinition()
		{
			string exdef = _broker.Store.GetSmartObjectForExecute(Name, Version, Method.Name);
			if (string.IsNullOrEmpty(exdef)) {
				throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSODefInStore, Name, Method, Version));
			}
			_executesmartobject = new ExecuteSmartObject(exdef);
		}

		/// <summary>
		/// Gives the target package its own deep copy of the execute definition, so
		/// ExecuteSmartObject must already be set on this package.
		/// </summary>
		private void GetExecuteDefinition(BrokerPackage package)
		{
			package.ExecuteSmartObject = ExecuteSmartObject.DeepClone();
		}

		/// <summary>
		/// Parses ExecuteSmartObject's XML, so GetExecuteDefinition must run first. It finds this
		/// method's serviceinstances element, throwing if the method is absent, and turns each
		/// child into an ExecutionBlock appended to ExecutionBlocks.
		/// </summary>
		private void GetExecutionBlocks()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("/smartobjectroot/methods/method[@name='");
			builder.Append(Method.Name);
			builder.Append("']/serviceinstances");
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(_executesmartobject.Xml);
				if (doc.SelectSingleNode(builder.ToString()) == null)
				{
					throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorMethodNotInSO, Name, Version, Method.Name));
				}
				XmlNodeList instanceNodes = doc.SelectSingleNode(builder.ToString()).ChildNodes;
				for (int i = 0; i < instanceNodes.Count; i++)
				{
					string instanceguidstring = instanceNodes[i].Attributes["guid"].Value;
					string instancename = instanceNodes[i].Attributes["name"].Value;
					string instancetype = instanceNodes[i].Attributes["type"].Value;
					// Each service instance must carry guid, name, type and execblock attributes
					// and an objects/object element with name and version. Only the first object,
					// and the first method within it, are read.
					string objectname = instanceNodes[i].SelectSingleNode("objects/object").Attributes["name"].Value;
					string objectversion = instanceNodes[i].SelectSingleNode("objects/object").Attributes["version"].Value;
					string methodname = instanceNodes[i].SelectSingleNode("objects/object[@name='" + objectname + "']/methods/method").Attributes["name"].Value;
					string methodtype = instanceNodes[i].SelectSingleNode("objects/object[@name='" + objectname + "']/methods/method").Attributes["type"].Value;
					string execblockno = instanceNodes[i].Attributes["execblock"].Value;
					ExecutionBlock execblock = new ExecutionBlock(new Guid(instanceguidstring), instancename, instancetype, objectname, methodname, objectversion, _broker.Store);
					execblock.ExecutionBlockNo = execblockno;
					execblock.ServiceObjectMethodType = methodtype;
					XmlNodeList propertyNodes = instanceNodes[i].SelectSingleNode("objects/object[@name='" + objectname + "']/properties").ChildNodes;
					for (int j = 0; j < propertyNodes.Count; j++)
					{
						string propertyname = propertyNodes[j].Attributes["name"].Value;
						string propertytype = propertyNodes[j].Attributes["type"].Value;
						string propertysotype = propertyNodes[j].Attributes["sotype"].Value;
						// The sotype text is parsed into PropertyType ignoring case.
						ExecutionBlockProperty execblockprop = new ExecutionBlockProperty(propertyname, propertytype, (PropertyType) Enum.Parse(typeof(PropertyType), propertysotype, true));
						if (propertyNodes[j].SelectSingleNode("mappings") != null)
						{
							XmlNodeList mappingNodes = propertyNodes[j].SelectNodes("mappings/mapping");
							for (int k = 0; k < mappingNodes.Count; k++)
							{
								if (mappingNodes[k] != null)
								{
									XmlNode mappingNode = mappingNodes[k];
									bool unknowntype = false;
									string name = "";
									string value = String.Empty;
									string xpath = String.Empty;
									MappingType type = MappingType.property;
									XmlMappingType xmlmappingtype = XmlMappingType.Text;
									// Every mapping on an XML-typed property must have an xpath
									// element, or an error naming the property is thrown. The test
									// compares against the lower-case enum name, so only an exact
									// "xml" sotype takes this path. The mapping type defaults to
									// Text when the xmlmappingtype attribute is absent.
									if (propertysotype == SoType.Xml.ToString().ToLowerInvariant())
									{
										XmlNode xpathNode = mappingNode.SelectSingleNode("xpath");
										if (xpathNode == null)
										{
											throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorMappingXpathMissing, propertyname));
										}
										xpath = xpathNode.InnerText;
										XmlAttribute xmmm = xpathNode.Attributes["xmlmappingtype"];
										if (xmmm != null)
										{
											xmlmappingtype = (XmlMappingType) Enum.Parse(typeof(XmlMappingType), xmmm.Value, true);
										}
									}

									// Property and parameter mappings keep only the referenced
									// name, while value, constant and system mappings keep only
									// the value text. A mapping of any other type is dropped
									// rather than raising an error.
									switch (mappingNode.Attributes["type"].Value)
									{
										case "property":
											name = mappingNode.SelectSingleNode("property").Attributes["name"].Value;
											type = MappingType.property;
											break;
										case "parameter":
											name = mappingNode.SelectSingleNode("parameter").Attributes["name"].Value;
											type = MappingType.parameter;
											break;
										case "value":
											value = mappingNode.SelectSingleNode("value").InnerText;
											type = MappingType.value;
											break;
										case "constant":
											value = mappingNode.SelectSingleNode("value").InnerText;
											type = MappingType.constant;
											break;
										case "system":
											value = mappingNode.SelectSingleNode("value").InnerText;
											type = MappingType.system;
											break;
										default:
											unknowntype = true;
											break;
									}
									if (!unknowntype)
									{
										Mapping mapping = new Mapping(type, name, xpath, value, xmlmappingtype);
										execblockprop.Mappings.Add(mapping);
									}
								}
							}
						}
						execblock.Properties.Add(execblockprop);
					}
					// Parameters follow the same mapping rules as properties, including the xpath
					// requirement for XML-typed ones.
					XmlNodeList parameterNodes = instanceNodes[i].SelectSingleNode("objects/object[@name='" + objectname + "']/methods/method/parameters").ChildNodes;
					if (parameterNodes != null)
					{
						for (int j = 0; j < parameterNodes.Count; j++)
						{
							string parametername = parameterNodes[j].Attributes["name"].Value;
							string parametertype = parameterNodes[j].Attributes["type"].Value;
							string parametersotype = parameterNodes[j].Attributes["sotype"].Value;
							ExecutionBlockParameter execblockparm = new ExecutionBlockParameter(parametername, parametertype, (PropertyType) Enum.Parse(typeof(PropertyType), parametersotype, true));
							if (parameterNodes[j].SelectSingleNode("mappings") != null)
							{
								XmlNodeList mappingNodes = parameterNodes[j].SelectNodes("mappings/mapping");
								for (int k = 0; k < mappingNodes.Count; k++)
								{
									if (mappingNodes[k] != null)
									{
										XmlNode mappingNode = mappingNodes[k];
										bool unknowntype = false;
										string name = "";
										string value = String.Empty;
										string xpath = String.Empty;
										MappingType type = MappingType.property;
										XmlMappingType xmlmappingtype = XmlMappingType.Text;
										if (parametersotype == SoType.Xml.ToString().ToLowerInvariant())
										{
											XmlNode xpathNode = mappingNode.SelectSingleNode("xpath");
											if (xpathNode == null)
											{
												throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorMappingXpathMissing, parametername));
											}
											xpath = xpathNode.InnerText;
											XmlAttribute xmmm = xpathNode.Attributes["xmlmappingtype"];
											if (xmmm != null)
											{
												xmlmappingtype = (XmlMappingType) Enum.Parse(typeof(XmlMappingType), xmmm.Value, true);
											}
										}

										switch (mappingNode.Attributes["type"].Value)
										{
											case "property":
												name = mappingNode.SelectSingleNode("property").Attributes["name"].Value;
												type = MappingType.property;
												break;
											case "parameter":
												name = mappingNode.SelectSingleNode("parameter").Attributes["name"].Value;
												type = MappingType.parameter;
												break;
											case "value":
												value = mappingNode.SelectSingleNode("value").InnerText;
												type = MappingType.value;
												break;
											case "constant":
												value = mappingNode.SelectSingleNode("value").InnerText;
												type = MappingType.constant;
												break;
											case "system":
												value = mappingNode.SelectSingleNode("value").InnerText;
												type = MappingType.system;
												break;
											default:
												unknowntype = true;
												break;
										}
										if (!unknowntype)
										{
											Mapping mapping = new Mapping(type, name, xpath, value, xmlmappingtype);
											execblockparm.Mappings.Add(mapping);
										}
									}
								}
							}
							execblock.Parameters.Add(execblockparm);
						}
					}
					string sodef = execblock.ServiceDefinitionAsString;
					XmlDocument sstdef = execblock.ServiceTypeDefinition;
					bool authreq = execblock.GetAuthorisationRequired();
					// The service type's config/assembly element supplies the path and class name
					// of the service this block runs.
					XmlNode shandlerNode = execblock.ServiceTypeDefinition.SelectSingleNode("servicetype/config");
					execblock.ServiceFilePath = shandlerNode.SelectSingleNode("assembly").Attributes["path"].Value;
					execblock.ServiceClassName = shandlerNode.SelectSingleNode("assembly").Attributes["class"].Value;

					_executionblocks.Add(execblock);
				}
			}
			finally
			{
				doc = null;
			}
		}

		/// <summary>
		/// Copies blocks and their property and parameter mappings into the target package.
		/// </summary>
		private void GetExecutionBlocks(BrokerPackage package)
		{
			// Blocks are appended to the target's existing collection and bound to this package's
			// store. Property mappings are rebuilt as new Mapping objects field by field, while
			// parameter mapping collections come from DeepClone.
			foreach (ExecutionBlock execblock in ExecutionBlocks)
			{
				Guid guid = execblock.ServiceInstanceGuid;
				string sinstancename = execblock.ServiceInstanceName;
				string sinstancetype = execblock.ServiceInstanceType;
				string soname = execblock.ServiceObjectName;
				string soversion = execblock.ServiceObjectVersion;
				string sometname = execblock.ServiceObjectMethod;
				string sometype = execblock.ServiceObjectMethodType;
				string execblockno = execblock.ExecutionBlockNo;
				ExecutionBlock newblock = new ExecutionBlock(guid, sinstancename, sinstancetype, soname, sometname, soversion, _broker.Store);
				newblock.ExecutionBlockNo = execblockno;
				newblock.ServiceObjectMethodType = sometype;
				foreach (ExecutionBlockProperty execprop in execblock.Properties)
				{
					string newpropertyname = execprop.Name;
					PropertyType newtype = execprop.Type;
					string newsystype = execprop.SystemType;
					ExecutionBlockProperty newprop = new ExecutionBlockProperty(newpropertyname, newsystype, newtype);
					foreach (Mapping mapping in execprop.Mappings)
					{
						Mapping newmapping = new Mapping();
						newmapping.Name = mapping.Name;
						newmapping.Type = mapping.Type;
						newmapping.XPath = mapping.XPath;
						newmapping.XmlMappingType = mapping.XmlMappingType;
						newmapping.Value = mapping.Value;
						newprop.Mappings.Add(newmapping);
					}
					newblock.Properties.Add(newprop);
				}
				foreach (ExecutionBlockParameter execparm in execblock.Parameters)
				{
					ExecutionBlockParameter newparm = new ExecutionBlockParameter(execparm.Name, execparm.SystemType, execparm.Type);
					newparm.Mappings = execparm.Mappings.DeepClone();
					newblock.Parameters.Add(newparm);
				}
				package.ExecutionBlocks.Add(newblock);
			}
		}

		/// <summary>
		/// Builds a package with the same name, guid, version and result name, holding copies of
		/// the execution blocks and execute definition, so Init must have run on this package
		/// first. Its method keeps only the name, the filter, and each parameter's name and value,
		/// with the transaction type set to Stop. Join details, sort order and method type stay at
		/// their defaults. Properties come from the execute definition's properties, not from this
		/// package's Properties.
		/// </summary>
		internal BrokerPackage CloneForInputTable()
		{
			BrokerPackage clone = new BrokerPackage(_broker);
			clone.Name = Name;
			clone.Guid = Guid;
			clone.Version = Version;
			clone.ResultName = ResultName;
			GetExecutionBlocks(clone);
			GetExecuteDefinition(clone);
			BrokerMethod m = new BrokerMethod();
			clone.Method = m;
			m.Name = Method.Name;
			m.Filter = Method.Filter;
			m.TransactionType = TransactionType.Stop;
			foreach (BrokerProperty parameter in Method.Parameters)
			{
				BrokerProperty p = new BrokerProperty();
				p.Name = parameter.Name;
				p.Value = parameter.Value;
				m.Parameters.Add(p);
			}
			foreach (BrokerProperty property in ExecuteSmartObject.Properties)
			{
				BrokerProperty p = new BrokerProperty();
				p.Name = property.Name;
				p.Type = property.Type;
				p.Value = property.Value;
				clone.Properties.Add(p);
			}
			return clone;
		}

		internal void Init()
		{
			// The store checksum serves as the cache generation: when it differs from the last
			// value seen, the whole cache is replaced. The repeated comparison inside the lock
			// lets a second thread that also saw the change skip replacing it again.
			int index = _broker.Store.GetCheckSum();
			if (_cacheVersion != index)
			{
				lock (_cacheLock)
				{
					if (_cacheVersion != index)
					{
						_cacheVersion = index;
						_cache = new Dictionary<SPName, BrokerPackage>();
					}
				}
			}

			// The cache key is the object name, version and method name. Guid and property values
			// are not part of it, so packages differing only in those share one entry.
			var sp = new SPName(_name, _version, _method.Name);
			BrokerPackage cached = null;
			bool found;
			lock (_cacheLock)
			{
				found = _cache.TryGetValue(sp, out cached);
			}

			// On a hit the package receives deep copies, with the blocks rebound to this package's
			// store, so the cached entry itself is not handed out.
			if (found)
			{
				_executesmartobject = cached._executesmartobject.DeepClone();
				_executionblocks = cached._executionblocks.DeepClone(_broker.Store);
				return;
			}

			// On a miss the definition is loaded and parsed, then copies with no broker and no
			// store are cached, keeping the stored entry apart from this live package.
			GetExecuteDefinition();
			GetExecutionBlocks();
			var n = new BrokerPackage(null);
			n._executesmartobject = _executesmartobject.DeepClone();
			n._executionblocks = _executionblocks.DeepClone(null);
			lock (_cacheLock)
			{
				_cache[sp] = n;
			}
		}

		/// <summary>
		/// Shared by all packages in the process, guarded by _cacheLock and replaced by Init when
		/// the checksum changes.
		/// </summary>
		private static Dictionary<SPName, BrokerPackage> _cache = new Dictionary<SPName, BrokerPackage>();
		/// <summary>
		/// The last store checksum seen; it starts at 0.
		/// </summary>
		private static int _cacheVersion = 0;
		private static readonly object _cacheLock = new object();
	}
}
