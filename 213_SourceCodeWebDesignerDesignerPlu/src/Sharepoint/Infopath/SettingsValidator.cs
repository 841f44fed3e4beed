/*
 * Validates a process against an InfoPath form by asking a SharePoint web service for the form's
 * views and fields. It then checks that the views named in the process and activity settings
 * exist, and that each dropped InfoPath field is still in the form. StartAsynchronousValidation
 * parses the settings on the UI dispatcher, builds a SOAP client and starts one of two async
 * calls, chosen by whether the context browser has an InfoPathFormTemplate parameter. Both
 * completion handlers turn service or parse errors into a single message, or hand the result to
 * InfoPathFieldValidation, which collects the messages. Results go to
 * OnAsynchronouseValidationCompleted, where null means no errors.
 */
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Infopath;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Infopath
{
    public class SettingsValidator : PluginProcessValidatorBase
    {
        #region Public Methods

        

        /// <summary>
        /// Filled from the settings on the first validation and kept afterwards, so later
        /// validations on this instance reuse the first SmartObjectServer value found.
        /// </summary>
        private string smoConnectionString = string.Empty;
        public SettingsValidator() : base()
        {
            // Validation finishes only when OnAsynchronouseValidationCompleted is called, from the
            // completion handlers, from the branch for empty settings data or from the error handler.
            _isAsynchronousValidation = true;
        }

        /// <summary>
        /// Returns a standard BasicHttpBinding
        /// </summary>
        /// <param name="securityMode">The security mode to use.</param>
        /// <returns>A standard BasicHttpBinding</returns>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            // Buffer and message sizes are set to Int32.MaxValue, 2147483647 bytes, and the
            // timeouts run from 21 to 59 minutes, so the binding accepts calls that return large
            // XML or run for a long time.
            BasicHttpBinding result = new BasicHttpBinding(securityMode)
            {
                // Increase the buffer size from 65KB to 2GB
                MaxBufferSize = System.Int32.MaxValue,

                // Increase the receive size from 65KB to 2GB
                MaxReceivedMessageSize = 2147483647L,
                CloseTimeout = new System.TimeSpan(0, 59, 0),
                OpenTimeout = new System.TimeSpan(0, 53, 0),
                ReceiveTimeout = new System.TimeSpan(0, 30, 0),
                SendTimeout = new System.TimeSpan(0, 21, 0),
            };

            // Set the security mode to ensure that the client picks it up
            result.Security.Mode = securityMode;
            return result;
        }

        /// <summary>
        /// Called to start the WebService call
        /// </summary>
        /// <param name="process">The process to validate</param>
        /// <param name="xmlData">app settings</param>
        public override void StartAsynchronousValidation(Process process, string xmlData)
        {
            base.StartAsynchronousValidation(process, xmlData);

            // The work runs on the UI dispatcher because it reads MainApplicationControl state;
            // any exception thrown inside this lambda is reported through
            // OnAsynchronouseValidationCompleted.
            MainApplication.MainApplicationControl.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Each Property element holds Name and Value children. Single throws if a
                    // required name is missing or repeated, and the catch below turns that into a
                    // validation message.
                    var settings = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    var siteUrl =
                        settings.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").
                            Value;

                    var sharepointListName = settings.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element(
                        "Value").Value;

                    // The FormContentTypeName value is sent to the service as the content type
                    // argument of the list-based call.
                    var infoPathContentTypeId = settings.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "FormContentTypeName").Parent.Element(
                        "Value").Value;

                    // ListId is optional: Count checks for it first, so a missing entry leaves an
                    // empty string instead of throwing, and First takes the earliest entry if it
                    // is repeated.
                    var sharePointListId = string.Empty;
                    if (settings.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
                    {
                        sharePointListId = settings.Root.Elements("Property").Elements().First(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element(
                            "Value").Value;
                    }

                    XDocument processSetting = null;
                    // Empty process SettingsData ends validation at once, with no errors and no
                    // service call. Otherwise the data is wrapped in a root element so that
                    // several top-level elements parse as one document.
                    if (!string.IsNullOrEmpty(process.SettingsData))
                    {
                        processSetting = XDocument.Parse("<root>" + process.SettingsData + "</root>");
                        if (processSetting.Root.Elements().Count() == 1)
                        {
                            processSetting = null;
                        }

                        var addr = new System.ServiceModel.EndpointAddress(MainApplication.MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx");

                        // The scheme decides the security mode: an https root URL, compared in
                        // lower case, gets Transport security, and anything else gets none.
                        var soapClient = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient(GetWebServiceBinding(addr.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), addr);

                        // The SmartObjectServer entry is read only while the cached value is still
                        // empty.
                        if (string.IsNullOrEmpty(smoConnectionString))
                        {
                            smoConnectionString = settings.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").
                                Value;
                        }
                        // Attaches a CustomHeaderBehavior built from the connection string to this
                        // client's endpoint before any call starts.
                        soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

                        // A template parameter selects the location-based call. Its value is split
                        // on '|' and parts 1 and 2 are joined with '/', so "a|b|c" sends "b/c". A
                        // value with fewer than three parts throws IndexOutOfRangeException, which
                        // lands in the catch.
                        if (MainApplication.MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
                        {
                            soapClient.getInfoPathViewsAndFieldsFromLocationCompleted += soapClient_getInfoPathFieldsFromLocationCompleted;
                            soapClient.getInfoPathViewsAndFieldsFromLocationAsync(siteUrl, MainApplication.MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"].Split('|')[1] + "/" + MainApplication.MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"].Split('|')[2]);
                        }
                        else
                        {
                            // Without the template parameter the form is looked up by site, list
                            // id and content type, and the completion handler is attached before
                            // the call starts.
                            soapClient.getInfoPathViewsAndFieldsCompleted += soapClient_getInfoPathFieldsCompleted;
                            soapClient.getInfoPathViewsAndFieldsAsync(siteUrl, sharePointListId, infoPathContentTypeId);
                        }
                    }
                    else
                    {
                        OnAsynchronouseValidationCompleted(null);
                    }
                }
                catch (System.Exception ex)
                {
                    OnAsynchronouseValidationCompleted(new List<string> { ex.Message });
                }
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// WebService call completed
        /// </summary>
        /// <param name="sender">The WebService</param>
        /// <param name="e">The returned Xml containing error information if any.</param>
        void soapClient_getInfoPathFieldsCompleted(object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsCompletedEventArgs e)
        {
            // If the validator was disposed before the reply arrived, the reply is dropped and no
            // completion is reported.
            if (!IsDisposed)
            {
                try
                {
                    // A transport error, or a result that starts with <Error>, counts as failure.
                    // e.Result is read only when Error is null, because the short-circuit check
                    // stops before it.
                    if ((e.Error != null) || e.Result.StartsWith("<Error>"))
                    {
                        string errorMessage = string.Empty;
                        if (e.Error != null)
                        {
                            errorMessage = e.Error.Message;
                        }
                        else
                        {
                            // The message is the concatenated text of the <Error> element and all
                            // its descendants.
                            var errorElement = XElement.Parse(e.Result);
                            errorMessage = errorElement.Value;
                        }

                        var errors = new List<string> { errorMessage };
                        OnAsynchronouseValidationCompleted(errors);
                        return;
                    }

                    // On success, validation ends inside InfoPathFieldValidation, which reports
                    // the outcome itself.
                    InfoPathFieldValidation(e.Result);
                }
                catch (System.Exception ex)
                {
                    var errors = new List<string> { ex.Message };
                    OnAsynchronouseValidationCompleted(errors);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles the location-based call the same way soapClient_getInfoPathFieldsCompleted
        /// handles the list-based one.
        /// </summary>
        private void soapClient_getInfoPathFieldsFromLocationCompleted(object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsFromLocationCompletedEventArgs e)
        {
            if (!IsDisposed)
            {
                try
                {
                    if ((e.Error != null) || e.Result.StartsWith("<Error>"))
                    {
                        string errorMessage = string.Empty;
                        if (e.Error != null)
                        {
                            errorMessage = e.Error.Message;
                        }
                        else
                        {
                            var errorElement = XElement.Parse(e.Result);
                            errorMessage = errorElement.Value;
                        }

                        var errors = new List<string> { errorMessage };
                        OnAsynchronouseValidationCompleted(errors);
                        return;
                    }

                    InfoPathFieldValidation(e.Result);
                }
                catch (System.Exception ex)
                {
                    var errors = new List<string> { ex.Message };
                    OnAsynchronouseValidationCompleted(errors);
                    return;
                }
            }
        }

        private void InfoPathFieldValidation(string webserviceResult)
        {
            // Dropped templates in the InfoPathContext category are the form fields the process
            // uses. A malformed reply throws here, and the calling handler's catch reports it.
            var droppedFields = _process.FindDroppedTemplates("InfoPathContext");
            var parsedResult = XElement.Parse(webserviceResult);
            var result = parsedResult.Element("Fields");
            var views = parsedResult.Element("Views");
            var errorsList = new List<string>();

            // Views are checked only when the reply has a Views element. The process settings are
            // checked first and then each activity, so the messages appear in that order.
            if (views != null)
            {
                CheckProcessHasValidView(ref errorsList, _process, views);

                foreach (var activity in _process.Activities)
                {
                    CheckActivityHasValidView(ref errorsList, activity, views);
                }
            }

            // Without a Fields element, no field errors are raised at all.
            if (result != null)
            {
                foreach (var field in droppedFields)
                {
                    var fieldFound = false;
                    // ExtraData must split on '|' into at least three parts, and the field name is
                    // the text after the last ']' in the second part, so "x|[A]Name|y" gives
                    // "Name". A field with fewer parts is reported as missing.
                    var stringData = field.ExtraData.Split('|');
                    if (stringData.Length >= 3)
                    {
                        var stringTemp = stringData[1].Split(']');
                        if (stringTemp.Length >= 1)
                        {
                            var fieldName = stringTemp[stringTemp.Length - 1];
                            foreach (var column in result.Elements())
                            {
                                // The column match is exact and case-sensitive, unlike the view
                                // match in ViewExist, which ignores case.
                                if (column.Value.Equals(fieldName))
                                {
                                    fieldFound = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!fieldFound)
                    {
                        AddFieldError(ref errorsList, field.PropertyName, field.AssociatedObject, field.DroppedTemplateMetaDataAssociatedObjectType);
                    }
                }
            }

            // An empty list is passed as null, the same no-error signal used when the settings are
            // empty.
            if (errorsList.Count > 0)
            {
                OnAsynchronouseValidationCompleted(errorsList);
            }
            else
            {
                OnAsynchronouseValidationCompleted(null);
            }
        }

        /// <summary>
        /// Scans the children of Views in order and compares each element's text with the name,
        /// ignoring case under the current culture.
        /// </summary>
        private bool ViewExist(string viewName, XElement views)
        {
            foreach (XElement view in views.Elements())
            {
                if (view.Value.Equals(viewName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses process.SettingsData again, wrapped in a root element. A root with exactly one
        /// child is treated as having no settings, so the View element is checked only when there
        /// are two or more top-level elements.
        /// </summary>
        private void CheckProcessHasValidView(ref List<string> errorsList, Process process, XElement views)
        {
            var processSetting = XDocument.Parse("<root>" + process.SettingsData + "</root>");
            if (processSetting.Root.Elements().Count() == 1)
            {
                processSetting = null;
            }

            string txtView = string.Empty;
            if (processSetting != null && (processSetting.Root.Element("View") != null))
            {
                // The value attribute of View names the view; a View element without that
                // attribute throws on Value.
                txtView = processSetting.Root.Element("View").Attribute("value").Value;
                if (!ViewExist(txtView, views))
                {
                    this.AddViewError(ref errorsList, txtView, this._process, Process.DroppedTemplateMetaDataAssociatedObjectTypes.Settings);
                }
            }
        }

        private void CheckActivityHasValidView(ref List<string> errorsList, Activity activity, XElement views)
        {
            XDocument activitySetting = null;
            if (!string.IsNullOrEmpty(activity.WhatData))
            {
                activitySetting = XDocument.Parse(activity.WhatData);
            }

            // The view name is the first attribute of the WhatData root, whatever that attribute
            // is called. Empty WhatData or an empty value skips the check, and a root with no
            // attributes makes First throw InvalidOperationException.
            string txtView = activitySetting != null ? activitySetting.Root.Attributes().First().Value : string.Empty;
            if (!string.IsNullOrEmpty(txtView) && !ViewExist(txtView, views))
            {
                this.AddViewError(ref errorsList, txtView, activity, Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivitySettings);
            }
        }

        /// <summary>
        /// Builds the location text for a message from the object type: each case casts with as and
        /// follows Parent links up to the activity or line. Settings returns a fixed string, and
        /// Undefined or any other type returns an empty string.
        /// </summary>
        private string GetAssociatedObject(object associatedObject, Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType)
        {
            var result = string.Empty;
            Activity activity = null;
            ContextRule contextRule = null;
            Line line = null;
            Destination destination = null;
            DestinationSet destinationSet = null;
            Escalation escalation = null;

            switch (droppedTemplateMetaDataAssociatedObjectType)
            {
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestination:
                    destination = associatedObject as Destination;
                    destinationSet = destination.Parent as DestinationSet;
                    activity = destinationSet.Parent as Activity;
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_ActivityDestination, activity.DisplayName, destinationSet.Name, destination.Name);
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestinationRule:
                    contextRule = associatedObject as ContextRule;
                    destinationSet = contextRule.Parent as DestinationSet;
                    activity = destinationSet.Parent as Activity;
                    // For a destination rule, the rule's index in the destination set's Rules
                    // fills the third placeholder, where the destination case puts the destination
                    // name.
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_ActivityDestination, activity.DisplayName, destinationSet.Name, destinationSet.Rules.IndexOf(contextRule));
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEmail:
                    activity = associatedObject as Activity;
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_ActivityEmail, activity.DisplayName);
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEscalation:
                    escalation = associatedObject as Escalation;
                    activity = escalation.Parent as Activity;
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_ActivityEscalation, activity.DisplayName, escalation.EscalationName);
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityServerEvent:
                    activity = associatedObject as Activity;
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_ActivityServerEvent, activity.DisplayName);
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivitySettings:
                    activity = associatedObject as Activity;
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_ActivitySettings, activity.DisplayName);
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.LineExpression:
                    contextRule = associatedObject as ContextRule;
                    line = contextRule.Parent as Line;
                    // A line with no To target uses a resource string in place of the target name.
                    result = string.Format(Resources.InfopathSettingsValidate_IPFieldUsed_OutcomeRule, line.DisplayName, line.From.DisplayName, line.To != null ? line.To.DisplayName : Resources.InfopathSettingsValidate_IPFieldUsed_OutcomeRuleUndefinedTo);
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.Settings:
                    result = Resources.InfopathSettingsValidate_IPFieldUsed_ProcessSettings;
                    break;
                case Process.DroppedTemplateMetaDataAssociatedObjectTypes.Undefined:
                default:
                    break;
            }

            return result;
        }

        private void AddViewError(ref List<string> result, string viewName, object associatedObject, Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType)
        {
            // Both error helpers append one message per call to the caller's list, formatted from
            // a resource string, the view or field name, and the location text from
            // GetAssociatedObject.
            result.Add(string.Format(Resources.InfoPathValidationError_InvalidViews, viewName, GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)));
        }

        private void AddFieldError(ref List<string> result, string fieldName, object associatedObject, Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType)
        {
            result.Add(string.Format(Resources.InfoPathValidationError_InvalidFields, fieldName, GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)));
        }
        #endregion
    }
}
