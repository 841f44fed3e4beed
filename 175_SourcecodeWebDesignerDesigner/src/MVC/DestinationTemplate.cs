/*
 * Models a destination that can be dragged from the ribbon, built on ContextRuleTemplate. One
 * constructor copies an existing context rule template and fills defaults ("data" for display and
 * context type, "user" for destination type, "SO" for resolver). The others take explicit values
 * and chain into the fullest overload. The Xml property serializes the entry as a Field element.
 * IsTheSameAs matches entries on name, type and label only.
 */
using System;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class DestinationTemplate : ContextRuleTemplate, IRibbonDragDropItem
	{
		private string _name;
		private string _type;
		private string _email;
		private string _label;
		private string _resolver;
		private string _displayName;
		private int _id;
		private ContextTemplatePlugin _plugin;
		private string _data;
		private string _displayType;
		private string _destinationType;
		private string _imageName;
		private string _destinationXml;

		/// <summary>
		/// Id is fixed at -1 here; the other constructors take it from the caller. The name uses
		/// SpecialTitle when it is set, otherwise Title.
		/// </summary>
		public DestinationTemplate(ContextRuleTemplate contextRuleTemplate)
			: base(contextRuleTemplate.ResolverClass, contextRuleTemplate.ImageName, contextRuleTemplate.Xml)
		{
			_id = -1;
			_name = string.IsNullOrEmpty(contextRuleTemplate.SpecialTitle) ? contextRuleTemplate.Title : contextRuleTemplate.SpecialTitle;
			// Display type falls back to ContextType, then to "data".
			_displayType = !string.IsNullOrEmpty(contextRuleTemplate.DisplayType) ? contextRuleTemplate.DisplayType : (!string.IsNullOrEmpty(contextRuleTemplate.ContextType) ? contextRuleTemplate.ContextType : "data");
			_destinationType = !string.IsNullOrEmpty(contextRuleTemplate.DestinationType) ? contextRuleTemplate.DestinationType : (!string.IsNullOrEmpty(contextRuleTemplate.DestinationType) ? contextRuleTemplate.DestinationType : "user");
			_type = !string.IsNullOrEmpty(contextRuleTemplate.ContextType) ? contextRuleTemplate.ContextType : "data";
			_email = string.Empty;
			_label = string.Empty;
			_displayName = _name;
			_resolver = !string.IsNullOrEmpty(contextRuleTemplate.ResolverClass) ? contextRuleTemplate.ResolverClass : "SO";
			_extradata = !string.IsNullOrEmpty(contextRuleTemplate.ExtraData) ? contextRuleTemplate.ExtraData : string.Empty;
			// The drag data comes from the source template's HTML drag data, not from this
			// object's Xml.
			_data = contextRuleTemplate.GetHtmlDragData();
			_imageName = contextRuleTemplate.ImageName;
			// A plugin is created only when the source has PluginXml; ExtraData becomes its init
			// data and its user data starts empty.
			if (!string.IsNullOrEmpty(contextRuleTemplate.PluginXml))
			{
				_plugin = new ContextTemplatePlugin(contextRuleTemplate.PluginXml, contextRuleTemplate.ExtraData, string.Empty, contextRuleTemplate.ImageName);
			}
			else
			{
				_plugin = null;
			}
			_destinationXml = string.Empty;
		}

		/// <summary>
		/// Builds a new ContextRuleTemplate on every read from the resolver, the image and the
		/// current Xml, so changes to the returned object do not reach this instance.
		/// </summary>
		public ContextRuleTemplate ContextRuleTemplate
		{
			get
			{
				return new ContextRuleTemplate(_resolver, _imageName, this.Xml);
			}
		}

		/// <summary>
		/// Defaults destinationType to "user" and destinationXml to empty.
		/// </summary>
		public DestinationTemplate(int id, string name, string displayName, string type, string displayType, string email, string label, string resolver, string data, ContextTemplatePlugin plugin, string imageName)
			: this(id, name, displayName, type, displayType, "user", email, label, resolver, data, plugin, imageName, string.Empty)
		{
		}

		public DestinationTemplate(int id, string name, string displayName, string type, string displayType, string destinationType, string email, string label, string resolver, string data, ContextTemplatePlugin plugin, string imageName)
			: this(id, name, displayName, type, displayType, destinationType, email, label, resolver, data, plugin, imageName, string.Empty)
		{
		}

		/// <summary>
		/// _extradata is not set on this path, so Xml emits an empty ExtraData element.
		/// </summary>
		public DestinationTemplate(int id, string name, string displayName, string type, string displayType, string destinationType, string email, string label, string resolver, string data, ContextTemplatePlugin plugin, string imageName, string destinationXml)
			: base(name, displayName, displayType, destinationType, type, string.Empty, imageName, string.Empty, resolver)
		{
			_destinationXml = destinationXml;
			_displayName = displayName;
			_data = data;
			_id = id;
			_label = label;
			_name = name;
			_email = email;
			_type = type;
			_resolver = resolver;
			_plugin = plugin;
			_displayType = displayType;
			_destinationType = destinationType;
			_imageName = imageName;
		}

		public string DestinationXml
		{
			get
			{
				return _destinationXml;
			}
		}

		public int Id
		{
			get { return _id; }
		}

		public string Resolver
		{
			get { return _resolver; }
		}

		public string Label
		{
			get { return _label; }
		}

		public string Name
		{
			get { return _name; }
		}

		public override string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string DisplayType
		{
			get
			{
				return _displayType;
			}
		}

		public string DestinationType
		{
			get
			{
				// Null or empty maps to "user", matching the constructor defaults.
				return string.IsNullOrEmpty(_destinationType) ? "user" : _destinationType;
			}
		}

		public string DisplayName
		{
			get
			{
				// Falls back to the text after the last backslash, for example "ABC\\smith" gives
				// "smith". A name without a backslash is returned whole, because LastIndexOf gives
				// -1 and the substring starts at 0.
				if (string.IsNullOrEmpty(_displayName))
				{
					return _name.Substring(_name.LastIndexOf('\\') + 1);
				}
				return _displayName;
			}
			set
			{
				_displayName = value;
			}
		}

		public string Email
		{
			get { return _email; }
		}

		public string Data
		{
			get { return _data; }
		}

		public string ImageName
		{
			get { return _imageName; }
		}

		public ContextTemplatePlugin Plugin
		{
			get { return _plugin; }
		}

		private string _extradata;
		public string Xml
		{
			get
			{
				// The Field element carries drag="true"; Type and ContextType are both written
				// from _type.
				XElement @field = new XElement("Field");
				@field.Add(new XAttribute("drag", true));
				@field.Add(new XElement("Name", _name));
				@field.Add(new XElement("Title"), _name);
				@field.Add(new XElement("DisplayType", _displayType));
				@field.Add(new XElement("DestinationType", _destinationType));
				@field.Add(new XElement("Type", _type));
				@field.Add(new XElement("ContextType", _type));
				@field.Add(new XElement("Image", _imageName));
				@field.Add(new XElement("ExtraData", _extradata));
				@field.Add(new XElement("Resolver", _resolver));
				return @field.ToString();
			}
		}

		internal bool IsTheSameAs(DestinationTemplate destinationTemplate)
		{
			// All three of Name, Type and Label must match under current-culture, case-insensitive
			// comparison; email, id and display name are ignored.
			return (string.Compare(Name, destinationTemplate.Name, StringComparison.CurrentCultureIgnoreCase) == 0 &&
					string.Compare(Type, destinationTemplate.Type, StringComparison.CurrentCultureIgnoreCase) == 0 &&
					string.Compare(Label, destinationTemplate.Label, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		internal bool IsTheSameAs(Destination destination)
		{
			return (string.Compare(Name, destination.Name, StringComparison.CurrentCultureIgnoreCase) == 0 &&
				string.Compare(Type, destination.Type, StringComparison.CurrentCultureIgnoreCase) == 0 &&
				string.Compare(Label, destination.Label, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		#region IRibbonDragDropItem Members

		/// <summary>
		/// The ribbon description shows the email address.
		/// </summary>
		public string Description
		{
			get { return Email; }
		}

		public string Image
		{
			get { return string.Empty; }
		}

		#endregion
	}
}
