/*
 * Runs the SmartObject method calls described by one named mapping in the wizard XML and writes
 * their results back into the wizard's controls. SmartObjectHandler first checks whether the last
 * visible page before the current one allows it, then builds a BackgroundWorker and puts it in
 * _eventsQueue, starting it right away only if no other worker is queued. The worker walks each
 * Method element of the mapping, resolves its tokenized attributes through
 * ResolveTokenizedControlName, fills input properties from controls or item references, and then
 * runs a list, describe or scalar call. UI updates go through the dispatcher, and failures are
 * reported to the current page via ThrowError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Xlinq = System.Xml.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;
using SourceCode.SmartObjects.Client;
using Res = SourceCode.Workflow.SmartWizards.Framework.Resource;
using System.Windows.Threading;
using System.ComponentModel;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Text.RegularExpressions;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.SmartWizards.Runtime;
using SourceCode.Workflow.WizardFramework.Controls;


namespace SourceCode.Workflow.SmartWizards.Framework
{
    /// <summary>
    /// this class implements the class needed for loading the wizards page defined in the xml info
    /// </summary>
    public sealed partial class SmartWizardRendering : IDisposable
    {
        #region First Load Handler

        /*      DELEGATE METHODS     */

        public void SmartObjectHandler(string mappingName, string busyText, Dispatcher dispatcher)
        {

            #region DEFINITION

            //validations for the case when the event has been generated from a previous page not resgitered
            int numberOfVisiblePages = 0;
            //the lastVisiblePage name
            string pageName = "";
            // Stays true unless a visible page before the current one exists and its
            // PreviousValidate is false. When it ends false, no worker is queued and the call does
            // nothing.
            bool mustExecute = true;
            //get the previous WizardPage
            foreach (string page in _wizardpages.Keys)
            {
                // Pages are visited in the order _wizardpages yields its keys, up to the current
                // page. numberOfVisiblePages counts every page before it, hidden ones included,
                // and pageName ends as the last visible one. Example: pages A (visible), B
                // (hidden), C (current) give a count of 2 and pageName A, so A.PreviousValidate
                // decides.
                if (page == _currentPageName)
                    break;
                if (_wizardpages[page].IsVisible)
                {
                    pageName = page;
                }
                numberOfVisiblePages++;
            }
            // A count of 0 means the current page is the first one, or was not found before the
            // loop ended. In both cases mustExecute keeps its default of true.
            if (numberOfVisiblePages > 0)
            {
                if (pageName != "")
                    mustExecute = ((ISmartWizardPage)_wizardpages[pageName]).PreviousValidate ? true : false;
                else
                    mustExecute = true;
            }

            #endregion

            // Everything below runs only when the previous page allows it; otherwise the event is
            // dropped without any message.
            if (mustExecute)
            {
                // Set on the calling thread before the worker is queued, so the flag is already
                // true even while the worker waits in the queue.
                _invokedSmartObject = true;
                // DoWork runs off the UI thread, so every access to a wizard page below is wrapped
                // in dispatcher.Invoke.
                var wk = new BackgroundWorker();
                wk.DoWork += delegate(object sender, DoWorkEventArgs e)
                {
                    // One server object serves the whole run; a new connection is created and
                    // opened for each Method element.
                    SmartObjectClientServer server = new SmartObjectClientServer();
                    // The fail-message and fail-state maps are emptied at the start of each run.
                    // Their entries are rebuilt from the Property elements, and the
                    // SmartObjectException handler reads the messages.
                    _failMessageByControl.Clear();
                    _failStateByControl.Clear();
                    try
                    {

                        #region Load Mapping
                        // Selects the mapping whose Name attribute equals mappingName;
                        // methodselect then points at its Method children, which are run in
                        // document order.
                        var xpath = "/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + mappingName + "']";
                        var methodselect = xpath + "/Method";

                        XElement referenceElement = null;
                        XPathNavigator methodNav = null;

                        // A missing mapping throws here, before the busy state is set. The general
                        // catch reports it to the page and rethrows, and the finally block still
                        // clears the busy state.
                        methodNav = _xpathnavigator.SelectSingleNode(xpath);
                        if (methodNav == null)
                            throw new Exception(String.Format(Res.SmartObjectMappingNotFoundError, mappingName));
                        #endregion

                        #region Set Busy Page

                        // Invoke is synchronous, so the page shows busyText before any SmartObject
                        // call starts. Without a current page, no busy state is shown.
                        if (!string.IsNullOrEmpty(_currentPageName))
                        {
                            dispatcher.Invoke(
                                     new Action(() =>
                                     {
                                         ((ISmartWizardPage)_wizardpages[_currentPageName]).onBusyChanged(true, busyText);
                                     }), null);
                        }

                        #endregion

                        #region Iterate over methods

                        var methods = _xpathnavigator.Select(methodselect);
                        // Each Method element is processed in turn. The loop stops as soon as
                        // _errorOccured is true; this method only ever sets that flag, it never
                        // clears it.
                        while (methods.MoveNext() && !_errorOccured)
                        {
                            var metnav = methods.Current;
                            // Execute is a comma-separated list of conditions with empty entries
                            // dropped, so "a,,b" gives ["a","b"]. An empty attribute gives no
                            // conditions, and the method runs.
                            var executeList = metnav.GetAttribute("Execute", "").Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                            bool mustExecuteMethod = true;
                            foreach (var execute in executeList)
                            {
                                // The first condition that evaluates false skips this Method
                                // element, and the loop moves on to the next one.
                                mustExecuteMethod = CheckIfMethodMustExecute(execute, mustExecuteMethod, dispatcher);
                                if (!mustExecuteMethod)
                                    break;
                            }
                            if (!mustExecuteMethod)
                                continue;


                            // Type selects the branch further down: "List", "DescribeInput" or
                            // "DescribeReturn", "ItemReferenceUpdate" (no call is run), and
                            // anything else, which runs a scalar call.
                            var type = metnav.GetAttribute("Type", "");
                            type = ResolveTokenizedControlName(type, true, dispatcher);

                            #region Reference Loading

                            //Resolve Load Reference
                            var loadReference = metnav.GetAttribute("LoadReference", "");
                            loadReference = ResolveTokenizedControlName(loadReference, true, dispatcher);

                            //Resolve Use Load Reference
                            var useReference = metnav.GetAttribute("UseReference", "");
                            useReference = ResolveTokenizedControlName(useReference, true, dispatcher);

                            bool bLoadReference = false;

                            // If UseReference is absent, loading from the reference is on by
                            // default. Otherwise bool.TryParse decides, and any value that does
                            // not parse, such as "yes", turns it off, because TryParse yields
                            // false on failure.
                            if (string.IsNullOrEmpty(useReference))
                            {
                                //Default Load Reference to true
                                bLoadReference = true;
                            }
                            else
                            {
                                bool.TryParse(useReference, out bLoadReference);
                            }

                            var referenceSystemName = string.Empty;
                            // The item-reference XML is parsed again for each method. It is passed
                            // to token resolution and to GetExcludeProperties, and the describe
                            // branches may replace it with a Reference element from the wizard
                            // XML.
                            XElement currentReference = XElement.Parse(this.ItemReferencesXmlField.Value);
                            // The reference system name is resolved only when loading is enabled
                            // and LoadReference names something; otherwise it stays empty, and
                            // every later reference step checks for that.
                            if (bLoadReference && !string.IsNullOrEmpty(loadReference))
                            {
                                referenceSystemName = ResolveReferenceSystemName(loadReference, dispatcher);
                            }

                            #endregion

                            // The candidate list comes from the mapping element (methodNav), not
                            // from the Method element, so all methods of one mapping use the same
                            // comma-separated candidates.
                            var smartObject = methodNav.GetAttribute("SmartObject", "");
                            List<string> mappingList = smartObject.Split(new char[] { ',' }).ToList();
                            foreach (string str in mappingList)
                            {
                                // The first candidate that resolves to a non-empty name wins.
                                // Example: for "A,B", if A resolves empty and B to "Customer",
                                // then "Customer" is used. If no candidate resolves, smartObject
                                // stays empty and the else branch below runs.
                                smartObject = ResolveTokenizedControlName(str, true, dispatcher, referenceSystemName, currentReference, true);
                                if (!string.IsNullOrEmpty(smartObject))
                                    break;
                            }

                            // The connection is opened before it is known whether a SmartObject
                            // name was found. The using block below disposes it at the end of each
                            // method iteration.
                            server.CreateConnection();
                            server.Connection.Open(CreateSOConnection());

                            // The Method element's Name attribute holds the SmartObject method
                            // name to call, not a SmartObject name.
                            var smartObjectname = metnav.GetAttribute("Name", "");
                            smartObjectname = ResolveTokenizedControlName(smartObjectname, true, dispatcher);

                            // The manager reads the same item-reference XML and supplies the
                            // reference definitions and items used below.
                            var referenceManager = new SOItemReferenceManager(this.ItemReferencesXmlField.Value);

                            #region Execute Mapped SmartObject

                            using (server.Connection)
                            {
                                if (!string.IsNullOrEmpty(smartObject))
                                {

                                    #region Resolve SmartObject & Method

                                    var regex = metnav.GetAttribute("ApplyRegularExpression", "");
                                    regex = ResolveTokenizedControlName(regex, false, dispatcher);
                                    if (!string.IsNullOrEmpty(regex))
                                    {
                                        // Any text that matches the pattern is removed from the
                                        // resolved SmartObject name. For example, the pattern
                                        // "_v\d+" turns "Customer_v2" into "Customer".
                                        smartObject = Regex.Replace(smartObject, regex, "");
                                    }

                                    var reference = metnav.GetAttribute("Reference", "");
                                    reference = ResolveTokenizedControlName(reference, true, dispatcher);

                                    #endregion

                                    #region GetSmartObject

                                    // The client SmartObject is disposed when this block ends,
                                    // after every call on it has run.
                                    using (SourceCode.SmartObjects.Client.SmartObject clientSO = server.GetSmartObject(smartObject))
                                    {
                                        bool exists = false;

                                        SmartMethodBase smartMethod = null;

                                        foreach (SmartMethodBase met in clientSO.AllMethods)
                                        {
                                            // The method is matched without regard to case, and
                                            // smartObjectname is then replaced with its exact
                                            // casing. The later ListMethods indexer and the
                                            // Single(tmp => tmp.Name == ...) lookups compare with
                                            // case, so they depend on this; for example, "getlist"
                                            // becomes "GetList".
                                            if (met.Name.Equals(smartObjectname, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                smartMethod = met;
                                                exists = true;
                                                smartObjectname = met.Name;
                                                break;
                                            }
                                        }

                                        if (exists == true)
                                        {
                                            clientSO.MethodToExecute = smartObjectname;
                                            //iterate over properties
                                            String prop = "Properties/Property";

                                            // methods.Current is the same Method element as
                                            // metnav; its Property children describe the inputs
                                            // and the return mappings.
                                            XPathNodeIterator itprops = methods.Current.Select(prop);
                                            // returnproperties maps a SmartObject property name to
                                            // a control value or a literal, and fillListControl
                                            // receives it. mapReturnProperties holds (SmartObject
                                            // property, target control, control property) triples
                                            // that are later applied to controls.
                                            Dictionary<string, string> returnproperties = new Dictionary<string, string>();
                                            List<Tuple<string, string, string>> mapReturnProperties = new List<Tuple<string, string, string>>();
                                            while (itprops.MoveNext())
                                            {
                                                XPathNavigator nav = itprops.Current;
                                                var propname = nav.GetAttribute("Name", "");
                                                propname = ResolveTokenizedControlName(propname, false, dispatcher);

                                                //Check if the definition should be used for this property
                                                if (!string.IsNullOrEmpty(nav.GetAttribute("UseReferenceDefinition", "")) && Boolean.Parse(nav.GetAttribute("UseReferenceDefinition", "")) && !string.IsNullOrEmpty(loadReference) && !string.IsNullOrEmpty(referenceSystemName))
                                                {
                                                    // referenceElement is declared outside the method
                                                    // loop, so once parsed it keeps its value for later
                                                    // properties and later methods in the same run, even
                                                    // when a later definition is empty.
                                                    if (!string.IsNullOrEmpty(referenceManager.GetDefinition(referenceSystemName)))
                                                    {
                                                        referenceElement = XElement.Parse(referenceManager.GetDefinition(referenceSystemName));

                                                    }

                                                    if (referenceElement != null)
                                                    {
                                                        // List methods are reached through ListMethods and
                                                        // all other types through AllMethods. In both cases
                                                        // a property name the method lacks aborts the run
                                                        // with PropertyNotFoundError.
                                                        if (string.Compare("List", type, true) == 0)
                                                        {
                                                            if (clientSO.ListMethods[smartObjectname].InputProperties.Contains(propname))
                                                            {
                                                                // The whole reference definition XML is written as
                                                                // the string value of this input property.
                                                                clientSO.ListMethods[smartObjectname].InputProperties[propname].Value = referenceElement.ToString();
                                                            }
                                                            else
                                                                throw (new Exception(String.Format(Res.PropertyNotFoundError, propname, smartObjectname, smartObject)));
                                                        }
                                                        else
                                                        {
                                                            if (clientSO.AllMethods.Single(tmp => tmp.Name == smartObjectname).InputProperties.Contains(propname))
                                                            {
                                                                clientSO.AllMethods.Single(tmp => tmp.Name == smartObjectname).InputProperties[propname].Value = referenceElement.ToString();
                                                            }
                                                            else
                                                                throw (new Exception(String.Format(Res.PropertyNotFoundError, propname, smartObjectname, smartObject)));
                                                        }
                                                    }
                                                }

                                                // InputControl may name several controls separated
                                                // by commas. Entries left empty by the split are
                                                // skipped inside the loop.
                                                var inputControls = nav.GetAttribute("InputControl", "").Split(',').ToList();

                                                string propvalue = string.Empty;
                                                foreach (string inputControl in inputControls)
                                                {
                                                    // The same InputProperty is read from every control
                                                    // in the list and tells getControlValue which
                                                    // property of the control to read.
                                                    string propertyName = nav.GetAttribute("InputProperty", "");
                                                    //Use the nav to get the attribute found on the mapping if the getControlValue returned something do not use the previous returned value
                                                    //This code will group the values of the 2 controls if the property is the same
                                                    //Ej.
                                                    //Control Value 1 = 1
                                                    //Control Value 2 = 2
                                                    //Result Return Property = 1;2
                                                    if (!string.IsNullOrEmpty(inputControl))
                                                    {
                                                        //For DescribeInput we dont use Input Values
                                                        if (string.Compare(type, "DescribeInput", true) != 0)
                                                        {
                                                            // Empty control values are skipped entirely, so they
                                                            // add no separator.
                                                            var inputControlValue = getControlValue(ResolveTokenizedControlName(inputControl, false, dispatcher), propertyName, dispatcher);
                                                            if (!string.IsNullOrEmpty(inputControlValue))
                                                            {
                                                                propvalue = propvalue + ";" + inputControlValue;
                                                            }
                                                        }
                                                    }
                                                }

                                                // Only leading and trailing separators are removed
                                                // here. Example: controls that return "1", "" and
                                                // "2" build ";1;2", which becomes "1;2".
                                                propvalue = propvalue.Trim(';');

                                                // When every control is empty or none is listed, the
                                                // input property is left as it was, which may be the
                                                // reference definition set above.
                                                if (!string.IsNullOrEmpty(propvalue))
                                                {
                                                    if (string.Compare("List", type, true) == 0)
                                                    {
                                                        if (clientSO.ListMethods[smartObjectname].InputProperties.Contains(propname))
                                                        {
                                                            clientSO.ListMethods[smartObjectname].InputProperties[propname].Value = propvalue;
                                                        }
                                                        else
                                                            throw (new Exception(String.Format(Res.PropertyNotFoundError, propname, smartObjectname, smartObject)));
                                                    }
                                                    else
                                                    {
                                                        if (clientSO.AllMethods.Single(tmp => tmp.Name == smartObjectname).InputProperties.Contains(propname))
                                                        {
                                                            clientSO.AllMethods.Single(tmp => tmp.Name == smartObjectname).InputProperties[propname].Value = propvalue;
                                                        }
                                                        else
                                                            throw (new Exception(String.Format(Res.PropertyNotFoundError, propname, smartObjectname, smartObject)));
                                                    }
                                                }
                                                //Resolve Return Control & Property
                                                var returnControl = ResolveTokenizedControlName(nav.GetAttribute("ReturnControl", ""), false, dispatcher);
                                                // With a ReturnControl, returnValue is that
                                                // control's current value for ReturnProperty.
                                                // Without one, the ReturnProperty text itself is
                                                // used as a literal value.
                                                var returnProperty = nav.GetAttribute("ReturnProperty", "");
                                                //Get Control Value base on ControlName & Property
                                                var returnValue = !string.IsNullOrEmpty(returnControl) ? getControlValue(returnControl, returnProperty, dispatcher) : returnProperty;

                                                //Resolve ExpectedValue on ControlName
                                                if (!_expectedValueByControl.ContainsKey(returnControl))
                                                    _expectedValueByControl.Add(returnControl, String.Empty);
                                                // Expected value and fail state are stored per
                                                // return control. A Property without ReturnControl
                                                // stores them under the empty-string key, and later
                                                // properties for the same control overwrite earlier
                                                // ones.
                                                _expectedValueByControl[returnControl] = nav.GetAttribute("ExpectedValue", "");

                                                //Resolve FailState on ControlName
                                                if (!_failStateByControl.ContainsKey(returnControl))
                                                    _failStateByControl.Add(returnControl, String.Empty);
                                                _failStateByControl[returnControl] = nav.GetAttribute("FailState", "");

                                                //Resolve FailMessage on ControlName
                                                Xlinq.XElement currentProperty = XElement.Parse(nav.OuterXml);
                                                if (currentProperty != null)
                                                {
                                                    // A FailMessage child element is recorded per return
                                                    // control. If any were recorded in this run, the
                                                    // SmartObjectException handler shows these texts
                                                    // instead of the broker details.
                                                    if (currentProperty.Element("FailMessage") != null)
                                                    {
                                                        if (!_failMessageByControl.ContainsKey(returnControl))
                                                            _failMessageByControl.Add(returnControl, String.Empty);
                                                        _failMessageByControl[returnControl] = currentProperty.Element("FailMessage").Value;
                                                    }
                                                }

                                                // A later Property with the same name replaces the
                                                // earlier value, so the last non-empty one counts.
                                                if (!string.IsNullOrEmpty(returnValue))
                                                {
                                                    if (!returnproperties.ContainsKey(propname))
                                                    {
                                                        returnproperties.Add(propname, returnValue);
                                                    }
                                                    else
                                                        returnproperties[propname] = returnValue;
                                                }
                                                //find if this value is going to appear in a control , to fill the control
                                                if (!string.IsNullOrEmpty(returnControl) && smartMethod.ReturnProperties.Contains(propname))
                                                {
                                                    // A return control is mapped only when the property
                                                    // is one of the called method's return properties.
                                                    // Other names are not written back to controls.
                                                    mapReturnProperties.Add(new Tuple<string, string, string>(propname, returnControl, returnProperty));
                                                }
                                                else
                                                {
                                                    //or find if its a listcontrol property
                                                    if (!string.IsNullOrEmpty(returnProperty) && smartMethod.ReturnProperties.Contains(propname))
                                                    {
                                                        //find the list control name
                                                        var listControl = metnav.GetAttribute("ListControl", "");
                                                        listControl = ResolveTokenizedControlName(listControl, false, dispatcher);
                                                        // Without a return control, the method's ListControl
                                                        // becomes the target, which the scalar branch uses
                                                        // to find the grid to fill.
                                                        if (!string.IsNullOrEmpty(listControl))
                                                        {
                                                            mapReturnProperties.Add(new Tuple<string, string, string>(propname, listControl, returnProperty));
                                                        }
                                                    }
                                                }
                                            }

                                            // With a resolved reference, the count of reference
                                            // items only serves as a check for at least one item;
                                            // a single call is still made.
                                            int numberOfExecutions = 1;
                                            List<SOItem> currentReferenceItems = null;
                                            if (!string.IsNullOrEmpty(loadReference) && !string.IsNullOrEmpty(referenceSystemName))
                                            {
                                                currentReferenceItems = referenceManager.GetItems(referenceSystemName);
                                                numberOfExecutions = currentReferenceItems.Count;
                                            }
                                            if (numberOfExecutions != 0 & bLoadReference && !string.IsNullOrEmpty(loadReference) && !string.IsNullOrEmpty(referenceSystemName))
                                            {
                                                if (currentReferenceItems != null && currentReferenceItems.Count > 0)
                                                {
                                                    // Only the first reference item is used. Its named
                                                    // properties are copied into matching inputs, and
                                                    // names the method lacks are skipped without an
                                                    // error. This runs after the control values were
                                                    // set, so it overrides them for the same names.
                                                    SOItem currentReferenceItem = currentReferenceItems[0];
                                                    foreach (SOProperty properties in currentReferenceItem.Properties)
                                                    {
                                                        if (!string.IsNullOrEmpty(properties.Name))
                                                        {
                                                            if (string.Compare("List", type, true) == 0)
                                                            {
                                                                if (clientSO.ListMethods[smartObjectname].InputProperties.Contains(properties.Name))
                                                                {
                                                                    clientSO.ListMethods[smartObjectname].InputProperties[properties.Name].Value = properties.Value;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (clientSO.AllMethods.Single(tmp => tmp.Name == smartObjectname).InputProperties.Contains(properties.Name))
                                                                {
                                                                    clientSO.AllMethods.Single(tmp => tmp.Name == smartObjectname).InputProperties[properties.Name].Value = properties.Value;
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                            }

                                            #region List Execution

                                            // List type: when a ListControl is set, the results
                                            // fill that control using returnproperties. Otherwise
                                            // the list is executed only if some return property
                                            // maps to a control.
                                            if (string.Compare(type, "List", true) == 0)
                                            {
                                                var listControl = metnav.GetAttribute("ListControl", "");
                                                listControl = ResolveTokenizedControlName(listControl, false, dispatcher);
                                                if (!string.IsNullOrEmpty(listControl))
                                                {
                                                    using (SmartObjectList results = server.ExecuteList(clientSO))
                                                    {
                                                        fillListControl(listControl, returnproperties, results,
                                                                        dispatcher);
                                                    }
                                                }
                                                else
                                                {
                                                    if (mapReturnProperties.Count > 0)
                                                    {
                                                        using (SmartObjectList results = server.ExecuteList(clientSO))
                                                        {
                                                            setReturnControlValues(mapReturnProperties, results, dispatcher);
                                                        }
                                                    }
                                                }
                                            }

                                            #endregion

                                            #region DescribeInput & DescribeReturn

                                            else if (String.Compare(type, "DescribeInput", true) == 0 || String.Compare(type, "DescribeReturn", true) == 0)
                                            {
                                                // Both describe types read metadata and run no call.
                                                // isDescribeReturn tells the grid fill which side is
                                                // being described.
                                                bool isDescribeReturn = String.Compare(type, "DescribeReturn", true) == 0 ? true : false;

                                                var listControl = metnav.GetAttribute("ListControl", "");
                                                listControl = ResolveTokenizedControlName(listControl, false, dispatcher);

                                                bool generateDescribeError = true;

                                                List<string> fieldsTaken = new List<string>();
                                                // fieldsTaken holds the names of Property elements
                                                // whose Exclude attribute is exactly 'False'.
                                                // GetExcludeProperties receives them together with
                                                // the reference data.
                                                XPathNodeIterator itmethodprops = metnav.Select("Properties/Property[@Exclude='False']");
                                                while (itmethodprops.MoveNext())
                                                {
                                                    fieldsTaken.Add(itmethodprops.Current.GetAttribute("Name", ""));
                                                }
                                                List<string> excludeFields = GetExcludeProperties(metnav, fieldsTaken, loadReference, currentReference, bLoadReference);

                                                // The method is resolved again through
                                                // SmartWizardUtils; a null result aborts the run
                                                // with MethodNotFound.
                                                SmartMethodBase currentMethod = SmartWizardUtils.resolveSOMethod(smartObjectname, clientSO);

                                                if (currentMethod != null)
                                                {
                                                    //Check if the grid need to be a filter grid with an executed method
                                                    if (_controls[listControl].GetType() == typeof(SourceCode.Workflow.Wizards.SmartObjects.Filter.FilterView))
                                                    {
                                                        // A FilterView grid is filled only for read methods,
                                                        // using the method already set as MethodToExecute;
                                                        // for any other method type the grid is left
                                                        // unchanged.
                                                        if (smartMethod.Type == MethodType.read)
                                                        {
                                                            fillFilterGridControl(listControl, clientSO, clientSO.MethodToExecute, true, dispatcher);
                                                        }
                                                    }

                                                    //Other Grids
                                                    else
                                                    {
                                                        if (bLoadReference && !string.IsNullOrEmpty(loadReference))
                                                        {
                                                            //Resolve Referene XElement
                                                            var refId = "/SmartWizard/References/Reference[@Name='" + loadReference + "']";
                                                            // currentReference is replaced with the matching
                                                            // Reference element from the wizard XML. Its
                                                            // DefaultLoad Name attribute is read on the next
                                                            // line.
                                                            currentReference = !(_xpathnavigator.SelectSingleNode(refId) == null) ? XElement.Parse(_xpathnavigator.SelectSingleNode(refId).OuterXml.ToString()) : null;
                                                            //Add Exclude Fields
                                                            string defaultLoadMethodName = currentReference.XPathSelectElement("DefaultLoad").Attribute("Name").Value;
                                                            if (!string.IsNullOrEmpty(defaultLoadMethodName))
                                                            {
                                                                SmartMethodBase defaultLoadMethod = SmartWizardUtils.resolveSOMethod(defaultLoadMethodName, clientSO);
                                                                if (defaultLoadMethod != null)
                                                                {
                                                                    // Required properties of the DefaultLoad method are
                                                                    // hidden unless they are listed in fieldsTaken.
                                                                    // Example: if DefaultLoad requires ID and Code and
                                                                    // only ID is taken, Code is added to the exclusions.
                                                                    foreach (SmartProperty p in defaultLoadMethod.RequiredProperties)
                                                                    {
                                                                        if (!fieldsTaken.Contains(p.Name))
                                                                        {
                                                                            excludeFields.Add(p.Name);
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                        }

                                                        //Check if its a K2Grid
                                                        if (_controls[listControl].GetType() == typeof(K2Grid))
                                                        {
                                                            // The grid shows the input properties only when type
                                                            // is exactly "DescribeInput" (case-sensitive
                                                            // comparison); otherwise it shows the return
                                                            // properties. In both cases the required properties
                                                            // and the exclusions are passed along.
                                                            fillgridcontrol(listControl, currentMethod.RequiredProperties, String.Compare(type, "DescribeInput") == 0 ? currentMethod.InputProperties : currentMethod.ReturnProperties, currentMethod.Type, isDescribeReturn, excludeFields, generateDescribeError, dispatcher);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    throw (new Exception(String.Format(Res.MethodNotFound, smartObjectname, smartObject)));
                                                }
                                            }

                                            #endregion

                                            #region Scalar Execution

                                            else if (string.Compare(type, "ItemReferenceUpdate", true) != 0)
                                            {
                                                // Reached for any type other than List,
                                                // DescribeInput, DescribeReturn or
                                                // ItemReferenceUpdate, compared without regard to
                                                // case, so ItemReferenceUpdate prepares inputs but
                                                // never calls ExecuteScalar.
                                                var listControl = metnav.GetAttribute("ListControl", "");
                                                listControl = ResolveTokenizedControlName(listControl, false, dispatcher);
                                                using (SourceCode.SmartObjects.Client.SmartObject execsmo = server.ExecuteScalar(clientSO))
                                                {
                                                    if (!string.IsNullOrEmpty(listControl))
                                                    {
                                                        // For a grid target, the value of the first mapped
                                                        // return property aimed at that grid is used as
                                                        // definition XML to build the grid. Without a
                                                        // ListControl, every mapped return property is
                                                        // written to its control instead.
                                                        if (_controls[listControl].GetType() == typeof(K2Grid))
                                                        {
                                                            foreach (var pair in mapReturnProperties)
                                                            {
                                                                if (pair.Item2.Equals(listControl))
                                                                {
                                                                    fillGridControlFormDefinitionXml(((K2Grid)_controls[listControl]), true, dispatcher, execsmo.Properties[pair.Item1].Value, false);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                        setReturnControlValues(mapReturnProperties, execsmo, dispatcher);
                                                }
                                            }

                                            #endregion

                                        }
                                        else
                                        {
                                            // The named method does not exist on the SmartObject;
                                            // the general catch shows this message on the page and
                                            // rethrows.
                                            throw (new Exception(String.Format(Res.MethodNotFound, smartObjectname, smartObject)));
                                        }
                                    }

                                    #endregion

                                }
                                else
                                {
                                    // With no SmartObject name, only a describe type that sets
                                    // UseReferenceDefinition does anything. Its fields come from
                                    // the stored reference definition instead of a live
                                    // SmartObject.
                                    if (String.Compare(type, "DescribeInput", true) == 0 || String.Compare(type, "DescribeReturn", true) == 0)
                                    {
                                        if (!string.IsNullOrEmpty(metnav.GetAttribute("UseReferenceDefinition", "")) && Boolean.Parse(metnav.GetAttribute("UseReferenceDefinition", "")))
                                        {
                                            var listControl = metnav.GetAttribute("ListControl", "");
                                            listControl = ResolveTokenizedControlName(listControl, false, dispatcher);
                                            bool isDescribeReturn = String.Compare(type, "DescribeReturn", true) == 0 ? true : false;

                                            List<string> fieldsTaken = new List<string>();
                                            XPathNodeIterator itmethodprops = metnav.Select("Properties/Property[@Exclude='False']");
                                            while (itmethodprops.MoveNext())
                                            {
                                                fieldsTaken.Add(itmethodprops.Current.GetAttribute("Name", ""));
                                            }
                                            if (!string.IsNullOrEmpty(loadReference))
                                            {
                                                var refId = "/SmartWizard/References/Reference[@Name='" + loadReference + "']";
                                                currentReference = !(_xpathnavigator.SelectSingleNode(refId) == null) ? XElement.Parse(_xpathnavigator.SelectSingleNode(refId).OuterXml.ToString()) : null;
                                            }
                                            List<string> excludeFields = GetExcludeProperties(metnav, fieldsTaken, loadReference, currentReference, bLoadReference);
                                            // Without a resolved reference, referenceSystemName is
                                            // the empty string. If that gives no definition,
                                            // referenceElement keeps whatever an earlier property
                                            // or method of this run parsed.
                                            if (!string.IsNullOrEmpty(referenceManager.GetDefinition(referenceSystemName)))
                                            {
                                                referenceElement = XElement.Parse(referenceManager.GetDefinition(referenceSystemName));

                                            }
                                            if (referenceElement != null)
                                            {
                                                // The method element is matched on its name
                                                // attribute, compared with case against the method
                                                // name resolved above.
                                                XElement referenceMethodElement = referenceElement.XPathSelectElement("method[@name='" + smartObjectname + "']");
                                                XElement describe = new XElement("Fields");
                                                if (referenceMethodElement != null)
                                                {
                                                    // DescribeInput reads the input element of the
                                                    // method definition; every other describe type reads
                                                    // the return element.
                                                    String methodSearch = (type == "DescribeInput") ? "input" : "return";
                                                    XElement method = referenceMethodElement.Element(methodSearch);
                                                    if (method != null)
                                                    {
                                                        foreach (XElement methodProps in method.Elements())
                                                        {
                                                            var propertyName = methodProps.Attribute("name").Value;
                                                            if (!excludeFields.Contains(propertyName))
                                                            {
                                                                string displayName = string.Empty;
                                                                string dataType = string.Empty;
                                                                string dotNetType = string.Empty;
                                                                string maxLenght = string.Empty;
                                                                bool required = false;
                                                                // Missing attributes fall back to defaults: the
                                                                // display name falls back to the property name, the
                                                                // type to "text", the maximum length to empty, and
                                                                // required to false, which TryParse also gives for
                                                                // unparseable text.
                                                                displayName = (methodProps.Attribute("displayName") != null) ? methodProps.Attribute("displayName").Value : propertyName;
                                                                dataType = (methodProps.Attribute("sotype") != null) ? methodProps.Attribute("sotype").Value : "text";
                                                                dotNetType = dataType;
                                                                maxLenght = (methodProps.Attribute("maxlength") != null) ? methodProps.Attribute("maxlength").Value : string.Empty;
                                                                bool.TryParse((methodProps.Attribute("required") != null) ? methodProps.Attribute("required").Value : string.Empty, out required);
                                                                // Each property becomes a Field element. Example:
                                                                // name "Code" with no other attributes gives <Field
                                                                // datatype="text" required="False"
                                                                // id="Code"><Title>Code</Title><Type>text</Type><Value></Value><DotNetType>text</DotNetType><MaxLength></MaxLength></Field>.
                                                                XElement field = new XElement("Field");
                                                                XElement fieldTitle = new XElement("Title"); fieldTitle.Value = displayName;
                                                                field.Add(fieldTitle);
                                                                XElement fieldType = new XElement("Type"); fieldType.Value = dataType;
                                                                field.Add(fieldType);
                                                                XAttribute fieldDataType = new XAttribute("id", propertyName);
                                                                XAttribute fieldDotNetType = new XAttribute("datatype", fieldType.Value);
                                                                XAttribute fieldRequired = new XAttribute("required", required.ToString());

                                                                field.Add(fieldDotNetType); field.Add(fieldRequired); field.Add(fieldDataType);

                                                                XElement valueElement = new XElement("Value");
                                                                valueElement.Value = "";
                                                                field.Add(valueElement);
                                                                XElement dotnetTypeElement = new XElement("DotNetType");
                                                                dotnetTypeElement.Value = dotNetType;
                                                                field.Add(dotnetTypeElement);
                                                                XElement maxlengthElement = new XElement("MaxLength");
                                                                maxlengthElement.Value = maxLenght;
                                                                field.Add(maxlengthElement);

                                                                describe.Add(field);
                                                            }
                                                        }
                                                    }
                                                    // The grid is filled only when the method element
                                                    // was found; the built Fields XML is passed in as
                                                    // the definition.
                                                    if (_controls[listControl].GetType() == typeof(K2Grid))
                                                    {
                                                        fillGridControlFormDefinitionXml(((K2Grid)_controls[listControl]), true, dispatcher, describe.ToString(), isDescribeReturn);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            #endregion
                        }

                        #endregion
                    }
                    catch (SmartObjectException exection)
                    {

                        {
                            // Unlike the other catches, this one does not rethrow. Setting
                            // _errorOccured stops any remaining methods of this run, and the
                            // message goes to the current page.
                            _errorOccured = true;
                            StringBuilder errorMessage = new StringBuilder();
                            // Fail messages recorded in this run replace the broker details.
                            // Otherwise each broker entry adds five lines: service, service guid,
                            // severity, message and inner exception message.
                            if (_failMessageByControl.Count > 0)
                            {
                                foreach (KeyValuePair<string, string> currentfailMessageByControl in _failMessageByControl)
                                {
                                    errorMessage.AppendLine(currentfailMessageByControl.Value);
                                }
                            }
                            else
                            {
                                foreach (SmartObjectExceptionData brokerdata in exection.BrokerData)
                                {
                                    string message = brokerdata.Message;
                                    string location = brokerdata.ServiceName;
                                    string serviceguid = brokerdata.ServiceGuid;
                                    string severity = brokerdata.Severity.ToString();
                                    string innerExceptionMessage = brokerdata.InnerExceptionMessage;
                                    errorMessage.AppendLine("Service: " + location);
                                    errorMessage.AppendLine("Service Guid: " + serviceguid);
                                    errorMessage.AppendLine("Severity: " + severity);
                                    errorMessage.AppendLine("Error Message: " + message);
                                    errorMessage.AppendLine("InnerException Message: " + innerExceptionMessage);

                                }
                            }
                            dispatcher.Invoke(new Action(() =>
                            {
                                ((ISmartWizardPage)_wizardpages[_currentPageName]).ThrowError((errorMessage.ToString()));
                            }), null);
                        }
                    }
                    catch (Hosting.Exceptions.AuthenticationException ex)
                    {
                        // The process is started with the exception's CustomData only once, while
                        // _authErrorThrown is false and a page is current. The exception is then
                        // rethrown, so BackgroundWorker reports it as the worker's error result.
                        _errorOccured = true;
                        if (!String.IsNullOrEmpty(_currentPageName) && !_authErrorThrown)
                        {
                            _authErrorThrown = true;
                            System.Diagnostics.Process.Start(ex.CustomData);
                        }
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The page shows the message when one is current, and the exception is
                        // rethrown after that.
                        _errorOccured = true;
                        if (!String.IsNullOrEmpty(_currentPageName))
                        {
                            dispatcher.Invoke(new Action(() =>
                            {
                                ((ISmartWizardPage)_wizardpages[_currentPageName]).ThrowError(ex.Message);
                            }), null);
                        }
                        throw;
                    }
                    finally
                    {

                        // The finally block runs after success or any catch, so the busy state set
                        // at the start is always cleared when a page is current.
                        if (!string.IsNullOrEmpty(_currentPageName))
                        {
                            dispatcher.Invoke(
                                         new Action(() =>
                                         {
                                             ((ISmartWizardPage)_wizardpages[_currentPageName]).onBusyChanged(false, "");

                                         }), null);
                        }


                        // DequeueAndStartNextWorker is called after every run; when it returns
                        // true, the busy state is cleared a second time.
                        if (DequeueAndStartNextWorker())
                        {
                            if (!string.IsNullOrEmpty(_currentPageName))
                            {
                                dispatcher.Invoke(
                                 new Action(() =>
                                 {
                                     ((ISmartWizardPage)_wizardpages[_currentPageName]).onBusyChanged(false, string.Empty);
                                 }), null);
                            }
                        }
                    }



                };
                // The lock keeps enqueueing and the count check atomic. A worker starts here only
                // when it is the only entry; otherwise it stays queued and is not started by this
                // call.
                lock (_eventsQueue)
                {
                    _eventsQueue.Enqueue(wk);
                    if (_eventsQueue.Count == 1)
                    {
                        wk.RunWorkerAsync();
                    }
                }
            }

        }
        //Check if the method should executed because conditions
        private bool CheckIfMethodMustExecute(string executeStr, bool mustExecute, Dispatcher dispatcher)
        {
            // In the handler's loop this is called only while every earlier condition was true, so
            // mustExecute is always true when it arrives here. EvaluateComparison receives the
            // condition text together with that value.
            return EvaluateComparison(executeStr, mustExecute, dispatcher);
        }
        #endregion
    }
}
