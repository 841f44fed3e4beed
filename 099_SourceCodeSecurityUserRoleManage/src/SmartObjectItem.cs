/*
 * A role member that refers to a smart object method: guid, connection string, method name, list
 * flag and property name, plus Inputs, Returns and ListInputs dictionaries that are created on
 * first access. GetData writes a smartobject element in the NS namespace with these values as
 * attributes and an inputs child. Each input records its kind as the integer of a RoleItemType
 * member and holds a name, a plain value or a nested smartobject fragment. LoadData reads the
 * attributes and inputs back and recurses into nested smart objects. GetItemXml and
 * GetListItemsXml write input or return entries and list inputs to a caller's writer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.UserRoleManager.Management
{
	[Serializable()]
    public class SmartObjectItem : RoleItem
    {
		#region Fields

		private Guid _guid;
		private string _server;
		private string _methodName;
		private string _propertyName;
		private bool _isList;
		private Type _valueType;
		private Dictionary<string, RoleItem> _inputs;
		private Dictionary<string, RoleItem> _returns;
		private Dictionary<string, ListInput> _listInputs;

		/// <summary>
		/// Namespace of the smartobject element. The inputs and input elements written without a
		/// namespace inherit it as the default, which is why LoadData selects them by this
		/// namespace or by local name.
		/// </summary>
		private const string NS = "http://schemas.vendor.example/roles/smartObjectdefinition";

		#endregion Fields

		#region Constructors

		public SmartObjectItem()
        {}

		#endregion Constructors

		#region Properties
		
		public Guid Guid
		{
			get {return _guid;}
			set {_guid = value;}
		}
		
		public string Server
		{
			get{return _server;}
			set{_server = value;}
		}
		
		public string MethodName
		{
			get{return _methodName;}
			set{_methodName = value;}
		}
		
		public string PropertyName
		{
			get{return _propertyName;}
			set{_propertyName = value;}
		}
		
		public bool IsList
		{
			get{return _isList;}
			set{_isList = value;}
		}
		
		public Type ValueType
		{
			get{return _valueType;}
			set{_valueType = value;}
		}
		
		public Dictionary<string, RoleItem> Inputs
		{
			get 
			{ 
				// The Inputs, ListInputs and Returns getters create an empty dictionary on first
				// read, so callers can add entries without checking for null. GetItemXml and
				// GetListItemsXml read the fields directly and write nothing when a field is null.
				if(_inputs == null)
				{
					_inputs = new Dictionary<string, RoleItem>();
				}
				return _inputs;
			}
			set{_inputs = value;}
		}
		
		public Dictionary<string, ListInput> ListInputs
		{
			get 
			{
				if(_listInputs == null)
				{
					_listInputs = new Dictionary<string, ListInput>();
				}
				return _listInputs;
			}
			set{_listInputs = value;}
		}

		public Dictionary<string, RoleItem> Returns
		{
			get
			{
				if (_returns == null)
				{
					_returns = new Dictionary<string, RoleItem>();
				}
				return _returns;
			}
			set { _returns = value; }
		}

		protected internal override string Item {
			get { return "smartobject"; }
		}
		#endregion Properties
		#region Methods

		public override string GetData()
		{
            StringBuilder writerOutput = new StringBuilder();
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
            writerSettings.Encoding = System.Text.Encoding.UTF8;

            // Disposing the writer at the end of the using block flushes it before writerOutput is
            // read below.
            using (XmlWriter writer = XmlWriter.Create(writerOutput, writerSettings))
            {

                writer.WriteStartElement("smartobject", NS);
                writer.WriteAttributeString("name", Name);
                writer.WriteAttributeString("guid", this.Guid.ToString());
                // Server is stored as connectionString and IsList as isListMethod. LoadData reads
                // the same attribute names, while expectedType is only written. IsList.ToString
                // gives "True" or "False", both of which Boolean.Parse accepts.
                writer.WriteAttributeString("connectionString", this.Server);
                writer.WriteAttributeString("methodName", this.MethodName);
                writer.WriteAttributeString("isListMethod", this.IsList.ToString());
                writer.WriteAttributeString("propertyName", this.PropertyName);
                writer.WriteAttributeString("expectedType", ((int)RoleItemType.xsUser).ToString());
				
				// Store inputs
				writer.WriteStartElement("inputs");
				foreach(KeyValuePair<string,RoleItem> kvp in this.Inputs)
				{
					writer.WriteStartElement("input");
					writer.WriteAttributeString("name",kvp.Key);
					
					// Types are compared exactly, so a value of any other type, including a
					// subclass of one of these five, gets an input element with only a name
					// attribute.
					if(kvp.Value.GetType() == typeof(SmartObjectItem))
					{
						writer.WriteAttributeString("type", ((int)RoleItemType.xsXml).ToString());
						// A nested smart object is written raw as a whole child element that
						// carries its own namespace declaration, so LoadData can reparse it from
						// InnerXml.
						writer.WriteRaw(((SmartObjectItem)kvp.Value).GetData());
					}
					else if(kvp.Value.GetType() == typeof(GroupItem))
					{
						writer.WriteAttributeString("type", ((int)RoleItemType.xsGroup).ToString());
						// Group, role and user inputs keep only their Name; their other fields and
						// members are not written.
						writer.WriteString(((GroupItem)kvp.Value).Name);
					}
					else if (kvp.Value.GetType() == typeof(Role))
					{
						writer.WriteAttributeString("type", ((int)RoleItemType.xsRole).ToString());
						writer.WriteString(((Role)kvp.Value).Name);
					}
					else if(kvp.Value.GetType() == typeof(UserItem))
					{
						writer.WriteAttributeString("type", ((int)RoleItemType.xsUser).ToString());
						writer.WriteString(((UserItem)kvp.Value).Name);
					}
					else if(kvp.Value.GetType() == typeof(ValueItem))
					{
						writer.WriteAttributeString("type", ((int)RoleItemType.xsString).ToString());
						// A ValueItem's Name is not written, so LoadData restores it from the
						// input's name attribute.
						writer.WriteString(((ValueItem)kvp.Value).Value);
					}
					
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

                writer.WriteEndElement();
            }
                
            return writerOutput.ToString();
        }
		
		public override void LoadData(string data)
		{
            using(StringReader reader = new System.IO.StringReader(data))
            {
                XPathDocument xmlDoc = new System.Xml.XPath.XPathDocument(reader);
                XPathNavigator xmlData = xmlDoc.CreateNavigator();
                                                
                // Moves from the document root to its first child, which is taken to be the
                // smartobject element whose attributes are read next.
                xmlData.MoveToFirstChild();
                Name = xmlData.GetAttribute("name","");
                // guid and isListMethod are required, because new Guid and Boolean.Parse throw on
                // missing or malformed values.
                Guid = new Guid(xmlData.GetAttribute("guid", ""));
                Server = xmlData.GetAttribute("connectionString", "");
                MethodName = xmlData.GetAttribute("methodName", "");
                IsList = Boolean.Parse(xmlData.GetAttribute("isListMethod", ""));
                PropertyName = xmlData.GetAttribute("propertyName", "");

                //Input
                XPathNavigator inputs = xmlData.SelectSingleNode("*[local-name()='inputs']");
                foreach (XPathNavigator input in inputs.SelectChildren("input", NS))
                {
                    // The type attribute holds the integer GetData wrote for a RoleItemType
                    // member; values that match none of the cases below are skipped.
                    RoleItemType roleItemType = (RoleItemType) Int32.Parse(input.GetAttribute("type", ""));
                    switch (roleItemType)
                    {
                        case RoleItemType.xsXml:
                            SmartObjectItem so = new SmartObjectItem();
                            // The InnerXml of the input is the nested smartobject element, so the
                            // recursive LoadData finds it as the first child.
                            so.LoadData(input.InnerXml);
                            // Dictionary.Add throws ArgumentException on a repeated input name.
                            // Inputs is not cleared first, so names from an earlier load also
                            // collide.
                            this.Inputs.Add(input.GetAttribute("name",""), so);
                            break;
                        case RoleItemType.xsGroup:
                            GroupItem group = new GroupItem();
                            group.Name = input.Value;
                            this.Inputs.Add(input.GetAttribute("name", ""), group);
                            break;
                        case RoleItemType.xsRole:
                            Role role = new Role();
                            role.Name = input.Value;
                            this.Inputs.Add(input.GetAttribute("name",""), role);
                            break;
                        case RoleItemType.xsUser:
                            UserItem user = new UserItem();
                            user.Name = input.Value;
                            this.Inputs.Add(input.GetAttribute("name", ""), user);
                            break;
                        case RoleItemType.xsString:
                            ValueItem value = new ValueItem();
                            value.Value = input.Value;
                            value.Name = input.GetAttribute("name", "");
                            this.Inputs.Add(input.GetAttribute("name", ""), value);
                            break;

                    }
                }
            }
        }

		private void GetItemXml(XmlWriter writer, string inputReturn)
		{
			Dictionary<string, RoleItem> itemDictionary = null;
			// Any value other than "input" selects the returns dictionary. The string also becomes
			// each entry's element name.
			if (inputReturn == "input")
			{
				itemDictionary = this._inputs;
			}
			else
			{
				itemDictionary = this._returns;
			}

			if (itemDictionary != null)
			{
				foreach (string key in itemDictionary.Keys)
				{
					writer.WriteStartElement(inputReturn);
					writer.WriteAttributeString("name", key);
					// The type attribute holds the item's Item element name and class holds its
					// full .NET type name; the item's own fragment is then written raw inside.
					writer.WriteAttributeString("type", itemDictionary[key].Item);
					writer.WriteAttributeString("class", (itemDictionary[key]).GetType().ToString());
					writer.WriteRaw(itemDictionary[key].GetData());
					writer.WriteEndElement();
				}
			}
		}

		private void GetListItemsXml(XmlWriter writer)
		{
			// Nothing is written when there are no list inputs, including when ListInputs was
			// never read.
			if (this._listInputs != null && this._listInputs.Count > 0)
			{
				foreach (string key in this._listInputs.Keys)
				{
					writer.WriteStartElement("listinput");
					writer.WriteAttributeString("name", key);
					ListInput li = this._listInputs[key];
				
					// A RoleItemType outside these four gets no type attribute, but the class
					// attribute below still records its full name.
					if(li.RoleItemType == typeof(UserItem))
					{
						writer.WriteAttributeString("type", "user");
					}
					else if(li.RoleItemType == typeof(GroupItem))
					{
						writer.WriteAttributeString("type", "group");
					}
					else if(li.RoleItemType == typeof(SmartObjectItem))
					{
						writer.WriteAttributeString("type", "smartobject");
					}
					else if(li.RoleItemType == typeof(Role))
					{
						writer.WriteAttributeString("type", "role");
					}
					
					writer.WriteAttributeString("resolve", li.ResolveForInput.ToString());
					writer.WriteAttributeString("class", li.RoleItemType.ToString());
					
					//Write inputlist content
					foreach(RoleItem ri in li.ListInputs)
					{
						// Each member's fragment is written raw, one after another, inside the
						// listinput element.
						writer.WriteRaw(ri.GetData());
					}

					writer.WriteEndElement();
				}
			}
		}
		#endregion Methods
	}
}
