using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SourceCode.WebDesigner.Designer.Properties;
using System.Xml.XPath;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService;
using SourceCode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.Properties.Controls.ComboBox;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    /// <summary>
    /// Smart Wizard control Page
    /// </summary>
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        #region Methods

        /// <summary>
        /// Processes a mapping item by executing the methods defined
        /// </summary>
        /// <param name="soMappingXml">The smart object mapping xml.</param>
        private void ProcessSmartObjectMapping(XElement soMappingXml)
        { 
            bool executedCalls = false;
            //Read the wizard persisted configuration inside all the methods defined.
            if (this._wizardEventXml != null)
            {
                //Only execute smart object methods that are defined so
                foreach (var method in soMappingXml.Elements("Method"))
                {                    
                    //Check if the method must be executed. First the execute attribute is checked
                    string mustExecute = method.Attribute("Execute") == null ? string.Empty : method.Attribute("Execute").Value.ToTrimmedString();
                    // A comma-separated Execute list such as "{A},{B}==True" becomes two
                    // conditions that must all hold. An absent or empty attribute gives an empty
                    // list, so expressionHolds stays true and the method always runs.
                    List<String> conditions = mustExecute.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

                    //In the case that many methods are to be compared, all of them must hold true.
                    bool expressionHolds = true;
                    foreach (string tempCondition in conditions)
                    {
                        // The loop variable is copied into mustExecute, so after the loop
                        // mustExecute holds the last condition checked rather than the whole
                        // attribute.
                        mustExecute = tempCondition;
                        if (!string.IsNullOrEmpty(mustExecute))
                        {
                            // The running result is passed in, but EvaluateComparison overwrites
                            // it with each condition's own result; the conjunction comes only from
                            // the break below.
                            expressionHolds = this.CheckIfMethodMustExecute(mustExecute, expressionHolds);
                        }

                        //If an expression does not hold true, then do not continue with evaluation of other expressions.
                        if (!expressionHolds)
                        {
                            // The first false condition ends the check, so later conditions are
                            // never evaluated and their controls are never read.
                            break;
                        }
                    }

                    if (expressionHolds)
                    {
                        // Marks that a web service call is about to be made, so the fall-through
                        // at the end does not also advance to the next mapping.
                        executedCalls = true;
                        string soName = this.GetSmartObjectName(soMappingXml);
                        // Captures the flag now so the DescribeInput call receives the value it
                        // had when this method was chosen.
                        bool loadReference = this._isLoadReference;

                        string eventName = method.Attribute("Name") == null ? string.Empty : method.Attribute("Name").Value.ToTrimmedString();
                        string methodType = method.Attribute("Type") == null ? string.Empty : method.Attribute("Type").Value.ToTrimmedString();
                        // Reads the server name from the application's input data, which must hold
                        // exactly one Property whose Name child is "SmartObjectServer"; Single
                        // throws when there are none or more than one, so a page with no server
                        // entry fails before any call is made.
                        string serviceObjectName = XDocument.Parse(MainApplicationControl.InputData).Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                        string listControl = method.Attribute("ListControl") == null ? string.Empty : method.Attribute("ListControl").Value.ToTrimmedString();

                        // Stored in a field rather than a local, so the completion handlers can
                        // read the type of the mapping that issued the call.
                        _serviceObjectType = soMappingXml.Attribute("ServiceObjectType") == null ? string.Empty : soMappingXml.Attribute("ServiceObjectType").Value.ToTrimmedString();

                        XElement referenceDefinition = null;

                        //Clear the inputvalues
                        this._inputValues.Clear();

                        // Matches everything between the first "{" and the last "}", for example
                        // "Name" in "{Name}.Property.SubProperty".
                        string param = "(?<={).*(?=})";

                        //Check if the Event Name is in the case {refereceName}.Property.SubProperty, and extract only refereceName
                        //out of it. Then retrieve its input value.
                        Match paramMatch = Regex.Match(eventName, param);
                        if (paramMatch.Success)
                        {
                            // When the event name is a braced reference, the method name becomes
                            // the current value of that control instead of the literal text.
                            eventName = GetControlValue(paramMatch.Value, string.Empty);
                        }

                        // RuntimeSteps is looked up only when a Runtime element exists; otherwise
                        // it stays null and the step scan below is skipped.
                        XElement runtimeSteps = this._wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Runtime") != null ? this._wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Runtime/RuntimeSteps") : null;
                        string methodRun = string.Empty;

                        Dictionary<string, string> itemReferencValues = new Dictionary<string, string>();
                        if (method.Attribute("LoadReference") != null && this._isLoadReference)
                        {
                            // The reference named by LoadReference must exist in the wizard XML; a
                            // missing Reference or SystemName attribute makes this line throw.
                            string targetControlValue = GetControlValue(GetControlName(this._wizardEventXml.XPathSelectElement
                                                                (string.Format("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='{0}']", method.Attribute("LoadReference").Value)).Attribute("SystemName").Value, out this._controlNameMatched), string.Empty);
                            // These values replace control values for matching properties below,
                            // and any left over are added as extra inputs at the end.
                            itemReferencValues = getItemReferenceItemsValues(targetControlValue);
                        }

                        //If we are using a reference
                        if (method.Attribute("UseReferenceDefinition") != null && bool.Parse(method.Attribute("UseReferenceDefinition").Value))
                        {
                            //Load the reference definition from the Wizard Event pipeline.
                            string loadReferenceName = method.Attribute("LoadReference") != null ? method.Attribute("LoadReference").Value : string.Empty;
                            string smartObjectConditionControl = method.Attribute("UseReference") != null ? method.Attribute("UseReference").Value : string.Empty;
                            // Defaults to true, and TryParse leaves it false when the control
                            // value is not a boolean, so a condition control with text such as
                            // "yes" turns the reference condition off.
                            bool loadRefConditionResult = true;
                            if (!string.IsNullOrEmpty(smartObjectConditionControl))
                            {
                                bool.TryParse(GetControlValue(GetControlName(smartObjectConditionControl, out _controlNameMatched), string.Empty), out loadRefConditionResult);
                            }
                            referenceDefinition = GetReferenceDefinition(loadReferenceName, loadRefConditionResult);
                        }

                        if (runtimeSteps != null)
                        {
                            //Iterate over the runtime steps to find the smartobject mapping to these runtime steps.
                            foreach (var item in runtimeSteps.Elements())
                            {
                                // Every runtime step must carry an Event attribute; a step without
                                // one throws here.
                                string eventToExecute = item.Attribute("Event").Value;
                                // An event with no matching Event element leaves mappingToRun
                                // null, and the mapping lookup below then finds nothing and
                                // throws.
                                string mappingToRun = this._wizardEventXml.XPathSelectElement(string.Format("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='{0}']", eventToExecute)) == null ? null : this._wizardEventXml.XPathSelectElement(string.Format("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='{0}']", eventToExecute)).Attribute("Target").Value;
                                XElement smartObjectMapping = this._wizardEventXml.XPathSelectElement(string.Format("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='{0}']", mappingToRun));

                                //Check if we did not find the smart object mapping.
                                if (smartObjectMapping == null)
                                {
                                    // Every runtime step must resolve to a mapping; a missing one
                                    // stops processing with an error naming both the mapping and
                                    // the event.
                                    throw new Exception(string.Format(Resource.SmartObjectMappingNotFoundError, mappingToRun, eventToExecute));
                                }

                                //If the smart object is the same, retrieve the methods and find out if an input value will be the SmartObjet input from the previous event.
                                if (GetSmartObjectName(smartObjectMapping).Equals(soName))
                                {
                                    // Only mappings for the same smart object contribute reference
                                    // properties, so parameters of other objects never appear as
                                    // references.
                                    foreach (var smartObjectMethod in smartObjectMapping.Elements("Method"))
                                    {
                                        mustExecute = smartObjectMethod.Attribute("Execute") == null ? string.Empty : smartObjectMethod.Attribute("Execute").Value.ToTrimmedString();
                                        conditions = mustExecute.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();


                                        expressionHolds = true;
                                        foreach (string tempCondition in conditions)
                                        {
                                            mustExecute = tempCondition;
                                            if (!string.IsNullOrEmpty(mustExecute))
                                            {
                                                expressionHolds = this.CheckIfMethodMustExecute(mustExecute, expressionHolds);
                                            }

                                            //If an expression does not hold true, then do not continue with evaluation of other expressions.
                                            if (!expressionHolds)
                                            {
                                                break;
                                            }
                                        }

                                        //If the smart object method must be executed, then save the parameters of the method.
                                        if (expressionHolds && smartObjectMethod.Element("Properties") != null)
                                        {
                                            foreach (XElement parameter in smartObjectMethod.Element("Properties").Elements())
                                            {
                                                string parameterName = parameter.Attribute("Name") != null ? parameter.Attribute("Name").Value : "";
                                                // A parameter is recorded once, and never when it
                                                // carries a Save attribute.
                                                if (!this._referenceProperties.Contains(parameterName) && parameter.Attribute("Save") == null)
                                                {
                                                    this._referenceProperties.Add(parameterName);
                                                }

                                                //Refresh if the property should be excluded from being a reference property.
                                                if (parameter.Attribute("Exclude") != null && parameter.Attribute("Exclude").Value.Equals("False", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // An Exclude value of "False" removes the name
                                                    // again, even if it was added just above.
                                                    this._referenceProperties.Remove(parameterName);
                                                }
                                            }
                                        }
                                    }
                                }

                                /*This should only be a single string value that points to the
                                 * control containing the information of which smartobject reference to save when calling the method.*/
                                if (smartObjectMapping.Element("Method").Attribute("SaveReference") != null)
                                {
                                    // Each later step overwrites this value, so the last step
                                    // whose first Method has SaveReference decides which reference
                                    // is saved.
                                    methodRun = smartObjectMapping.Element("Method").Attribute("SaveReference").Value;
                                }
                            }
                        }

                        XElement methodReturn = new XElement("Return");
                        XElement returnKey = new XElement("Key");
                        XElement returnValue = new XElement("Value");
                        XElement returnProperty = null;
                        bool valueIsSet = false;
                        // HasElements is true for any child element, but the loop below needs a
                        // Properties child; a method with other children and no Properties throws
                        // here.
                        if (method.HasElements)
                        {
                            foreach (XElement item in method.Element("Properties").Elements())
                            {
                                //Reference properties should not be defined using the referenceProperty element because they
                                //will only be tooltips
                                if (methodType.Equals("DescribeInput", StringComparison.InvariantCultureIgnoreCase)
                                    && !this._referenceProperties.Contains(item.Attribute("Name").Value.ToTrimmedString()))
                                {
                                    // For DescribeInput every property name is recorded as a
                                    // reference property, once each.
                                    this._referenceProperties.Add(item.Attribute("Name").Value.ToTrimmedString());
                                }

                                //If the property uses a reference definition for its definition, then get its reference.
                                if (item.Attribute("UseReferenceDefinition") != null && bool.Parse(item.Attribute("UseReferenceDefinition").Value))
                                {
                                    string parameterName = item.Attribute("Name").Value.ToTrimmedString();

                                    //Load the reference definition from the Wizard Event pipeline.
                                    string loadReferenceName = method.Attribute("LoadReference") != null ? method.Attribute("LoadReference").Value : string.Empty;
                                    string smartObjectConditionControl = method.Attribute("UseReference") != null ? method.Attribute("UseReference").Value : string.Empty;
                                    bool loadRefConditionResult = true;
                                    if (!string.IsNullOrEmpty(smartObjectConditionControl))
                                    {
                                        bool.TryParse(GetControlValue(GetControlName(smartObjectConditionControl, out _controlNameMatched), string.Empty), out loadRefConditionResult);
                                    }

                                    referenceDefinition = GetReferenceDefinition(loadReferenceName, loadRefConditionResult);

                                    if (referenceDefinition != null)
                                    {
                                        // Inputs travel as "name|value" strings; here the value is
                                        // the whole reference definition XML.
                                        string referenceValue = parameterName + "|" + referenceDefinition.ToString();
                                        this._inputValues.Add(referenceValue);
                                    }
                                }


                                if (item.Attribute("InputControl") != null)
                                {
                                    // Several controls may feed one property, for example
                                    // "{First},{Last}", and their values are joined with commas.
                                    List<string> controlList = item.Attribute("InputControl").Value.Split(new char[] { ',' }).ToList();
                                    string propertyName = item.Attribute("Name").Value.ToTrimmedString();
                                    string property = item.Attribute("InputProperty") != null ? item.Attribute("InputProperty").Value : string.Empty;
                                    string controlValue = string.Empty;
                                    foreach (string entry in controlList)
                                    {
                                        string controlName = entry;
                                        param = "(?<={).*(?=})";
                                        paramMatch = Regex.Match(controlName, param);
                                        if (paramMatch.Success)
                                        {
                                            controlName = paramMatch.Value;
                                        }

                                        if (!string.IsNullOrEmpty(property))
                                        {
                                            FrameworkElement control = this.GetControl(controlName);
                                            // Each value is prefixed with a comma, so "A" and "B"
                                            // give ",A,B"; the leading comma is trimmed when the
                                            // parameter is built.
                                            controlValue += "," + this.GetValue(this.GetControlType(control), control, property);
                                        }
                                        else
                                        {
                                            controlValue += "," + this.GetControlValue(controlName, string.Empty);
                                        }
                                    }

                                    //If the control value is empty, then give a message and stop processing, except if the control whose value is to be retrieved is not required.
                                    if (string.IsNullOrEmpty(controlValue.Trim(',')))
                                    {
                                        foreach (string entry in controlList)
                                        {
                                            if (isControlRequired(GetControlName(entry, out this._controlNameMatched)) && !entry.Equals(listControl) && !windowClosed)
                                            {
                                                MainPage.ShowMessage(string.Format(Resource.MessageRequiredField_Control, GetControlFriendlyType(GetControl(GetControlName(entry, out this._controlNameMatched)))), false);
                                                // Setting the counter to 4 marks every mapping as
                                                // done, so no later mapping runs once a required
                                                // field is found empty; StopLoading ends the busy
                                                // state and the method returns before any web
                                                // service call.
                                                this._methodsCompleted = 4;
                                                this.StopLoading();
                                                return;
                                            }
                                        }
                                    }
                                    
                                    //If any loaded reference item contains the property, then assign the value of
                                    //the wizard event pipeline to the item reference string.
                                    if (itemReferencValues.ContainsKey(propertyName))
                                    {
                                        // A value from the loaded reference takes priority over
                                        // the controls, and is removed so it is not added a second
                                        // time at the end.
                                        controlValue = itemReferencValues[propertyName];
                                        itemReferencValues.Remove(propertyName);
                                    }

                                    string parameterValue = propertyName + "|" + controlValue.Trim(',');
                                    this._inputValues.Add(parameterValue);
                                }

                                if (item.Attribute("ReturnProperty") != null)
                                {
                                    if (item.Attribute("ReturnProperty").Value.Equals("Key", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        returnKey.Value = item.Attribute("Name").Value.ToTrimmedString();
                                        valueIsSet = true;
                                        // Only a Key return marks the key as set; without one the
                                        // Value name is reused as the key below.
                                        methodReturn.Add(returnKey);
                                    }
                                    else if (item.Attribute("ReturnProperty").Value.Equals("Value", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        returnValue.Value = item.Attribute("Name").Value.ToTrimmedString();
                                        methodReturn.Add(returnValue);
                                    }
                                    else
                                    {
                                        returnProperty = new XElement("Property");
                                        returnProperty.Value = item.Attribute("Name").Value.ToTrimmedString();
                                        returnProperty.Add(new XAttribute("ReturnProperty", item.Attribute("ReturnProperty").Value));
                                        methodReturn.Add(returnProperty);
                                    }
                                }

                                if (item.Attribute("ReturnControl") != null)
                                {
                                    returnProperty = new XElement("Property");
                                    returnProperty.Value = item.Attribute("Name").Value.ToTrimmedString();
                                    returnProperty.Add(new XAttribute("ReturnControl", item.Attribute("ReturnControl").Value));
                                    methodReturn.Add(returnProperty);
                                }

                                if (item.Attribute("Exclude") != null && item.Attribute("Exclude").Value.Equals("False", StringComparison.InvariantCultureIgnoreCase)
                                    && this._referenceProperties.Contains(item.Attribute("Name").Value.ToTrimmedString()))
                                {
                                    this._referenceProperties.Remove(item.Attribute("Name").Value.ToTrimmedString());
                                }

                                //Check if the property has an expected value of the control to store in the reference.
                                if (item.Attribute("ExpectedValue") != null && item.Attribute("ReturnControl") != null
                                    && item.Attribute("FailState") != null && item.Element("FailMessage") != null
                                    && !string.IsNullOrEmpty(item.Element("FailMessage").Value))
                                {
                                    // Only the last property with a full expected-value setup is
                                    // kept, since each match overwrites these fields.
                                    this._expectedValueControl = GetControlName(item.Attribute("ReturnControl").Value, out _controlNameMatched);
                                    // GetControlName sets the matched flag through its out
                                    // parameter; it is reset here so this lookup does not leave it
                                    // set.
                                    this._controlNameMatched = false;
                                    this._expectedValue = item.Attribute("ExpectedValue").Value;
                                    this._failedState = item.Attribute("FailState").Value;
                                    this._failMessage = item.Element("FailMessage").Value;
                                }
                            }
                        }

                        foreach (string itemName in itemReferencValues.Keys)
                        {
                            this._inputValues.Add(itemName + "|" + itemReferencValues[itemName].Trim(','));
                        }

                        //In the case that the return key isn't set, we want to return the value property name
                        if (!valueIsSet && !string.IsNullOrEmpty(returnValue.Value))
                        {
                            // For example, a method returning only a Value "Title" sends Key
                            // "Title" as well, so the key element is added to the return here.
                            returnKey.Value = returnValue.Value;
                            methodReturn.Add(returnKey);
                        }

                        switch (methodType)
                        {
                            case "DescribeInput":
                                // Handlers are added each time a call is made and are never
                                // removed here, so every repeated call adds one more subscription
                                // to the same completed event.
                                this._soapClient.getSmartObjectInputsCompleted += this.getSmartObjectInputs;
                                this._soapClient.getSmartObjectInputsAsync(serviceObjectName, soName, eventName, methodType, listControl, loadReference, this._referenceLoadMethod, methodRun, this._referenceSmartObject, referenceDefinition);
                                break;

                            case "DescribeReturn":
                                this._soapClient.getSmartObjectReturnsCompleted += this.getSmartObjectReturns;
                                this._soapClient.getSmartObjectReturnsAsync(serviceObjectName, soName, eventName, methodType, listControl, referenceDefinition);
                                break;

                            default:
                                //Execute the smart object method
                                this._soapClient.executeSmartObjectCompleted += this.executeSmartObject;
                                this._soapClient.executeSmartObjectAsync(serviceObjectName, soName, eventName, methodType, this._inputValues, methodReturn, listControl);
                                break;
                        }
                        // Only the first method whose Execute conditions all hold is run for this
                        // mapping; the remaining methods are skipped even if their conditions
                        // would hold too.
                        break; //There exists a smart object mapping for the event that requires execution.
                    }
                }
            }
            if (executedCalls == false)
            {
                //If this mapping does not execute, then proceed to the next mapping if there is any.
                ++this._methodsCompleted;
                // The value 4 is the number of completed mappings that ends the chain; below it
                // the next mapping is processed, and reaching it stops loading. A mapping that
                // runs a call does not count itself here, so its completion is handled when the
                // asynchronous call returns.
                if (this._methodsCompleted != 4)
                {
                    this.ProcessSynchronousMappingsToExecute();
                }
                else
                {
                    this.StopLoading();
                }
            }
        }

        /// <summary>
        /// Configures the soap client.
        /// </summary>
        private ServiceSoapClient ConfigureSoapClient(string addressURL)
        {
            EndpointAddress address = null;
            string adURL = addressURL;
            // Relative addresses are resolved against the application's root URL; any address
            // starting with "http", including "https", is used as given.
            if (!addressURL.ToLower().StartsWith("http"))
            {
                adURL = MainApplicationControl.RootURL + addressURL;
            }
            address = new EndpointAddress(adURL);
            return new ServiceSoapClient(GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), address);
        }

        /// <summary>
        /// Checks if a mehtod must execute etehr by comparing if two things are equal or what they evaluate to true or false.
        /// </summary>
        /// <param name="executeStr">The control to determine if the method should execute.</param>
        /// <param name="mustExecute">specifies if concatenated expressions have evaluated to true or false, so far</param>
        /// <returns>Boolean indicating if the method must execute or not.</returns>
        private bool CheckIfMethodMustExecute(string executeStr, bool mustExecute)
        {
            // Passing the running result through lets a condition that reads no value fall back to
            // false when its control text does not parse.
            return EvaluateComparison(executeStr, mustExecute);

        }

        /// <summary>
        /// Evaluate and expression looking for twwo equal signs to see if they should be evaluated for equality rather than truth.
        /// </summary>
        /// <param name="executeStr">The expression to evaluate.</param>
        /// <param name="mustExecute">The result of the expressions evaluated so far.</param>
        /// <returns>Boolean indicating if the expression holds.</returns>
        private bool EvaluateComparison(string executeStr, bool mustExecute)
        {
            if (executeStr.Contains("==") || executeStr.Contains("!="))
            {
                bool isDifferentComparison = false;
                // The left operand is everything up to and including the first "}", so for
                // "{A}=={B}" it is "{A}"; an expression without braces takes an empty left
                // operand.
                string controlToCheck = GetControlValue(GetControlName(executeStr.Substring(0,
                                (executeStr.IndexOf('}') + 1)), out _controlNameMatched), string.Empty);
                int comparisonIndex = 0;

                //If the expression turns out to be not equals, then negate the evaluation too.
                if (executeStr.Contains("=="))
                {
                    // The right operand starts just after the operator, for example "{B}" in
                    // "{A}=={B}".
                    comparisonIndex = executeStr.IndexOf("==") + 2;
                }
                else if (executeStr.Contains("!="))
                {
                    comparisonIndex = executeStr.IndexOf("!=") + 2;
                    isDifferentComparison = true;
                }

                // Both sides are compared as control values, ignoring case, so "True" equals
                // "true".
                mustExecute = string.Equals(controlToCheck, GetControlValue(GetControlName(executeStr.Substring(comparisonIndex), out _controlNameMatched), string.Empty), StringComparison.OrdinalIgnoreCase);
                if (isDifferentComparison)
                {
                    mustExecute = !mustExecute;
                }
            }
            else
            {

                executeStr = GetControlValue(GetControlName(executeStr, out this._controlNameMatched), string.Empty);
                // On a value that is not a boolean TryParse sets the result to false, so a blank
                // or missing control never allows execution.
                bool.TryParse(executeStr, out mustExecute);
            }
            return mustExecute;
        }

        #endregion

        #region SmartWizard Events

        /// <summary>
        /// GenericItems the lost focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GenericItemLostFocus(object sender, EventArgs e)
        {
            this.HandleEvents(sender as FrameworkElement, "LostFocus");
        }

        /// <summary>
        /// Generics the item clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GenericItemClicked(object sender, EventArgs e)
        {
            this.HandleEvents(sender as FrameworkElement, "Click");
        }

        /// <summary>
        /// Generics the refresh clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GenericRefreshClicked(object sender, EventArgs e)
        {
            this.HandleEvents(sender as FrameworkElement, "RefreshClick");
        }

        /// <summary>
        /// Generics the item browse clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GenericItemBrowseClicked(object sender, EventArgs e)
        {
            this.HandleEvents(sender as FrameworkElement, "Browse");
        }

        /// <summary>
        /// Generics the item double clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GenericItemDoubleClicked(object sender, EventArgs e)
        {
            this.HandleEvents(sender as FrameworkElement, "DoubleClick");
        }

        /// <summary>
        /// Toggle Button Click Event
        /// </summary>
        /// <param name="sender">Control Sending the Event</param>
        /// <param name="e">Event Arguments</param>
        private void ToggleButtonClickedEvent(object sender, EventArgs e)
        {
            var control = sender as FrameworkElement;
            // The sender must be a FrameworkElement whose Tag holds XML text; any other sender
            // throws here.
            XElement XElementEventInfo = XElement.Parse(control.Tag.ToString());

            // A Loaded flag of true is turned off, so a click after loading is no longer treated
            // as the initial load.
            if (XElementEventInfo.Attribute("Loaded") != null && bool.Parse(XElementEventInfo.Attribute("Loaded").Value.ToTrimmedString()))
            {
                XElementEventInfo.Attribute("Loaded").Value = "False";
                // The Tag now holds an XElement instead of a string; its ToString still yields the
                // XML, so the parse above keeps working on later clicks.
                control.Tag = XElementEventInfo;
            }

            //For a button, this function will execute several methods
            this.toggleButtonEvent(sender, true);
        }

        /// <summary>
        /// Handlers the toggle button loaded event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ToggleButtonLoadedEvent(object sender, EventArgs e)
        {
            // Passing false marks this as the load-time call, as opposed to the click path, which
            // passes true.
            this.toggleButtonEvent(sender, false);
        }

        #endregion
    }
}
