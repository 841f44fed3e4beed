/*
 * Wraps three asynchronous calls on the forms SOAP service and republishes each result as a plain
 * .NET event. Each public method stores its completion handler in a field, subscribes it to the
 * matching Completed event of SoapClient and starts the call. The handler detaches itself after it
 * runs, on both the error path and the success path. On failure it shows the error text through
 * MainPage.ShowMessage and raises no event. On success the result object is passed as the event's
 * sender with EventArgs.Empty, so subscribers must cast sender to the type each handler produces.
 */
using System;
using System.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Forms.ObjectModel;
using System.Windows.Browser;
using SourceCode.WebDesigner.DesignerPlugin.Forms;
using static Sourcecode.WebDesigner.Designer.Page;
using System.ServiceModel;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms
{
    public class WebServices : WebservicesBase
    {
        #region Events

        /// <summary>
        /// Keeps the exact delegate that was subscribed so the completion handler can later remove
        /// that same instance; each call overwrites it.
        /// </summary>
        private EventHandler<Service.GetFormSmartObjectForItemReferenceCompletedEventArgs> _getFormSmartObjectForItemReferenceCompletedEventArgs;
        public void GetFormsSmoItemReference(string FormID, string FormName, string smoConnection)
        {
            _getFormSmartObjectForItemReferenceCompletedEventArgs = GetItemReferences;

            SoapClient.GetFormSmartObjectForItemReferenceCompleted += _getFormSmartObjectForItemReferenceCompletedEventArgs;

            // The handler is attached before this check, so an empty FormID or FormName sends no
            // request, gets no completion and never raises GetSmoItemReferenceCompleted.
            if (!string.IsNullOrEmpty(FormID) && !string.IsNullOrEmpty(FormName))
            {
                SoapClient.GetFormSmartObjectForItemReferenceAsync(smoConnection, FormID, FormName);
            }
        }

        /// <summary>
        /// Raised with a SmartObjectItemReference as sender, including the case where the result
        /// matched no rule and the reference keeps its default values.
        /// </summary>
        public event EventHandler GetSmoItemReferenceCompleted;
        private void GetItemReferences(object sender, Service.GetFormSmartObjectForItemReferenceCompletedEventArgs e)
        {
            // e.Error is tested first because reading Result on a failed generated async call
            // throws; a server-side failure instead comes back as an XML string whose root is
            // Error, and its text becomes the message.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorText = string.Empty;
                if (e.Error != null)
                    errorText = e.Error.Message;
                else
                    errorText = XElement.Parse(e.Result).Value;

                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errorText, false);
                // Detaching here as well as on success matters: otherwise the next call adds a
                // second subscription and every later completion is handled twice.
                SoapClient.GetFormSmartObjectForItemReferenceCompleted -= _getFormSmartObjectForItemReferenceCompletedEventArgs;
                return;
            }

            // Starts with default values, so a missing ViewCount element or a count of 0 publishes
            // an unpopulated reference.
            var smoItemReference = new SmartObjectItemReference();

            XElement xml = XElement.Parse(e.Result);

            try
            {
                //Find out how many views there are
                XElement viewCountElement = xml.XPathSelectElement("ViewCount");

                if (viewCountElement != null)
                {
                    XElement smoElement = null;
                    XElement methodElement = null;

                    // A non-numeric count makes int.Parse throw, which the catch below turns into
                    // Valid = false.
                    smoItemReference.ViewCount = int.Parse(viewCountElement.Value);

                    if (smoItemReference.ViewCount > 0)
                    {
                        // If the root has no SmartObject child, smoElement is null and the next
                        // call throws, which also ends in the catch.
                        smoElement = xml.XPathSelectElement("SmartObject");
                        methodElement = smoElement.XPathSelectElement("Method");

                        //Check for one view
                        if (smoItemReference.ViewCount == 1)
                        {
                            // With a single view, the first SmartObject and its first Method are
                            // used whatever their ViewType.
                            if (methodElement != null && methodElement.Element("Name") != null && smoElement != null)
                            {
                                SetItemReference(smoItemReference, smoElement, methodElement, true);
                            }
                        }

                        //Check for capture view
                        else if (xml.XPathSelectElement("SmartObject[ViewType='Capture']") != null
                                    && xml.XPathSelectElements("SmartObject[ViewType='Capture']").Count() == 1)
                        {
                            // With several views, exactly one SmartObject whose ViewType is
                            // Capture is chosen. For example, with ViewCount 3 and one Capture
                            // plus two other view types, the Capture one is used.
                            smoElement = xml.XPathSelectElement("SmartObject[ViewType='Capture']");
                            methodElement = smoElement.XPathSelectElement("Method");

                            if (methodElement != null && methodElement.XPathSelectElement("Name") != null && smoElement != null)
                            {
                                SetItemReference(smoItemReference, smoElement, methodElement, true);
                            }
                        }
                        //Check for auto-generated
                        else if (xml.XPathSelectElements("SmartObject[IsSPAutoGeneratedCapture='true']").Any()
                            && xml.XPathSelectElements("SmartObject[IsSPAutoGeneratedCapture='true']").Count() == 1)
                        {
                            // If no single Capture view exists, the one SmartObject flagged
                            // IsSPAutoGeneratedCapture is used. Its SmartObject element is taken
                            // as the parent of the selected Method. When there are two or more
                            // Capture views, the reference is instead filled from the first
                            // SmartObject and marked invalid.
                            if (xml.XPathSelectElement("SmartObject[IsSPAutoGeneratedCapture='true']/Method") != null)
                            {
                                methodElement = xml.XPathSelectElement("SmartObject[IsSPAutoGeneratedCapture='true']/Method");
                                smoElement = methodElement.Parent;
                                SetItemReference(smoItemReference, smoElement, methodElement, true);
                            }
                        }
                        else if (xml.XPathSelectElement("SmartObject[ViewType='Capture']") != null
                                    && xml.XPathSelectElements("SmartObject[ViewType='Capture']").Count() > 1)
                        {
                            //Invalid SMO because there are multiple SmartObjects tagged as a Capture view type
                            SetItemReference(smoItemReference, smoElement, methodElement, false);
                        }
                    }
                }
            }
            catch
            {
                // Any missing child element that SetItemReference dereferences also lands here.
                smoItemReference.Valid = false;
            }

            // Reached whether or not a branch matched, so subscribers must check Valid and the
            // populated fields.
            if (GetSmoItemReferenceCompleted != null)
                GetSmoItemReferenceCompleted(smoItemReference, EventArgs.Empty);

            SoapClient.GetFormSmartObjectForItemReferenceCompleted -= _getFormSmartObjectForItemReferenceCompletedEventArgs;
        }

        /// <summary>
        /// Copies fixed child-element values of the SmartObject and Method elements into the
        /// reference. A missing child throws a NullReferenceException, which the caller's try block
        /// catches. ViewDisplayName joins the view display name and the method display name; for
        /// example, "Edit" and "Save" give "Edit - Save".
        /// </summary>
        private void SetItemReference(SmartObjectItemReference smoItemReference, XElement smartObjectElement, XElement methodElement, bool valid)
        {
            smoItemReference.SmartObjectName = smartObjectElement.Element("SmartObjectName").Value;
            smoItemReference.SmartObjectDisplayName = smartObjectElement.Element("SmartObjectDisplayName").Value;
            smoItemReference.SmartObjectID = smartObjectElement.Element("SmartObjectID").Value;
            smoItemReference.SmartObjectSourceID = smartObjectElement.Element("SmartObjectSourceID").Value;
            smoItemReference.ViewName = smartObjectElement.Element("ViewName").Value;
            smoItemReference.ViewID = smartObjectElement.Element("ViewID").Value;
            smoItemReference.InstanceID = smartObjectElement.Element("InstanceID").Value;

            smoItemReference.MethodName = methodElement.Element("Name").Value;
            smoItemReference.MethodDisplayName = methodElement.Element("DisplayName").Value;
            smoItemReference.MethodType = methodElement.Element("Type").Value;

            //Combined in the "View - Method" display format
            smoItemReference.ViewDisplayName = smartObjectElement.Element("ViewDisplayName").Value + " - " + methodElement.Element("DisplayName").Value;
            smoItemReference.ViewType = smartObjectElement.Element("ViewType").Value;
            smoItemReference.Valid = valid;
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised with the chosen rule XElement as sender, or null when the result has no child
        /// elements.
        /// </summary>
        public event EventHandler GetStartFormDefaultStateRule;
        /// <summary>
        /// Holds the subscribed delegate so GetDefaultStateRule can detach the same instance after
        /// the call completes.
        /// </summary>
        private EventHandler<Service.GetFormStateRulesXmlCompletedEventArgs> _getFormStateRulesXmlCompletedEventArgs;

        public void GetStartFormsDefaultStateRule(string FormId, string FormName, string StateId, string StateName, string SmoConnection)
        {
            _getFormStateRulesXmlCompletedEventArgs = GetDefaultStateRule;

            SoapClient.GetFormStateRulesXmlCompleted += _getFormStateRulesXmlCompletedEventArgs;
            SoapClient.GetFormStateRulesXmlAsync(FormId, FormName, StateId, StateName, SmoConnection, true);
        }

        private void GetDefaultStateRule(object sender, Service.GetFormStateRulesXmlCompletedEventArgs e)
        {
            // Same error handling as the item-reference handler: a transport error or an
            // Error-rooted result shows a message and raises no event.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorText = string.Empty;
                if (e.Error != null)
                    errorText = e.Error.Message;
                else
                    errorText = XElement.Parse(e.Result).Value;

                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errorText, false);
                SoapClient.GetFormStateRulesXmlCompleted -= _getFormStateRulesXmlCompletedEventArgs;
                return;
            }

            //Set default state rule

            //Incase we can't find a nice rule assign first rule.
            XElement defualtState = null;

            // Picks the first rule whose default attribute parses as true, otherwise the first
            // rule. For example, with rules A (no attribute), B (default="false") and C
            // (default="true"), A is held until C is reached and the loop stops there. With only A
            // and B, A is kept.
            foreach (XElement Rule in XElement.Parse(e.Result).Elements())
            {
                if (defualtState == null)
                    defualtState = Rule;
                XAttribute defaultAttr = Rule.Attribute("default");
                // bool.Parse accepts only true or false, ignoring case; any other attribute value
                // throws out of the handler.
                if (defaultAttr != null && bool.Parse(defaultAttr.Value))
                {
                    defualtState = Rule;
                    break;
                }
            }

            if (GetStartFormDefaultStateRule != null)
                GetStartFormDefaultStateRule(defualtState, EventArgs.Empty);

            SoapClient.GetFormStateRulesXmlCompleted -= _getFormStateRulesXmlCompletedEventArgs;
        }

        #endregion
        /// <summary>
        /// Convenience overload that passes an empty activity display name to the full overload.
        /// </summary>
        public void getRulesHandlers(string formId, string formName, string stateId, string statename, string definitionGuid, string ruleName, string instanceGuid, string smoConn, string FQN)
        {
            getRulesHandlers(formId, formName, stateId, statename, definitionGuid, ruleName, instanceGuid, smoConn, FQN, "");
        }

        /// <summary>
        /// Raised with the parsed root element of the rule handlers XML as sender.
        /// </summary>
        public event EventHandler GetRuleHandlersXml;
        private EventHandler<SourceCode.WebDesigner.DesignerPlugin.Forms.Service.GetRuleHandlersXmlCompletedEventArgs> _getRuleHandlersXmlCompletedEventArgs;

        public void getRulesHandlers(string formId, string formName, string stateId, string statename, string definitionGuid, string ruleName, string instanceGuid, string smoConn, string FQN, string activityDisplayName)
        {
            // Stores the subscribed delegate so GetDefaultHandlerDetails can remove exactly that
            // instance when it finishes.
            _getRuleHandlersXmlCompletedEventArgs = GetDefaultHandlerDetails;

            SoapClient.GetRuleHandlersXmlCompleted += _getRuleHandlersXmlCompletedEventArgs;
            SoapClient.GetRuleHandlersXmlAsync(formId, formName, stateId, statename, definitionGuid, ruleName, instanceGuid, smoConn, FQN, activityDisplayName);
        }

        private void GetDefaultHandlerDetails(object sender, SourceCode.WebDesigner.DesignerPlugin.Forms.Service.GetRuleHandlersXmlCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorText = string.Empty;
                if (e.Error != null)
                    errorText = e.Error.Message;
                else
                    errorText = XElement.Parse(e.Result).Value;

                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errorText, false);
                SoapClient.GetRuleHandlersXmlCompleted -= _getRuleHandlersXmlCompletedEventArgs;
                return;
            }

            // The result string is parsed again here; only successful, non-Error results reach
            // this point.
            if (GetRuleHandlersXml != null)
                GetRuleHandlersXml(XElement.Parse(e.Result), EventArgs.Empty);

            SoapClient.GetRuleHandlersXmlCompleted -= _getRuleHandlersXmlCompletedEventArgs;
        }
    }
}
