/*
 * Runs the data mappings that a wizard definition lists under a named DataMappingSet, copying or
 * deriving values from input controls into output controls. Each request to DataMappingHandler
 * becomes a BackgroundWorker held in _eventsQueue, so mappings run one at a time in request order.
 * The controls themselves are read and written through dispatcher and control Invoke calls.
 * EvaluateComparison resolves conditional inputs. FindExplicitValueInBreadCrumb decides whether an
 * existing output value may be overwritten. getControlValidation looks up a control's validation
 * rule in the same wizard XML.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using SourceCode.Workflow.WizardFramework.Controls;
using DatePicker = SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls.DatePicker;

namespace SourceCode.Workflow.SmartWizards.Framework
{
    #region Rendering

    public sealed partial class SmartWizardRendering : IDisposable
    {
        #region Xml
        /// <summary>
        /// Evaluates a single condition such as "{ctl}==value" or "{ctl}!=value", or a bare token
        /// that resolves to "true" or "false". For example, "{Chk}!=true" compares the resolved
        /// "{Chk}" with the resolved "true" ignoring case, and then negates the result. If there is
        /// no operator and the resolved text is empty, the mustExecute passed in is returned
        /// unchanged.
        /// </summary>
        private bool EvaluateComparison(string executeStr, bool mustExecute, Dispatcher dispatcher)
        {
            if (executeStr.Contains("==") || executeStr.Contains("!="))
            {

                bool isNotEquals = false;
                // The left operand is everything up to and including the first '}', so it must be
                // a single braced token. Text between that brace and the operator is dropped.
                string firstCompareItem = ResolveTokenizedControlName(executeStr.Substring(0, executeStr.IndexOf('}') + 1), true, dispatcher);
                int startSecondCompareValueIndex = 0;
                // "==" is tested first, so an expression containing both operators is treated as
                // an equality test.
                if (executeStr.Contains("=="))
                {
                    startSecondCompareValueIndex = executeStr.IndexOf("==") + 2;
                }
                else if (executeStr.Contains("!="))
                {
                    startSecondCompareValueIndex = executeStr.IndexOf("!=") + 2;
                    isNotEquals = true;
                }
                string secondCompareItem = ResolveTokenizedControlName(executeStr.Substring(startSecondCompareValueIndex), true, dispatcher);
                mustExecute = string.Equals(firstCompareItem, secondCompareItem, StringComparison.OrdinalIgnoreCase);
                if (isNotEquals)
                {
                    mustExecute = !mustExecute;
                }
            }
            else
            {
                executeStr = ResolveTokenizedControlName(executeStr, true, dispatcher);
                if (!string.IsNullOrEmpty(executeStr))
                {
                    // On text that is not a boolean, TryParse sets mustExecute to false, so an
                    // unparseable condition blocks execution.
                    bool.TryParse(executeStr, out mustExecute);
                }
            }
            return mustExecute;
        }
        /// <summary>
        /// Builds the list of property names to leave out. These are the names under the node's own
        /// Properties element, plus, when a load reference name is given and useLoad is set, the
        /// names under the reference's DefaultLoad/Properties. Any name in explicitIncludeList is
        /// never added, and a missing Name attribute is skipped.
        /// </summary>
        private List<string> GetExcludeProperties(XPathNavigator mxpn, List<string> explicitIncludeList, string mLoadRefName, XElement referenceXml, bool useLoad)
        {
            List<string> excludeProperties = new List<string>();

            // loop through Properties
            XElement properties = mxpn.SelectSingleNode("Properties") == null ? null : XElement.Parse(mxpn.SelectSingleNode("Properties").OuterXml.ToString());
            XElement reference = referenceXml;
            if (properties != null)
            {
                foreach (XElement property in properties.Elements())
                {
                    string propName = property.Attribute("Name") == null ? "" : property.Attribute("Name").Value;
                    if (!string.IsNullOrEmpty(propName) && !excludeProperties.Contains(propName) && !explicitIncludeList.Contains(propName))
                    {
                        excludeProperties.Add(propName);
                    }
                }
            }

            // see if there is a load method defined
            if (!string.IsNullOrEmpty(mLoadRefName))
            {
                XElement defaultProps = reference.XPathSelectElement("DefaultLoad/Properties");
                // loop through Properties
                if (defaultProps != null && useLoad)
                {
                    foreach (XElement property in defaultProps.Elements())
                    {
                        string propName = property.Attribute("Name") == null ? "" : property.Attribute("Name").Value;
                        if (!string.IsNullOrEmpty(propName) && !explicitIncludeList.Contains(propName))
                        {
                            excludeProperties.Add(propName);
                        }
                    }
                }
            }

            return excludeProperties;
        }
        #endregion
        /// <summary>
        /// Queues a worker that applies every DataMapping in the named set. Each mapping can read a
        /// value, apply RemoveSpaces, Separator and AppendText, and skip itself through Execute
        /// conditions. It then writes to its ReturnControl or defers the write, and records the
        /// final value in savedValues.
        /// </summary>
        public void DataMappingHandler(string mappingName, Dispatcher dispatcher)
        {
            BackgroundWorker bw = new BackgroundWorker();
            // This clears the busy state once each worker completes, including one that failed.
            // The queue-empty branch in DoWork clears it a second time, but only after the last
            // queued mapping. A failed worker is removed from the queue here and the next one started.
            bw.RunWorkerCompleted += (s, e) =>
            {
                // This assumes _currentPageName names a page present in _wizardpages that
                // implements ISmartWizardPage.
                dispatcher.Invoke(new Action(() => (_wizardpages[_currentPageName] as ISmartWizardPage).onBusyChanged(false, "")));
                if (e.Error != null)
                    DequeueAndStartNextWorker();
            };
            bw.DoWork += delegate
            {
                // The set name is inserted into the XPath unescaped, so a name containing an
                // apostrophe changes the query.
                string dataMappingNodeDetail = "/SmartWizard/DataMappings/DataMappingSet[@Name='" + mappingName + "']/DataMapping";
                XPathNodeIterator dataMappingIter = _xpathnavigator.Select(dataMappingNodeDetail);
                while (dataMappingIter.MoveNext())
                {
                    XPathNavigator dataMappingItem = dataMappingIter.Current;
                    string mappingNameDataMapping = dataMappingItem.GetAttribute("Name", "");
                    mappingNameDataMapping = ResolveTokenizedControlName(mappingNameDataMapping, false, dispatcher);
                    string inputControl = string.Empty;
                    string inputProperty = string.Empty;
                    string inputValue = string.Empty;
                    // An InputControl holding a comparison produces "True" or "False" from
                    // bool.ToString instead of a control value. inputControl stays empty, and that
                    // later disables the overwrite check below.
                    if (dataMappingItem.GetAttribute("InputControl", "").Contains("==") || dataMappingItem.GetAttribute("InputControl", "").Contains("!="))
                    {
                        inputValue = EvaluateComparison(dataMappingItem.GetAttribute("InputControl", ""), true, dispatcher).ToString();
                    }
                    else
                    {
                        inputControl = ResolveTokenizedControlName(dataMappingItem.GetAttribute("InputControl", ""), false, dispatcher);
                        inputProperty = dataMappingItem.GetAttribute("InputProperty", "");
                        inputValue = getControlValue(inputControl, inputProperty, dispatcher);
                    }

                    string outputControl = ResolveTokenizedControlName(dataMappingItem.GetAttribute("ReturnControl", ""), false, dispatcher);
                    string outputProperty = dataMappingItem.GetAttribute("ReturnProperty", "");
                    string separator = dataMappingItem.GetAttribute("Separator", "");
                    string appendText = dataMappingItem.GetAttribute("AppendText", "");

                    // RemoveSpaces must be empty, "true" or "false" (any case). Other text makes
                    // bool.Parse throw, which ends this DoWork, and the completed handler then
                    // moves the queue on.
                    if ((!string.IsNullOrEmpty(dataMappingItem.GetAttribute("RemoveSpaces", "")) ? bool.Parse(dataMappingItem.GetAttribute("RemoveSpaces", "")) : false) && !string.IsNullOrEmpty(inputValue))
                    {
                        inputValue = inputValue.Replace(" ", "");
                    }

                    // Execute is a comma-separated list of conditions that are checked in order.
                    // The first false one stops the loop, and an empty or missing attribute leaves
                    // the mapping enabled.
                    List<string> mustExecuteList = dataMappingItem.GetAttribute("Execute", "").Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    bool mustExecute = true;
                    foreach (string executeStrItem in mustExecuteList)
                    {
                        mustExecute = CheckIfMethodMustExecute(executeStrItem, mustExecute, dispatcher);
                        if (!mustExecute)
                            break;
                    }
                    if (mustExecute)
                    {
                        // These six layout and state properties are applied even while
                        // _isChangeEventDisabled is set. Every other property is skipped in that
                        // state.
                        bool isChangeneeded = false;
                        if (outputProperty.Equals("isenabled", StringComparison.InvariantCultureIgnoreCase) || outputProperty.Equals("readonly", StringComparison.InvariantCultureIgnoreCase) || outputProperty.Equals("width", StringComparison.InvariantCultureIgnoreCase) || outputProperty.Equals("height", StringComparison.InvariantCultureIgnoreCase) || outputProperty.Equals("left", StringComparison.InvariantCultureIgnoreCase) || outputProperty.Equals("top", StringComparison.InvariantCultureIgnoreCase))
                            isChangeneeded = true;

                        if (!string.IsNullOrEmpty(outputControl) && (!this._isChangeEventDisabled | isChangeneeded))
                        {
                            //check if the refreshed property is not null for the calling control.  If the SourceControls value is empty we want to set it.
                            bool mustUpdate = true;
                            bool foundExplicit = false;

                            string referenceNodeDetail = "/SmartWizard/References/Reference";
                            // The Reference scan decides mustUpdate. A loaded output control can
                            // refuse the update when it already holds a user value. An output
                            // control that is not loaded gets a deferred write instead of an
                            // immediate one. With no Reference nodes, mustUpdate stays true.
                            XPathNodeIterator referenceIter = _xpathnavigator.Select(referenceNodeDetail);
                            while (referenceIter.MoveNext())
                            {
                                var itemRefNameControl = referenceIter.Current.GetAttribute("SystemName", "");
                                itemRefNameControl = ResolveTokenizedControlName(itemRefNameControl, false, dispatcher);
                                if (_controls.ContainsKey(outputControl))
                                {

                                    // The lambda's result steers the scan. Returning true moves on
                                    // to the next Reference, and returning false ends the scan.
                                    // The check only acts when the Reference's resolved SystemName
                                    // equals outputControl, the control is enabled and the input
                                    // came from a control.
                                    if (!_controls[outputControl].Invoke((Func<FrameworkElement, bool>)(control =>
                                    {
                                        if (!string.IsNullOrEmpty(inputControl) && control.IsEnabled & itemRefNameControl == outputControl)
                                        {
                                            // Only Text or default-property writes are protected.
                                            // Any other property is always overwritten.
                                            if (string.IsNullOrEmpty(outputProperty) || outputProperty == "Text")
                                            {
                                                string existingControlValue = getControlValue(outputControl, outputProperty, false);
                                                if (!string.IsNullOrEmpty(existingControlValue))
                                                {

                                                    if (control is ListBox)
                                                    {
                                                        // A current value counts as one the mapping may
                                                        // replace if it equals an item value, or an item
                                                        // value followed by a number from 1 to 999. For
                                                        // example, items "Doc" and a current value "Doc3"
                                                        // match when i is 3. Each i rescans all items.
                                                        for (int i = 1; i < 1000; i++)
                                                        {
                                                            foreach (WizardListItem selectedItem in (control as ListBox).Items)
                                                            {
                                                                if (selectedItem.value == existingControlValue)
                                                                {
                                                                    foundExplicit = true;
                                                                    break;
                                                                }
                                                                if (selectedItem.value + i == existingControlValue)
                                                                {
                                                                    foundExplicit = true;
                                                                    break;
                                                                }
                                                            }
                                                            if (foundExplicit)
                                                                break;
                                                        }
                                                    }
                                                    else if (control is BreadCrumb)
                                                    {
                                                        // A BreadCrumb showing "root" (any case) ends the
                                                        // lambda with true, so mustUpdate is left as it is.
                                                        if (existingControlValue.ToLower() != "root")
                                                        {
                                                            for (int i = 1; i < 1000; i++)
                                                            {
                                                                foundExplicit = FindExplicitValueInBreadCrumb((control as BreadCrumb).Root, i, existingControlValue);
                                                                if (foundExplicit)
                                                                    break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            return true;
                                                        }
                                                    }

                                                    // A non-empty current value that matches no item or
                                                    // crumb is treated as the user's own entry and is
                                                    // left in place.
                                                    if (!foundExplicit && !string.IsNullOrEmpty(existingControlValue))
                                                    {
                                                        mustUpdate = false;
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                        return false;
                                    })))
                                    {
                                        continue;
                                    }

                                    break;
                                }
                                // This is reached only when outputControl is not in _controls.
                                // Unless outputControl is the name of a wizard page, the value is
                                // handed to the current page to apply later, and the direct write
                                // is cancelled. This happens once per remaining Reference node.
                                if ((_xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages/WizardPage[@Name='" + outputControl + "']") == null))
                                {
                                    if (controlExists(outputControl, dispatcher))
                                    {
                                        (_wizardpages[_currentPageName] as ISmartWizardPage).addItemsToValuesToSet(outputControl, outputProperty, inputValue);
                                    }
                                    mustUpdate = false;
                                }
                            }
                            // Separator appends the new value to the control's current default
                            // value, for example "a" + ";" + "b" gives "a;b". This happens whether
                            // or not the update goes ahead, so savedValues also gets the joined
                            // text.
                            if (!string.IsNullOrEmpty(separator))
                            {
                                string existingControlValue = getControlValue(outputControl, "", dispatcher);
                                inputValue = existingControlValue + separator + inputValue;
                            }
                            //if mustUpdate then we must go ahead and set the control
                            if (mustUpdate && (inputValue != null))
                            {
                                // AppendText is added only when the control is actually written,
                                // so savedValues holds the appended text only in that case.
                                if (!string.IsNullOrEmpty(appendText))
                                {
                                    inputValue += appendText;
                                }
                                //Check if Required is threaded
                                if (!string.IsNullOrEmpty(outputProperty) && outputProperty.ToLower().Equals("isrequired"))
                                {
                                    bool isRequiredValue = false;
                                    _controls[outputControl].Invoke(new Action<FrameworkElement>(control =>
                                    {


                                        // Text that is not a boolean leaves the control untouched.
                                        // For labels, date pickers and time pickers the value only
                                        // toggles IsEnabled, and for K2ReferenceList it sets both
                                        // IsRequired and IsEnabled.
                                        if (bool.TryParse(inputValue, out isRequiredValue) && control != null)
                                        {
                                            setControlAttribute(control, "Required", inputValue);
                                            if (control is K2TextBox)
                                            {
                                                (control as K2TextBox).IsRequired = isRequiredValue;
                                            }
                                            else if (control is K2ReferencesComboBox)
                                            {
                                                (control as K2ReferencesComboBox).IsRequired = isRequiredValue;
                                            }
                                            else if (control is K2ReferenceList)
                                            {
                                                (control as K2ReferenceList).IsRequired = isRequiredValue;
                                                (control as K2ReferenceList).IsEnabled = isRequiredValue;
                                            }
                                            else if (control is Label)
                                            {
                                                (control as Label).IsEnabled = isRequiredValue;
                                            }
                                            else if (control is DatePicker)
                                            {
                                                (control as DatePicker).IsEnabled = isRequiredValue;
                                            }
                                            else if (control is TimePicker)
                                            {
                                                (control as TimePicker).IsEnabled = isRequiredValue;
                                            }
                                        }

                                    }));
                                }
                                else if (!string.IsNullOrEmpty(outputProperty) && outputProperty.ToLower().Equals("visibility"))
                                {
                                    _controls[outputControl].Invoke(new Action<FrameworkElement>(control =>
                                    {
                                        if (control != null)
                                        {
                                            // Only "collapsed", in any case, hides the control.
                                            // Any other value, including "Hidden", makes it
                                            // Visible.
                                            if (inputValue.ToLowerInvariant().Equals("collapsed"))
                                            {
                                                control.Visibility = Visibility.Collapsed;
                                            }
                                            else
                                            {

                                                control.Visibility = Visibility.Visible;
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    setControlValue(outputControl, outputProperty, inputValue, dispatcher);
                                }
                            }

                            // The last value per output control is kept, even when mustUpdate was
                            // false and the control was not written.
                            if (!savedValues.ContainsKey(outputControl))
                            {
                                savedValues.Add(outputControl, inputValue);
                            }
                            else
                            {
                                savedValues[outputControl] = inputValue;
                            }

                        }
                    }

                }
                // Each worker removes itself from the head of the queue when its work ends, then
                // starts the next queued worker. This makes only one mapping run at a time, in the
                // order requested. If DoWork throws, this line is never reached, so the completed
                // handler removes the failed worker and starts the next one.
                if (DequeueAndStartNextWorker())
                {
                    // The busy state is cleared here only after the last queued mapping, and only
                    // when a current page is set.
                    if (!string.IsNullOrEmpty(_currentPageName))
                    {
                        dispatcher.Invoke(new Action(() => (_wizardpages[_currentPageName] as ISmartWizardPage).onBusyChanged(false, string.Empty)));
                    }
                }
            };

            // The worker is queued before the count check. A count of one means nothing else is
            // running, so it starts now. Otherwise the worker ahead of it starts it at the end of
            // its DoWork, or from its completed handler when it failed.
            lock (_eventsQueue)
            {
                _eventsQueue.Enqueue(bw);
                if (_eventsQueue.Count == 1)
                    bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Removes the finished worker from the head of the queue and starts the next one, if any.
        /// Returns true when the queue is left empty.
        /// </summary>
        private bool DequeueAndStartNextWorker()
        {
            lock (_eventsQueue)
            {
                _eventsQueue.Dequeue();
                if (_eventsQueue.Count == 0)
                    return true;
                // Peek leaves the next worker in the queue, so it stays at the head while it runs
                // and removes itself when done.
                _eventsQueue.Peek().RunWorkerAsync();
                return false;
            }
        }
        /// <summary>
        /// Searches depth-first below the given crumb (not the crumb itself) for a crumb whose Text
        /// equals value, or equals Text plus counter, ignoring case. For example, with counter 2, a
        /// crumb "Folder" matches "folder2". The first match ends the search.
        /// </summary>
        private bool FindExplicitValueInBreadCrumb(Crumb crumb, int counter, string value)
        {
            bool returnVal = false;
            foreach (Crumb item in crumb.Items)
            {
                if (item.Text.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    returnVal = true;
                    break;
                }
                else if ((item.Text + counter.ToString()).Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    returnVal = true;
                    break;
                }
                else
                {
                    returnVal = FindExplicitValueInBreadCrumb(item, counter, value);
                    if (returnVal)
                        break;
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Returns the validation named for controlName in _controlValidations, built from the
        /// matching Validation node's Expression and ErrorMessage. A control with no entry, no such
        /// node or an empty Expression gets a default-constructed ValidationItem instead of null.
        /// </summary>
        public ValidationItem getControlValidation(string controlName)
        {
            ValidationItem valdationItem = new ValidationItem();
            if (_controlValidations.ContainsKey(controlName))
            {
                var validationName = _controlValidations[controlName];
                // The validation name is inserted into the XPath unescaped, so names containing an
                // apostrophe will not match.
                string validationNodeDetail = "/SmartWizard/Validations/Validation[@Name='" + validationName + "']";
                XPathNavigator validationList = this._xpathnavigator.SelectSingleNode(validationNodeDetail);
                if (validationList != null)
                {
                    string validationExpr = validationList.GetAttribute("Expression", "");
                    string validationErrorMessage = validationList.GetAttribute("ErrorMessage", "");
                    if (!string.IsNullOrEmpty(validationExpr))
                    {
                        valdationItem = new ValidationItem(controlName, validationName, validationExpr, validationErrorMessage);
                    }
                }
            }
            return valdationItem;
        }
    }
    #endregion
}
