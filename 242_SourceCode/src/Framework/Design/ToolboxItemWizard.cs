using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
#pragma warning disable 618
using System.ComponentModel.Design.Serialization;
#pragma warning restore 618
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using SourceCode.Configuration;

namespace SourceCode.Framework.Design
{
	using SerializationInfo = System.Runtime.Serialization.SerializationInfo;

	/// <summary>
	/// An instance of a <see cref="System.Drawing.Design.ToolboxItem"/> that lets you load an Type descending from a class that inherits from <see cref="IWizard"/>
	/// </summary>
	[Serializable]
	public sealed class ToolboxItemWizard : ToolboxItem, System.IDisposable
	{
		#region Private Members

		/// <summary>
		/// Toolbox entry that remembers a wizard type and creates it through its WizardElement
		/// configuration, applying name, category and custom settings.
		/// </summary>
		private WizardElement _wizardElement;
		private Type _type;
		private string _targetDesigner;
		private string _name = null;
		private string _category = null;
		private string _category2 = null;
		private Dictionary<string, string> _settings = new Dictionary<string, string>();

		#endregion

		/// <summary>
		/// Deserialize the specified information.
		/// </summary>
		/// <param name="information">The <see cref="SerializationInfo"/>.</param>
		/// <param name="context">The <see cref="StreamingContext"/>.</param>
		internal ToolboxItemWizard(SerializationInfo information, StreamingContext context)
		{
			Deserialize(information, context);
			// TargetDesigner is read only when the stream holds more than 13 members, since older
			// streams lack it and GetString would throw.
			if (information.MemberCount > 13)
			{
				_targetDesigner = information.GetString("TargetDesigner");
			}

			string wizardSettingsXml = string.Empty;

			try
			{
				// default name and category
				_name = information.GetString("Name");
				_category = information.GetString("Category");

				// Load Wizard Element Settings
				wizardSettingsXml = information.GetString("WizardElementSettings");
			}
			catch (SerializationException)
			{
				// This exception bubbles from .GetString when a specific member is
				// missing from the serialization data
			}

			// Load settings into a generic dictionary
			_settings = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(wizardSettingsXml))
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver keeps the settings XML from pulling in external entities or DTDs
				// while it is parsed.
				doc.XmlResolver = null;
				doc.LoadXml(wizardSettingsXml);
				string xPath = string.Format("WizardElementSettings/Setting");
				foreach (XmlNode setting in doc.SelectNodes(xPath))
				{
					// Each Setting needs a Key attribute, or this throws NullReferenceException; a
					// repeated key makes Add throw ArgumentException.
					_settings.Add(setting.Attributes["Key"].Value, setting.InnerText);
				}
			}

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolboxItemWizard"/> class.
		/// </summary>
		public ToolboxItemWizard() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolboxItemWizard"/> class that loads a
		/// specified <see cref="System.Type"/>.  The <see cref="DisplayName"/> will be populated with either a <see cref="DisplayNameAttribute"/>, or the <see cref="Type.Name"/>.
		/// </summary>
		/// <param name="type">The <see cref="System.Type"/> to load.</param>
		public ToolboxItemWizard(Type type)
			: base(type)
		{
			if (type == null)
			{
				throw new Exception("Invalid Type");
			}

			_type = type;
			DisplayName = GetDisplayName(type);
		}

		#region Properties

