using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.Forms.WizardBase;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Design.Client;
using DefaultMethod = SourceCode.SmartObjects.Client.DefaultMethod;

namespace SourceCode.Workflow.SmartWizards.Framework
{
    /// <summary>
    /// <para>
    /// Marshall calls from the Wiard worker thread to the UI Thread to update a UI Element.
    /// Wiard is not a module,  but using these wrapper functions ensures a chained call to the UI Thread.
    /// </para>
    /// <seealso cref="System.IDisposable" />
    /// </summary>
    public sealed partial class SmartWizardRendering : IDisposable
    {
        /// <summary>
        /// Wrapper function. Fills the grid using the smart properties from a smartobject.
        /// </summary>
        /// <param name="controlName">The grid(K2Grid) that will be filled with the smartproperties.</param>
        /// <param name="requiredsmartproperties">Returns the properties that will be treated as required fiels in the input tab.</param>
        /// <param name="smartproperties">The properties that will be filled in the input tab. </param>
        /// <param name="methodType">Defines the type of line in the grid.</param>
        /// <param name="isReturnMapping"><c>true</c> if is return mapping; otherwise, <c>false</c>.</param>
        /// <param name="propertiesToIgnore">Defines which properties will be ignored in the grid.</param>
        /// <param name="doRequiredPropertiesCheck">Indicates wether required properties should be shown in the grid.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        public void fillgridcontrol(string controlName, ReadOnlyCollectionBase requiredsmartproperties, ReadOnlyCollectionBase smartproperties, MethodType methodType, bool isReturnMapping, List<string> propertiesToIgnore, bool doRequiredPropertiesCheck, Dispatcher dispatcher)
        {
            // Invoke runs synchronously on the UI thread, so the grid is filled before this method
            // returns to the wizard worker thread.
            dispatcher.Invoke(new Action(() =>
            {
                // Names in this list get ColumnUseField pre-ticked. It is filled only when
                // doRequiredPropertiesCheck is set, so with the check off no row starts ticked.
                List<string> requiredcheklist = new List<string>();

                if (doRequiredPropertiesCheck && requiredsmartproperties != null)
                    foreach (SmartProperty smartproperty in requiredsmartproperties)
                    {
                        requiredcheklist.Add(smartproperty.Name);
                    }

                List<FieldData> returnobj = new List<FieldData>();

                // The cast throws if controlName is not registered or the control is not a K2Grid.
                K2Grid grid = (K2Grid)_controls[controlName];
                foreach (SmartProperty property in smartproperties)
                {
                    // propertiesToIgnore must be non-null. Matching is by exact, case-sensitive
                    // property name.
                    if (!propertiesToIgnore.Contains(property.Name))
                    {
                        FieldData fd = new FieldData();
                        fd.ColumnUseField = requiredcheklist.Contains(property.Name) ? true : false;
                        fd.ColumnFieldPropertyName = property.Name;
                        fd.ColumnFieldFriendlyName = property.Metadata.DisplayName;
                        // A null or empty property value leaves the mapping cell empty instead of
                        // holding an empty literal.
                        fd.ColumnK2FieldValue = !String.IsNullOrEmpty(property.Value) ? new K2Field(new K2FieldPart[] { new ValueTypePart(property.Value) }) : null;
                        fd.ColumnFieldType = property.Type.ToString();
                        // Memo properties get a five-line editor and every other type gets one
                        // line, compared case-insensitively.
                        fd.MultiLine = property.Type.ToString().ToLower() == "memo" ? 5 : 1;
                        fd.ParentWindow = _parentWindow;
                        fd.Context = _context;
                        fd.isReturnMapping = isReturnMapping;

                        // Required is set from requiredsmartproperties even when
                        // doRequiredPropertiesCheck is off. Only the pre-ticking and the
                        // AutoNumber/AutoGUID filtering depend on the flag.
                        bool required = false;
                        if (requiredsmartproperties != null)
                            foreach (SmartProperty sp in requiredsmartproperties)
                                if (sp.Name == property.Name)
                                {
                                    required = true;
                                    break;
                                }

                        fd.Required = required;

                        // With the check on, AutoNumber and AutoGUID properties are left out for
                        // List and Create methods, unless this is a return mapping. Every other
                        // type is always added.
                        if (doRequiredPropertiesCheck == false || property.Type != PropertyType.Autonumber && property.Type != PropertyType.AutoGuid)
                            returnobj.Add(fd);
                        else if ((methodType != MethodType.list && methodType != MethodType.create) || isReturnMapping)
                            returnobj.Add(fd);
                    }
                }
                // Assigning a new list replaces all existing rows rather than merging with them.
                grid.ItemsSource = returnobj;

                // The page is notified only after ItemsSource is set, so its handler sees the
                // populated grid. Nothing is notified while no page is current.
                if (_currentPageName != null)
                    (_wizardpages[_currentPageName] as ISmartWizardPage).OnControlPopulated(grid);
            }));
        }

