using System;
using System.Xml;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Design;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Represents a single item reference field part.
	/// </summary>
	public class ItemReferenceFieldPart : SmartObjectFieldPart
	{
		/// <summary>
		/// Fixed id returned by ResolverId for this part type.
		/// </summary>
		private const string _itemReferenceFieldPartResolverId = "DCAB9253-08BC-4B14-A7B8-AD1D972642D9";

		#region Memebers

		private List<SmartObjectFieldPart> _smartObjectFieldParts;
		private string _itemReferenceName;
		private string _itemReferenceDisplayName;
		private string _itemReferenceType;
		private string _itemReferenceSettings;
		private string _runtimeProperty;
		private string _runtimePropertyFriendlyName;
		
		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemReferenceFieldPart"/> class.
		/// </summary>
		public ItemReferenceFieldPart()
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemReferenceFieldPart"/> class.
		/// </summary>
		/// <param name="itemReferenceName">Name of the item reference.</param>
		/// <param name="itemReferenceSettings">The item reference settings.</param>
		/// <param name="itemReferenceDisplayName">Display name of the item reference.</param>
		/// <param name="itemReferenceType">Type of the item reference.</param>
		/// <param name="runtimeProperty">The runtime property.</param>
		/// <param name="runtimePropertyFriendlyName">Name of the runtime property friendly.</param>
		public ItemReferenceFieldPart(string itemReferenceName, string itemReferenceSettings, string itemReferenceDisplayName, string itemReferenceType, 
			string runtimeProperty, string runtimePropertyFriendlyName)
			: this()
		{
			_itemReferenceName = itemReferenceName;
			_itemReferenceName = itemReferenceName;
			_itemReferenceDisplayName = itemReferenceDisplayName;
			_itemReferenceType = itemReferenceType;
			_itemReferenceSettings = itemReferenceSettings;
			_runtimeProperty = runtimeProperty;
			_runtimePropertyFriendlyName = runtimePropertyFriendlyName;
			// IsList and IsListMethod are derived from the settings XML.
			SetListTypeFromSettings();
		}

		/// <summary>
		/// Parses the settings XML, so XmlDocument.LoadXml throws XmlException when non-empty
		/// settings are not well-formed. A methodType of "list" in any case sets both list flags,
		/// e.g.
		/// &lt;settings&gt;&lt;method&gt;&lt;methodType&gt;List&lt;/methodType&gt;&lt;/method&gt;&lt;/settings&gt;.
		/// Otherwise both flags are cleared.
		/// </summary>
		private void SetListTypeFromSettings()
		{
			bool isList = false;
			if (!string.IsNullOrEmpty(_itemReferenceSettings))
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(_itemReferenceSettings);
				XmlNode methodType = doc.SelectSingleNode("settings/method/methodType");
				if (methodType != null && !string.IsNullOrEmpty(methodType.InnerText) && methodType.InnerText.Equals("list", StringComparison.InvariantCultureIgnoreCase))
				{
					isList = true;
				}
			}
			IsList = isList;
			this.IsListMethod = isList;
		}

		#endregion

		#region Internal Methods

		private string GetItemReferenceFriendlyName()
		{
			return _itemReferenceDisplayName;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the item reference.
		/// </summary>
		/// <value>The name of the item reference.</value>
		public string ItemReferenceName
		{
			get { return _itemReferenceName; }
			set { _itemReferenceName = value; }
		}
		
		/// <summary>
		/// Gets or sets the display name of the item reference.
		/// </summary>
		/// <value>The display name of the item reference.</value>
		public string ItemReferenceDisplayName
		{
			get { return _itemReferenceDisplayName; }
			set { _itemReferenceDisplayName = value; }
		}
	
		/// <summary>
		/// Gets or sets the type of the item reference.
		/// </summary>
		/// <value>The type of the item reference.</value>
		public string ItemReferenceType
		{
			get { return _itemReferenceType; }
			set { _itemReferenceType = value; }
		}

		/// <summary>
		/// Gets or sets the item reference runtime property.
		/// </summary>
		/// <value>The item reference runtime property.</value>
		public string ItemReferenceRuntimeProperty
		{
			get { return _runtimeProperty; }
			set { _runtimeProperty = value; }
		}

		/// <summary>
		/// Gets or sets the item reference runtime property friendly name.
		/// </summary>
		/// <value>The item reference runtime property friendly name.</value>
		public string ItemReferenceRuntimePropertyFriendlyName
		{
			get { return _runtimePropertyFriendlyName; }
			set { _runtimePropertyFriendlyName = value; }
		}

		/// <summary>
		/// Gets or sets the item reference settings.
		/// </summary>
		/// <value>The item reference settings.</value>
		public string ItemReferenceSettings
		{
			get { return _itemReferenceSettings; }
			set 
			{
				_itemReferenceSettings = value;
				// Assigning settings re-derives the list flags.
				SetListTypeFromSettings();
			}
		}

		#endregion

		#region Protected Properties

		/// <summary>
		/// Gets the resolver id.
		/// </summary>
		/// <value>The resolver id.</value>
		protected override string ResolverId
		{
			get { return _itemReferenceFieldPartResolverId; }
		}

		#endregion

		#region Overridden Methods

		public override string Description
		{
			get
			{
				// The description shown is the design-time method signature.
				return DesignTimeValue;
			}
		}

		public override string Text
		{
			get
			{
				// Display name, then runtime property friendly name, e.g. "Order" and "Total" give
				// "Order.Total".
				return string.Format("{0}.{1}", _itemReferenceDisplayName, _runtimePropertyFriendlyName);
			}
		}

		public override string DesignTimeValue
		{
			get
			{
				// Formats the method as ObjectName.MethodName(MethodType), e.g.
				// "Order.Load(Read)". Empty when the settings name no method.
				SOSettings settings = new SOSettings(_itemReferenceSettings);
				if (settings.Method != null)
				{
					return string.Format("{0}.{1}({2})", settings.Method.ObjectName, settings.Method.MethodName, settings.Method.MethodType);
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Builds
		/// &lt;Properties&gt;&lt;Name&gt;…&lt;/Name&gt;&lt;Prop&gt;…&lt;/Prop&gt;&lt;/Properties&gt;.
		/// Any list options XML is appended after Prop.
		/// </summary>
		public override string OnGetGetRuntimeData()
		{
			XmlDocument doc = new XmlDocument();

			XmlElement Properties = doc.CreateElement("Properties");
			doc.AppendChild(Properties);

			// Name
			XmlElement Name = doc.CreateElement("Name");
			XmlText NameText = doc.CreateTextNode(this._itemReferenceName);
			Name.AppendChild(NameText);
			Properties.AppendChild(Name);

			// Prop
			XmlElement Prop = doc.CreateElement("Prop");
			XmlText PropText = doc.CreateTextNode(this._runtimeProperty);
			Prop.AppendChild(PropText);
			Properties.AppendChild(Prop);

			// Add option element
			if (IsListOptionsSet)
			{
				// Add parts
				string optionsData = GetListOptionsData();
				if (!string.IsNullOrEmpty(optionsData))
				{
					XmlDocumentFragment docFragment = doc.CreateDocumentFragment();
					// The options data is parsed as XML markup, so it must be a well-formed
					// fragment or InnerXml throws.
					docFragment.InnerXml = optionsData;
					Properties.AppendChild(docFragment);
				}
			}

			return doc.OuterXml;
		}

		public override string OnGetSetRuntimeData()
		{
			// Impossible to update setting to a specific property
			return string.Empty;
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			if (_smartObjectFieldParts != null && _smartObjectFieldParts.Count > 0)
			{
				// Nested parts are stored as a count plus keys numbered from 1, e.g.
				// SmartObjectFieldPart_1 to SmartObjectFieldPart_3 for three parts. OnLoad reads
				// the same keys.
				content.SetProperty("SmartObjectFieldPartCount", _smartObjectFieldParts.Count);
				int index = 1;
				foreach (SmartObjectFieldPart part in _smartObjectFieldParts)
				{
					content.SetProperty("SmartObjectFieldPart_" + index, part);
					index++;
				}
			}
			
			// Null or empty values are not written. OnLoad leaves those fields unchanged when the
			// property is absent.
			if (!string.IsNullOrEmpty(_itemReferenceName))
				content.SetProperty("ItemReferenceName", _itemReferenceName);

			if (!string.IsNullOrEmpty(_itemReferenceDisplayName))
				content.SetProperty("ItemReferenceDisplayName", _itemReferenceDisplayName);

			if (!string.IsNullOrEmpty(_itemReferenceType))
				content.SetProperty("ItemReferenceType", _itemReferenceType);

			if (!string.IsNullOrEmpty(_runtimeProperty))
				content.SetProperty("RuntimeProperty", _runtimeProperty);

			if (!string.IsNullOrEmpty(_runtimePropertyFriendlyName))
				content.SetProperty("RuntimePropertyFriendlyName", _runtimePropertyFriendlyName);

			if (!string.IsNullOrEmpty(_itemReferenceSettings))
				content.SetProperty("Settings", _itemReferenceSettings);

			base.OnSave(content);
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			// Base state is loaded first, although OnSave writes it last. The keys are read by
			// name, so the order does not affect the result.
			base.OnLoad(content);

			if (content.HasProperty("SmartObjectFieldPartCount"))
			{
				int count = content.GetPropertyAsInteger("SmartObjectFieldPartCount");
				_smartObjectFieldParts = new List<SmartObjectFieldPart>();

				for (int i = 1; i <= count; i++)
				{
					_smartObjectFieldParts.Add((SmartObjectFieldPart)content.GetPropertyAsPersistableObject(
						"SmartObjectFieldPart_" + i));
				}
			}

			if (content.HasProperty("ItemReferenceName"))
				_itemReferenceName = content.GetPropertyAsString("ItemReferenceName");

			if (content.HasProperty("ItemReferenceDisplayName"))
				_itemReferenceDisplayName = content.GetPropertyAsString("ItemReferenceDisplayName");
			
			if (content.HasProperty("ItemReferenceType"))
				_itemReferenceType = content.GetPropertyAsString("ItemReferenceType");

			if (content.HasProperty("RuntimeProperty"))
				_runtimeProperty = content.GetPropertyAsString("RuntimeProperty");

			if (content.HasProperty("RuntimePropertyFriendlyName"))
				_runtimePropertyFriendlyName = content.GetPropertyAsString("RuntimePropertyFriendlyName");
			
			// Assigns the field directly, bypassing the ItemReferenceSettings setter, so
			// SetListTypeFromSettings does not run on load.
			if (content.HasProperty("Settings"))
				_itemReferenceSettings = content.GetPropertyAsString("Settings");
		}

		public override T Clone<T>()
		{
			// Nested parts are cloned one by one, so the clone owns its own copies. Disposing
			// either object leaves the other's nested parts intact.
			ItemReferenceFieldPart part = base.Clone<ItemReferenceFieldPart>();

			if (this._smartObjectFieldParts != null)
			{
				part._smartObjectFieldParts = new List<SmartObjectFieldPart>();
				foreach (SmartObjectFieldPart p in _smartObjectFieldParts)
				{
					part._smartObjectFieldParts.Add(p.Clone<SmartObjectFieldPart>());
				}
			}

			part._itemReferenceName = _itemReferenceName;
			part._itemReferenceDisplayName = _itemReferenceDisplayName;
			part._itemReferenceType = _itemReferenceType;
			part._runtimeProperty = _runtimeProperty;
			part._runtimePropertyFriendlyName = _runtimePropertyFriendlyName;
			part._itemReferenceSettings = _itemReferenceSettings;

			return part as T;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// This part owns its nested parts and disposes each one before dropping the list.
				if (_smartObjectFieldParts != null)
				{
					foreach (SmartObjectFieldPart p in _smartObjectFieldParts)
					{
						p.Dispose();
					}

					_smartObjectFieldParts.Clear();
					_smartObjectFieldParts = null;
				}
			}
		}

		protected override ValidationErrorCollection Validate()
		{
			return base.Validate();
		}

		#endregion
	}
}
