/*
 * Checks a process for broken reference links before deployment and gathers the problems as text
 * messages. StartAsynchronousValidation first checks dropped SmartObject item templates and smart
 * wizard data links against the process's reference fields. It then collects object names from the
 * reference field settings. When there are any, it asks the SharePoint service for their property
 * fields, and GetSmartObjectPropertyFieldsXmlComplete finishes by checking folio fields through
 * GetFolioInvalidFieldsList; otherwise completion is raised at once. Both steps append to the same
 * result list, which is passed to OnAsynchronouseValidationCompleted once on either path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service;
using System.ServiceModel;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15
{
    /// <summary>
    /// Validator that runs in two stages: local checks first, then an optional web service round
    /// trip whose callback completes the validation.
    /// </summary>
    public class DeployValidator : PluginProcessValidatorBase
    {
        /// <summary>
        /// Message list shared by StartAsynchronousValidation and the service callback; nothing
        /// here clears it between runs, so messages from a run stay in it.
        /// </summary>
        List<String> result = new List<string>();
        /// <summary>
        /// Initializes a new instance of the <see cref="DeployValidator"/> class.
        /// </summary>
        public DeployValidator()
        {
            // Flags this validator as asynchronous; its messages are reported through
            // OnAsynchronouseValidationCompleted, either directly or from the service callback.
            _isAsynchronousValidation = true;
        }

        /// <summary>
        /// Starts the validation
        /// </summary>
        public override void StartAsynchronousValidation(Process process, string xmlData)
        {
            // Kept in a field because the service callback needs the process to check folio
            // fields.
            _process = process;

            // Templates with empty ExtraData are skipped entirely and produce no message.
            foreach (Process.DroppedTemplateMetaData dtmd in _process.FindDroppedTemplates("SmartObjectItemDynamic"))
            {
                if (!string.IsNullOrEmpty(dtmd.ExtraData))
                {
                    String[] extraSettings = dtmd.ExtraData.Split('|');
                    // With more than nine '|' parts the reference name sits third from the end,
                    // otherwise it is the last part; for example, 11 parts give index 8, and
                    // "x|y|Ref" gives "Ref".
                    string referenceFieldName = extraSettings.Length > 9 ? extraSettings[extraSettings.Length - 3] : extraSettings[extraSettings.Length - 1];
                    bool validShareLinkReferecne = false;
                    foreach (ReferenceField rf in _process.ReferenceFields)
                    {
                        // Names are matched ignoring case, and the loop stops at the first match.
                        if (rf.Name.Equals(referenceFieldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            validShareLinkReferecne = true;
                            // A matching StaticItem reference is only valid if its settings still
                            // describe the same property, so a reference replaced by another one
                            // is caught.
                            if ( StringComparer.OrdinalIgnoreCase.Equals(rf.Type, "StaticItem") && rf.EnumSettings != null ) // validate reference if replaced with some other reference 
                            {
                                foreach (XElement elem in rf.EnumSettings)
                                {
                                    if ( elem.Name.ToString().Equals("property") )
                                    {
                                        // Only the first "property" element decides: a missing
                                        // name or a name equal to the template's property keeps
                                        // the link valid, and a different name marks it invalid.
                                        if ( elem.Element("name") == null || elem.Element("name").Value.Equals(dtmd.PropertyName) )
                                           // valid share link data
                                            break;
                                        else
                                        {
                                            validShareLinkReferecne = false;
                                            break;
                                        }

                                    }
                                }
                            }
                            
                            break;
                        }
                    }

                    if (!validShareLinkReferecne)
                    {
                        // The message names the parent activity when the template sits on an
                        // activity; any other owner is reported as the process.
                        if (dtmd.AssociatedObject.GetType() == typeof(Activity))
                        {
                            result.Add(string.Format(Properties.Resources.NullReferenceFieldParentActivity, dtmd.FriendlyName, dtmd.FriendlyName, ((Activity)dtmd.AssociatedObject).DisplayName));
                        }
                        else
                        {
                            result.Add(string.Format(Properties.Resources.NullReferenceFieldParentProcess, dtmd.FriendlyName, dtmd.FriendlyName));
                        }
                    }
                }
            }

            // Get the SmartObject server Url
            String soServerUrl = "";
            // The server URL is the Value of the SmartObjectServer property in the application's
            // input data; it stays empty when that Value element is absent.
            XElement soServerUrlElem = XDocument.Parse(MainApplicationControl.InputData).XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value");
            if (soServerUrlElem != null)
            {
                soServerUrl = soServerUrlElem.Value;
            }
            
            // Get an array of any SmartObject methods used in the process
            ArrayOfString methodList = new ArrayOfString();
            if (process.ReferenceFields != null)
            {
                foreach (ReferenceField rf in process.ReferenceFields) {
                    if (rf.EnumSettings != null) {
                        foreach( XElement elem in rf.EnumSettings) {
                            if (elem.Name.ToString().Equals("method"))
                            {
                                // An entry with an empty object name is still added, but only when
                                // the reference field has no Definition.
                                if ( string.IsNullOrEmpty( elem.Element("objectName").Value ) )
                                {
                                    if (rf.Definition == null)
                                        methodList.Add(elem.Element("objectName").Value);
                                }
                                else
                                {
                                    methodList.Add(elem.Element("objectName").Value);
                                }
                            }
                        }
                    }
                }
            }

            // Smart wizard data links are read from the application's current process, while the
            // reference names are checked against the process parameter.
            foreach (Activity activity in MainApplicationControl.Process.Activities)
            {
                if (!string.IsNullOrEmpty(activity.WizardEventXml))
                {
                    XElement eventElement = XElement.Parse(activity.WizardEventXml);

                    // The event type is compared in lower case, so any casing of "smartwizard"
                    // qualifies.
                    if (eventElement.XPathSelectElement("EventPageDetails/Type") != null && eventElement.XPathSelectElement("EventPageDetails/Type").Value.ToLowerInvariant().Equals("smartwizard"))
                    {
                        //first check the datalinks anchors
                        List<XElement> smartWizardDatalinks = eventElement.XPathSelectElements("//K2ReferenceList").ToList();

                        foreach (var datalink in smartWizardDatalinks)
                        {
                            string anchor = datalink.Attribute("Name").Value;
                            // Each data link's Name attribute is looked up as a property under
                            // "myfields"; that property's Value holds the name of the reference
                            // the link consumes.
                            XElement anchorFields = eventElement.XPathSelectElement("//Property[Name='myfields']//Property[Name='" + anchor + "']");
                            string linksReference = string.Empty;
                            if (anchorFields != null)
                            {
                                linksReference = anchorFields.Element("Value").Value;
                            }
                            if (!string.IsNullOrEmpty(linksReference))
                            {
                                bool validReferenceFound = false;

                                foreach (ReferenceField rf in process.ReferenceFields)
                                {
                                    // Unlike the template check above, this comparison is
                                    // case-sensitive.
                                    if (rf.Name.Equals(linksReference))
                                    {
                                        validReferenceFound = true;
                                        break;
                                    }
                                }

                                if (!validReferenceFound)
                                {
                                    result.Add(string.Format(Properties.Resources.NullConsumingReference, linksReference, activity.DisplayName, activity.DisplayName));
                                }
                            }
                        }
                    }
                }
            }
            // The service is called only when there are object names to look up; otherwise the
            // result list is complete and reported straight away.
            if (methodList.Count > 0)
            {
                EventHandler<GetSmartObjectPropertyFieldsXmlCompletedEventArgs> GetSmartObjectPropertyFieldsXmlCompletedEventArgsHandler = new EventHandler<GetSmartObjectPropertyFieldsXmlCompletedEventArgs>(GetSmartObjectPropertyFieldsXmlComplete);
                EndpointAddress endpoint = new EndpointAddress(MainApplicationControl.RootURL + Properties.Resources.SharePointServiceLocation);
                // HTTPS endpoints get transport security and any other scheme gets none, so the
                // binding fits the scheme of the root URL.
                SharePoint15ServiceSoapClient proxy = new SharePoint15ServiceSoapClient(GetWebServiceBinding((endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)), endpoint);
                proxy.GetSmartObjectPropertyFieldsXmlCompleted += GetSmartObjectPropertyFieldsXmlCompletedEventArgsHandler;
                // The call returns at once; the completion handler adds the folio messages and
                // raises completion.
                proxy.GetSmartObjectPropertyFieldsXmlAsync(soServerUrl, methodList);
            }
            else
            {
                //We are done
                OnAsynchronouseValidationCompleted(result);
            }
        }

        /// <summary>
        /// GetSmartObjectPropertyFieldsXmlComplete
        /// </summary>
        private void GetSmartObjectPropertyFieldsXmlComplete(object sender, GetSmartObjectPropertyFieldsXmlCompletedEventArgs e)
        {
            try
            {
                // Both a transport failure and a reply starting with "<Error>" are treated as
                // service errors; e.Result is only read when e.Error is null.
                if (e.Error != null || e.Result.StartsWith("<Error>", StringComparison.InvariantCultureIgnoreCase))
                {
                    string error = string.Empty;
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        // The reply is parsed as XML and its text content becomes the message.
                        error = XElement.Parse(e.Result).Value;
                    }
                    result.Add(error);
                }
                else
                {
                    foreach (var fieldPair in GetFolioInvalidFieldsList(_process, e.Result))
                    {
                        // The key "<Error>…" is the sentinel GetFolioInvalidFieldsList uses for a
                        // parse failure; its value is the exception message and ends the loop.
                        if (fieldPair.Key.StartsWith("<Error>", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Add(fieldPair.Value);
                            break;
                        }
                        else
                            result.Add(string.Format(Properties.Resources.DeployValidatorInvalidFolioFields, fieldPair.Value, fieldPair.Key));
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception while handling the reply becomes a message, so completion is still
                // raised below.
                result.Add(exception.Message);
            }
            // Raised after the try/catch so the caller is notified whether the reply was good, an
            // error or an exception.
            OnAsynchronouseValidationCompleted(result);
        }

        /// <summary>
        /// Returns a map from an activity key to a comma-separated list of folio field names whose
        /// SmartObject property is missing from the service reply, or a single
        /// "&lt;Error&gt;&lt;/Error&gt;" entry holding an exception message.
        /// </summary>
        public static Dictionary<string, string> GetFolioInvalidFieldsList(Process process, string smartObjectPropertiesXml)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            XElement xFolioElem = null;
            bool isValid = false;
            XDocument smartObjectDataPorperties = null;
            try
            {
                smartObjectDataPorperties = XDocument.Parse(smartObjectPropertiesXml);
                // SettingsData is wrapped in a root element so it parses even when it holds
                // several top-level elements; the Folio element's text is itself XML parsed below.
                xFolioElem = XDocument.Parse("<root>" + process.SettingsData + "</root>").XPathSelectElement("root/Folio");
                if (xFolioElem != null)
                {
                    foreach (XElement xFieldElem in XElement.Parse(xFolioElem.Value).XPathSelectElements("ExpressionField"))
                    {
                        // Templates need at least five '~' parts: part 1 is the template type,
                        // part 2 the property name, part 3 the field name and part 4 the activity
                        // data split by '|'.
                        string[] templateString = xFieldElem.Element("Template").Value.Split('~');
                        if (templateString != null && templateString.Length > 4)
                        {
                            string[] associatedActivity = templateString[4].Split('|');
                            // At least three parts are required, since associatedActivity[2] is
                            // read further down.
                            if (associatedActivity != null && associatedActivity.Length > 2)
                                if (templateString != null && templateString.Length > 2 && templateString[1].Equals("SmartObjectItemDynamic", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    isValid = false;
                                    // Property names from the service are matched ignoring case,
                                    // and the search stops at the first match.
                                    foreach (var property in smartObjectDataPorperties.XPathSelectElements("SmartObjectProperties/Property"))
                                    {
                                        if (property.Element("Name").Value.Equals(templateString[2], StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            isValid = true;
                                            break;
                                        }
                                    }
                                    // Missing fields accumulate per activity key; for example,
                                    // fields "A" then "B" under key "X" give "" then "A" and
                                    // finally "A, B".
                                    if (!isValid)
                                    {
                                        if (!result.ContainsKey(associatedActivity[2]))
                                        {
                                            result[associatedActivity[2]] = "";
                                        }
                                        if (!string.IsNullOrEmpty(result[associatedActivity[2]]))
                                            result[associatedActivity[2]] += ", ";
                                        result[associatedActivity[2]] += templateString[3];
                                    }
                                }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Entries added before the exception stay in the map next to this error entry.
                result.Add("<Error></Error>", exp.Message);
            }
            finally
            {
                xFolioElem = null;
            }
            return result;
        }

        /// <summary>
        /// Builds the binding for the SharePoint service call with the given security mode.
        /// </summary>
        private BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding(securityMode);
            try
            {
                // Both size limits are set to int.MaxValue (2147483647), so large property replies
                // are not rejected for size.
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                // Timeouts are 59 minutes to close, 53 to open, 30 to receive and 21 to send.
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                binding.Security.Mode = securityMode;
                return binding;
            }
            finally
            {
                // Clearing the local variable does not affect the caller, since the return value
                // was already taken when the finally block runs.
                if (binding != null)
                {
                    binding = null;
                }
            }
        }
    }
}
