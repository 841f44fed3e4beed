/*
 * Turns the Smart Wizard configuration held in the activity's wizard event XML into item reference
 * fields on the application's process, one per configured reference. CreateItemReferenceXml parses
 * _activity.WizardEventXml into _wizardEventXml. It walks each runtime step, resolves the step's
 * event to a SmartObjectMapping, and reads that mapping's References entry. From that entry it
 * builds a ReferenceField, with method settings for a SmartObject reference or a property for a
 * static one. It then replaces or appends the field in
 * MainApplicationControl.Process.ReferenceFields, records a Reference entry under
 * EventPageDetails, and writes the XML back to the activity. getPropertyNameForStaticReference
 * supplies the property name and type used for static references.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;

using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        /// <summary>
        /// This method will take the smart item configuration in the wizard event xml, for eg getting an smart object instance, and create an item reference definition.
        /// The item reference definition is then stored in the MainApplich that this is part of only if that item reference definition is not already present. 
        /// In other words if you configure smartobject instance 1, even if that is configured in multiple wizards, only 1 item reference will be created and stored. 
        /// This item reference will then be used for the rest of the Smart Wizard. 
        /// </summary>
        private void CreateItemReferenceXml()
        {
            #region Adding the wizard elements to a xml
            // The parsed XML is kept in the _wizardEventXml field; each reference handled below is
            // written back to _activity.WizardEventXml and then parsed again.
            _wizardEventXml = XElement.Parse(_activity.WizardEventXml);
            // Declared outside the step loop, so it keeps the last mapping that had a
            // SaveReference attribute; a later step whose mapping lacks one is handled with that
            // earlier mapping.
            XElement smartObjectMapping = null;

            // When there is no RuntimeSteps element, nothing is created and the method returns
            // without changing anything.
            XElement wizardStepMappings = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Runtime/RuntimeSteps");
            if (wizardStepMappings != null)
            {
                // Each child of RuntimeSteps is one wizard step, taken in document order.
                foreach (XElement wizardStepMapping in wizardStepMappings.Elements())
                {
                    // Every step must carry an Event attribute; its value is matched against the
                    // Name of an Events/Event entry.
                    string guid = wizardStepMapping.Attribute("Event").Value;

                    // Yields the matching Event's Target attribute, or null when no Event has that
                    // name. The Event must then carry a Target attribute.
                    string wizardEventMapping = (_wizardEventXml.XPathSelectElement(
                        "EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + guid + "']") == null 
                    ? null 
                    : _wizardEventXml.XPathSelectElement(
                        "EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + guid + "']").Attribute("Target").Value);

                    // The Target names the SmartObjectMapping. When it is null, concatenation
                    // gives the empty string, so the XPath looks for Name='' and normally finds
                    // nothing.
                    XElement wizardStepMappingItem =
                        _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + wizardEventMapping + "']");

                    // A step whose mapping can't be found aborts the whole method, including steps
                    // not yet processed.
                    if (wizardStepMappingItem == null)
                    {
                        // The message gives the mapping name and the step's event name through the
                        // resource format string.
                        throw new Exception(
                            "Failure creating Item Reference." + System.Environment.NewLine + System.Environment.NewLine + 
                            String.Format(Resource.SmartObjectMappingNotFoundError, wizardEventMapping, guid));

                    }
                    else if (wizardStepMappingItem.Element("Method").Attribute("SaveReference") != null)
                    {
                        // The matched mapping must contain a Method element; only a mapping whose
                        // Method has SaveReference is taken as a reference source.
                        smartObjectMapping = wizardStepMappingItem;
                    }

                #endregion
                    // A fresh field per step, so fields from different steps never share an
                    // instance.
                    ReferenceField itemReferenceField = new ReferenceField();

                    if (smartObjectMapping != null)
                    { 
                        // Missing SaveReference or LoadReference attributes become empty strings,
                        // and present ones are trimmed. The two names are compared later to decide
                        // where an old reference name comes from.
                        string referenceName = smartObjectMapping.Element("Method").Attribute("SaveReference") == null ? "" : smartObjectMapping.Element("Method").Attribute("SaveReference").Value.ToTrimmedString();
                        string defaultLoadReferenceName = smartObjectMapping.Element("Method").Attribute("LoadReference") == null ? "" : smartObjectMapping.Element("Method").Attribute("LoadReference").Value.ToTrimmedString();
                        // Becomes true once an existing entry in ReferenceFields has been
                        // replaced; it decides whether a new field is appended.
                        bool itemReferenceAlreadyPresent = false;

                        if (!string.IsNullOrEmpty(referenceName))
                        {
                            // The SaveReference name selects the References/Reference entry that
                            // describes how the reference is built.
                            XElement referenceDefinition = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + referenceName + "']");

                            if (referenceDefinition != null)
                            {
                                // The SystemName attribute is required here. It holds a control
                                // identifier in braces that names the page control giving the
                                // display name.
                                string itemReferenceDisplayName = referenceDefinition.Attribute("SystemName").Value;

                                string referenceId = string.Empty;
                                // Greedy match of everything between the first '{' and the last
                                // '}'. For example, "{ctlRef}" gives "ctlRef", which becomes
                                // referenceId.
                                string controlId = "(?<={).*(?=})";
                                Match m = Regex.Match(itemReferenceDisplayName, controlId);
                                if (m.Success)
                                {
                                    referenceId = m.Value;
                                }

                                // The display name is the current value of the control identified
                                // by the braces. It is trimmed, so a blank control leads to the
                                // skip further down.
                                itemReferenceDisplayName = GetControlValue(m.Value, "").Trim();
                                // Reset for each reference so a value found for an earlier step
                                // does not carry over.
                                _oldReferenceName = string.Empty;

                                // The previous name comes from one of three places, tried in
                                // order: a single ItemReferenceName element, a Reference element
                                // whose ID matches referenceId, or, when SaveReference and
                                // LoadReference name the same reference, the display name itself.
                                if (_wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName") != null)
                                {
                                    _oldReferenceName = _wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName").Value;
                                }
                                else if (_wizardEventXml.Element("EventPageDetails").Element("Reference") != null)
                                {
                                    foreach (XElement item in _wizardEventXml.Element("EventPageDetails").Elements("Reference"))
                                    {
                                        // Every Reference element must carry an ID; when several
                                        // match, the last one wins.
                                        if (item.Attribute("ID").Value.Equals(referenceId))
                                        {
                                            _oldReferenceName = item.Element("ItemReferenceName") != null ? item.Element("ItemReferenceName").Value : string.Empty;
                                        }
                                    }
                                }
                                else if (referenceName.Equals(defaultLoadReferenceName))
                                {
                                    // Spaces become underscores to match how Name is built below.
                                    // For example, "Order Item" becomes "Order_Item".
                                    _oldReferenceName = itemReferenceDisplayName.Replace(' ', '_');
                                }
                                // When the display-name control is collapsed, any process
                                // reference field still carrying the old name is removed.
                                if (GetControl(m.Value).Visibility == Visibility.Collapsed)
                                {
                                    for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
                                    {
                                        if (MainApplicationControl.Process.ReferenceFields[i].Name == _oldReferenceName)
                                        {
                                            MainApplicationControl.Process.ReferenceFields.Remove(MainApplicationControl.Process.ReferenceFields[i]);
                                        }
                                    }
                                }

                                if (string.IsNullOrEmpty(itemReferenceDisplayName))
                                {
                                    // A blank display name skips this step completely: no field is
                                    // created and nothing is written back to the activity.
                                    continue;
                                }

                                // Name uses underscores in place of spaces, while DisplayName
                                // keeps the text exactly as entered.
                                itemReferenceField.Name = itemReferenceDisplayName.Replace(' ', '_');
                                itemReferenceField.DisplayName = itemReferenceDisplayName;
                                bool staticReference = false;
                                #region Create ReferenceField settings xml
                                if (referenceDefinition.Attribute("StaticReference") != null)
                                {
                                    // An attribute value that bool.TryParse can't read leaves
                                    // staticReference false, so the reference is treated as a
                                    // SmartObject item.
                                    bool.TryParse(referenceDefinition.Attribute("StaticReference").Value, out staticReference);
                                }
                                itemReferenceField.Type = staticReference ? "StaticItem" : "SmartObjectItem";

                                // For a SmartObject reference the settings hold one method
                                // element; for a static reference they hold one property element.
                                XElement itemReferenceSettingsXml = new XElement("settings");
                                if (!staticReference)
                                {
                                    string smartObjectName = GetSmartObjectName(smartObjectMapping);

                                    XElement methodXml = new XElement("method");
                                    XElement objectNameXml = new XElement("objectName", smartObjectName);
                                    XElement objectTypesXml = new XElement("objectTypes");
                                    // ServiceObjectType holds an XML string whose children are
                                    // type names. When it is absent, an empty element is parsed,
                                    // so the loop runs zero times.
                                    foreach (XElement serviceObjectTypeXml in XElement.Parse(referenceDefinition.Attribute("ServiceObjectType") != null ? referenceDefinition.Attribute("ServiceObjectType").Value : new XElement("ServiceObjectType").ToString()).Elements())
                                    {
                                        string serviceObjectType = serviceObjectTypeXml.Value;
                                        // Empty type values are dropped, so objectTypes may end up
                                        // with no children.
                                        if (!string.IsNullOrEmpty(serviceObjectType))
                                        {
                                            XElement objectTypeXml = new XElement("type", serviceObjectType);
                                            objectTypesXml.Add(objectTypeXml);
                                        }
                                    }
                                    XElement methodNameXml = null;
                                    XElement methodTypeXml = null;
                                    // A SmartObject reference must name its load method; without
                                    // DefaultLoad/@Name the method throws.
                                    if (referenceDefinition.Element("DefaultLoad") != null && referenceDefinition.Element("DefaultLoad").Attribute("Name") != null)
                                    {
                                        // When GetControlName sets _controlNameMatched, the name
                                        // is resolved through GetControlValue; otherwise the
                                        // attribute text is used as given.
                                        string methodName = GetControlName(referenceDefinition.Element("DefaultLoad").Attribute("Name").Value, out _controlNameMatched);

                                        if (_controlNameMatched)
                                        {
                                            methodName = GetControlValue(methodName, "");
                                        }
                                        methodNameXml = new XElement("methodName", methodName);
                                        // A missing Type defaults the method type to Read.
                                        if (referenceDefinition.Element("DefaultLoad").Attribute("Type") == null)
                                        {
                                            methodTypeXml = new XElement("methodType", "Read");
                                        }
                                        else
                                        {
                                            string methodType = GetControlName(referenceDefinition.Element("DefaultLoad").Attribute("Type").Value, out _controlNameMatched);

                                            if (_controlNameMatched)
                                            {
                                                methodType = GetControlValue(methodType, "");
                                            }

                                            methodTypeXml = new XElement("methodType", methodType);
                                        }

                                        // Children are added in the order objectName, objectTypes,
                                        // methodName, methodType.
                                        methodXml.Add(objectNameXml);
                                        methodXml.Add(objectTypesXml);
                                        methodXml.Add(methodNameXml);
                                        methodXml.Add(methodTypeXml);
                                        itemReferenceSettingsXml.Add(methodXml);
                                    }
                                    else
                                    {
                                        throw new Exception(Resource.ReferenceMethodNotSpecified);
                                    }
                                }
                                else
                                {
                                    // A static reference uses only the first
                                    // DefaultLoad/Properties/Property; without one the settings
                                    // stay empty.
                                    XElement defaultLoadXml = (referenceDefinition).XPathSelectElement("DefaultLoad/Properties/Property");
                                    if (defaultLoadXml != null)
                                    {
                                        FrameworkElement propertyTextbox = GetControl(GetControlName(defaultLoadXml.Attribute("Name").Value, out _controlNameMatched));

                                        // If the property's control is not an expression builder,
                                        // the whole step is skipped, and nothing is added or
                                        // written back.
                                        if (!(propertyTextbox is WatermarkExpressionBuilder))
                                        {
                                            continue;
                                        }

                                        WatermarkExpressionBuilder expressionBuilder = propertyTextbox as WatermarkExpressionBuilder;

                                        // Fills the two fields with the property name and type
                                        // taken from the builder's expression.
                                        getPropertyNameForStaticReference(expressionBuilder, out _staticReferencePropertyName, out _staticReferencePropertyType);

                                        XElement propertyXml = new XElement("property");
                                        XElement propertyNameXml = new XElement("name", _staticReferencePropertyName);
                                        XElement propertyTypeXml = new XElement("type", _staticReferencePropertyType);
                                        // The value is the Property's raw Name attribute, not the
                                        // value of the control it names.
                                        XElement propertyValueXml = new XElement("value", defaultLoadXml.Attribute("Name").Value);

                                        propertyXml.Add(propertyNameXml);
                                        propertyXml.Add(propertyTypeXml);
                                        propertyXml.Add(propertyValueXml);
                                        itemReferenceSettingsXml.Add(propertyXml);
                                    }
                                }
                                // EnumSettings receives the children of settings: the method
                                // element, the property element, or nothing.
                                itemReferenceField.EnumSettings = itemReferenceSettingsXml.Elements();
                                #endregion

                                #region Create ReferenceField Items xml
                                XElement itemsXml = new XElement("items");
                                XElement itemXml = null;

                                // Items are built only for SmartObject references. A static
                                // reference gets items only if nothing else adds them, which means
                                // none.
                                if (!staticReference)
                                {
                                    // DefaultLoad is known to exist here, because the non-static
                                    // branch above throws without it.
                                    XElement propertiesDefinition = referenceDefinition.Element("DefaultLoad").Element("Properties");
                                    if (propertiesDefinition != null)
                                    {
                                        itemXml = new XElement("item");
                                        XElement propertiesXml = new XElement("properties");
                                        foreach (XElement propertiyDefinition in propertiesDefinition.Elements())
                                        {
                                            if (propertiyDefinition.Attribute("InputControl") != null)
                                            {
                                                // InputControl may list several controls separated
                                                // by commas; each is resolved to its value.
                                                List<string> inputControlName = propertiyDefinition.Attribute("InputControl").Value.Split(',').ToList();
                                                string inputControlValue = string.Empty;

                                                foreach (String name in inputControlName)
                                                {
                                                    string methodType = GetControlValue(GetControlName(name, out _controlNameMatched), "");
                                                    if (!string.IsNullOrEmpty(methodType))
                                                    {
                                                        // Values gather with a leading comma. For example,
                                                        // controls holding "A" and "B" give ",A,B", which
                                                        // the Trim below turns into "A,B".
                                                        inputControlValue = inputControlValue + "," + methodType;
                                                    }
                                                }
                                                // A property whose controls all resolve to empty
                                                // values is left out of the item.
                                                if (!string.IsNullOrEmpty(inputControlValue))
                                                {
                                                    XElement propertyXml = new XElement("property");

                                                    XAttribute propertyNameXml = new XAttribute("name", propertiyDefinition.Attribute("Name").Value);
                                                    propertyXml.Add(propertyNameXml);

                                                    propertyXml.Value = inputControlValue.Trim(',');

                                                    propertiesXml.Add(propertyXml);
                                                }
                                            }
                                        }
                                        // The item is added even when no property survived,
                                        // leaving an empty properties element.
                                        itemXml.Add(propertiesXml);
                                    }
                                }

                                if (referenceDefinition.Element("Definition") != null)
                                {
                                    // A Definition element must carry InputControl. The resolved
                                    // control value must be well-formed XML, because it is parsed
                                    // next.
                                    string inputDefinition = GetControlValue(GetControlName(referenceDefinition.Element("Definition").Attribute("InputControl").Value, out _controlNameMatched), "");
                                    if (!String.IsNullOrEmpty(inputDefinition))
                                    {
                                        // The parsed element is wrapped in a definition element,
                                        // and Elements() hands back just that parsed element.
                                        itemReferenceField.Definition = new XElement("definition", XElement.Parse(inputDefinition)).Elements();
                                    }
                                }

                                if (itemXml != null)
                                {
                                    itemsXml.Add(itemXml);
                                }

                                // itemsXml is never null, so this checks only whether an item was
                                // added. Otherwise Items is left unset.
                                if (itemsXml != null && itemsXml.HasElements)
                                {
                                    itemReferenceField.Items = itemsXml.Elements();
                                }

                                #endregion Create ReferenceField Items xml

                                // When an old name exists, the field keeps it rather than the
                                // newly derived name, so existing uses of that name still resolve.
                                if (!String.IsNullOrEmpty(_oldReferenceName))
                                {
                                    itemReferenceField.Name = _oldReferenceName;
                                    for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
                                    {
                                        if (MainApplicationControl.Process.ReferenceFields[i].Name == _oldReferenceName)
                                        {
                                            // The matching entry is replaced in place, which keeps
                                            // its position in ReferenceFields.
                                            MainApplicationControl.Process.ReferenceFields[i] = itemReferenceField;
                                            // The single ItemReferenceName/ItemReferenceType pair
                                            // is replaced by a Reference element keyed by
                                            // referenceId.
                                            if (_wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName") != null && _wizardEventXml.Element("EventPageDetails").Element("ItemReferenceType") != null)
                                            {
                                                _wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName").Remove();
                                                _wizardEventXml.Element("EventPageDetails").Element("ItemReferenceType").Remove();
                                                XElement itemReference = new XElement("Reference");
                                                itemReference.Add(new XAttribute("ID", referenceId));
                                                itemReference.Add(new XElement("ItemReferenceName", itemReferenceField.Name));
                                                itemReference.Add(new XElement("ItemReferenceType", itemReferenceField.Type));
                                                _wizardEventXml.Element("EventPageDetails").Add(itemReference);
                                            }
                                            else if (_wizardEventXml.Element("EventPageDetails").Element("Reference") != null)
                                            {
                                                foreach (XElement item in _wizardEventXml.Element("EventPageDetails").Elements("Reference"))
                                                {
                                                    // Only the Reference element with this ID is
                                                    // updated; others belonging to other references are
                                                    // left alone.
                                                    if (item.Attribute("ID").Value.Equals(referenceId))
                                                    {
                                                        if (item.Element("ItemReferenceName") != null && item.Element("ItemReferenceType") != null && item.Attribute("ID") != null)
                                                        {
                                                            item.Attribute("ID").Value = referenceId;
                                                            item.Element("ItemReferenceName").Value = itemReferenceField.Name;
                                                            item.Element("ItemReferenceType").Value = itemReferenceField.Type;
                                                        }
                                                        else
                                                        {
                                                            // An incomplete entry is cleared of all attributes
                                                            // and children, then rebuilt with ID, name and type.
                                                            item.RemoveAll();
                                                            item.Add(new XAttribute("ID", referenceId));
                                                            item.Add(new XElement("ItemReferenceName", itemReferenceField.Name));
                                                            item.Add(new XElement("ItemReferenceType", itemReferenceField.Type));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // No details exist yet, so a first Reference element
                                                // is added.
                                                XElement itemReference = new XElement("Reference");
                                                itemReference.Add(new XAttribute("ID", referenceId));
                                                itemReference.Add(new XElement("ItemReferenceName", itemReferenceField.Name));
                                                itemReference.Add(new XElement("ItemReferenceType", itemReferenceField.Type));
                                                _wizardEventXml.Element("EventPageDetails").Add(itemReference);
                                            }
                                            itemReferenceAlreadyPresent = true;
                                        }
                                    }
                                }
                                // No entry carried the old name, or there was none, so the field
                                // is appended and its Reference element is recorded.
                                if (!itemReferenceAlreadyPresent)
                                {
                                    MainApplicationControl.Process.ReferenceFields.Add(itemReferenceField);

                                    XElement itemReference = new XElement("Reference");
                                    itemReference.Add(new XAttribute("ID", referenceId));
                                    itemReference.Add(new XElement("ItemReferenceName", itemReferenceField.Name));
                                    itemReference.Add(new XElement("ItemReferenceType", itemReferenceField.Type));
                                    _wizardEventXml.Element("EventPageDetails").Add(itemReference);
                                }

                                // Control names are derived from referenceId. For example,
                                // "ctlRef" gives "ctlRef_ItemRefSystemName" and
                                // "ctlRef_ItemRefDisplayName".
                                string systemNameReferenceText = referenceId + "_ItemRefSystemName";
                                string displayNameReferenceText = referenceId + "_ItemRefDisplayName";

                                bool systemNameMatched = true;
                                bool displayNameMatched = true;

                                // Every SmartWizardPage in _pages is searched. Finding a control
                                // with either name on any page suppresses creating it again here.
                                foreach (IWizardControl page in _pages)
                                {
                                    if (page is SmartWizardPage)
                                    {
                                        FrameworkElement systemNameReference = (page as SmartWizardPage).FindName(systemNameReferenceText) as FrameworkElement;
                                        FrameworkElement displayName = (page as SmartWizardPage).FindName(displayNameReferenceText) as FrameworkElement;
                                        if (systemNameReference != null)
                                        {
                                            systemNameMatched = false;
                                        }
                                        if (displayName != null)
                                        {
                                            displayNameMatched = false;
                                        }
                                    }
                                }

                                if (systemNameMatched)
                                {
                                    // A hidden expression builder holds the field's Name so later
                                    // pages can look it up by name. It is created only when no
                                    // page already has one.
                                    WatermarkExpressionBuilder systemName = new WatermarkExpressionBuilder();

                                    systemName.Visibility = Visibility.Collapsed;
                                    systemName.Name = systemNameReferenceText;
                                    systemName.SetValue(itemReferenceField.Name);
                                    Controls.Children.Add(systemName);
                                }
                                if (displayNameMatched)
                                {
                                    // The display name is held the same way in a second hidden
                                    // control.
                                    WatermarkExpressionBuilder displayName = new WatermarkExpressionBuilder();

                                    displayName.Visibility = Visibility.Collapsed;
                                    displayName.Name = displayNameReferenceText;
                                    displayName.SetValue(itemReferenceField.DisplayName);
                                    Controls.Children.Add(displayName);
                                }
                                // Writes the updated details, including the Reference elements,
                                // back to the activity.
                                _activity.WizardEventXml = _wizardEventXml.ToTrimmedString();
                            }
                            // Parsing again keeps _wizardEventXml matching the activity's string
                            // before the next step is processed.
                            _wizardEventXml = XElement.Parse(_activity.WizardEventXml);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The out parameters share names with fields; the caller passes those fields, so they
        /// receive the results.
        /// </summary>
        private void getPropertyNameForStaticReference(WatermarkExpressionBuilder propertyTextbox, out string _staticReferencePropertyName, out string _staticReferencePropertyType)
        {
            // Defaults apply when the expression holds no usable field: the resource name, with
            // type Text.
            _staticReferencePropertyName = Resource.StaticReferencePropertyName;
            _staticReferencePropertyType = "Text";

            // The builder's XML is turned into text and parsed again, and only its direct children
            // are examined.
            XElement expressionXml = XElement.Parse(propertyTextbox.GetXml().ToString());

            foreach (XElement element in expressionXml.Elements())
            {
                // Upper-casing makes the element-name test ignore case, so ExpressionField and
                // EXPRESSIONFIELD both match.
                string elementName = element.Name.ToString().ToUpperInvariant();
                if (elementName == "EXPRESSIONFIELD" && element.Element("Text") != null)
                {
                    // When several expression fields carry Text, the last one in document order
                    // sets the name. The type stays Text in every case.
                    _staticReferencePropertyName = element.Element("Text").Value;
                    _staticReferencePropertyType = "Text";
                }
            }
        }
    }
}
