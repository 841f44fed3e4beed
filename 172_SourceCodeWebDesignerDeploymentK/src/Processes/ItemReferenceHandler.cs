/*
 * Converts a process's item references between the designer model and an XML field for deployment,
 * and back again on load. Deploy passes the model collection to CreateItemReferenceXML. That
 * method writes one itemReference element per reference, takes a definition fragment from a
 * resolved control value and adds type-specific settings. When a shapes view is present, it also
 * records shape data for the canvas under an "ItemReferenceData" view item. Load parses the field
 * XML back into ItemReference objects by converting each element to JSON, then refills object
 * names, property references, internal ids and SmartObject references from the matching shape data
 * of the mapped view item. The quick-reference keys and property internal ids written during
 * deployment are the ones Load reads back, so both sides must stay in step.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes.View.Collections;
using SourceCode.Workflow.Design.Shapes.View.DataItems;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SmartObjectField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField;

namespace SourceCode.WebDesigner.Deployment.K2Process.Processes
{
    /// <summary>
    /// Handler whose Deploy and Load turn a VariantListCollection of ItemReference into an XmlField
    /// and back. ShapesView and MappedViewItem come from HandlerBase and decide whether canvas
    /// shape data is written or read.
    /// </summary>
    public class ItemReferenceHandler : HandlerBase
    {
        /// <summary>
        /// Deploy creates an instance with this constructor just to call CreateSchemaURI, which
        /// reads no controller or view.
        /// </summary>
        public ItemReferenceHandler()
        {
        }

        public ItemReferenceHandler(ComponentController controller)
            : base(controller)
        {
        }

        public ItemReferenceHandler(ComponentController controller,
            SourceCode.Workflow.Design.ShapesView view,
            SourceCode.Workflow.Design.ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <summary>
        /// Name given to the XmlField that Deploy produces.
        /// </summary>
        public static readonly string ItemReferenceKey = "ItemReferences";
        /// <summary>
        /// Value Load assigns to the referenceControl of every reference it loads, for the workflow
        /// view.
        /// </summary>
        public static readonly string ReferenceControlValue = "ccReference";

        /// <summary>
        /// modelObject must be a VariantListCollection&lt;ItemReference&gt;. Any other type becomes
        /// null through the as cast, and CreateItemReferenceXML then throws ArgumentNullException
        /// for referenceCollection. The result is cast through object, so T must be XmlField or a
        /// type XmlField derives from or implements, or the cast throws.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException("modelObject");
            }

            XmlField @field = new XmlField(ItemReferenceHandler.ItemReferenceKey);

            // Set for the String field as well with the XML
            var convertedXml = this.CreateItemReferenceXML(Controller, modelObject as VariantListCollection<ItemReference>, @field);

            if (!string.IsNullOrEmpty(convertedXml))
            {
                // A new instance is enough here because CreateSchemaURI only returns a resource
                // string.
                @field.SchemaURI = new ItemReferenceHandler().CreateSchemaURI();
                @field.Hidden = false;
                @field.Value = convertedXml;
            }

            return (T)(object)@field;
        }

        /// <summary>
        /// Builds an itemReferences root with one itemReference child per entry, in collection
        /// order, and returns it as a string. An empty collection gives just the empty root. The
        /// field is passed only so the shapes view can attach its ItemReferenceData item to it. Any
        /// entry with an empty title throws and aborts the whole build, so nothing is returned for
        /// the entries already written.
        /// </summary>
        public string CreateItemReferenceXML(ComponentController controller, VariantListCollection<ItemReference> referenceCollection, XmlField field)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (referenceCollection == null)
            {
                throw new ArgumentNullException("referenceCollection");
            }

            XElement rootElement = new XElement("itemReferences");

            if (referenceCollection != null && referenceCollection.Count() > 0)
            {
                foreach (ItemReference modelItemReference in referenceCollection)
                {
                    if (string.IsNullOrEmpty(modelItemReference.title))
                    {
                        throw new Exception("The title can not be null or empty on the modelItemReference");
                    }

                    XElement itemReferenceElement = new XElement("itemReference");
                    rootElement.Add(itemReferenceElement);

                    // primary is always written, while startMode and primaryReference appear only
                    // when set; Load treats all three as optional attributes.
                    itemReferenceElement.Add(new XAttribute("primary", modelItemReference.primary));
                    if (!string.IsNullOrEmpty(modelItemReference.startMode))
                    {
                        itemReferenceElement.Add(new XAttribute("startMode", modelItemReference.startMode));
                    }

                    if (!string.IsNullOrEmpty(modelItemReference.primaryReference))
                    {
                        itemReferenceElement.Add(new XAttribute("primaryReference", modelItemReference.primaryReference));
                    }

                    // name, type and displayName are the attributes Load requires; if any is
                    // missing there, loading stops. type is written as the enum member name, which
                    // Load turns back with Enum.Parse.
                    itemReferenceElement.Add(new XAttribute("name", modelItemReference.systemName));
                    itemReferenceElement.Add(new XAttribute("type", modelItemReference.type.ToString()));
                    itemReferenceElement.Add(new XAttribute("displayName", modelItemReference.title));

                    // Add definition node

                    //<item_References>
                    //<item_Reference>
                    // <definition>
                    //  <smartform>
                    //   <section name="WizardStep5Section">
                    //    <control name="numberTextbox" reference="number 1" />

                    if (!string.IsNullOrEmpty(modelItemReference.definition))
                    {
                        // Split the control reference into the part before the last dot to extract
                        // the control reference and the value after the last dot as the name of the control
                        var controlReference = modelItemReference.definition.Substring(0, modelItemReference.definition.LastIndexOf("."));
                        // Example: a definition of "step.section.control" gives controlReference
                        // "step.section" and controlName "control". A definition with no dot makes
                        // the first Substring throw, because LastIndexOf returns -1.
                        var controlName = modelItemReference.definition.Substring(modelItemReference.definition.LastIndexOf(".") + 1);

                        // Stays empty unless the control supplies text; when it stays empty, no
                        // definition element is written.
                        var rawXML = String.Empty;

                        // Call the base controller to get the reference
                        var controlValueCollection = controller.ResolveReference<VariantDictionaryCollection<string, ControlValueCollection>>(controlReference);
                                                // The resolved reference maps control names to their
                                                // values. Only a control whose value holds exactly
                                                // one smart field, and that field a TextField,
                                                // supplies XML; zero or several smart fields leave
                                                // rawXML empty.
                                                if (controlValueCollection != null)
                        {
                            ControlValueCollection valueControl = null;
                            controlValueCollection.TryGetValue(controlName, out valueControl);
                            if(valueControl != null && valueControl.value?.smartFields?.Count == 1)
                            {
                                var textField = valueControl.value.smartFields[0] as TextField;
                                rawXML = textField?.text;
                            }   
                        }

                        if (!string.IsNullOrEmpty(rawXML))
                        {
                            // The text must be well-formed XML with a single root element, or
                            // XElement.Parse throws and the whole build fails.
                            itemReferenceElement.Add(new XElement("definition", XElement.Parse(rawXML)));
                        }
                    }

                    // Add the view data
                    ShapeItemReference shapeItemReferenceData = null;
                    // Without a shapes view, no canvas data is recorded for this reference and
                    // shapeItemReferenceData stays null.
                    if (this.ShapesView != null)
                    {
                        // Get the ShapeViewItem and AddShapeViewItem extension
                        SourceCode.Workflow.Design.ShapeViewItem targetViewItem = this.ShapesView.AddShapeViewItem("ItemReferenceData", field);
                        if (targetViewItem != null)
                        {
                            // Each reference gets its own ShapeItemReference keyed by system name,
                            // which Load later matches, ignoring case, to restore internal ids and
                            // the string lists.
                            shapeItemReferenceData = new SourceCode.Workflow.Design.ShapeItemReference();
                            shapeItemReferenceData.ItemReferenceSystemName = modelItemReference.systemName;
                            shapeItemReferenceData.InternalId = modelItemReference.internalId;

                            // The three quick-reference keys below are the same keys Load reads
                            // back for SmartObject items to restore methodReference,
                            // smartObjectReference and definition.
                            if (modelItemReference.type == ItemReferenceItemTypes.SmartObjectItem)
                            {
                                shapeItemReferenceData.QuickReferenceCollection.Add(new ShapeItemString("smartObjectReference", modelItemReference.smartObjectReference));
                                shapeItemReferenceData.QuickReferenceCollection.Add(new ShapeItemString("methodReference", modelItemReference.methodReference));
                                shapeItemReferenceData.QuickReferenceCollection.Add(new ShapeItemString("definition", modelItemReference.definition));

                                // objectNames, objectTypes, serviceTypes and propertyReferences
                                // are iterated without null checks, so a SmartObject item needs
                                // all four collections present, even if empty.
                                foreach (string s in modelItemReference.objectNames)
                                {
                                    shapeItemReferenceData.ObjectName.Add(new ShapeItemString(s));
                                }

                                foreach (string objectType in modelItemReference.objectTypes)
                                {
                                    shapeItemReferenceData.ObjectTypes.Add(new ShapeItemString(objectType));
                                }

                                foreach (string serviceType in modelItemReference.serviceTypes)
                                {
                                    shapeItemReferenceData.ServiceTypes.Add(new ShapeItemString(serviceType));
                                }

                                foreach (var modelPropertyReference in modelItemReference.propertyReferences)
                                {
                                    ShapeItemReferencePropertyReferences temp = shapeItemReferenceData.PropertyReferences;
                                    ShapeItemReferencePropertyReference shapePropertyReference = new ShapeItemReferencePropertyReference()
                                    {
                                        PropertyReference = modelPropertyReference.propertyReference,
                                        PropertySystemName = modelPropertyReference.propertySystemName
                                    };
                                    shapePropertyReference.InternalId = modelPropertyReference.internalId;

                                    temp.Add(shapePropertyReference);
                                }
                            }

                            // If an entry with this system name is already in the collection, it
                            // stays. The new object is built but not stored, so the first entry
                            // for a name wins.
                            if (!targetViewItem.ShapeItemReferenceDataCollection
                            .Contains(modelItemReference.systemName))
                            {
                                targetViewItem.ShapeItemReferenceDataCollection.Add(shapeItemReferenceData);
                            }
                        }
                    }

                    // The items element is added for every reference, and stays empty when there
                    // are no properties.
                    var items = new XElement("items");
                    if (modelItemReference.properties != null && modelItemReference.properties.Count > 0)
                    {
                        // Writing properties also registers them on shape data, and that data exists
                        // only when a ShapesView is present. Without one, a detached
                        // ShapeItemReference receives them instead.
                        this.AddItemReferencePropertyNodes(modelItemReference, items, shapeItemReferenceData ?? new SourceCode.Workflow.Design.ShapeItemReference());
                    }
                    itemReferenceElement.Add(items);

                    // Only SmartObjectItem and StaticItem get a settings element; references of
                    // other types end after items.
                    if (modelItemReference.type == ItemReferenceItemTypes.SmartObjectItem)
                    {
                        CreateXMLReferenceTypeSmartObjectItemReference(itemReferenceElement, controller, modelItemReference);
                    }
                    else if (modelItemReference.type == ItemReferenceItemTypes.StaticItem)
                    {
                        CreateXMLReferenceTypeStaticReference(itemReferenceElement, controller, modelItemReference);
                    }
                }
            }
            return rootElement.ToString();
        }

        /// <summary>
        /// Writes one item/properties block into items. For each property that has both a name and
        /// a value, it adds a property element whose text is the value. It also registers each such
        /// property on the shape data as name to internal-id string, which Load parses back through
        /// GetPropertyInternalId. Example: name "amount", value "10", internalId 7 gives
        /// &lt;property name="amount"&gt;10&lt;/property&gt; and a shape entry amount → "7".
        /// </summary>
        internal void AddItemReferencePropertyNodes(ItemReference modelItemReference, XElement items,
            ShapeItemReference shapeItemReferenceData)
        {
            if (modelItemReference == null)
            {
                throw new ArgumentNullException("modelItemReference");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (shapeItemReferenceData == null)
            {
                throw new ArgumentNullException("shapeItemReferenceData");
            }

            XElement itemElement = new XElement("item");
            XElement propertiesElement = new XElement("properties");

            foreach (ItemReferenceProperty p in modelItemReference.properties)
            {
                // A property with an empty name or value is left out of both the XML and the shape
                // data.
                if (!string.IsNullOrEmpty(p.name) && !string.IsNullOrEmpty(p.value))
                {
                    XElement propertyElement = new XElement("property", p.value);
                    propertyElement.Add(new XAttribute("name", p.name));
                    if (!string.IsNullOrEmpty(p.title))
                    {
                        propertyElement.Add(new XAttribute("title", p.title));
                    }
                    propertiesElement.Add(propertyElement);

                    //this will show the property/parameter in the workflow canvas
                    shapeItemReferenceData.Properties.Add(new ShapeItemString(p.name, p.internalId.ToString()));
                }
            }

            // properties is added even when every property was skipped, leaving an empty element.
            itemElement.Add(propertiesElement);
            items.Add(itemElement);
        }

        /// <summary>
        /// Returns the schema text held in the project resources; no instance state is read.
        /// </summary>
        public string CreateSchemaURI()
        {
            return Resource.ItemReferenceXmlFieldSchema;
        }

        /// <summary>
        /// Writes the settings/method block for a SmartObject reference: object name, method name,
        /// method type and any object types. methodReference must be set and must resolve to a
        /// SmartObjectMethodField, or an exception ends the build.
        /// </summary>
        private void CreateXMLReferenceTypeSmartObjectItemReference(XElement root, ComponentController controller, ItemReference modelItemReference)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (modelItemReference == null)
            {
                throw new ArgumentNullException("modelItemReference");
            }
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            XElement methodNode = new XElement("method");
            XElement settingsNode = new XElement("settings");

            // settings is attached first and filled afterwards; the children added later still
            // appear because the same element instance is kept in root.
            root.Add(settingsNode);

            //<item_Reference name="SmartObjectMethodReference" displayName="SmartObjectMethodReference" type="smartObject">
            //<settings>
            // <method>
            //  <objectName>ReferenceAddress</objectName>
            //  <methodName>Load</methodName>
            //  <methodType>List</methodType>

            if (string.IsNullOrEmpty(modelItemReference.methodReference))
            {
                // Make sure the methodReference is assigned
                throw new Exception("modelItemReference.methodReference is null or empty");
            }

            SmartObjectMethodField referenceMethodField = controller.ResolveReference<SmartObjectMethodField>(modelItemReference.methodReference);

            // The referenced SmartObject is flagged hasReference before the method check below, so
            // the flag stays set even if that check then throws.
            if (!string.IsNullOrWhiteSpace(modelItemReference.smartObjectReference))
            {
                var referencedSmartObject = controller.ResolveReference<SmartObjectField>(modelItemReference.smartObjectReference);
                referencedSmartObject.hasReference = true;
            }

            if (referenceMethodField == null)
            {
                throw new Exception("Could not resolve the reference");
            }

            // The second dot-separated segment of methodReference is resolved, and its systemName
            // becomes the object name. Example: "a.b.c" resolves "b". A reference with no dot
            // makes index 1 throw IndexOutOfRangeException.
            var digenMethodDetails = modelItemReference.methodReference.Split('.');
            var method = controller.ResolveReference<dynamic>(digenMethodDetails[1]);
            string objectName = method.systemName;

            // The method field's system name is written as methodName, and its stored type is the
            // fallback for methodType.
            string methodAndType = referenceMethodField.systemName;
            string methodType = referenceMethodField.type;

            // With an object name, the method type is taken from the server reply and read
            // dynamically as Value.Type; a null reply keeps the type stored on the method field.
            // With a blank object name, the server is not asked at all.
            if (!string.IsNullOrEmpty(objectName))
            {
                //calculates the type on the backend. This is to ensure we get the correct designer popups.
                var methodDetails = GetSmartObjectMethodDetails(objectName, methodAndType);

                methodType =
                                              methodDetails is null
                            ? referenceMethodField.type
                            : ((dynamic)methodDetails).Value.Type;
            }

            methodNode.Add(new XElement("objectName", objectName));
            methodNode.Add(new XElement("methodName", methodAndType));
            methodNode.Add(new XElement("methodType", methodType));

            settingsNode.Add(methodNode);

            //<item_Reference name="SmartObjectMethodReference" displayName="SmartObjectMethodReference" type="smartObject">
            //<settings>
            // <method>
            //  <objectTypes
            // <types>
            if (modelItemReference.objectTypes != null &&
                modelItemReference.objectTypes.Count() > 0)
            {
                // objectTypes sits inside method and is written only when the list has entries;
                // each string becomes one type child.
                XElement objectTypesNode = new XElement("objectTypes");
                methodNode.Add(objectTypesNode);
                foreach (string typeString in modelItemReference.objectTypes)
                {
                    objectTypesNode.Add(new XElement("type", typeString));
                }
            }
        }

        /// <summary>
        /// Gets the SmartObject client from the controller's service provider and parses its JSON
        /// reply for the named object and method. Both names must be non-blank, or
        /// ArgumentNullException is thrown before any call.
        /// </summary>
        internal JObject GetSmartObjectMethodDetails(string smartObjectSystemName, string methodSystemName)
        {
            if (string.IsNullOrWhiteSpace(smartObjectSystemName))
            {
                throw new ArgumentNullException("smartObjectSystemName");
            }
            if (string.IsNullOrWhiteSpace(methodSystemName))
            {
                throw new ArgumentNullException("methodSystemName");
            }

            ISmartObjectClientServerClient client = (ISmartObjectClientServerClient)Controller.ServiceProvider.GetService(typeof(ISmartObjectClientServerClient));
            return BeltaTiaManagementClient.ParseJSON(client.GetSmartObjectMethodDetails(smartObjectSystemName, methodSystemName));
        }

        /// <summary>
        /// Writes a settings/property block with one name and value pair for a static reference.
        /// Only a list of exactly one property is used; none or several give empty name and value
        /// elements. Example: one property ("mode", "auto") writes
        /// &lt;name&gt;mode&lt;/name&gt;&lt;value&gt;auto&lt;/value&gt;, while two properties write
        /// both elements empty.
        /// </summary>
        private void CreateXMLReferenceTypeStaticReference(XElement root, ComponentController controller, ItemReference modelItemReference)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (modelItemReference == null)
            {
                throw new ArgumentNullException("modelItemReference");
            }
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            string propertyName = string.Empty;
            string propertyValue = string.Empty;

            //<item_Reference name="StaticReference" displayName="StaticReference" type="static">
            //<settings>
            // <property>
            //  <name>propertyname</name>
            //  <value>value</value>

            // For STATIC item reference we currently has one property and root does not contain property node but settings node
            if (modelItemReference.properties != null && modelItemReference.properties.Count == 1)
            {
                propertyName = modelItemReference.properties[0].name;
                propertyValue = modelItemReference.properties[0].value;
            }

            XElement propertyNode = new XElement("property");
            XElement nameNode = new XElement("name", propertyName);
            XElement valueNode = new XElement("value", propertyValue);
            XElement settingsNode = new XElement("settings");

            propertyNode.Add(nameNode);
            propertyNode.Add(valueNode);
            settingsNode.Add(propertyNode);

            root.Add(settingsNode);
        }

        /// <summary>
        /// Looks up the internal id that AddItemReferencePropertyNodes stored for a property on the
        /// shape data. A missing entry, a blank value or text that is not an integer gives 0.
        /// Example: entry amount → "7" returns 7, and amount → "x" returns 0.
        /// </summary>
        internal int GetPropertyInternalId(string propertyName, ShapeItemReference targetViewData)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (targetViewData == null)
            {
                throw new ArgumentNullException("targetViewData");
            }

            ShapeItemString propertyLink = null;
            targetViewData.Properties.TryGetValue(propertyName, out propertyLink);

            int propertyId = 0;
            if (propertyLink != null && !string.IsNullOrWhiteSpace(propertyLink.Value))
            {
                int.TryParse(propertyLink.Value, out propertyId);
            }

            return propertyId;
        }

        /// <summary>
        /// Rebuilds the item reference list from the XmlField written by Deploy. Each child of the
        /// root is converted to JSON, where attributes become "@"-prefixed keys and element text
        /// becomes "#text", and is read from there. A persistable object that is not an XmlField,
        /// or one with a blank value, gives an empty list.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)

            {
                throw new ArgumentNullException("persistableObject");
            }

            List<ItemReference> itemReferenceList = new List<ItemReference>();

            XmlField field = persistableObject as XmlField;
            if (field != null && !string.IsNullOrWhiteSpace(field.Value))
            {
                // Elements() yields the itemReference children; the itemReferences root itself is
                // not iterated.
                IEnumerable<XElement> rootElements = XElement.Parse(field.Value).Elements();

                foreach (XElement root in rootElements)
                {
                    ShapeItemReference shapeItemReference = null; // Data dependency for this scope
                    // Create the model itemReference
                    var rootJson = JsonConvert.SerializeXNode(root) as string;

                    if (!string.IsNullOrWhiteSpace(rootJson))
                    {
                        // Add in the name
                        JObject rootObject = (BeltaTiaManagementClient.ParseJSON(rootJson) as JObject);

                        ItemReference modelItemReference = new ItemReference();
                        modelItemReference.systemName = rootObject?["itemReference"]?["@name"]?.Value<string>();

                        // A missing name, type or title ends the whole load and returns only the
                        // references read before this element; later elements are not read.
                        if (string.IsNullOrWhiteSpace(modelItemReference.systemName))
                        {
                            return itemReferenceList;
                        }

                        var itemReferenceType = rootObject?["itemReference"]?["@type"]?.Value<string>();

                        if (string.IsNullOrWhiteSpace(itemReferenceType))
                        {
                            return itemReferenceList;
                        }
                        // Enum.Parse here is case-sensitive and throws for a name that is not an
                        // ItemReferenceItemTypes member; Deploy writes the member name, so its own
                        // output parses.
                        modelItemReference.type = (ItemReferenceItemTypes)Enum.Parse(typeof(ItemReferenceItemTypes), itemReferenceType);

                        modelItemReference.title = rootObject?["itemReference"]?["@displayName"]?.Value<string>();

                        if (string.IsNullOrWhiteSpace(modelItemReference.title))
                        {
                            return itemReferenceList;
                        }

                        // These three attributes are optional; when one is absent, the model keeps
                        // its default value.
                        if (rootObject["itemReference"]["@primary"] != null)
                        {
                            modelItemReference.primary = rootObject["itemReference"]["@primary"].Value<bool>();
                        }
                        if (rootObject["itemReference"]["@startMode"] != null)
                        {
                            modelItemReference.startMode = rootObject["itemReference"]["@startMode"].Value<string>();
                        }
                        if (rootObject["itemReference"]["@primaryReference"] != null)
                        {
                            modelItemReference.primaryReference = rootObject["itemReference"]["@primaryReference"].Value<string>();
                        }

                        //Set the reference control on item reference for the workflow view
                        modelItemReference.referenceControl = ReferenceControlValue;

                        // Properties are read only inside this branch, so a reference with no
                        // matching ShapeViewItem data loads without properties even when its XML
                        // has them.
                        if (this.MappedViewItem != null)
                        {
                            SourceCode.Workflow.Design.ShapeViewItem targetViewItem = this.MappedViewItem as SourceCode.Workflow.Design.ShapeViewItem;
                            if (targetViewItem != null)
                            {
                                // The first shape entry whose system name matches, ignoring case,
                                // is used.
                                shapeItemReference = targetViewItem.ShapeItemReferenceDataCollection.Cast<ShapeItemReference>().FirstOrDefault(x => x.ItemReferenceSystemName.Equals(modelItemReference.systemName, StringComparison.OrdinalIgnoreCase));

                                if (shapeItemReference != null)
                                {
                                    modelItemReference.internalId = shapeItemReference.InternalId;

                                    // Null values are skipped when copying the three string lists
                                    // into the model.
                                    shapeItemReference.ObjectName.Cast<ShapeItemString>().Where(x => x.Value != null).ToList().ForEach(x => modelItemReference.objectNames.Add(x.Value));
                                    shapeItemReference.ObjectTypes.Cast<ShapeItemString>().Where(x => x.Value != null).ToList().ForEach(x => modelItemReference.objectTypes.Add(x.Value));
                                    shapeItemReference.ServiceTypes.Cast<ShapeItemString>().Where(x => x.Value != null).ToList().ForEach(x => modelItemReference.serviceTypes.Add(x.Value));

                                    foreach (ShapeItemReferencePropertyReference property in shapeItemReference.PropertyReferences)
                                    {
                                        modelItemReference.propertyReferences.Add(new ExternalReferencePropertyReference()
                                        {
                                            propertyReference = property.PropertyReference,
                                            propertySystemName = property.PropertySystemName,
                                            internalId = property.InternalId
                                        }
                                        );
                                    }

                                    // An empty items element carries no values, so no properties
                                    // are added.
                                    if (rootObject?["itemReference"]?["items"].HasValues == true)
                                    {
                                        // Properties are read from items/item/properties. Each
                                        // child is a JProperty whose value holds "@name", "@title"
                                        // and "#text". Repeated property elements arrive as one
                                        // JProperty whose value is an array; each element is read
                                        // in turn.
                                        var method = (rootObject["itemReference"]["items"]["item"] != null && rootObject["itemReference"]["items"]["item"].HasValues) ? rootObject["itemReference"]["items"]["item"]["properties"] : null;

                                        if (method != null)
                                        {
                                            foreach (var methodItem in method.Children<JProperty>().SelectMany(p => p.Value is JArray ? p.Value.Children().AsEnumerable() : new[] { p.Value }))
                                            {
                                                // internalId comes from the shape data by property
                                                // name, and title falls back to the name when the
                                                // attribute is absent.
                                                var name = methodItem.Value<string>("@name");
                                                modelItemReference.properties.Add(
                                                new ItemReferenceProperty()
                                                {
                                                    name = name,
                                                    value = methodItem.Value<string>("#text"),
                                                    title = methodItem.Value<string>("@title") ?? name,
                                                    internalId = GetPropertyInternalId(name, shapeItemReference)
                                                }
                                                );
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Restores the SmartObject-specific references from the quick-reference
                        // entries Deploy stored, reusing the shape found above; nothing is
                        // restored when no shape matched. Each key is optional, and a missing key
                        // leaves its field unset.
                        if (modelItemReference.type == ItemReferenceItemTypes.SmartObjectItem && this.MappedViewItem != null)
                        {
                            SourceCode.Workflow.Design.ShapeViewItem targetViewItem = this.MappedViewItem as SourceCode.Workflow.Design.ShapeViewItem;
                            if (targetViewItem != null && targetViewItem.ShapeItemReferenceDataCollection != null && targetViewItem.ShapeItemReferenceDataCollection.Count > 0)
                            {
                                if (shapeItemReference != null)
                                {
                                    ShapeItemString shapeItemString = null;

                                    if (shapeItemReference.QuickReferenceCollection.TryGetValue("methodReference", out shapeItemString))
                                    {
                                        modelItemReference.methodReference = shapeItemString.Value;
                                    }

                                    ShapeItemString shapeItemString1 = null;
                                    if (shapeItemReference.QuickReferenceCollection.TryGetValue("smartObjectReference", out shapeItemString1))
                                    {
                                        modelItemReference.smartObjectReference = shapeItemString1.Value;
                                    }

                                    ShapeItemString shapeItemString3 = null;
                                    if (shapeItemReference.QuickReferenceCollection.TryGetValue("definition", out shapeItemString3))
                                    {
                                        modelItemReference.definition = shapeItemString3.Value;
                                    }
                                }
                            }
                        }

                        // Reached only after name, type and title were all found.
                        itemReferenceList.Add(modelItemReference);
                    }
                }
            }

            return itemReferenceList;
        }

        /// <summary>
        /// Gives the controller's process these item references, so that references of the form
        /// "configuration.itemReferences[...]" resolve through the controller. A controller with no
        /// process gets a new, empty one.
        /// </summary>
        public void ResolveItemReferences(ComponentController controller, VariantListCollection<ItemReference> itemReferences)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            // Any ComponentObject that is not this process type becomes null through the as cast
            // and is replaced, not just a missing one.
            var process = controller.ComponentObject as Framework.ObjectModel.Workflow.Process.K2Process.K2Process;
            if (process == null)
            {
                process = new Framework.ObjectModel.Workflow.Process.K2Process.K2Process();
                controller.ComponentObject = process;
            }
            // An existing configuration is kept and only its itemReferences is overwritten; a null
            // list becomes an empty collection.
            if (process.configuration == null)
            {
                process.configuration = new K2ProcessConfiguration();
            }
            process.configuration.itemReferences = itemReferences ?? new VariantListCollection<ItemReference>();
        }
    }
}
