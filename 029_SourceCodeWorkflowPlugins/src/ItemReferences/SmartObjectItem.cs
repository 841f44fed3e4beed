/*
 * Builds the children of an item-reference node in the object browser from lists of SmartObject
 * properties. OnLoadItems reads the ItemReferences XML field of the enclosing process and looks up
 * this reference's settings by name. It then takes properties from one source: the live
 * SmartObject server, the reference's XML Definition, or a single preset property. Both
 * GetSmartProperties overloads return PropertyDisplayType entries, and OnLoadItems turns each one
 * into a SmartObjectItemProperty child. Errors inside their try blocks give a shorter or empty
 * list instead of an exception.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.ObjectBrowser;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Plugins.DataBrowser;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Hosting.Client.BaseAPI;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Client;
using System.Xml.Linq;
using SourceCode.Workflow.Plugins.UI;
using SourceCode.Workflow.WizardFramework;
using System.Xml.XPath;
using SourceCode.Workflow.Design;
using SOSettings = SourceCode.Workflow.ItemReferences.SmartObjectItem.SOSettings;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    /// <summary>
    /// The ObjectBrowser item used to represent an workflow ItemReference
    /// </summary>
    public class SmartObjectItem : ItemBase
    {
        /// <summary>
        /// Process given to the constructor and passed to each SmartObjectItemProperty child;
        /// OnLoadItems finds its own process from the plugin context rather than using this one.
        /// </summary>
        Authoring.Process _process;
        /// <summary>
        /// Create new instance of the ObjectBrowser item used to represent an workflow ItemReference
        /// </summary>
        public SmartObjectItem(ObjectBrowserPlugin plugin, Authoring.Process process, ItemReference itemReference)
            : base(plugin, itemReference)
        {
            _process = process;
            // Registers the collapsed and expanded images under fixed keys in the plugin's two
            // image collections.
            Helpers.EnsureImage(plugin.CollapsedImages, "ItemRefrencesSmartObjectItemCollapsed", ItemReferenceResources.MultipleValue16_21, typeof(SmartObjectItem));
            Helpers.EnsureImage(plugin.Images, "ItemRefrencesSmartObjectItemExpanded", ItemReferenceResources.MultipleValue16_2_expand1, typeof(SmartObjectItem));
        }
        /// <summary>
        /// Dispose of the ObjectBrowser item used to represent an workflow ItemReference
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Drops the process reference after the base class has disposed.
            _process = null;
        }
        /// <summary>
        /// Adds a list of ItemReferenceProperties to the SmartObjectItem, sourced from the smartobject service
        /// </summary>
        protected override void OnLoadItems()
        {
            // Finds the enclosing process from the plugin's current context; if there is no
            // process or no ItemReferences XML field, no children are added.
            Authoring.Process process = DataBrowser.DataBrowserPlugin.FindContainer<Authoring.Process>(ObjectBrowserPlugin.Context);
            if (process != null && process.XmlFields.Contains("ItemReferences"))
            {
                SOItemReferenceManager soBoxManager = new SOItemReferenceManager(process.XmlFields["ItemReferences"].Value);
                // Settings are keyed by this reference's Name within the ItemReferences XML.
                var settings = soBoxManager.GetSettings(this.ItemReference.Name);
                // Source priority is a configured SmartObject name first, then a stored
                // Definition, then a preset property; only the first that applies is used.
                if (settings.Method != null && !string.IsNullOrEmpty(settings.Method.ObjectName)) //If setttings has SO details then get properties from API
                {
                    // Queries the SmartObject server; this can throw if the connection cannot be
                    // created or opened.
                    foreach (var val in GetSmartProperties(settings))
                    {
                        Items.Add(new SmartObjectItemProperty(_process, ObjectBrowserPlugin, ItemReference, val.Type, val.DisplayName, val.Name));
                    }
                }
                else if (!string.IsNullOrEmpty(this.ItemReference.Definition))//If Definition is available then loaded the properties from XML
                {
                    // Reads properties from the reference's own XML definition without contacting
                    // the server.
                    foreach (var val in GetSmartProperties(settings, this.ItemReference.Definition))
                    {
                        Items.Add(new SmartObjectItemProperty(_process, ObjectBrowserPlugin, ItemReference, val.Type, val.DisplayName, val.Name));
                    }
                }
                else if (settings.Property != null) //if preset property then use
                {
                    // A preset property is added as Text, with its name used as both the display
                    // name and the runtime name.
                    Items.Add(new SmartObjectItemProperty(_process, ObjectBrowserPlugin, ItemReference, PropertyType.Text, settings.Property.Name, settings.Property.Name));                    
                }
            }
            // Runs after the children are added on every path, including when nothing was added.
            base.OnLoadItems();
        }

        /// <summary>
        /// Creates a SmartObject Server connection
        /// </summary>
        /// <returns>SmartObject Server Connection</returns>
        public SmartObjectClientServer CreateSOConnection()
        {

            // CreateConnection must run before Connection is used; the caller owns the open
            // connection and must close it, as GetSmartProperties does in its finally block.
            SmartObjectClientServer soConn = new SmartObjectClientServer();
            soConn.CreateConnection();
            soConn.Connection.Open(DesignHelper.GetSmartObjectServerConnectionString());
            return soConn;
        }
        
        /// <summary>
        /// Gets the list of smart properties by inspecting the soobject
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>List of properties</returns>
        private List<PropertyDisplayType> GetSmartProperties(SourceCode.Workflow.ItemReferences.SmartObjectItem.SOSettings settings)
        {
            List<PropertyDisplayType> props = new List<PropertyDisplayType>();
            // Created outside the try, so a failure to connect is not swallowed here and
            // propagates to OnLoadItems.
            SmartObjectClientServer soConn = CreateSOConnection();

            try
            {
                // An empty ObjectName leaves the list empty.
                if (!string.IsNullOrEmpty(settings.Method.ObjectName))
                {
                    using (SmartObject so = soConn.GetSmartObject(settings.Method.ObjectName))
                    {
                        SmartMethodBase method = null;
                        if (!string.IsNullOrEmpty(settings.Method.MethodName))
                        {
                            // Single throws when no method has this name, or when more than one
                            // does; the catch below then yields an empty list.
                            method = so.AllMethods.Single(tmp => tmp.Name == settings.Method.MethodName);
                        }
                        else
                        {
                            //Fall back to the read method when no method type is set
                            if (string.IsNullOrEmpty(settings.Method.MethodType))
                            {
                                // With neither MethodName nor MethodType set, the type defaults to
                                // Read and is written back into settings.Method.
                                settings.Method.MethodType = "Read";
                            }

                            // Default methods are searched first, and the first one whose type
                            // matches wins.
                            foreach (SmartMethodBase defaultMethod in so.Default.DefaultMethods)
                            {
                                // Compares the enum name without regard to case: a method of type
                                // Read gives "read", which matches a MethodType of "READ" or
                                // "Read".
                                if (defaultMethod.Type.ToString().ToLower() == settings.Method.MethodType.ToLower())
                                {
                                    method = defaultMethod;
                                    break;
                                }
                            }

                            if (method == null)
                            {
                                // Falls back to the regular methods list when no default method
                                // has the wanted type.
                                foreach (SmartMethodBase soMethod in so.Methods)
                                {
                                    if (soMethod.Type.ToString().ToLower() == settings.Method.MethodType.ToLower())
                                    {
                                        method = soMethod;
                                        break;
                                    }
                                }

                                if (method == null)
                                {
                                    // Caught by the catch below, so the caller gets an empty list
                                    // instead of an error.
                                    throw new Exception(string.Format("No default method found for SmartObject {0}", so.Name));
                                }
                            }
                        }

                        // Only return properties are listed: SmartParameter entries are skipped,
                        // and a repeated name keeps its first occurrence.
                        foreach (SmartProperty returnProp in method.ReturnProperties)
                        {
                            if (props.Count(tmp => tmp.Name == returnProp.Name) == 0 && !(returnProp is SmartParameter))
                            {
                                props.Add(new PropertyDisplayType
                                {
                                    Type = returnProp.Type,
                                    Name = returnProp.Name,
                                    DisplayName = returnProp.Metadata.DisplayName
                                });
                            }
                        }
                    }
                }
            }
            catch
            {
                //Exceptions are ignored
            }
            finally
            {
                // Closes the connection whether the lookup succeeded or failed.
                soConn.Connection.Close();
            }

            return props;
        }

        /// <summary>
        /// Gets the list of smart properties by decoding the xml definition of smartobject result
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="definition">The definition.</param>
        /// <returns>List of properties</returns>
        List<PropertyDisplayType> GetSmartProperties(SOSettings settings, string definition)
        {
            List<PropertyDisplayType> props = new List<PropertyDisplayType>();

            XElement xml = null;
            try
            {
                if (!String.IsNullOrEmpty(definition))
                {
                    // Malformed XML throws here and is caught below, which returns an empty list.
                    xml = XElement.Parse(definition);
                }

                // Paths are relative to the root element: with MethodName Load, this matches
                // method elements named Load under the root, then their return/property children.
                if (xml != null && xml.XPathSelectElement("method[@name='" + settings.Method.MethodName + "']/return") != null)
                {
                    foreach (var prop in xml.XPathSelectElements("method[@name='" + settings.Method.MethodName + "']/return/property"))
                    {
                        // name and sotype are required; a property missing either one throws,
                        // which ends the loop but keeps the entries already added.
                        string propName = prop.Attribute("name").Value;
                        // displayName is optional and falls back to the name.
                        string displayName = (prop.Attribute("displayName") != null) ? prop.Attribute("displayName").Value : propName;
                        string propType = prop.Attribute("sotype").Value;

                        props.Add(new PropertyDisplayType
                        {
                            Type = GetPropertyType(propType),
                            Name = propName,
                            DisplayName = displayName
                        });
                    }
                }
            }
            catch
            {
                //Exceptions are ignored
            }
            return props;
        }

        /// <summary>
        /// Returns the property type using the typename as a string
        /// </summary>
        /// <param name="propType">Type of the prop.</param>
        /// <returns>the property type</returns>
        PropertyType GetPropertyType(string propType)
        {
            // Matches the sotype string without regard to case; any unrecognised value, such as
            // "string", maps to Text.
            switch (propType.ToLowerInvariant())
            {
                case "autoguid":
                    return PropertyType.AutoGuid;
                case "autonumber":
                    return PropertyType.Autonumber;
                case "datetime":
                    return PropertyType.DateTime;
                case "decimal":
                    return PropertyType.Decimal;
                case "file":
                    return PropertyType.File;
                case "guid":
                    return PropertyType.Guid;
                case "hyperlink":
                    return PropertyType.HyperLink;
                case "image":
                    return PropertyType.Image;
                case "memo":
                    return PropertyType.Memo;
                case "multivalue":
                    return PropertyType.MultiValue;
                case "number":
                    return PropertyType.Number;
                case "yesno":
                    return PropertyType.YesNo;
                default:
                    return PropertyType.Text;
            }

        }
        /// <summary>
        /// Name is the runtime property name, and DisplayName is the label shown on the tree node.
        /// </summary>
        private struct PropertyDisplayType
        {
            public PropertyType Type { get; set; }
            public string DisplayName { get; set; }
            public string Name { get; set; }
        }
    }
}
