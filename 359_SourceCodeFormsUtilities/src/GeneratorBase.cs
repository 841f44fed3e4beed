using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using System.Collections.Generic;
using XElement = System.Xml.Linq.XElement;

namespace SourceCode.Forms.Utilities
{
	using Forms.Management;
	using System.Xml.Linq;

	/// <summary>
	/// GeneratorBase class.
	/// </summary>
	public abstract class GeneratorBase
	{
		#region Contructor(s)

		/// <summary>
		/// Class constructor.
		/// </summary>
		protected GeneratorBase() {}

		#endregion

		#region Members: Internal

		/// <summary>
		/// Child element of a Prop node that holds the default value of a control property.
		/// </summary>
		internal const string PROPERTY_INITIAL_VALUE_NAME = "InitialValue";
		/// <summary>
		/// Selects the Prop elements that have an InitialValue child.
		/// </summary>
		internal const string PROPERTY_INITIAL_VALUE_NODE_XPATH = "Prop[InitialValue]";

		#endregion

		#region Members: Private

		private ControlTypeExplorer _controlTypeExplorer;
		/// <summary>
		/// Caches the initial property values of each control type by type GUID, so the property
		/// XML is parsed once per generator.
		/// </summary>
		private readonly IDictionary<Guid, IDictionary<string, string>> _controlTypeInitialValues = new Dictionary<Guid, IDictionary<string, string>>();

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the autogenerator reference.
		/// </summary>
		public AutoGenerator Autogenerator { get; internal set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Gets the control container.
		/// </summary>
		protected abstract IControlContainer ControlContainer { get; }

		/// <summary>
		/// The base implementation is empty and can be extended in the derived classes.
		/// </summary>
		protected virtual void GenerationCompleted() { }

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Gets a reference to the app connection.
		/// </summary>
		protected BaseAPIConnection Connection => this.Autogenerator.FormsManager.Connection;

		/// <summary>
		/// Gets the control type explorer.
		/// </summary>
		/// <value>The control type explorer.</value>
		protected ControlTypeExplorer ControlTypeExplorer
		{
			get
			{
				// Loaded on first use and then reused for the life of this generator.
				if (this._controlTypeExplorer == null)
				{
					this._controlTypeExplorer = this.Autogenerator.FormsManager.GetControlTypes();
				}
				return this._controlTypeExplorer;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Gets the id of the smart object associated with the view.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <returns>Gets the id of the smart object associated with the view.</returns>
		protected Guid GetSmartObjectID(View view)
		{
			// Views without a source, or with a source that is not a SmartObject, give Guid.Empty.
			if (view.Source != null && view.Source.SourceType == Authoring.ViewSourceType.SmartObject)
			{
				return new Guid(view.Source.SourceID);
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Creates the control.
		/// </summary>
		/// <param name="controlName">The control name.</param>
		/// <param name="controlTypeName">The type.</param>
		/// <param name="ensureUniqueName">Ensure unique name.</param>
		/// <returns></returns>
		protected Control CreateControl(string controlName, string controlTypeName, bool ensureUniqueName)
		{
			string uniqueControlName = controlName;

			if (ensureUniqueName)
			{
				uniqueControlName = this.EnsureUniqueControlName(controlName);
			}
			return this.CreateControl(Guid.NewGuid(), uniqueControlName, controlTypeName);
		}

		/// <summary>
		/// Gets the default list method.
		/// </summary>
		/// <param name="objectId">The object id.</param>
		/// <returns></returns>
		protected SmartListMethod GetDefaultListMethod(Guid objectId)
		{
			return this.GetDefaultListMethod(this.Autogenerator.GetSmartObject(objectId));
		}

		/// <summary>
		/// Gets the default list method.
		/// </summary>
		/// <param name="smartObject">The smart object.</param>
		/// <returns></returns>
		protected SmartListMethod GetDefaultListMethod(SmartObject smartObject)
		{
			// A default method marked List wins, even when the cast to SmartListMethod gives null;
			// otherwise the first list method is used, and null only when there are none.
			foreach (DefaultMethod defMethod in smartObject.Default.DefaultMethods)
			{
				if (defMethod.Type == DefaultsMethodType.List)
				{
					return defMethod.Method as SmartListMethod;
				}
			}
			if(smartObject.ListMethods.Count > 0)
			{
				return smartObject.ListMethods[0];
			}
			return null;
		}

		#endregion

		#region Methods: Internal

		internal Control CreateControl(Guid guid, string name, string controlType)
		{
			return this.CreateControl(guid, name, name, controlType);
		}

		internal Control CreateControl(Guid guid, string name, string displayName, string controlType)
		{
			var control = new Control(guid)
			{
				Name = name,
				DisplayName = displayName,
				Type = controlType
			};
			// Every new control gets a ControlName property holding its name and display name.
			control.Properties.Add("ControlName", control.Name, control.Name, control.DisplayName);
			ControlContainer.Controls.Add(control);
			return control;
		}

		/// <summary>
		/// Adds a counter when the name is taken; the count's digit length is passed to
		/// ProcessDisplayName so the suffix can be allowed for, for example a second clash gives
		/// the processed name followed by "2".
		/// </summary>
		internal string EnsureUniqueControlName(string name)
		{
			int count = 0;
			string testDisplayName = NameHelper.ProcessDisplayName(name);
			string testName = testDisplayName;

			while (ControlContainer.Controls.Contains(testName))
			{
				count++;
				int initialLength = count.ToString().Length;
				testDisplayName = NameHelper.ProcessDisplayName(name, initialLength);
				testName = string.Format("{0}{1}", testDisplayName, count);
			}
			return testName;
		}

		public void EnsureInitialControlValues()
		{
			if (this.ControlContainer != null)
			{
				foreach (Control control in this.ControlContainer.Controls)
				{
					var controlTypeInfo = this.ControlTypeExplorer.ControlTypes[control.Type];
					if (controlTypeInfo == null)
					{
						throw new Exception(GetControlTypeNotFoundError(control.Type));
					}
					foreach (var controlProperty in this.GetControlProperties(controlTypeInfo))
					{
						// Adds a type default only when the control has no value for that property
						// and the default is not empty, so values already set are kept.
						if (!control.Properties.Contains(controlProperty.Key) && !string.IsNullOrEmpty(controlProperty.Value))
						{
							control.Properties.Add(controlProperty.Key, controlProperty.Value);
						}
					}
				}
			}
		}

	    private IDictionary<string, string> GetControlProperties(ControlTypeInfo controlTypeInfo)
	    {
            // Attempt to use the cached value first
	        IDictionary<string, string> cachedValues;
	        if (!_controlTypeInitialValues.TryGetValue(controlTypeInfo.Guid, out cachedValues))
	        {
                cachedValues = GetControlPropertiesInternal(controlTypeInfo);
	            _controlTypeInitialValues[controlTypeInfo.Guid] = cachedValues;
	        }
	        return cachedValues;
	    }

	    /// <summary>
	    /// Reads the Prop elements with an InitialValue child into a map from the ID attribute to
	    /// the value text; a later duplicate ID overwrites an earlier one.
	    /// </summary>
	    internal static IDictionary<string, string> GetControlPropertiesInternal(ControlTypeInfo controlTypeInfo)
	    {
            IDictionary<string, string> result = new Dictionary<string, string>();

			// this is our xml that contains the list of control properties
			if (!string.IsNullOrEmpty(controlTypeInfo.Properties))
			{
				XmlDocument xml = XmlHelper.CreateXmlDocument(controlTypeInfo.Properties);
			    if (xml != null && xml.DocumentElement != null)
			    {
			        XmlNodeList nodes = xml.DocumentElement.SelectNodes(PROPERTY_INITIAL_VALUE_NODE_XPATH);
			        if (nodes != null)
			        {
			            foreach (XmlElement node in nodes)
			            {
			                XmlNode value = node.SelectSingleNode(PROPERTY_INITIAL_VALUE_NAME);
			                if (value != null)
			                {
			                    string propName = node.GetAttribute("ID");
			                    result[propName] = value.InnerText;
			                }
			            }
			        }
			    }
			}
            return result;
	    }

		private static Dictionary<string, bool> _controlTypeSupportsFormat = null;
		private static object _controlTypeSupportsFormatLock = new object();

		/// <summary>
		/// Method to determine if a control type supports formatting
		/// </summary>
		/// <param name="controlType">The control type to check</param>
		/// <returns><value>true</value> if the control type supports formatting, <value>false</value> otherwise</returns>
		internal bool ControlTypeSupportsFormat(string controlType)
		{
			// Built once per process from the first generator to call this, and shared by every
			// instance afterwards.
			bool result = false;

			// Use a double-checked lock to store the types that support formatting in the control in a dictionary
			if (_controlTypeSupportsFormat == null)
			{
				lock (_controlTypeSupportsFormatLock)
				{
					if (_controlTypeSupportsFormat == null)
					{
						Dictionary<string, bool> temp = new Dictionary<string, bool>();

						// Loop through the control types, parsing the control styles information to see if the control
						// has a Style with an Element that is a Format element
						foreach (ControlTypeInfo shortControlTypeInfo in ControlTypeExplorer.ControlTypes)
						{
							if (!string.IsNullOrEmpty(shortControlTypeInfo.Styles))
							{
								// Styles is wrapped in a root element so that a fragment with
								// several top-level nodes still parses.
								XDocument lookup = XDocument.Parse(string.Format("<Styles>{0}</Styles>", shortControlTypeInfo.Styles));
								XElement styleWithFormat = null;

								// Find the Styles > Style node
								XElement firstStyleElement = lookup.Element("Styles").Element("Style");
								// Only the first Style element is checked for a Format child.
								if (firstStyleElement != null)
								{
									// Find the Styles > Style > Format node
									styleWithFormat = firstStyleElement.Element("Format");
								}

								// Add the result to the dictionary if the control type has style support
								temp.Add(shortControlTypeInfo.Name, styleWithFormat != null);
							}
							else
							{
								temp.Add(shortControlTypeInfo.Name, false);
							}
						}

						_controlTypeSupportsFormat = temp;
					}
				}
			}

			// Look up the provided control type and return the value indicating style support if available
			if (_controlTypeSupportsFormat != null)
			{
				// The indexer throws KeyNotFoundException for a type name that was not present
				// when the map was built.
				result = _controlTypeSupportsFormat[controlType];
			}

			return result;
		}

		#endregion

		#region internal static methods

		internal static string GetControlTypeNotFoundError(string controlTypeName)
		{
			return string.Format(Properties.Resources.ErrorControlTypeNotFound, controlTypeName);
		}
		
		#endregion
	}
}