        /// <summary>
        /// Wrapper function. Fills the FilterView using a smartobject.
        /// </summary>
        /// <param name="controlName">The filterview control name.</param>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="methodName">The method name that has been chosen.</param>
        /// <param name="isListMethod">if set to <c>true</c> [is list method].</param>
        /// <param name="dispatcher">The dispatcher.</param>
        public void fillFilterGridControl(string controlName, SmartObject smartObject, string methodName, bool isListMethod, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {
                // A control that is not a FilterView gives null here, and the following member
                // access then throws.
                SourceCode.Workflow.Wizards.SmartObjects.Filter.FilterView fv = _controls[controlName] as SourceCode.Workflow.Wizards.SmartObjects.Filter.FilterView;

                SourceCode.Workflow.Design.SmartObjectFieldPart smartObjectFieldPart = new SourceCode.Workflow.Design.SmartObjectFieldPart(smartObject, methodName, isListMethod);

                // The filter format is replaced only when none is set or it belongs to a different
                // SmartObject. Choosing another method on the same object keeps the existing
                // format and its filters.
                if (fv.SmartFormat == null || ((SmartObjectFieldPart)fv.SmartFormat).SmartObjectGuid != smartObject.Guid)
                    fv.SmartFormat = smartObjectFieldPart;

                fv.Activate();
            }));
        }

        /// <summary>
        /// Wrapper function. Fills the grid using the serviceobject properties  from the xml.
        /// </summary>
        /// <param name="grid">The grid that will be filled with the serviceobject members.</param>
        /// <param name="doRequiredPropertiesCheck">Indicates wether required properties should be shown in the grid.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="definitionXml">The definition XML.</param>
        /// <param name="isReturnMapping">if set to <c>true</c> [is return mapping].</param>
        public void fillGridControlFormDefinitionXml(K2Grid grid, bool doRequiredPropertiesCheck, Dispatcher dispatcher, string definitionXml, bool isReturnMapping)
        {
            dispatcher.Invoke(new Action(() =>
            {
                // Nothing is added to this list in this method, so ColumnUseField starts false for
                // every row built from XML.
                List<string> requiredcheklist = new List<string>();

                // Null or empty XML leaves the grid and its current rows untouched, and no page is
                // notified.
                if (!String.IsNullOrEmpty(definitionXml))
                {
                    XElement objXelement = XElement.Parse(definitionXml);

                    List<FieldData> returnobj = new List<FieldData>();

                    // A missing methodType attribute becomes an empty string, and that keeps
                    // AutoNumber/AutoGUID rows in the grid below.
                    string methodtype = objXelement.Attribute("methodType") != null ? objXelement.Attribute("methodType").Value : "";

                    foreach (XElement parameter in objXelement.Elements())
                    {
                        // Each child element must have an id attribute and Title, Type and Value
                        // child elements. If any is missing, this throws NullReferenceException.
                        string name = parameter.Attribute("id").Value;
                        // An empty Title falls back to the parameter id as the friendly name.
                        string DisplayName = !String.IsNullOrEmpty(parameter.Element("Title").Value) ? parameter.Element("Title").Value : name;
                        string Type = parameter.Element("Type").Value;
                        string SODefaultValue = parameter.Element("Value").Value;
                        // A missing required attribute counts as "false".
                        string requiredstr = parameter.Attribute("required") != null ? parameter.Attribute("required").Value : "false";

                        FieldData fd = new FieldData();
                        fd.ColumnUseField = requiredcheklist.Contains(name) ? true : false;
                        fd.ColumnFieldPropertyName = name;
                        fd.ColumnFieldFriendlyName = DisplayName;
                        fd.ColumnK2FieldValue = !string.IsNullOrEmpty(SODefaultValue) ? new K2Field(new K2FieldPart[] { new ValueTypePart(SODefaultValue) }) : null;
                        fd.ColumnFieldType = Type;
                        fd.MultiLine = Type.ToLower() == "memo" ? 5 : 1;
                        fd.ParentWindow = _parentWindow;
                        fd.Context = _context;
                        fd.isReturnMapping = isReturnMapping;

                        bool required = false;
                        if (!string.IsNullOrEmpty(requiredstr))
                        {
                            // TryParse accepts only true or false, in any casing. Any other text
                            // leaves required false.
                            bool.TryParse(requiredstr, out required);
                        }

                        fd.Required = required;

                        // Type names are compared in lower case, so "AutoGuid" and "autoguid" are
                        // both treated as generated types.
                        if (doRequiredPropertiesCheck == false || Type.ToLower() != "autoguid" && Type.ToLower() != "autonumber")
                            returnobj.Add(fd);
                        else if ((string.IsNullOrEmpty(methodtype) || !methodtype.ToLower().Equals("list") && !methodtype.ToLower().Equals("create")) || isReturnMapping)
                            returnobj.Add(fd);
                    }

                    grid.ItemsSource = returnobj;

                    if (_currentPageName != null)
                        (_wizardpages[_currentPageName] as ISmartWizardPage).OnControlPopulated(grid);
                }
            }));
        }

        /// <summary>
        /// Wrapper function. (Overloaded) Resolves a tokenized control name.
        /// </summary>
        /// <param name="possibleTokenString">The possible token string.</param>
        /// <param name="getValue">Indicates wether or not to return the controls value.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <returns></returns>
        public string ResolveTokenizedControlName(string possibleTokenString, bool getValue, Dispatcher dispatcher)
        {
            // Passing an empty item reference name and a null refxml turns off the service-object
            // name substitution.
            return ResolveTokenizedControlName(possibleTokenString, getValue, dispatcher, string.Empty, null, false);
        }

        /// <summary>
        /// Resolves a tokenized control name into its proper string format.
        /// <para>Example: "{SourceCodeRequestItemsCtrl}" on the UI screen for a "DeleteRequestItems" SmartObject Data Method would return "DeleteRequestItems".</para>
        /// <para>Example: "{RequestServiceInstanceGUIDCtrl}" on the UI screen for a "DeleteRequestItems" SmartObject Servie Object Data Method would return "Request" or its other identified name.</para>
        /// </summary>
        /// <param name="possibleTokenString">The possible token string.</param>
        /// <param name="getValue">Indicates wether or not to return the controls value.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="itemRefName">If its a service object, item reference name.</param>
        /// <param name="refxml">If its a service object, the parsed object types xml.</param>
        /// <param name="isSmartObject">if set to <c>true</c> [is smart object].</param>
        /// <returns></returns>
        public string ResolveTokenizedControlName(string possibleTokenString, bool getValue, Dispatcher dispatcher, string itemRefName, XElement refxml, bool isSmartObject)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(possibleTokenString))
            {
                // This matches bare words, "{Name}" and "{!Name}". Spaces and punctuation match
                // neither form and are dropped, so "{A} - {B}" yields the two values joined with
                // nothing between them.
                string strexp1 = @"([A-Za-z_0-9]+)|({[!]{0,1}[A-Za-z_0-9]+})";

                MatchCollection mc = Regex.Matches(possibleTokenString, strexp1);
                foreach (Match regexmatch in mc)
                {
                    // The lookarounds pull out the text between the braces. Bare words fail this
                    // match and are copied through unchanged.
                    string strexp = (@"(?<={).*(?=})");
                    Match m = Regex.Match(regexmatch.Value, strexp);

                    // algorithm currently only supports the "ItemToken" format
                    if (m.Success)
                    {

                        //Not token shall not get not value when getValue=false
                        if (m.Value.StartsWith("!"))
                        {
                            // When getValue is false, the negated token keeps its "!" but loses
                            // its braces. For example, "{!IsNew}" gives "!IsNew".
                            string controlValue = getValue ? getControlValue(m.Value.Substring(1), string.Empty, dispatcher) : m.Value;
                            if (getValue)
                            {
                                bool parsedValue = false;
                                // A boolean control value is inverted ("True" gives "False"). A
                                // non-boolean value is kept with a leading "!".
                                if (bool.TryParse(controlValue, out parsedValue))
                                {
                                    sb.Append((!parsedValue).ToString());
                                }
                                else
                                {
                                    sb.Append("!" + controlValue);
                                }
                            }
                            else
                            {
                                sb.Append(controlValue);
                            }
                        }

                        // if the token includes a Control ( ex. Wizard.GetControlValue("SourceCodeRequestItemsCtrl") )
                        else if (_controls.ContainsKey(m.Value))
                        {
                            string controlValue = getValue ? getControlValue(m.Value, string.Empty, dispatcher) : m.Value;
                            // When the control value names the given item reference
                            // (case-insensitive), it is swapped for that reference's objectName
                            // from refxml. refxml must then be non-null and contain the reference,
                            // or this throws.
                            if (!string.IsNullOrEmpty(itemRefName) && itemRefName.Equals(controlValue, StringComparison.InvariantCultureIgnoreCase))
                            {
                                controlValue = refxml.XPathSelectElement("itemReference[@name='" + controlValue + "']/settings/method/objectName").Value;
                                // The nested call uses the short overload, so it cannot substitute
                                // a reference again, and this recursion is at most one level deep.
                                controlValue = ResolveTokenizedControlName(controlValue, true, dispatcher);
                            }

                            // Service-instance controls hold a GUID, which is turned into the
                            // instance's name with a server round trip.
                            if (getValue && _controls.ContainsKey(m.Value) && _serviceInstanceControls.Contains(_controls[m.Value]))
                            {
                                // Any failure, such as a value that is not a GUID or a server
                                // error, leaves the raw control value in place.
                                try
                                {
                                    Guid siguid = new Guid(controlValue);
                                    controlValue = ResolveSmartObjectName(siguid);
                                }
                                catch { }
                            }

                            sb.Append(controlValue);
                        }

                        // if the token includes a WizardPage ( ex. Wizard.RequestServiceSelectPage )
                        else if (_xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages/WizardPage[@Name='" + m.Value + "']") != null)
                        {
                            string controlValue = getValue ? getControlValue(m.Value, string.Empty, dispatcher) : m.Value;
                            sb.Append(controlValue);
                        }

                        // For SmartObjects, null is returned as soon as a token has been handled
                        // and nothing has been produced yet. Callers must handle null as well as a
                        // string.
                        if (isSmartObject && string.IsNullOrEmpty(sb.ToString()))
                            return null;
                    }
                    else
                    {
                        sb.Append(regexmatch.Value);
                    }
                }
            }
            // The result is trimmed. Null or empty input gives an empty string.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Opens a new server connection on every call, and the using block disposes that
        /// connection. The instance's "name" attribute must exist, or this throws.
        /// </summary>
        private string ResolveSmartObjectName(Guid serviceInstanceGuid)
        {
            string conString = CreateSOConnection();
            SmartObjectManagementServer soManager = new SmartObjectManagementServer();
            using (soManager.Connection)
            {
                soManager.CreateConnection();
                soManager.Connection.Open(conString);
                XElement serviceInstanceXE = XElement.Parse(soManager.GetServiceInstance(serviceInstanceGuid, ServiceExplorerLevel.SDOnly));
                string serviceInstanceName = serviceInstanceXE.Attribute("name").Value;

                return serviceInstanceName;
            }
        }

        /// <summary>
        /// Resolves the type of the reference default load.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="so">The so.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <returns></returns>
        public string ResolveReferenceDefaultLoadType(string referenceName, SmartObject so, Dispatcher dispatcher)
        {
            // The fallbacks are tried in order: the wizard XML DefaultLoad Type, then the object's
            // default Read method, then any Read method, then "read".
            string defaultLoad = "";
            string xpath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']/DefaultLoad";
            XPathNavigator nav = _xpathnavigator.SelectSingleNode(xpath);

            if (nav != null)
            {
                defaultLoad = nav.GetAttribute("Type", "");
                // The Type attribute may itself be a token, so it is resolved to its current
                // control value.
                defaultLoad = ResolveTokenizedControlName(defaultLoad, true, dispatcher);
            }

            if (String.IsNullOrEmpty(defaultLoad))
            {
                foreach (DefaultMethod dm in so.Default.DefaultMethods)
                {
                    if (dm.Method.Type == SourceCode.SmartObjects.Client.MethodType.read)
                    {
                        // This yields the enum name "read", as does the last fallback below.
                        defaultLoad = dm.Method.Type.ToString();
                        break;
                    }
                }
            }

            if (String.IsNullOrEmpty(defaultLoad))
            {
                foreach (SmartMethodBase sm in so.Methods)
                {
                    if (sm.Type == SourceCode.SmartObjects.Client.MethodType.read)
                    {
                        defaultLoad = sm.Type.ToString();
                        break;
                    }
                }
            }

            if (String.IsNullOrEmpty(defaultLoad))
            {
                defaultLoad = "read";
            }

            return defaultLoad;
        }

        /// <summary>
        /// Resolves the reference default load.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="so">The so.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <returns></returns>
        public string ResolveReferenceDefaultLoad(string referenceName, SmartObject so, Dispatcher dispatcher)
        {
            // This uses the same lookup order as ResolveReferenceDefaultLoadType but returns a
            // method name. There is no last fallback, so an object without a Read method gives an
            // empty string.
            string defaultLoad = "";
            string xpath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']/DefaultLoad";
            XPathNavigator nav = _xpathnavigator.SelectSingleNode(xpath);

            if (nav != null)
            {
                defaultLoad = nav.GetAttribute("Name", "");
                defaultLoad = ResolveTokenizedControlName(defaultLoad, true, dispatcher);
            }

            if (String.IsNullOrEmpty(defaultLoad))
            {
                foreach (DefaultMethod dm in so.Default.DefaultMethods)
                {
                    if (dm.Method.Type == SourceCode.SmartObjects.Client.MethodType.read)
                    {
                        defaultLoad = dm.Method.Name;
                        break;
                    }
                }
            }

            if (String.IsNullOrEmpty(defaultLoad))
            {
                foreach (SmartMethodBase sm in so.Methods)
                {
                    if (sm.Type == SourceCode.SmartObjects.Client.MethodType.read)
                    {
                        defaultLoad = sm.Name;
                        break;
                    }
                }
            }

            return defaultLoad;
        }

        /// <summary>
        /// Resolves the name of the reference system.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <returns></returns>
        public string ResolveReferenceSystemName(string referenceName, Dispatcher dispatcher)
        {
            try
            {
                // Everything runs on the UI thread because the branches below read and create
                // Label controls.
                return (string)dispatcher.Invoke(new Func<string>(() =>
                {
                    string xpath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']";
                    XPathNavigator nav = _xpathnavigator.SelectSingleNode(xpath);

                    if (nav == null)
                        throw new Exception(string.Format("Reference Mapping {0} not found in Wizard XML!", referenceName));

                    string sysName = "";

                    string systemname = nav.GetAttribute("SystemName", "");
                    // With getValue false, "{X}" comes back as "X". So systemname is the control
                    // name that later keys are built from, not the value entered.
                    systemname = ResolveTokenizedControlName(systemname, false, dispatcher);

                    //Update Page
                    //The Display Name controls contains the Systemname, this name can not be updated manually on this page
                    if (_controls.ContainsKey(systemname + "_ItemRefSystemName") && _controls.ContainsKey(systemname + "_ItemRefDisplayName"))
                    {
                        string displayName = getControlValue(systemname, string.Empty, true);
                        // Spaces become underscores before the invalid-character check, so a space
                        // never fails the check on this path.
                        sysName = ResolveTokenizedControlName("{" + systemname + "_ItemRefSystemName}", true, dispatcher).Replace(' ', '_');
                        for (int i = 0; i < sysName.Length; i++)
                        {
                            if (ModerateInvalidCharacters.Contains(sysName[i].ToString()))
                                throw new Exception(string.Format(Resource.ReferenceName_InvalidChars, sysName[i], ModerateInvalidCharacters));
                        }

                        ((_controls[systemname + "_ItemRefSystemName"] as Label)).Content = sysName;
                        (_wizardpages[_currentPageName] as ISmartWizardPage).PreventedDuplicateItemReferenceName(sysName);

                        //Prevent the the DisplayName (system name base) from being evaluated when the Item reference name has an Error
                        //as this causing the itemref name to reset.
                        if (((_controls[systemname + "_ItemRefDisplayName"] as Label)).Content.Equals(displayName))
                        {
                            ((_controls[systemname + "_ItemRefDisplayName"] as Label)).Content = displayName;
                            (_wizardpages[_currentPageName] as ISmartWizardPage).DuplicateItemReferenceDisplayNameError = false;
                        }
                        else if (!(_wizardpages[_currentPageName] as ISmartWizardPage).PreventedDuplicateItemReferenceDisplayName(displayName, sysName))
                        {
                            // The display label changes only when the page reports no duplicate
                            // and the name is not empty.
                            if (!String.IsNullOrEmpty(displayName))
                                ((_controls[systemname + "_ItemRefDisplayName"] as Label)).Content = displayName;
                        }
                    }
                    //Load Page
                    else if (!String.IsNullOrEmpty(_currentPageName))
                    {
                        sysName = ResolveTokenizedControlName("{" + systemname + "}", true, dispatcher);

                        if (!string.IsNullOrEmpty(sysName))
                        {
                            // Here the check runs before spaces are replaced. A space is rejected
                            // if ModerateInvalidCharacters contains it.
                            for (int i = 0; i < sysName.Length; i++)
                            {
                                if (ModerateInvalidCharacters.Contains(sysName[i].ToString()))
                                    throw new Exception(string.Format(Resource.ReferenceName_InvalidChars, sysName[i], ModerateInvalidCharacters));
                            }

                            sysName = sysName.Replace(' ', '_');
                            if (!(_wizardpages[_currentPageName] as ISmartWizardPage).PreventedDuplicateItemReferenceName(sysName) && !_controls.ContainsKey(systemname + "_ItemRefSystemName"))
                            {
                                _controls.Add(systemname + "_ItemRefSystemName", new Label() { Content = sysName, Name = systemname + "_ItemRefSystemName" });
                            }
                        }

                        // The display label is added only once the system-name label exists,
                        // whether it was created above or earlier.
                        if (_controls.ContainsKey(systemname + "_ItemRefSystemName") && !string.IsNullOrEmpty(systemname))
                        {
                            string dispName = getControlValue(systemname, string.Empty, true);
                            if (!(_wizardpages[_currentPageName] as ISmartWizardPage).PreventedDuplicateItemReferenceDisplayName(dispName, sysName) && !string.IsNullOrEmpty(dispName) && !_controls.ContainsKey(systemname + "_ItemRefDisplayName"))
                            {
                                _controls.Add(systemname + "_ItemRefDisplayName", new Label() { Content = dispName, Name = systemname + "_ItemRefDisplayName" });
                            }
                        }
                    }
                    else
                    {
                        sysName = ResolveTokenizedControlName("{" + systemname + "}", true, dispatcher).Replace(' ', '_');
                        _controls.Add(systemname + "_ItemRefSystemName", new Label() { Content = sysName, Name = systemname + "_ItemRefSystemName" });
                        string dispName = getControlValue(systemname, string.Empty, true);
                        _controls.Add(systemname + "_ItemRefDisplayName", new Label() { Content = dispName, Name = systemname + "_ItemRefDisplayName" });
                    }
                    return sysName;
                }));
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the delegate are unwrapped, so callers see the original
                // exception (such as the invalid-character message) rather than a wrapper.
                if (ex.InnerException != null)
                    throw ex.InnerException;

                throw ex;
            }
        }

        /// <summary>
        /// Resolves the name of the reference display.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <returns></returns>
        public string ResolveReferenceDisplayName(string referenceName, Dispatcher dispatcher)
        {
            try
            {
                return (string)dispatcher.Invoke(new Func<string>(() =>
                {
                    string xpath = "/SmartWizard/References/Reference[@Name='" + referenceName + "']";
                    XPathNavigator nav = _xpathnavigator.SelectSingleNode(xpath);

                    if (nav == null)
                        throw new Exception(string.Format("Reference Mapping {0} not found in Wizard XML!", referenceName));
                    // The display name also comes from the SystemName attribute, but it is
                    // resolved to control values and its spaces are kept.
                    string displayname = nav.GetAttribute("SystemName", "");

                    displayname = ResolveTokenizedControlName(displayname, true, dispatcher);

                    // Any character listed in ModerateInvalidCharacters throws, with a message
                    // that names the character and the full list.
                    for (int i = 0; i < displayname.Length; i++)
                    {
                        if (ModerateInvalidCharacters.Contains(displayname[i].ToString()))
                            throw new Exception(string.Format(Resource.ReferenceName_InvalidChars, displayname[i], ModerateInvalidCharacters));
                    }

                    return displayname;
                }));

            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;

                throw ex;
            }
        }

        //Calls into the SmartObject system  and returns an XML element  of those types associated with a specified Method on a SO.
        /// <summary>
        /// Resolves the type of the reference service object.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns></returns>
        public XElement ResolveReferenceServiceObjectTypes(string smartObjectName, string connectionString, string methodName)
        {
            SmartObjectManagementServer soManager = new SmartObjectManagementServer();
            // An unknown method, or a method without service objects, gives an empty objectTypes
            // element rather than null.
            XElement objectTypes = new XElement("objectTypes");

            using (soManager.Connection)
            {
                soManager.CreateConnection();
                soManager.Connection.Open(connectionString);
                // GetSmartObjectDefinition runs while the connection opened above is still open.
                // The using block closes the connection after the types are collected.
                string smartObjectDefinitionXml = soManager.GetSmartObjectDefinition(smartObjectName);

                XElement soDefinition = XElement.Parse(smartObjectDefinitionXml);

                //find all the object element so we can get  all the types associated with
                //the method that was passed in.
                foreach (XElement o in soDefinition.XPathSelectElements("methods/method[@name='" + methodName + "']/serviceinstances/serviceinstance/objects/object"))
                {
                    // An object without a type attribute still adds an empty type element.
                    // Duplicate types are all kept, in document order.
                    string type = o.Attribute("type") == null ? "" : o.Attribute("type").Value;
                    XElement objType = new XElement("type", type);
                    objectTypes.Add(objType);
                }
            }

            return objectTypes;
        }
    }
}
