/*
 * Describes a referenced item as named properties held in the base object, read from an element
 * with name and type attributes and written back by GetXml as an itemReference document. Settings
 * are kept both as the elements themselves (EnumSettings) and as a string (Settings). Both output
 * methods prefer the elements and fall back to the string when EnumSettings is null.
 * GetXmlForContextBrowser combines the field with resolver and context details taken from a
 * caller-supplied element into a Context element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows.Browser;
using System.Xml.XPath;
using System.Windows;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class ReferenceField : MVCBaseObject
    {
        /// <summary>
        /// Starts every string property empty and Primary false before any element is read.
        /// </summary>
        public ReferenceField() : base()
        {
            SetProperty("Name", string.Empty);
            SetProperty("Type", string.Empty);
            SetProperty("Settings", string.Empty);
            SetProperty("DisplayName", string.Empty);
            SetProperty("Primary", false);
            SetProperty("DesignTimeItems", null);
        }

        /// <summary>
        /// The name and type attributes are required; missing ones throw when Value is read.
        /// </summary>
        public ReferenceField(XElement element) : this()
        {
            Name = element.Attribute("name").Value;
            Type = element.Attribute("type").Value;
            try
            {
                Settings = element.Element("settings").Elements().ToString();
                // EnumSettings keeps the settings child elements themselves, and GetXml writes
                // these elements out in preference to the Settings string.
                EnumSettings = element.Element("settings").Elements();
            }
            catch
            {
                // The fallback works on a parsed copy of the settings element; EnumSettings is
                // then left unset.
                XElement xml = XElement.Parse(element.Element("settings").ToString());
                Settings = xml.Elements().ToString();
            }

            // Definition and Items are taken from parsed copies, so their elements belong to new
            // trees rather than to the source element; absent children leave them null.
            Definition = element.Element("definition") != null ? XElement.Parse(element.Element("definition").ToString()).Elements() : null;
            Items = element.Element("items") != null ? XElement.Parse(element.Element("items").ToString()).Elements() : null;
            // DisplayName falls back to the name attribute when there is no displayName attribute.
            DisplayName = (element.Attribute("displayName") == null) ? element.Attribute("name").Value : element.Attribute("displayName").Value;
            // Primary is false when the attribute is absent; otherwise bool.Parse accepts "true"
            // or "false" in any case and throws on other text.
            Primary = (element.Attribute("primary") != null) && bool.Parse(element.Attribute("primary").Value);
        }

        #region Public properties
        /// <summary>
        /// The full name of the field.
        /// </summary>
        public string Name
        {
            set
            {
                SetProperty("Name", value);
            }
            get
            {
                return GetPropertyAsString("Name");
            }
        }

        public bool Primary
        {
            set
            {
                SetProperty("Primary", value);
            }
            get
            {
                return GetPropertyAsBoolean("Primary");
            }
        }

        public string DisplayName
        {
            set
            {
                SetProperty("DisplayName", value);
            }
            get
            {
                return GetPropertyAsString("DisplayName");
            }
        }

        public string Type
        {
            set
            {
                SetProperty("Type", value);
            }
            get
            {
                return GetPropertyAsString("Type");
            }
        }

        public IEnumerable<XElement> EnumSettings
        {
            set
            {
                SetProperty("EnumSettings", value);
            }
            get
            {
                return GetPropertyAsXElementEnumarable("EnumSettings");
            }
        }

        public string Settings
        {
            set
            {
                SetProperty("Settings", value);
            }
            get
            {
                return GetPropertyAsString("Settings");
            }
        }

        public IEnumerable<XElement> Definition
        {
            set
            {
                SetProperty("Definition", value);
            }
            get
            {
                return GetPropertyAsXElementEnumarable("Definition");
            }
        }

        public IEnumerable<XElement> Items
        {
            set
            {
                SetProperty("items", value);
            }
            get
            {
                return GetPropertyAsXElementEnumarable("items");
            }
        }

        /// <summary>
        /// Gets the item reference xml.
        /// </summary>
        /// <returns></returns>
        public string GetXml()
        {
            XDocument document = new XDocument();

            XElement element = new XElement("itemReference");

            document.Add(element);

            XAttribute name = new XAttribute("name", Name);

            XAttribute type = new XAttribute("type", Type);

            // Booleans are written lowercase, "true" or "false", which bool.Parse in the
            // constructor reads back.
            XAttribute primary = new XAttribute("primary", Primary.ToString().ToLower());

            XAttribute displayName = new XAttribute("displayName", (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName));

            XElement settingsNode = new XElement("settings");

            XElement designTimeItemsNode = new XElement("items");

            // Attributes are added in the order primary, name, type, displayName.
            element.Add(primary);
            element.Add(name);
            element.Add(type);
            element.Add(displayName);

            // Settings elements are copied in when present; otherwise the Settings string becomes
            // the text of settings, escaped as text rather than parsed as markup.
            if (EnumSettings != null)
            {
                foreach (XElement elem in EnumSettings)
                {
                    settingsNode.Add(elem);
                }
            }
            else
            {
                settingsNode.Value = Settings;
            }

            if (Items != null)
            {
                foreach (XElement @item in Items)
                {
                    designTimeItemsNode.Add(@item);
                }
            }

            element.Add(settingsNode);

            // The items child is written only when it holds at least one element.
            if (designTimeItemsNode != null && designTimeItemsNode.HasElements)
            {
                element.Add(designTimeItemsNode);
            }

            // A non-null but empty Definition still writes an empty definition element.
            if (Definition != null)
            {
                XElement definition = new XElement("definition");
                foreach (XElement elem in Definition)
                {
                    definition.Add(elem);
                }
                element.Add(definition);
            }

            // The XDocument's string form carries no XML declaration.
            return document.ToString();
        }

        /// <summary>
        /// inputDataInfo must contain ResolveAssembly, ResolveClass, Image, ContextPlugin,
        /// ContextAssembly, ContextClass and ContextMethod children; a missing one throws when its
        /// Value is read.
        /// </summary>
        internal string GetXmlForContextBrowser(XElement inputDataInfo)
        {
            XElement element = new XElement("Context");
            string settings = "";
            string definition = "";

            if (EnumSettings != null)
            {
                foreach (XElement elem in EnumSettings)
                {
                    // Elements are concatenated as strings and wrapped in a single root before
                    // the XElement.Parse below.
                    settings += elem.ToString();
                }
            }
            else
            {
                // Here the Settings string is treated as markup and parsed below, unlike in GetXml
                // where it is written as text, so it must be a well-formed fragment.
                settings = Settings;
            }

            if (Definition != null)
            {
                foreach (XElement elem in Definition)
                {
                    definition += elem.ToString();
                }
            }


            element.Add(new XElement("ResolveAssembly", inputDataInfo.Element("ResolveAssembly").Value));
            element.Add(new XElement("ResolveClass", inputDataInfo.Element("ResolveClass").Value));
            // Name falls back to Name when DisplayName is empty, while Title uses DisplayName as
            // it is.
            element.Add(new XElement("Name", (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName)));
            element.Add(new XElement("Title", DisplayName));
            element.Add(new XElement("Image", inputDataInfo.Element("Image").Value));
            element.Add(new XElement("Description", ""));
            element.Add(new XElement("ContextPlugin", inputDataInfo.Element("ContextPlugin").Value));
            element.Add(new XElement("ContextAssembly", inputDataInfo.Element("ContextAssembly").Value));
            element.Add(new XElement("ContextClass", inputDataInfo.Element("ContextClass").Value));
            element.Add(new XElement("ContextMethod", inputDataInfo.Element("ContextMethod").Value));
            element.Add(new XElement("ContextName", Name));
            element.Add(new XElement("ContextType", Type));
            XElement contextData = new XElement("ContextData");
            // settings is wrapped in a single root before parsing, so several elements or none are accepted.
            XElement settingsNode = new XElement("settings", XElement.Parse("<settings>" + settings + "</settings>").Nodes());
            contextData.Add(settingsNode);

            // Unlike GetXml, an empty or null Definition leaves out the definition element
            // entirely.
            if (!string.IsNullOrEmpty(definition))
            {
                XElement definitionNode = new XElement("definition", XElement.Parse("<definition>" + definition + "</definition>").Nodes());
                contextData.Add(definitionNode);
            }

            element.Add(contextData);
            // An empty Fields element closes the Context.
            element.Add(new XElement("Fields", ""));

            return element.ToString();
        }

        #endregion
    }
}
