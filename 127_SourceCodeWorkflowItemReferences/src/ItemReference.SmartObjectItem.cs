/*
 * Models one kind of item reference, tagged "SmartObjectItem", and converts it between LINQ to XML
 * and plain objects. SOItemReferenceManager holds the whole item-references XML as a string and
 * hands it to the shared Utilities helpers. Each mutating call stores the string Utilities
 * returns, so later reads see the change. SOSettings gathers a SOMethod, a SOSettingsProperty and
 * a parameter list from a reference's settings. SOItem reads and writes the properties and
 * parameters blocks of each item. Each class reads its XML in a constructor and writes it back
 * with GetXml, using the element and attribute names held in its own constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Workflow.ItemReferences.Base;

namespace SourceCode.Workflow.ItemReferences.SmartObjectItem
{
    /// <summary>
    /// Describes the method settings of an item reference; the XElement constructor and GetXml read
    /// and write the same child element names.
    /// </summary>
    public class SOMethod
    {
        public const string Xml_Method_Node = "method";
        public const string Xml_Method_ObjectNameNode = "objectName";
        public const string Xml_Method_MethodNameNode = "methodName";
        public const string Xml_Method_MethodTypeNode = "methodType";
        public const string Xml_Method_ServiceObjectTypes = "objectTypes";
        public const string Xml_Method_Filter = "filter";
        public const string Xml_Method_StaticProperties = "staticProperites";

        public SOMethod()
        {
            StaticProperties = new List<SOProperty>();
        }
        public SOMethod(XElement xml)
        {
            // A missing child gives a fallback value instead of a null, so the properties below
            // can be read without null checks.
            ObjectName = xml.Element(Xml_Method_ObjectNameNode) == null ? new XElement(Xml_Method_ObjectNameNode).ToString() : xml.Element(Xml_Method_ObjectNameNode).Value;
            MethodName = xml.Element(Xml_Method_MethodNameNode) == null ? new XElement(Xml_Method_MethodNameNode).ToString() : xml.Element(Xml_Method_MethodNameNode).Value;
            MethodType = xml.Element(Xml_Method_MethodTypeNode) == null ? new XElement(Xml_Method_MethodTypeNode).ToString() : xml.Element(Xml_Method_MethodTypeNode).Value;
            // ObjectTypes and Filter are kept as whole elements, not text, so any nested content
            // round-trips unchanged; a missing one becomes a new empty element of the same name.
            ObjectTypes = xml.Element(Xml_Method_ServiceObjectTypes) == null ? new XElement(Xml_Method_ServiceObjectTypes) : xml.Element(Xml_Method_ServiceObjectTypes);
            Filter =  xml.Element(Xml_Method_Filter) == null ? new XElement(Xml_Method_Filter) : xml.Element(Xml_Method_Filter) ;
            StaticProperties = new List<SOProperty>();
            // Each child of the static-properties element must carry a "name" attribute, or the
            // SOProperty constructor throws.
            if (xml.Element(Xml_Method_StaticProperties) != null)
            {
                foreach (var element in xml.Element(Xml_Method_StaticProperties).Elements())
                {
                    StaticProperties.Add(new SOProperty(element));
                }
            }
        }

        public string ObjectName { get; set; }
        public string MethodName { get; set; }
        public string MethodType { get; set; }
        public XElement ObjectTypes { get; set; }
        public XElement Filter { get; set; }
        public List<SOProperty> StaticProperties { get; set; }

        /// <summary>
        /// Replaces by Name rather than appending: the first existing property with an equal Name
        /// (ordinal, case-sensitive) is removed and the new one is appended at the end, so the list
        /// order changes; for example [A,B,C] plus a new B gives [A,C,B]. Every existing property's
        /// Name must be non-null, because Equals is called on it.
        /// </summary>
        public void AddUniqueStaticProperty(SOProperty property)
        {
            var foundProperty = StaticProperties.FirstOrDefault(sp => sp.Name.Equals(property.Name));
            if (foundProperty != null)
                StaticProperties.Remove(foundProperty);
            StaticProperties.Add(property);
        }

        /// <summary>
        /// Writes the children in a fixed order: objectName, objectTypes, methodName, methodType,
        /// filter, then the static properties. After the parameterless constructor, ObjectTypes and
        /// Filter are null, and LINQ to XML skips null content, so those two elements are left out.
        /// An element that already has a parent is cloned when it is added.
        /// </summary>
        internal XElement GetXml()
        {
            return new XElement(Xml_Method_Node,
                                new XElement(Xml_Method_ObjectNameNode, ObjectName),
                                ObjectTypes,
                                new XElement(Xml_Method_MethodNameNode, MethodName),
                                new XElement(Xml_Method_MethodTypeNode, MethodType),
                                Filter,
                                new XElement(Xml_Method_StaticProperties, StaticProperties.Select(soProperty => soProperty.GetXml())));
        }
    }

	public class SOParameter
	{
		public const string Xml_Parameter_Node = "parameter";
        public const string Xml_Parameter_NameAttribute = "name";

		public SOParameter()
		{
		}
        /// <summary>
        /// The element must have a "name" attribute; Attribute returns null when it is missing, and
        /// reading .Value then throws.
        /// </summary>
        public SOParameter(XElement propertyElement)
		{
            Name = propertyElement.Attribute(Xml_Parameter_NameAttribute).Value;
			// XElement.Value joins all descendant text, so a parameter holding nested markup is
			// flattened to its text.
			Value = propertyElement.Value;
		}

		public string Name { get; set; }
		public string Value { get; set; }
		/// <summary>
		/// Writes the same shape the XElement constructor reads: a name attribute, with the value
		/// as element text.
		/// </summary>
		internal XElement GetXml()
		{
			return new XElement(Xml_Parameter_Node, new XAttribute(Xml_Parameter_NameAttribute, Name),
                                Value);
		}
	}

    public class SOProperty
	{
		public const string Xml_Property_Node = "property";
        public const string Xml_Property_NameAttribute = "name";
        public const string Xml_Property_IndicatorAttribute = "GetFromSmo";
		public SOProperty()
		{
		}
        /// <summary>
        /// Requires the "name" attribute, as SOParameter does. The GetFromSmo attribute is
        /// optional.
        /// </summary>
        public SOProperty(XElement propertyElement)
		{
            Name = propertyElement.Attribute(Xml_Property_NameAttribute).Value;
			Value = propertyElement.Value;
		    bool getFromSmo;
            // bool.TryParse accepts "true" or "false" in any letter case; a missing attribute
            // (null through ?.) or any other text leaves AlwaysGetFromSmo at its default, false.
            if (bool.TryParse(propertyElement.Attribute(Xml_Property_IndicatorAttribute)?.Value, out getFromSmo))
                AlwaysGetFromSmo= getFromSmo;
		}

		public string Name { get; set; }
		public string Value { get; set; }
		public bool AlwaysGetFromSmo { get; set; }

		internal XElement GetXml()
		{
            // GetFromSmo is always written, and XAttribute renders a bool as lowercase "true" or
            // "false", which the constructor parses back.
            return new XElement(Xml_Property_Node, new XAttribute(Xml_Property_NameAttribute, Name), new XAttribute(Xml_Property_IndicatorAttribute, AlwaysGetFromSmo),
				Value);
		}
	}

    /// <summary>
    /// Works on an immutable string: every update goes through Utilities and stores its result. The
    /// same instance must be used for a sequence of edits, and ItemReferencesXml must be read
    /// afterwards to get the result.
    /// </summary>
    public class SOItemReferenceManager
    {
        #region XML Setting Nodes

        public const string Xml_Settings_Server = "server";
        public const string Xml_Settings_Method = "method";

        #endregion

        public const string SmartObjectItemReferenceType = "SmartObjectItem";

        private string _itemReferencesXml = string.Empty;
        public SOItemReferenceManager(string itemReferencesXml)
        {
            _itemReferencesXml = itemReferencesXml;
        }

        public string ItemReferencesXml
        {
            get { return _itemReferencesXml; }
        }

        public void CreateItemReference(string name, string displayName)
        {
            _itemReferencesXml = Utilities.CreateItemReference(_itemReferencesXml, name, displayName, SmartObjectItemReferenceType, "", "");
        }

        /// <summary>
        /// Same as the two-argument overload but forwards the primary flag to Utilities.
        /// </summary>
        public void CreateItemReference(string name, string displayName, bool primary)
        {
            _itemReferencesXml = Utilities.CreateItemReference(_itemReferencesXml, name, displayName, SmartObjectItemReferenceType, primary, "", "");
        }

        public List<ItemReference> GetSmartObjectItemReferences()
        {
            return Utilities.GetItemReferences(_itemReferencesXml, SmartObjectItemReferenceType).ToList();
        }

        public ItemReference GetSmartObjectItemReference(string name)
        {
            return Utilities.GetItemReference(_itemReferencesXml, name);
        }

        public void UpdateSmartObjectItemReference(ItemReference itemReference)
        {
            _itemReferencesXml = Utilities.UpdateItemReference(_itemReferencesXml, itemReference);
        }

        public SOSettings GetSettings(ItemReference itemReference)
        {
            return GetSettings(itemReference.Name);
        }

        /// <summary>
        /// Returns null when there is no reference with this name or it has no settings. Callers
        /// must check for null before reading Method, Property or Parameters.
        /// </summary>
        public SOSettings GetSettings(string name)
        {
            var itemReference = Utilities.GetItemReference(_itemReferencesXml, name);

            if (itemReference != null && itemReference.Settings != null)
                return new SOSettings(itemReference.Settings);

            return null;
        }

        public void UpdateSettings(string name, SOSettings settings)
        {
            // settings must be non-null. The stored settings text is the output of
            // SOSettings.GetXml, sibling elements with no enclosing root.
            _itemReferencesXml = Utilities.UpdateSettings(_itemReferencesXml, name, settings.GetXml().ToString());
        }

        /// <summary>
        /// The named reference must exist; GetItemReference's result is used without a null check.
        /// Each stored item becomes one SOItem, in the same order.
        /// </summary>
        public List<SOItem> GetItems(string name)
        {
            ItemReference itemReference = Utilities.GetItemReference(_itemReferencesXml, name);
            List<SOItem> items = new List<SOItem>();

            items.AddRange(itemReference.Items.Select(item => new SOItem(item)));

            return items;
            
        }

        public int GetItemCount(string name)
        {
            return Utilities.GetItemCount(_itemReferencesXml, name);
        }

        /// <summary>
        /// Each SOItem is turned into its properties and parameters elements and wrapped in an
        /// ItemReferenceItem bound to the looked-up reference. Utilities.UpdateItems then gets that
        /// reference object, not the current XML string.
        /// </summary>
        public void UpdateItems(string name, List<SOItem> items)
        {
            ItemReference itemReference = Utilities.GetItemReference(_itemReferencesXml, name);

            var references = new List<ItemReferenceItem>();

            foreach (var item in items)
            {
                references.Add(new ItemReferenceItem(item.GetXml(), itemReference));
            }
            _itemReferencesXml = Utilities.UpdateItems(itemReference, name, references);
        }

        public bool ItemReferenceExists(string name)
        {
            return Utilities.ItemReferenceExists(_itemReferencesXml, name);
        }

        /// <summary>
        /// Reads the reference, changes only DisplayName, then writes the whole reference back; the
        /// name must exist, as the result is used without a null check.
        /// </summary>
        public void UpdateItemReference(string name, string displayName)
        {
            var itemReference = Utilities.GetItemReference(_itemReferencesXml, name);
            itemReference.DisplayName = displayName;
            _itemReferencesXml = Utilities.UpdateItemReference(_itemReferencesXml, itemReference);
        }

        public void ClearItems(string name)
        {
            _itemReferencesXml = Utilities.ClearItems(_itemReferencesXml, name);
        }

        /// <summary>
        /// Appends one item built from the two elements SOItem.GetXml returns.
        /// </summary>
        public void AddItem(string name, SOItem item)
        {
            _itemReferencesXml = Utilities.AddItem(_itemReferencesXml, name, item.GetXml());
        }

        public void DeleteItemReference(string name)
        {
            _itemReferencesXml = Utilities.DeleteItemReference(_itemReferencesXml, name);
        }

        public void SetDefinition(string name, string definition)
        {
            Utilities.GetItemReference(_itemReferencesXml, name);
            _itemReferencesXml = Utilities.SetDefinition(_itemReferencesXml, name, definition);
        }

        public string GetDefinition(string name)
        {
            // Looks the reference up first and passes it to Utilities together with the name.
            return Utilities.GetDefinition(Utilities.GetItemReference(_itemReferencesXml, name), name);
        }
    }

    /// <summary>
    /// One item's data: named properties and named parameters, written as sibling "properties" and
    /// "parameters" elements.
    /// </summary>
    public class SOItem
    {
        public const string Xml_Item_PropertiesNode = "properties";
        public const string Xml_Item_ParametersNode = "parameters";

        public SOItem()
        {
            Properties = new List<SOProperty>();
            Parameters = new List<SOParameter>();
        }
        /// <summary>
        /// When both dictionaries are null the item starts with empty lists. Properties made here
        /// have AlwaysGetFromSmo false; with no arguments, C# picks the parameterless constructor
        /// above instead.
        /// </summary>
        public SOItem(Dictionary<string,string> properties = null, Dictionary<string,string> parameters = null)
        {
            Properties = new List<SOProperty>();
            Parameters = new List<SOParameter>();

            if (properties != null)
                foreach (var prop in properties)
                {
                    Properties.Add(new SOProperty(){Name = prop.Key, Value = prop.Value});
                }
            if (parameters != null)
                foreach (var param in parameters)
                {
                    Parameters.Add(new SOParameter() {Name = param.Key, Value = param.Value});
                }
        }
        /// <summary>
        /// Only the first level of the item's elements is searched. SingleOrDefault throws if there
        /// are two properties or two parameters elements, and a missing one just leaves its list
        /// empty.
        /// </summary>
        public SOItem(ItemReferenceItem item)
        {
            Properties = new List<SOProperty>();
            Parameters = new List<SOParameter>();

            if (item.Elements != null && item.Elements.Length > 0)
            {
                // The string is converted to an XName with no namespace, so a namespaced
                // "properties" element does not match.
                var propertiesNode = item.Elements.SingleOrDefault(tmp => tmp.Name == Xml_Item_PropertiesNode);
                var paramaterNode = item.Elements.SingleOrDefault(tmp => tmp.Name == Xml_Item_ParametersNode);

                if (propertiesNode != null)
                {
                    //read properties
                    foreach (var element in propertiesNode.Elements())
                    {
                        Properties.Add(new SOProperty(element));
                    }
                }
                if (paramaterNode != null)
                {
                    //read parameters
                    foreach (var element in paramaterNode.Elements())
                    {
                        Parameters.Add(new SOParameter(element));
                    }
                }
                // ID is copied only when the item has elements; an item with none keeps ID 0.
                ID = item.ID;
            }
        }

        public List<SOProperty> Properties { get; set; }
        public List<SOParameter> Parameters { get; set; }

        /// <summary>
        /// Always returns both elements, even when a list is empty, so the XElement constructor
        /// above sees the same structure.
        /// </summary>
        internal XElement[] GetXml()
        {
            return new[]{
                            new XElement(Xml_Item_PropertiesNode, Properties.Select(soProperty => soProperty.GetXml())),
                            new XElement(Xml_Item_ParametersNode, Parameters.Select(soParameter => soParameter.GetXml()))
                        };
        }

        public int ID { get; set; }
    }

    /// <summary>
    /// Settings for one reference: a method, a single property and a parameter list. Each
    /// constructor reads whichever of these parts are present.
    /// </summary>
    public class SOSettings
    {
        public const string Xml_Settings_MethodNode = "method";
        public const string Xml_Settings_ParametersNode = "parameters";
        public const string Xml_Settings_ParameterNode = "parameter";
        public const string Xml_Settings_PropertyNode = "property";

        public SOSettings()
        {
            Method = new SOMethod();
            Parameters = new List<SOParameter>();
            Property = new SOSettingsProperty();
        }
    
        /// <summary>
        /// Matches by LocalName, so namespaces are ignored. A part absent from the settings leaves
        /// its property null, and only a reference with no Settings at all gets empty defaults.
        /// </summary>
        public SOSettings(ItemReference itemReference)
        {
            if (itemReference.Settings != null)
            {
                // SingleOrDefault throws if the settings hold more than one method element; the
                // same applies to property and parameters below.
                var methodXml = itemReference.Settings.Elements.SingleOrDefault(tmp => tmp.Name.LocalName == Xml_Settings_MethodNode);
                if (methodXml != null)
                {
                    Method = new SOMethod(methodXml);
                }
                var propertyXml = itemReference.Settings.Elements.SingleOrDefault(tmp => tmp.Name.LocalName == Xml_Settings_PropertyNode);
                if (propertyXml != null)
                {
                    Property = new SOSettingsProperty(propertyXml);
                }
                var parametersXml = itemReference.Settings.Elements.SingleOrDefault(tmp => tmp.Name.LocalName == Xml_Settings_ParametersNode);
                if (parametersXml != null)
                {
                    Parameters = new List<SOParameter>();
                    foreach (XElement element in parametersXml.Elements())
                    {
                        Parameters.Add(new SOParameter(element));
                    }
                }
            }
            else
            {
                Method = new SOMethod();
                Parameters = new List<SOParameter>();
                Property = new SOSettingsProperty();
            }
            
        }

        /// <summary>
        /// settingsXml must be one root element that wraps the parts, since XElement.Parse rejects
        /// several top-level elements; Element looks only at the root's direct children and matches
        /// names with no namespace. A null or empty string gives empty defaults, not null parts.
        /// </summary>
        public SOSettings(string settingsXml)
        {
            if (!string.IsNullOrEmpty(settingsXml))
            {
                var settings = XElement.Parse(settingsXml);
                var methodXml = settings.Element(Xml_Settings_MethodNode);
                if (methodXml != null)
                {
                    Method = new SOMethod(methodXml);
                }
                var propertyXml = settings.Element(Xml_Settings_PropertyNode);
                if (propertyXml != null)
                {
                    Property = new SOSettingsProperty(propertyXml);
                }
                var parametersXml = settings.Element(Xml_Settings_ParametersNode);
                if (parametersXml != null)
                {
                    Parameters = new List<SOParameter>();
                    foreach (XElement element in parametersXml.Elements())
                    {
                        Parameters.Add(new SOParameter(element));
                    }
                }
            }
            else
            {
                Method = new SOMethod();
                Parameters = new List<SOParameter>();
                Property = new SOSettingsProperty();
            }
        }

        /// <summary>
        /// Same reading as the ItemReference constructor but with no null branch. settings must be
        /// non-null, and missing parts stay null.
        /// </summary>
        public SOSettings(Settings settings)
        {
            var methodXml = settings.Elements.SingleOrDefault(tmp => tmp.Name.LocalName == Xml_Settings_MethodNode);
            if (methodXml != null)
            {
                Method = new SOMethod(methodXml);
            }
            var propertyXml = settings.Elements.SingleOrDefault(tmp => tmp.Name.LocalName == Xml_Settings_PropertyNode);
            if (propertyXml != null)
            {
                Property = new SOSettingsProperty(propertyXml);
            }
            var parametersXml = settings.Elements.SingleOrDefault(tmp => tmp.Name.LocalName == Xml_Settings_ParametersNode);
            if (parametersXml != null)
            {
                Parameters = new List<SOParameter>();
                foreach (XElement element in parametersXml.Elements())
                {
                    Parameters.Add(new SOParameter(element));
                }
            }
                
        }

        public SOMethod Method { get; set; }
        public List<SOParameter> Parameters { get; set; }
        public SOSettingsProperty Property { get; set; }

        public string GetXml()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(Method != null ? Method.GetXml().ToString() : string.Empty);
            sb.Append(Property != null ? Property.GetXml().ToString() : string.Empty);
            // An empty or null parameter list writes no parameters element, and reading that back
            // through the constructors that read XML leaves Parameters null, not empty.
            if (Parameters != null && Parameters.Count > 0)
            {
                // Builds the same parameter shape as SOParameter.GetXml, with a "name" attribute
                // and the value as text, so SOParameter's constructor can read it back.
                var param = new XElement(Xml_Settings_ParametersNode, Parameters.Select(parameter => new XElement(Xml_Settings_ParameterNode, new XAttribute("name", parameter.Name), parameter.Value)));

                sb.Append(param.ToString());
            }
            return sb.ToString();

        }
    }

    /// <summary>
    /// The single property chosen in the settings, stored as name, type and value child elements,
    /// not attributes.
    /// </summary>
    public class SOSettingsProperty
    {
        public const string Xml_Property_Node = "property";
        public const string Xml_Property_NameNode = "name";
        public const string Xml_Property_TypeNode = "type";
        public const string Xml_Property_ValueNode = "value";

        public SOSettingsProperty()
        {
            
        }

        public SOSettingsProperty(XElement xml)
        {
            // Missing children give a fallback value, in the same way as SOMethod's XElement
            // constructor.
            Name = xml.Element(Xml_Property_NameNode) == null ? new XElement(Xml_Property_NameNode).ToString() : xml.Element(Xml_Property_NameNode).Value;
            Type = xml.Element(Xml_Property_TypeNode) == null ? new XElement(Xml_Property_TypeNode).ToString() : xml.Element(Xml_Property_TypeNode).Value;
            Value = xml.Element(Xml_Property_ValueNode) == null ? new XElement(Xml_Property_ValueNode).ToString() : xml.Element(Xml_Property_ValueNode).Value;
        }

        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Always writes all three children; a null property value gives an empty element.
        /// </summary>
        internal XElement GetXml()
        {
            return new XElement(Xml_Property_Node, new XElement(Xml_Property_NameNode, Name),
                                new XElement(Xml_Property_TypeNode, Type),
                                new XElement(Xml_Property_ValueNode, Value));
        }
    }
}
