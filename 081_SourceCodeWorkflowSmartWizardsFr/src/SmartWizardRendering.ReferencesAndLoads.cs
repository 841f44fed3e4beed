/*
 * Keeps the wizard's SmartObject item references in step with its controls. It writes a
 * reference's method settings, definition and property-to-control mapping into the item references
 * XML field, shows stored display names on controls of the current page, and fills reference list
 * boxes with the stored references that match their service and object types. Control lookups
 * parse the wizard XML held by _xpathnavigator and compare names, after tokens are resolved,
 * against _currentPageName. The load handlers fire only when the control sits in the current
 * page's Body and an action is mapped under the control name plus "_load" or "_refload".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.HostClientAPI;
using SourceCode.Design.Wizards;
using SourceCode.Design.Wizards.Wizards;
using SourceCode.Design.Wizards.Helpers;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Authoring;


namespace SourceCode.Workflow.SmartWizards.Framework
{
	/// <summary>
	/// Provides functionality to perform Smart Wizard actions and event specific tasks
	/// </summary>
	public sealed partial class SmartWizardRendering : IDisposable
	{
        #region Xml Fields
        /// <summary>
        /// Save a SmartObject Item Reference to the ItemReferencesXmlField
        /// </summary>
        /// <param name="saveReferenceName">Name of the item reference (save_reference)</param>
        /// <param name="dispatcher">The Dispatcher object</param>
        /// <param name="soName">SmartObject Name</param>
        /// <param name="connectionString">Connection string of environment where SmartObject resides</param>
        /// <param name="mName">SmartObject Method Name</param>
        /// <param name="so">SmartObject instance</param>
        /// <param name="refNav">Node pointing to the Reference in the Wizard Xml</param>
        /// <param name="mType">SmartObject Method Type</param>
        private void savereference(string saveReferenceName, Dispatcher dispatcher, string soName, string connectionString, string mName, SmartObject so, XPathNavigator refNav, string mType)
        {   
            // The manager is built from the current field XML, so existing references are kept and
            // only the one named here is created or replaced.
            SOItemReferenceManager manager = new SOItemReferenceManager(ItemReferencesXmlField.Value);
            string referenceName = string.Empty;
            string referenceDisplayName = string.Empty;
            SOSettings settings = null;

            // Both names come from the same save_reference token; the display name falls back to
            // the system name when it resolves empty.
            referenceName = ResolveReferenceSystemName(saveReferenceName, dispatcher);
            referenceDisplayName = ResolveReferenceDisplayName(saveReferenceName, dispatcher);

            if (string.IsNullOrEmpty(referenceDisplayName))
                referenceDisplayName = referenceName;
            // With no SmartObject instance, the method name and type passed in are used as given;
            // otherwise they come from the reference's default load. Object types are looked up
            // only when a SmartObject name is present, and stay null otherwise.
            settings = new SOSettings { Method = new SOMethod { ObjectName = soName, ObjectTypes = string.IsNullOrEmpty(soName) ? null : ResolveReferenceServiceObjectTypes(soName, connectionString, mName), MethodName = so == null ? mName : ResolveReferenceDefaultLoad(saveReferenceName, so, dispatcher), MethodType = so == null ? mType : ResolveReferenceDefaultLoadType(saveReferenceName, so, dispatcher) } };
            // The reference node is copied into an XElement so its DefaultLoad properties and
            // Definition can be read with LINQ to XML.
            XElement _element = XElement.Parse(refNav.OuterXml);
            Dictionary<string, string> Properties = new Dictionary<string, string>();
            // Each property maps a SmartObject property name to a comma-separated list of resolved
            // control names; properties without an InputControl attribute are left out of the
            // item.
            foreach (XElement propertyElement in _element.XPathSelectElements("DefaultLoad/Properties/Property"))
            {
                if (propertyElement.Attribute("InputControl") != null)
                {
                    List<string> PropertyToControl = propertyElement.Attribute("InputControl").Value.Split(new char[] { ',' }).ToList<string>();
                    string PropertyControlsValue = string.Empty;
                    // Example: InputControl "{A},{B}" where B's plain name is in the ignore list
                    // and A resolves to "txtA" builds ",txtA", which the trim below turns into
                    // "txtA".
                    foreach(string controlTokenName in PropertyToControl)
                    {
                        // The ignore check uses the plain control name (false), while the stored
                        // value uses the resolved form (true); controls that resolve to empty are
                        // skipped.
                        if (!_untoggledControlsToIgnoreNames.Contains(ResolveTokenizedControlName(controlTokenName, false, dispatcher)))
                        {
                            string controlName = ResolveTokenizedControlName(controlTokenName, true, dispatcher);
                            if (!string.IsNullOrEmpty(controlName))
                                PropertyControlsValue += "," + controlName;
                        }
                    }
                    // If two Property elements share a name, the first one wins and later ones are
                    // dropped.
                    if(!Properties.ContainsKey(propertyElement.Attribute("Name").Value))
                        Properties.Add(propertyElement.Attribute("Name").Value, PropertyControlsValue.Trim(new char[]{','}));
                }
            }
            // Nothing is written when the reference name resolves empty, so the properties
            // gathered above are then discarded.
            if (!string.IsNullOrEmpty(referenceName))
            {
                // An existing reference keeps its entry and only has its display name refreshed; a
                // new one is created with both names.
                if (!manager.ItemReferenceExists(referenceName))
                    manager.CreateItemReference(referenceName, referenceDisplayName);
                else
                    manager.UpdateItemReference(referenceName, referenceDisplayName);

                manager.UpdateSettings(referenceName, settings);

                // A definition is set only when the Definition element carries an InputControl
                // attribute; its token is resolved to a control name first.
                if (_element.Element("Definition") != null && _element.Element("Definition").Attribute("InputControl") != null)
                    manager.SetDefinition(referenceName, ResolveTokenizedControlName(_element.Element("Definition").Attribute("InputControl").Value, true, dispatcher));

                SOItem item = new SOItem(Properties, null);
                // Clearing before adding leaves the reference with exactly one item, holding the
                // property-to-control map built above.
                manager.ClearItems(referenceName);
                manager.AddItem(referenceName, item);
                // The manager's updated XML is stored back in the field; later reads of
                // ItemReferencesXmlField rely on this.
                ItemReferencesXmlField.Value = manager.ItemReferencesXml;
            }
        }
        #endregion
        #region Xml Field Item References
        /// <summary>
        /// Update Display name of item reference controls
        /// </summary>
        /// <param name="dispatcher">The Dispatcher object</param>
        public void UpdateItemReferenceDisplayName(Dispatcher dispatcher)
        {
            // Walks every declared reference, but only updates those whose SystemName control is
            // shown on the current page.
            XPathNodeIterator references = _xpathnavigator.Select("/SmartWizard/References/Reference");
            while (references.MoveNext())
            {
                if (references.Current != null)
                {
                    string systemName = references.Current.GetAttribute("SystemName", "");
                    // Only SystemName values wrapped in braces, i.e. tokens, are handled; literal
                    // names are skipped.
                    if (controlOnCurrentPage(systemName, dispatcher) && systemName.StartsWith("{") && systemName.EndsWith("}"))
                    {
                        string referenceName = ResolveReferenceSystemName(references.Current.GetAttribute("Name", ""), dispatcher);                        
                        // The reference must already exist in the field XML, so this shows names
                        // saved earlier by savereference and never creates entries.
                        if (!string.IsNullOrEmpty(referenceName) && Utilities.ItemReferenceExists(ItemReferencesXmlField.Value, referenceName))
                        {
                            ItemReference itemReference = Utilities.GetItemReference(ItemReferencesXmlField.Value, referenceName);
                            if (itemReference != null)
                            {
                                string displayName = itemReference.DisplayName;
                                // The display control is addressed by its plain resolved name, and
                                // the stored display name becomes its value.
                                setControlValue(ResolveTokenizedControlName(systemName, false, dispatcher), null, displayName, dispatcher); 
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Determine if control exists on current page
        /// </summary>
        /// <param name="controlName">Control Name or Tokenized Control Name</param>
        /// <param name="dispatcher">The Dispatcher object</param>
        /// <returns>True if Control exists on current page; False if Control does not exist on current page</returns>
        public bool controlOnCurrentPage(string controlName, Dispatcher dispatcher)
        {
            // Tokens are resolved to plain names first, so callers may pass either form.
            controlName = ResolveTokenizedControlName(controlName, false, dispatcher);
            // The WizardPages node is parsed afresh on each call, so the result follows the
            // current state of the wizard XML.
            XElement wizardPagesElement = XElement.Parse(_xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages").OuterXml.ToString());
            IEnumerable<XElement> wizardPages = wizardPagesElement.Elements();
            foreach (XElement page in wizardPages)
            {
                // Pages without a Name attribute are skipped, as are pages lacking a Body.
                string pageName = page.Attribute("Name") != null ? page.Attribute("Name").Value : string.Empty;

                if (!string.IsNullOrEmpty(pageName))
                {
                    XElement bodyElement = page.Element("Body");
                    if (bodyElement != null)
                    {
                        foreach (XElement c in bodyElement.Elements())
                        {
                            string c1 = c.Attribute("Name") != null ? c.Attribute("Name").Value : string.Empty;

                            // Names match ignoring case, and only direct children of Body are
                            // checked, not nested elements.
                            if (!string.IsNullOrEmpty(c1) && c1.Equals(controlName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The first match in document order decides: if the same name
                                // appears on an earlier page, the result is false even when the
                                // current page also holds it. The page name is compared
                                // case-sensitively.
                                if (pageName.Equals(_currentPageName))
                                    return true;
                                else
                                    return false;
                            }
                        }
                    }
                }
            }
            // Reached when no page body holds a control of that name.
            return false;
        }

        /// <summary>
        /// Determine if control exists on any pages
        /// </summary>
        /// <param name="controlName">Control Name or Tokenized Control Name</param>
        /// <param name="dispatcher">The Dispatcher object</param>
        /// <returns>True if Control exists on any pages; False if Control does not exist on any pages</returns>
        public bool controlExists(string controlName, Dispatcher dispatcher)
        {
            // Same search as controlOnCurrentPage, but any page counts and the first name match
            // returns true.
            controlName = ResolveTokenizedControlName(controlName, false, dispatcher);
            XElement wizardPagesElement = XElement.Parse(_xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages").OuterXml.ToString());
            IEnumerable<XElement> wizardPages = wizardPagesElement.Elements();
            foreach (XElement page in wizardPages)
            {
                string pageName = page.Attribute("Name") != null ? page.Attribute("Name").Value : string.Empty;

                if (!string.IsNullOrEmpty(pageName))
                {
                    XElement bodyElement = page.Element("Body");
                    if (bodyElement != null)
                    {
                        foreach (XElement c in bodyElement.Elements())
                        {
                            string c1 = c.Attribute("Name") != null ? c.Attribute("Name").Value : string.Empty;

                            if (!string.IsNullOrEmpty(c1) && c1.Equals(controlName, StringComparison.InvariantCultureIgnoreCase))
                            {                                
                                return true;                                
                            }
                        }
                    }
                }
            }
            // Reached when no named page body contains the control.
            return false;
        }

        /// <summary>
        /// Control load handler (fires AddLoadHandler event handlers)
        /// </summary>
        /// <param name="currentPageName">Name of current wizard page</param>
        /// <param name="controlName">Control name object</param>
        public void ControlLoadHandler(string currentPageName, string controlName)
        {
            // The action key is the control name plus "_load"; ControlRefLoadHandler uses
            // "_refload" for the same control.
            string workflowActionStringLoad = controlName + "_load";
            // Unlike controlOnCurrentPage, this XPath matches names case-sensitively and needs the
            // control directly under the named page's Body.
            string controlXmlLoadXPath = "/SmartWizard/WizardPages/WizardPage[@Name='" + currentPageName + "']/Body/*[@Name='" + controlName + "']";
            var controlXmlLoadNav = _xpathnavigator.Select(controlXmlLoadXPath);
            bool executeLoadEvent = false;
            // The loop only tests whether the selection has at least one node; it stops at the
            // first.
            while (controlXmlLoadNav.MoveNext())
            {
                executeLoadEvent = true;
                break;
            }
            if (executeLoadEvent && _actionMappings.ContainsKey(workflowActionStringLoad))
            {
                // Busy text is looked up through the control object held in _controls for this
                // name, and is empty when none is registered.
                string busyText = _controlsWithBusyText.ContainsKey(_controls[controlName]) ? _controlsWithBusyText[_controls[controlName]] : string.Empty;                
                HandleWizardEvent(workflowActionStringLoad, busyText);
            }
        }

        /// <summary>
        /// Control load reference handler (fires AddLoadHandler event handlers for item references)
        /// </summary>
        /// <param name="currentPageName">Name of current wizard page</param>
        /// <param name="controlName">Control name object</param>
        public void ControlRefLoadHandler(string currentPageName, string controlName)
        {
            // Item reference lists get their own "_refload" action, separate from the plain
            // "_load" action.
            string workflowActionStringLoad = controlName + "_refload";
            string controlXmlLoadXPath = "/SmartWizard/WizardPages/WizardPage[@Name='" + currentPageName + "']/Body/*[@Name='" + controlName + "']";
            var controlXmlLoadNav = _xpathnavigator.Select(controlXmlLoadXPath);
            bool executeLoadEvent = false;
            while (controlXmlLoadNav.MoveNext())
            {
                executeLoadEvent = true;
                break;
            }
            if (executeLoadEvent && _actionMappings.ContainsKey(workflowActionStringLoad))
            {
                // Collects every SmartObject item reference in the field XML together with its
                // SmartObject name; references with no method settings are left out.
                SOItemReferenceManager manager = new SOItemReferenceManager(ItemReferencesXmlField.Value);
                Dictionary<string, string> knownItemReferences = new Dictionary<string, string>();
                foreach (ItemReference reference in manager.GetSmartObjectItemReferences())
                {
                    SOSettings settingsElement = new SOSettings(reference.Settings);
                    if (settingsElement.Method != null)
                        knownItemReferences.Add(reference.Name, settingsElement.Method.ObjectName);
                }

                // The control is cast to K2ReferenceList and its items are cleared, so the list
                // always shows a fresh result.
                K2ReferenceList listBox = (K2ReferenceList)_controls[controlName];
                listBox.Items.Clear();
                
                // GetSmartObjectTypes is given the SmartObject names together with the list box's
                // service and object type filters; a true value marks a SmartObject the list box
                // accepts.
                Dictionary<string, bool> smartObjectList = GetSmartObjectTypes(knownItemReferences.Values.ToList<string>(), listBox.ServiceType, listBox.ServiceObjectType);
                List<WizardListItem> validItemReferences = new List<WizardListItem>();
                List<WizardListItem> unknownItemReferences = new List<WizardListItem>();

                // Each reference is kept by one of two routes: by its definition's types when it
                // has no SmartObject name, or by the SmartObject type lookup otherwise.
                foreach (KeyValuePair<string, string> soName in knownItemReferences)
                {
                    ItemReference so = manager.GetSmartObjectItemReference(soName.Key);
                    SOSettings soSettings = new SOSettings(manager.GetSmartObjectItemReference(soName.Key).Settings);
                    string so3 = soSettings.Method.ObjectName;
                    string so3MethodName = soSettings.Method.MethodName;
                    string so3MethodType = soSettings.Method.MethodType;

                    // A reference without a SmartObject name but with a definition is matched on
                    // its definition's serviceType and objectType attributes against the list
                    // box's comma-separated types. Example: ServiceType "a,b" and
                    // ServiceObjectType "x" accept a definition with serviceType "b" and
                    // objectType "x".
                    if (string.IsNullOrEmpty(so3) && !string.IsNullOrEmpty(so.Definition))
                    {
                        XElement definitionElement = XElement.Parse(so.Definition);
                        string definitionObjectType = definitionElement.Attribute("objectType") != null ? definitionElement.Attribute("objectType").Value : string.Empty;
                        string definitionServiceType = definitionElement.Attribute("serviceType") != null ? definitionElement.Attribute("serviceType").Value : string.Empty;
                        List<string> listBoxSOStypes = listBox.ServiceType.Split(new char[] { ',' }).ToList<string>();
                        List<string> listBoxObjectTypes = listBox.ServiceObjectType.Split(new char[] { ',' }).ToList<string>();               
                        if (listBoxSOStypes.Contains(definitionServiceType) && listBoxObjectTypes.Contains(definitionObjectType))
                        {
                            WizardListItem listItem = new WizardListItem(so.Name, so.DisplayName);
                            listItem.SmartObjectName = so3;
                            listItem.MethodName = so3MethodName;
                            listItem.MethodType = so3MethodType;                            
                            // The method type is compared ignoring case; any type other than
                            // "list" sets MethodTypeIsNotList to true.
                            if (so3MethodType.ToLowerInvariant().Equals("list"))
                                listItem.MethodTypeIsNotList = false;
                            else
                                listItem.MethodTypeIsNotList = true;
                            validItemReferences.Add(listItem);
                        }
                    }
                    else if (smartObjectList.ContainsKey(so3) && smartObjectList[so3])
                    {
                        WizardListItem listItem = new WizardListItem(so.Name, so.DisplayName);
                        listItem.SmartObjectName = so3;
                        listItem.MethodName = so3MethodName;
                        listItem.MethodType = so3MethodType;
                        if (so3MethodType.ToLowerInvariant().Equals("list"))
                            listItem.MethodTypeIsNotList = false;
                        else
                            listItem.MethodTypeIsNotList = true;
                        validItemReferences.Add(listItem);
                    }
                }
                // Items are sorted with WizardListItemSorter before being added, so display order
                // does not follow the field XML.
                validItemReferences.Sort(new WizardListItemSorter());
                unknownItemReferences.Sort(new WizardListItemSorter());
                foreach (WizardListItem vi in validItemReferences)
                    listBox.Items.Add(vi);
                foreach (WizardListItem ui in unknownItemReferences)
                    listBox.Items.Add(ui);
                // The info message is always overridden: a prompt to select when items exist, a
                // not-found message when the list is empty.
                if (listBox.Items.Count > 0)
                {
                    listBox.OverrideInfoMessage = true;
                    listBox.InfoMessage = Resource.SelectItemReference;
                }
                else
                {
                    listBox.OverrideInfoMessage = true;
                    listBox.InfoMessage = Resource.NoItemReferencesFound;
                }
                // The bound field and selection are reset, so a selection from an earlier load is
                // not carried over.
                listBox.K2Field = new K2Field();
                listBox.SelectedItem = null;

                // With no usable references, the radio button named in the list box's Required
                // attribute is unchecked and another radio button on the current page is checked
                // instead.
                if (listBox.Items.Count == 0)
                {
                    // This XPath searches every page for the list box, not only the current one.
                    XPathNavigator listBoxXml = _xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages/WizardPage/Body/K2ReferenceList[@Name='" + controlName + "']");
                    
                    if (listBoxXml != null)
                    {
                        string listBoxRequired = listBoxXml.GetAttribute("Required", "");
                        if (!string.IsNullOrEmpty(listBoxRequired))
                        {
                            // The Required token is resolved to its plain name without a
                            // dispatcher.
                            string radioButtonRequiredResolvedName = ResolveTokenizedControlName(listBoxRequired, false, null);
                            if (!string.IsNullOrEmpty(radioButtonRequiredResolvedName))
                            {                                
                                // Nothing changes unless the resolved name is a registered control
                                // that is a RadioButton.
                                FrameworkElement ctrlEl = _controls.ContainsKey(radioButtonRequiredResolvedName) ? _controls[radioButtonRequiredResolvedName] : null;
                                if (ctrlEl != null && ctrlEl is RadioButton)
                                {
                                    ((RadioButton)ctrlEl).IsChecked = false;                                    

                                    // Picks the first RadioButton on the current page whose name
                                    // differs from the required one; if none exists, no radio
                                    // button stays checked.
                                    XPathNodeIterator radioButtons = _xpathnavigator.Select("/SmartWizard/WizardPages/WizardPage[@Name='" + _currentPageName + "']/Body/RadioButton[@Name!='" + radioButtonRequiredResolvedName + "']");
                                    if (radioButtons != null && radioButtons.MoveNext())
                                    {
                                        string radioButtonName = radioButtons.Current.GetAttribute("Name", "");
                                        // The other radio button is checked only if it is
                                        // registered in _controls.
                                        if (!string.IsNullOrEmpty(radioButtonName) && _controls.ContainsKey(radioButtonName))
                                        {
                                            ((RadioButton)_controls[radioButtonName]).IsChecked = true;
                                        }
                                    }

                                }

                            }

                        }

                    }
                }
            }
        }

    }
}
