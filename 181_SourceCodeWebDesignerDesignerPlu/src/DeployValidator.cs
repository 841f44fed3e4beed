/*
 * Validates a process before deployment by sending validation XML to a forms web service and then
 * checking the process's form, item-source and wizard references against its reference fields.
 * StartAsynchronousValidation keeps the process in _process and queues the service call on the
 * application dispatcher. The completion handler turns the reply into a list of error strings,
 * runs ValidateItemreferences, which appends to that same list, and reports the list through
 * OnAsynchronouseValidationCompleted. Because _process is cleared in the handler's finally block,
 * ValidateItemreferences can only run inside the handler, before that point.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using System.ServiceModel;
    using SourceCode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer;
    using static Sourcecode.WebDesigner.Designer.Page;
    using System.Windows;
    using Service;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using DesignerPlugin.Forms.Helpers;


    public class DeployValidator : PluginProcessValidatorBase
    {
        private Process _process;

        /// <summary>
        /// Error list shared by the completion handler and ValidateItemreferences; each reply
        /// replaces it and the reference checks then append to it.
        /// </summary>
        List<string> result = new List<string>();

        public DeployValidator()            
        {            
            // Sets the inherited flag; this class's results come back later through
            // OnAsynchronouseValidationCompleted.
            this._isAsynchronousValidation = true;                 
        }

        /// <summary>
        /// Builds a basic HTTP binding with buffer and message limits at the largest 32-bit value
        /// and long close, open, receive and send timeouts.
        /// </summary>
        private BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            var binding = new BasicHttpBinding(securityMode);
            try
            {            
            binding.MaxBufferSize = Int32.MaxValue;
            binding.MaxReceivedMessageSize = 2147483647L;
            binding.CloseTimeout = new TimeSpan(0, 59, 0);
            binding.OpenTimeout = new TimeSpan(0, 53, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            binding.SendTimeout = new TimeSpan(0, 21, 0);
            binding.Security.Mode = securityMode;
            return binding;
            }
            finally 
            {
                if (binding != null)
                {
                    binding = null;
                }
            }
        }   
        

        public override void StartAsynchronousValidation(Process process, string xmlData)
        {
            // Stored for the completion handler, which needs the process for the reference checks
            // after the service replies.
            _process = process;
            base.StartAsynchronousValidation(process, xmlData);

            // The service call is queued on the UI dispatcher, so this method returns before any
            // result exists.
            MainApplication.MainApplicationControl.Dispatcher.BeginInvoke(() =>
            {
                // Reads the SmartObjectServer value from the application's InputData XML; a
                // missing property or Value element throws inside the dispatched action.
                var server = XDocument.Parse(MainApplication.MainApplicationControl.InputData).XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;
                var Url = new EndpointAddress(MainApplication.MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
                
                // Picks transport security when the service URL starts with https (compared in
                // lower case), otherwise no security.
                var soapClient = new FormsWebServiceSoapClient(DesignerPlugin.Forms.Helpers.General.GetWebServiceBinding(Url.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), Url);
                soapClient.ValidateProcessXmlCompleted += new EventHandler<ValidateProcessXmlCompletedEventArgs>(soapClient_ValidatationCompleted);
                // The server name is used twice: to build the validation XML and as the call's
                // second argument.
                soapClient.ValidateProcessXmlAsync(DesignerPlugin.Forms.Helpers.General.GetValidationXml(server), server);
            });
            
        }        
        
        void soapClient_ValidatationCompleted(object sender, ValidateProcessXmlCompletedEventArgs e)
        {
            try
            {
                // A transport error or a reply starting with "<Error>" counts as a failure; any
                // other reply is read as a validation result.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    var message = string.Empty;

                    if (e.Error != null)
                    {
                        message = e.Error.Message;
                    }
                    else
                    {
                        // Value gives the concatenated text of the error element, which becomes
                        // the message.
                        message = XElement.Parse(e.Result).Value;
                    }

                    // Shows the message to the user and reports it as the only error of this
                    // run, so the completion call gets this error.
                    MainPage.ShowMessage(message, false);
                    result = new List<string> { message };
                }
                else
                {
                    XElement.Parse(e.Result);
                    // Replaces the list with the errors parsed from the reply, then the reference
                    // checks add their own.
                    result = DesignerPlugin.Forms.Helpers.General.GetValidationErrors(XElement.Parse(e.Result));
                    ValidateItemreferences();    
                }
            }
            catch (Exception e1)
            {
                // Any exception, including one from the reference checks, is appended as its
                // message to the current list, so the run still completes with an error.
                result.Add(e1.Message);
            }
            finally 
            {
                _process = null;     
            }
           
            // Runs after the finally block on every path, so the caller always gets a completion
            // with the list.
            base.OnAsynchronouseValidationCompleted(result);
        }

        #region ValidateItemreferences

        /// <summary>
        /// Checks form templates against reference fields, dynamic item sources against reference
        /// field names, and wizard reference lists against reference field names, adding one
        /// message per mismatch.
        /// </summary>
        private void ValidateItemreferences()
        {
            var formReferences = _process.FindDroppedTemplates("Forms");

            foreach (Process.DroppedTemplateMetaData formReference in formReferences)
            {
                // ExtraData is split on '~' and the fifth token on '|'; with
                // "a~b~c~d~x|Obj|p|q|r|Load|s|Read|t" the nine parts give object "Obj", method
                // "Load" and type "Read".
                var data = formReference.ExtraData.Split('~');
                var method = data.Length >= 5 ? data[4].Split('|') : null;

                if (method != null)
                {
                    // Fewer than nine method parts leaves the object name empty, so that template
                    // is skipped.
                    var smartObjectName = method.Length >= 9 ? method[1] : string.Empty;
                    var methodName = method.Length >= 9 ? method[5] : string.Empty;
                    var methodType = method.Length >= 9 ? method[7] : string.Empty;

                    if (!string.IsNullOrEmpty(smartObjectName))
                    {
                        ReferenceField referenceField = null;
                        foreach (var refField in _process.ReferenceFields.ToArray())
                        {
                            // Matches any descendant named objectName whose value equals the
                            // object name, both compared case-insensitively; the first matching
                            // field wins.
                            if (refField.EnumSettings.Descendants().FirstOrDefault(c => c.Name.ToString().Equals("objectName", StringComparison.InvariantCultureIgnoreCase) && c.Value.Equals(smartObjectName, StringComparison.InvariantCultureIgnoreCase)) != null)
                            {
                                referenceField = refField;
                                break;
                            }
                        }
                        if (referenceField == null)
                        {
                            // A missing field is reported only when the template belongs to an
                            // activity or a process; other owners add nothing.
                            if (formReference.AssociatedObject != null)
                            {
                                if (formReference.AssociatedObject is Activity)
                                {
                                    result.Add(string.Format(Resources.LoadPreprocessor_NoReference, formReference.FriendlyName, ((Activity)formReference.AssociatedObject).DisplayName));
                                }
                                else if (formReference.AssociatedObject is Process)
                                {
                                    result.Add(string.Format(Resources.LoadPreprocessor_NoProcessReference, ((Process)formReference.AssociatedObject).FullName));
                                }
                            }
                        }
                        else
                        {
                            var invalidFound = false;
                            // Copies the field's settings under a new root so the method element
                            // can be addressed by path.
                            var settings = new XElement("settings");
                            foreach (var child in referenceField.EnumSettings)
                            {
                                settings.Add(child);
                            }

                            // Assumes settings hold method/objectName, methodName and methodType;
                            // a missing element throws and the completion handler records it.
                            var objectName = settings.Element("method").Element("objectName").Value;
                            var referenceMethodName = settings.Element("method").Element("methodName").Value;
                            var referenceMethodType = settings.Element("method").Element("methodType").Value;

                            // Any one of object, method name or method type differing
                            // (case-insensitive) marks the reference invalid.
                            if (!objectName.Equals(smartObjectName, StringComparison.OrdinalIgnoreCase) || !referenceMethodName.Equals(methodName, StringComparison.OrdinalIgnoreCase) || !referenceMethodType.Equals(methodType, StringComparison.OrdinalIgnoreCase))
                            {
                                invalidFound = true;
                            }
                            if (invalidFound)
                            {
                                var activity = formReference.AssociatedObject as Activity;
                                // A template not owned by an activity is reported with an empty
                                // activity name.
                                var activityName = activity == null ? "" : activity.DisplayName;

                                result.Add(string.Format(Resources.LoadPreprocessor_InvalidReferenceField, methodName, smartObjectName, activityName));
                            }
                        }
                    }
                }
            }

            foreach (Process.DroppedTemplateMetaData droppedTemplateMetaData in _process.FindDroppedTemplates("SmartObjectItemDynamic"))
            {
                // added because old item sources will get ignored, and generate an
                // exception in validation
                if (!String.IsNullOrEmpty(droppedTemplateMetaData.ExtraData))
                {
                    string[] tokens = droppedTemplateMetaData.ExtraData.Split('|');
                    // More than nine tokens takes the third from last, otherwise the last; with 12
                    // tokens the source is tokens[9], with 5 it is tokens[4].
                    string source = (tokens.Length > 9) ? tokens[tokens.Length - 3] : tokens[tokens.Length - 1];
                    var validationCriteria = false;

                    foreach (ReferenceField rf in _process.ReferenceFields)
                    {
                        // Field names are compared case-sensitively here, unlike the object-name
                        // match above.
                        if (rf.Name.Equals(source))
                        {
                            validationCriteria = true;
                            // A field that is not a StaticItem, or has no settings, is accepted on
                            // name alone.
                            if (!StringComparer.OrdinalIgnoreCase.Equals(rf.Type, "StaticItem") || rf.EnumSettings == null)
                            {
                                break;
                            }
                            else
                            {
                                // Only the first "property" setting decides: no name element or a
                                // name equal to the template's property name accepts it, any other
                                // name rejects it.
                                foreach (var setting in rf.EnumSettings)
                                {
                                    if (setting.Name.ToString().Equals("property"))
                                    {
                                        if (setting.Element("name") == null || setting.Element("name").Value.Equals(droppedTemplateMetaData.PropertyName))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            validationCriteria = false;
                                            break;
                                        }
                                    }
                                }
                                // Stops after the first field with a matching name, whatever the
                                // property check found.
                                break;
                            }
                        }
                    }
                    if (!validationCriteria)
                    {
                        // Exact type comparison, so a type derived from Activity gets the process
                        // message instead.
                        if (droppedTemplateMetaData.AssociatedObject.GetType() == typeof(Activity))
                        {
                            result.Add(string.Format(Resources.NullReferenceFieldParentActivity, droppedTemplateMetaData.FriendlyName, droppedTemplateMetaData.FriendlyName, ((Activity)droppedTemplateMetaData.AssociatedObject).DisplayName));
                        }
                        else
                        {
                            result.Add(string.Format(Resources.NullReferenceFieldParentProcess, droppedTemplateMetaData.FriendlyName, droppedTemplateMetaData.FriendlyName));
                        }
                    }
                }
            }

            // Reads activities from the application's current process, not from the _process
            // field.
            foreach (Activity act in MainApplication.MainApplicationControl.Process.Activities)
            {
                if (!String.IsNullOrEmpty(act.WizardEventXml))
                {
                    var smartWizards = XElement.Parse(act.WizardEventXml);
                    // Only wizard XML whose EventPageDetails/Type is "smartwizard", compared in
                    // lower case, is checked.
                    if (smartWizards.XPathSelectElement("EventPageDetails/Type") != null && smartWizards.XPathSelectElement("EventPageDetails/Type").Value.ToLowerInvariant().Equals("smartwizard"))
                    {
                        // Each reference list anywhere in the XML names a property under myfields
                        // whose Value holds the field name to look up.
                        var k2WebReferences = smartWizards.XPathSelectElements("//K2ReferenceList");
                        foreach (var k2WebReference in k2WebReferences)
                        {
                            var propertyName = k2WebReference.Attribute("Name").Value;
                            var referenceField = smartWizards.XPathSelectElement("//Property[Name='myfields']//Property[Name='" + propertyName + "']");
                            var fieldName = string.Empty;
                            if (referenceField != null)
                            {
                                fieldName = referenceField.Element("Value").Value;
                            }
                            // An empty or missing field name is not reported.
                            if (!string.IsNullOrEmpty(fieldName))
                            {
                                bool foundIt = false;
                                foreach (ReferenceField rf in _process.ReferenceFields)
                                {
                                    // The field must exist under exactly this name
                                    // (case-sensitive) or a missing-reference message is added for
                                    // the activity.
                                    if (rf.Name.Equals(fieldName))
                                    {
                                        foundIt = true;
                                        break;                                            
                                    }
                                }
                                if (!foundIt)
                                {
                                    result.Add(
                                        String.Format(
                                            Resources.NullConsumingReference,
                                            fieldName,
                                            act.DisplayName,
                                            act.DisplayName));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