		/// <summary>
		/// Gets or sets the name for the wizard provider entry in the configuration file.         
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				// CheckUnlocked throws once the toolbox item is locked, so these values are fixed
				// after locking.
				CheckUnlocked();
				_name = value;
			}
		}

		/// <summary>
		/// Gets or sets the category displayed in the configuration editor.
		/// </summary>
		public string Category
		{
			get { return _category; }
			set
			{
				CheckUnlocked();
				_category = value;
			}
		}

		/// <summary>
		/// Gets or sets the secondary category displayed in the configuration editor.
		/// </summary>
		public string Category2
		{
			get { return _category2; }
			set
			{
				CheckUnlocked();
				_category2 = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this wizard type is licensed.
		/// </summary>
		/// <value>
		/// <c>true</c> if [licensed]; otherwise, <c>false</c>.
		/// </value>
		public bool Licensed
		{
			get
			{
				// Loads and caches the WizardElement on first access, so this getter can throw if
				// the type has no matching configuration.
				LookupWizardType();
				return _wizardElement.Licensed;
			}

		}

		/// <summary>
		/// Gets the component type for this item.
		/// </summary>
		/// <returns>Resources.PersistableObjectComponentType.</returns>
		public override string ComponentType
		{
			get { return Resources.PersistableObjectComponentType; }
		}

		/// <summary>
		/// Gets or sets the class assembly-qualified name of the <see cref="IDesigner"/> that provides runtime design-time behavior for this object within a design-time environment (typically a visual designer).
		/// </summary>
		public string TargetDesigner
		{
			get { return _targetDesigner; }
			set
			{
				CheckUnlocked();
				_targetDesigner = value;
			}
		}

		/// <summary>
		/// Allows for custom param types
		/// </summary>
		public Dictionary<string, string> Settings
		{
			get { return _settings; }
			set
			{
				CheckUnlocked();
				_settings = value;
			}
		}
		#endregion


		/// <summary>
		/// Creates an instance of the type wrapped inside this <see cref="ToolboxItemWizard"/>.
		/// </summary>
		public IWizard CreateWizardInstance()
		{
			// Must come before the updates, which do nothing while _wizardElement is null.
			LookupWizardType();

			//Import Wizard Element default settings
			if (!string.IsNullOrEmpty(_name))
			{
				// Custom Settings are applied last, so a "name" or "category" key in Settings wins
				// over the Name and Category properties.
				UpdateWizardElementSetting("name", _name);
			}

			if (!string.IsNullOrEmpty(_category))
			{
				UpdateWizardElementSetting("category", _category);
			}

			if (Settings != null)
			{
				foreach (KeyValuePair<string, string> setting in Settings)
				{
					UpdateWizardElementSetting(setting.Key, setting.Value);
				}
			}
			// The shared cached WizardElement is changed in place, so settings carry over to every
			// later instance made from this item.
			IWizard wizard = _wizardElement.CreateInstance() as IWizard;
			wizard.Definition.RegisteredItem = _wizardElement;

			return wizard;
		}


		#region Private Methods

		private String GetDisplayName(Type type)
		{

			try
			{
				object[] attributes = type.GetCustomAttributes(typeof(DisplayNameAttribute), true);
				DisplayNameAttribute display = null;
				if (attributes.Length > 0)
				{
					display = attributes[0] as DisplayNameAttribute;
				}

				if (display != null)
				{
					return display.DisplayName;
				}

				return type.Name;
			}
			catch
			{
				return type.Name;
			}
		}

		private void LookupWizardType()
		{
			if (_wizardElement == null)
			{

				// Uses the AssemblyName and TypeName kept by the base ToolboxItem; the type must
				// have a ConfigurationNameAttribute whose name is registered in
				// ConfigurationManager.Wizards.
				object[] wizardAttributes = Assembly.Load(AssemblyName).GetType(TypeName).GetCustomAttributes(typeof(ConfigurationNameAttribute), true);
				ConfigurationNameAttribute configurationNameAttribute = null;

				if (wizardAttributes.Length > 0)
				{
					configurationNameAttribute = wizardAttributes[0] as ConfigurationNameAttribute;
				}

				if (configurationNameAttribute == null)
				{
					throw new Exception(Resources.ErrorWizardConfigurationNameNotFound);
				}

				_wizardElement = ConfigurationManager.Wizards[configurationNameAttribute.Name];

				if (_wizardElement == null)
				{
					throw new Exception(Resources.ErrorWizardConfigurationNameNotFound);
				}
			}
		}

		private void UpdateWizardElementSetting(string key, string value)
		{
			if (_wizardElement == null)
				return;

			// Remove then Add, so an existing key is replaced instead of making Add throw.
			_wizardElement.Settings.Remove(key);
			_wizardElement.Settings.Add(key, value);
		}

		private string WizardElementXmlSettings()
		{
			System.IO.StringWriter sw = new System.IO.StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.WriteStartElement("WizardElementSettings");
			foreach (KeyValuePair<string, string> setting in Settings)
			{
				xw.WriteStartElement("Setting");
				xw.WriteAttributeString("Key", setting.Key);
				// Values are written as CDATA, and the loading constructor reads them back through
				// InnerText.
				xw.WriteCData(setting.Value);
				xw.WriteEndElement();
			}
			xw.WriteEndElement();
			return sw.ToString();
		}
		#endregion

		#region ToolboxItem Overrides

		protected override void Serialize(SerializationInfo info, StreamingContext context)
		{
			base.Serialize(info, context);
			info.AddValue("Category", _category);
			info.AddValue("Name", _name);

			if (Settings != null)
			{
				string settingsXml = WizardElementXmlSettings();
				info.AddValue("WizardElementSettings", settingsXml);
			}

			// TargetDesigner is always written, which pushes the member count above the 13 the
			// deserializing constructor checks for.
			info.AddValue("TargetDesigner", _targetDesigner);
		}

		/// <summary>
		/// Creates one or more instances of the class represented by this <see cref="ToolboxItemWizard"/>.
		/// </summary>
		/// <param name="host">The <see cref="IDesignerHost"/> to use when instantiating the class.</param>
		protected override IComponent[] CreateComponentsCore(IDesignerHost host)
		{
			return base.CreateComponentsCore(host);
		}

		/// <summary>
		/// Creates one or more instances of the class represented by this <see cref="ToolboxItemWizard"/>.
		/// </summary>
		/// <param name="host">The <see cref="IDesignerHost"/> to use when instantiating the class.</param>
		/// <param name="defaultValues">A dictionary of default values for one or more properties of the class.</param>
		protected override IComponent[] CreateComponentsCore(IDesignerHost host, IDictionary defaultValues)
		{
			return base.CreateComponentsCore(host, defaultValues);
		}

		#endregion

		#region IDisposable Members

		private void Dispose(bool disposing)
		{
			_wizardElement = null;
			_type = null;
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
