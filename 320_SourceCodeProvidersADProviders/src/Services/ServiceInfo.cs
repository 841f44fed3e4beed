/*
 * Wraps one service request. The constructor parses the request XML and the describe-schema XML,
 * and Init starts a response document with a serviceinstance element, named after the instance,
 * that holds an empty serviceobject. Getters read the method, object type, configuration,
 * credentials, properties and method parameters from the request through XPath formats kept in
 * Resources. GetFilters and FindFirstValuedProperty read the request properties node. AddObject
 * appends result objects limited to the properties the describe schema lists as returned by the
 * current method, AddResult keeps a single result element, and ToString returns the response XML.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace SourceCode.Providers.ADProviders.Services
{
	public class ServiceInfo
	{
		private string _serviceinstance;
		private XmlDocument _source;
		private XmlDocument _describeschema;
		/// <summary>
		/// The response document, built up by Init, AddObject and AddResult and returned by
		/// ToString.
		/// </summary>
		private XmlDocument _return;
		/// <summary>
		/// Names of the properties the current method returns, per the describe schema; it stays
		/// null until the first AddObject call fills it.
		/// </summary>
		private ArrayList _returnproperties;
		/// <summary>
		/// The request properties node; when the request lacks it, GetFilters returns an empty
		/// list, AddObject adds nothing and FindFirstValuedProperty returns null.
		/// </summary>
		private XmlNode _requestproperties;

		public ServiceInfo(string xmlSource, string describeschema, string serviceinstance) 
		{
			_serviceinstance = serviceinstance;
			_returnproperties = null;
			
			_describeschema = new XmlDocument();
			// LoadXml throws XmlException on malformed input, so a bad schema or request fails
			// construction.
			_describeschema.LoadXml(describeschema);
			_source = new XmlDocument();
			_source.LoadXml(xmlSource);
			_requestproperties = _source.SelectSingleNode(Resources.SERVICEOBJECTREQUESTPROPERTIES);
		
			// Builds the response skeleton that AddObject and AddResult later find through the
			// serviceobject path.
			Init(serviceinstance);
		}

		protected void Init(string serviceinstance)
		{
			// serviceinstance
			// ..serviceobject
			_return = new XmlDocument();
			XmlElement serviceinstanceelement = _return.CreateElement("serviceinstance");
			XmlAttribute nameAttribute = _return.CreateAttribute("name");
			nameAttribute.Value = serviceinstance;
			serviceinstanceelement.Attributes.Append(nameAttribute);

			XmlElement serviceobjectelement = _return.CreateElement("serviceobject");
			serviceinstanceelement.AppendChild(serviceobjectelement);
			_return.AppendChild(serviceinstanceelement);
		}
		
		public XmlNode GetPropertiesToLoad()
		{
			return _requestproperties;
		}

		// propertyvalues -> (name, value) pair
		public void AddObject(HybridDictionary propertyvalues)
		{
			if(_requestproperties != null)
			{
				// Loads the returned-property names from the describe schema once, on first use.
				if(_returnproperties == null)
					InitializeReturnProperties();
		
				XmlNode serviceobject = _return.SelectSingleNode(Resources.SERVICEOBJECTPATH);		
				IEnumerator propertyenum = _requestproperties.ChildNodes.GetEnumerator();

				// object
				// ..properties
				// ..property
				XmlElement objectelement = _return.CreateElement("object");
				XmlAttribute nameAttribute = _return.CreateAttribute("name");
				nameAttribute.Value = GetObjectType();
				objectelement.Attributes.Append(nameAttribute);

				XmlElement propertieselement = _return.CreateElement("properties");
				while(propertyenum.MoveNext())
				{
                    string propertyname = ((XmlNode)propertyenum.Current).Attributes["name"].Value;
					// Only request properties that the method returns are emitted; if none match,
					// no object element is added.
					if(_returnproperties.Contains(propertyname))
					{
						XmlElement propertyelement = _return.CreateElement("property");
                        nameAttribute = _return.CreateAttribute("name");
						nameAttribute.Value = propertyname;

						// A returned property that is missing from propertyvalues still gets an
						// element, with empty text.
						if(propertyvalues != null && propertyvalues.Contains(propertyname))
							propertyelement.InnerText = propertyvalues[propertyname].ToString();													

						propertyelement.Attributes.Append(nameAttribute);
						propertieselement.AppendChild(propertyelement);
						// These appends repeat for every matching property, but appending a node
						// that is already in the tree moves it instead of copying it, so each call
						// adds one object with one properties element.
						objectelement.AppendChild(propertieselement);
						serviceobject.AppendChild(objectelement);
					}
				}
			}
		}
		
		public void InitializeReturnProperties()
		{
			_returnproperties = new ArrayList();
			// Both lookups must find a node: first the object type in the describe schema, then
			// the current method's return node beneath it.
			XmlNode typenode = _describeschema.SelectSingleNode(string.Format(Resources.DESCRIBESCHEMATYPEPATHFORMAT,GetObjectType()));
			XmlNode returnnode = typenode.SelectSingleNode(string.Format(Resources.DESCRIBESCHEMAMETHODRETURNFORMAT,GetMethod()));
            IEnumerator propertyenum = returnnode.ChildNodes.GetEnumerator();

			while(propertyenum.MoveNext())
			{				
                _returnproperties.Add(((XmlNode)propertyenum.Current).Attributes["name"].Value);
			}			
		}
		
		public List<Filter> GetFilters()
		{
			List<Filter> filters = new List<Filter>();

			if(_requestproperties != null)
			{
				IEnumerator propertyenum = _requestproperties.ChildNodes.GetEnumerator();
				string attr = string.Empty;
				string logical = string.Empty;
				string oper = string.Empty;
				string prefix = string.Empty;
				string suffix = string.Empty;
				string value = string.Empty;
				while(propertyenum.MoveNext())
				{
					// Example: a child with name=cn and a value child with operator=like, prefix=%
					// and text bob becomes Filter(cn, empty, like, %, empty, bob).
					XmlNode current = (XmlNode) propertyenum.Current;
					XmlAttribute attrnode = current.Attributes["name"];
					if(attrnode != null)
						attr = attrnode.Value;

					XmlNode valuenode = current.SelectSingleNode("value");
					if(valuenode != null)
					{
						attrnode = valuenode.Attributes["logical"];
						if(attrnode != null)
							logical = attrnode.Value;

						attrnode = valuenode.Attributes["operator"];
						if(attrnode != null)
							oper = attrnode.Value;

						attrnode = valuenode.Attributes["prefix"];
						if(attrnode != null)
							prefix = attrnode.Value;

						attrnode = valuenode.Attributes["suffix"];
						if(attrnode != null)
							suffix = attrnode.Value;
					}

					if(valuenode != null && valuenode.InnerText != string.Empty && valuenode.InnerText != null)
						value = valuenode.InnerText;

					// Children without an operator or a name are skipped, so a plain property
					// value is not treated as a filter.
					if(oper != string.Empty && attr != string.Empty)
						filters.Add(new Filter(attr,logical,oper,prefix,suffix,value));
					
					// Resetting every field keeps values from this child from carrying over to the
					// next.
					attr = string.Empty;
					logical = string.Empty;
					oper = string.Empty;
					prefix = string.Empty;
					suffix = string.Empty;
					value = string.Empty;
				}
			}
			
			return filters;
		}
		
		public string[] FindFirstValuedProperty()
		{
			if(_requestproperties != null)
			{
				IEnumerator propertyenum = _requestproperties.ChildNodes.GetEnumerator();
				// One array is reused across children but returned only for the first child whose
				// value has non-empty text; otherwise the method returns null.
				string[] nameandvalue = new string[2];
				while(propertyenum.MoveNext())			
				{
					XmlNode propertynode = (XmlNode)propertyenum.Current;
					nameandvalue[0] = propertynode.Attributes["name"].Value;					

					XmlNode value = propertynode.SelectSingleNode("value");
					// move to the next one if inner text is not avaliable
					if(value != null && value.InnerText != string.Empty && value.InnerText != null)
					{
                        nameandvalue[1] = value.InnerText;
						return nameandvalue;
					}
				}
			}

			return null;
		}
		
		public void AddResult(string message, bool successfull)
		{
			// serviceinstnace
			// ..serviceobject
			//     .result
			//     ..message
			XmlNode resultnode = _return.SelectSingleNode(Resources.SERVICEOBJECTRESULTPATH);
			// The first call creates result with its successful flag and a message child; later
			// calls overwrite both in place, so the response holds at most one result element.
			if(resultnode == null)
			{   // create result and message 
				XmlNode serviceobject = _return.SelectSingleNode(Resources.SERVICEOBJECTPATH);
				XmlElement result = _return.CreateElement("result");
				XmlAttribute successattribute = _return.CreateAttribute("successful");
				// bool.ToString gives True or False, which is lowered to true or false.
				successattribute.Value = successfull.ToString().ToLower();
				result.Attributes.Append(successattribute);
				XmlElement messageelement = _return.CreateElement("message");
				messageelement.InnerText = message;
				result.AppendChild(messageelement);
				serviceobject.AppendChild(result);
			}
			else 
			{   // modify result(node[0]) and message(node[1]) 
				// (serviceobject/result[0], serviceobject/result[0]/message[1])
				resultnode.Attributes["successful"].Value = successfull.ToString().ToLower();
				// Relies on message being the first child of result, as created above.
				resultnode.ChildNodes[0].InnerText = message; 
			}
		}

		public string GetServiceConfig()
		{
			// Missing instance configuration yields an empty string rather than an error.
			XmlNode onenode = _source.SelectSingleNode(string.Format(Resources.SERVICECONFIGPATHFORMAT,_serviceinstance));			
			if(onenode != null)
				return onenode.Attributes["value"].Value;
			return string.Empty;
		}
		
		public string GetMethod()
		{
			// Throws when the method node or its name attribute is missing;
			// InitializeReturnProperties and GetMethodParameter build their paths from this name.
			return _source.SelectSingleNode(Resources.METHODPATH).Attributes["name"].Value;			
		}

		public string GetObjectType()
		{
			// The type node has the same precondition; GetProperty, AddObject and
			// InitializeReturnProperties use this name.
			return _source.SelectSingleNode(Resources.TYPEPATH).Attributes["name"].Value;									
		}

		public string RootDSE
		{
			// Reads the RootDSE entry of the configuration section, which must exist.
			get {return _source.SelectSingleNode(string.Format(Resources.CONFIGSECTION,"RootDSE")).InnerText;}
		}

		public string Username
		{
            // Username and Password read their entries from the authentication section by name;
            // those nodes must exist.
            get { return _source.SelectSingleNode(string.Format(Resources.AUTHENTICATION, "username")).InnerText; }
		}

		public string Password
		{
            get { return _source.SelectSingleNode(string.Format(Resources.AUTHENTICATION, "password")).InnerText; }
		}

        public string GetProperty(string propertyname)
		{
            // The path combines the service instance, the object type and the property name; a
            // missing node gives an empty string.
            XmlNode node = _source.SelectSingleNode(string.Format(Resources.PROPERTYPATHFORMAT, _serviceinstance, GetObjectType(), propertyname));
            if (node == null)
                return string.Empty;
			return node.InnerText;
		}
		
		public string GetMethodParameter(string parametername)
		{
			// Looks the parameter up under the current method and returns an empty string when it
			// is absent.
			XmlNode node = _source.SelectSingleNode(string.Format(Resources.METHODPARAM,GetMethod(),parametername));			
			if(node == null)
				return string.Empty;
			return node.InnerText;
		}

		public override string ToString()
		{
			return _return.OuterXml;
		}
		
		/// <summary>
		/// One filter condition read from the request. A Logical of or or and combines the
		/// condition with the expression built so far, while any other value starts a new
		/// expression in both filter builders.
		/// </summary>
		public struct Filter
		{
			public string Attr;
			public string Logical;
			public string Operator;
			public string Prefix;
			public string Suffix;
			public string Value;
		
			public Filter(string attr, string logical, string oper, string prefix, string suffix, string value)
			{
				Attr = attr;
				Logical = logical;
				Operator = oper;
				Prefix= prefix;
				Suffix = suffix;
				Value = value;
			}

			public override string ToString()
			{
				return string.Format("[Attr={0}],[Logical={1}],[Operator={2}],[Prefix={3}],[Suffix={4}],[Value={5}]",Attr,Logical,Operator,Prefix,Suffix,Value);
			}
		}
	}
}
