/*
 * A wizard page that checks a process's environment fields against the ones a web service reports.
 * When activated, it locks the wizard buttons and starts a loader. It reads the server and
 * environment settings from the host's input XML and calls the service asynchronously. The
 * completion handler writes each returned field into the process and adds one text line for each
 * problem it finds: an empty name, a field that is used but empty, or a field that does not exist.
 * It then marks the page done and re-enables one button. It finishes the wizard by itself only
 * when no problem was found.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.LoadPreprocessor
{
    using System.Linq;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Xml.Linq;

    using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
    using SourceCode.WebDesigner.DesignerPlugin.General.Service;
    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

    public partial class LoadPreprocessor : PluginControlBase
    {
        /// <summary>
        /// Set only by the failure path in OnActivate or by the completion handler, and cleared
        /// again on each activation. CanFinish returns it.
        /// </summary>
        private bool _isDone;
        /// <summary>
        /// Captured in OnActivate and used again in the completion handler to change the button
        /// states and finish the wizard. Dispose sets it to null.
        /// </summary>
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        /// <summary>
        /// Read from the input XML only while it is empty. After that, the first value found is
        /// kept for later activations and sent as a custom header.
        /// </summary>
        private string smoConnectionString = string.Empty;

        #region Constructors

        public LoadPreprocessor()
        {
            InitializeComponent();
            // The heading starts with the in-progress title. The completion handler replaces it
            // with the finished title.
            this.MainHeading.Text = General.Resources.LoadPreprocessor_Title;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// This page turns off both the context browser and the icon in the host.
        /// </summary>
        public override bool RequiresContextBrowser
        {
            get { return false; }
        }

        public override bool RequiresIcon
        {
            get { return false; }
        }

        public override string PageTitle
        {
            get { return General.Resources.LoadPreprocessor_Heading; }
        }

        /// <summary>
        /// showMessage is ignored; finishing is allowed only once _isDone is set, after the service
        /// call completes or fails.
        /// </summary>
        public override bool CanFinish(bool showMessage)
        {
            return _isDone;
        }

        /// <summary>
        /// The argument must be the host's initialization-completed delegate. It is called at once,
        /// so the page reports that it is ready as soon as it is asked. An object of any other type
        /// makes the cast give null, and the call then throws.
        /// </summary>
        public override void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as Sourcecode.WebDesigner.Designer.MainApplication.OnPluginInitializationCompleted)();
        }

        #endregion

        #region Web Service

        /// <summary>
        /// Builds the binding for the proxy. Both size limits are set to int.MaxValue, and the four
        /// timeouts are set separately. The security mode passed in is applied both through the
        /// constructor and again on Security.Mode.
        /// </summary>
        private BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            var retVal = new BasicHttpBinding(securityMode);

            try
            {
                retVal.MaxBufferSize = int.MaxValue;
                retVal.MaxReceivedMessageSize = 2147483647;
                retVal.CloseTimeout = new System.TimeSpan(0, 59, 0);
                retVal.OpenTimeout = new System.TimeSpan(0, 53, 0);
                retVal.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
                retVal.SendTimeout = new System.TimeSpan(0, 21, 0);
                retVal.Security.Mode = securityMode;
                return retVal;
            }
            finally
            {
                if (retVal != null)
                {
                    retVal = null;
                }
            }
        }

        #endregion

        #region Methods

        public override void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            base.OnActivate(wizardContainer, parent, allPages);

            // Reset on every activation. All wizard buttons stay disabled until the service call
            // completes or fails. The cast runs outside the try, so a container of another type
            // throws to the caller.
            _isDone = false;
            _wizardContainer = wizardContainer as Sourcecode.WebDesigner.Designer.WizardContainer;
            _wizardContainer.OverrideButtonStates(false, false, false, false);

            Loader.StartAnimation();

            // A "/" is added only when the root URL does not already end with one, so the service
            // path is joined without a doubled or missing separator.
            string serviceUrl = Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL +
                                (!Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL.EndsWith("/") ? "/" : "") +
                                "EventWeb/SilverlightService.asmx";
            System.ServiceModel.EndpointAddress address = null;
            try
            {
                // InputData holds Property elements, each with a Name and a Value child. Single
                // throws when no Name, or more than one Name, has the given text. The catch below
                // then shows the message, marks the step done and enables the third button.
                var xmlDoc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
                var site =
                    xmlDoc.Root.Elements("Property")
                        .Elements()
                        .Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer")
                        .Parent.Element("Value")
                        .Value;
                var environment =
                    xmlDoc.Root.Elements("Property")
                        .Elements()
                        .Single(tmp => tmp.Name == "Name" && tmp.Value == "CurrentEnvironment")
                        .Parent.Element("Value")
                        .Value;

                // Create the address of the web service and the client proxy
                address = new System.ServiceModel.EndpointAddress(serviceUrl);
                // An address whose absolute URI starts with "https", compared in lower case, gets
                // transport security. Any other address gets no security.
                var soapClient = new SilverlightServiceSoapClient(GetWebServiceBinding(
                                     address.Uri.AbsoluteUri.ToLower().StartsWith("https")
                                         ? System.ServiceModel.BasicHttpSecurityMode.Transport
                                         : System.ServiceModel.BasicHttpSecurityMode.None),
                                                                  address);

                // smoConnectionString comes from the same SmartObjectServer property as site, but
                // it is parsed only the first time, while the field is still empty.
                if (string.IsNullOrEmpty(this.smoConnectionString))
                {
                    var xmlDocument = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);

                    this.smoConnectionString = xmlDocument.Root
                        .Elements("Property")
                        .Elements()
                        .Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer")
                        .Parent.Element("Value")
                        .Value;
                }

                // The connection string goes to the service through an endpoint behavior. It is
                // not passed as a method argument.
                soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(this.smoConnectionString));
                // The completed handler is attached before the async call starts, so the result is
                // always delivered to this page.
                soapClient.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted += new System.EventHandler<getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs>(soapClient_getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted);
                // The environment goes first and the site second. Nothing else runs until the
                // completion handler does.
                soapClient.getSharePointSiteAndRecordCentresEnvironmentFieldsAsync(environment, site);
            }
            catch (System.Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                _isDone = true;
                this.Loader.StopAnimation();
                _wizardContainer.OverrideButtonStates(false, false, true, false);
            }
            finally
            {
                // Nulling the local address has no effect on the proxy, which already holds the
                // address.
                address = null;
            }
        }

        /// <summary>
        /// Runs when the async call finishes. It either reports a failure or checks the returned
        /// fields against the ones used in the process. In every case, the code after the try marks
        /// the page done and updates the buttons.
        /// </summary>
        void soapClient_getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted(object sender, getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs e)
        {
            bool failed = false;
            try
            {
                // A transport error and a result that starts with "<Error>" are both treated as
                // failures. For the second kind, the text of the error element is shown.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    var error = string.Empty;

                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        error = XElement.Parse(e.Result).Value;
                    }

                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(error, false);
                    failed = true;
                }
                else
                {
                    // The result is expected to be a root with one element per environment field,
                    // each holding a Name and a Value child.
                    var xmlDoc= XDocument.Parse(e.Result);
                    foreach (XElement xEl in xmlDoc.Root.Elements())
                    {
                        var value = xEl.Element("Value").Value;
                        var name = xEl.Element("Name").Value;

                        // Each returned value is written into the process's dropped
                        // "EnvironmentFields" templates under its name before any checks are made.
                        Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.Process.ChangeDroppedTemplateDesigntimeValue("EnvironmentFields", name, value);

                        // A returned field with an empty name adds an error line through the short
                        // overload, so no associated-object text is added.
                        if (string.IsNullOrEmpty(name))
                        {
                            this.AddError(name, ErrorTypes.EnvironmentFieldEmpty);
                        }                        
                    }

                    // Each use of an environment field in the process is checked against the full
                    // returned list.
                    foreach (var field in Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.Process.FindDroppedTemplates("EnvironmentFields"))
                    {
                        bool found = false;
                        bool hasFoundEmptyValue = false;
                        // The title is the third '~'-separated part of ExtraData, so "a~b~c" gives
                        // "c". With fewer than three parts it is empty.
                        var extraData = field.ExtraData.Split('~');
                        var title = extraData.Length >= 3 ? extraData[2] : string.Empty;

                        foreach (XElement xEl in xmlDoc.Root.Elements())
                        {
                            // Emptiness is matched on PropertyName, and hasFoundEmptyValue keeps
                            // this to at most one such error per field, even when several returned
                            // entries match.
                            if (xEl.Element("Name").Value == field.PropertyName && string.IsNullOrEmpty(xEl.Element("Value").Value) && !hasFoundEmptyValue)
                            {
                                hasFoundEmptyValue = true;
                                this.AddError(field.PropertyName, ErrorTypes.EmptyEnvironmentFieldUsed, field.AssociatedObject, field.DroppedTemplateMetaDataAssociatedObjectType);
                            }

                            // Existence is matched on the title, not on PropertyName. A field
                            // whose title matches no returned name gets a does-not-exist error.
                            if (title == xEl.Element("Name").Value)
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            this.AddError(field.PropertyName, ErrorTypes.EnvironmentFieldDoesntExist, field.AssociatedObject, field.DroppedTemplateMetaDataAssociatedObjectType);
                        }
                    }
                }       
            }
            catch (System.Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                failed = true;
            }

            // These steps run after both success and failure. The page is marked done and only the
            // third button flag is set to true.
            this.MainHeading.Text = General.Resources.LoadPreprocessor_TitleFinished;
            _isDone = true;
            this.Loader.StopAnimation();
            _wizardContainer.OverrideButtonStates(false, false, true, false);

            // Finishes on its own only when no error line was added and no error message was
            // shown.
            if (this.ItemsStack.Children.Count == 0 && !failed)
            {
                _wizardContainer.InvokeFinish();
            }
        }

        /// <summary>
        /// Builds the description of where a field is used that fills the second placeholder of an
        /// error line. It walks from the associated object up to its parents, such as destination
        /// to set to activity, or escalation to activity. The None type, used by the short AddError
        /// overload with a null object, goes to the default branch and returns an empty string
        /// without touching the object.
        /// </summary>
        private string GetAssociatedObject(object associatedObject, Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType)
        {
            var retVal = string.Empty;
            Designer.ObjectModel.Activity activity = null;
            Designer.ObjectModel.ContextRule ruleContextRule = null;
            Designer.ObjectModel.Line line = null;
            Designer.ObjectModel.Destination destination = null;
            Designer.ObjectModel.DestinationSet set = null;
            Designer.ObjectModel.Escalation escalation = null;

            switch (droppedTemplateMetaDataAssociatedObjectType)
            {
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.DestinationConflict:
                    destination = associatedObject as Designer.ObjectModel.Destination;
                    set = destination.Parent as Designer.ObjectModel.DestinationSet;
                    activity = set.Parent as Designer.ObjectModel.Activity;
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_ActivityDestination, activity.DisplayName, set.Name, destination.Name);
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.DestinationRule:
                    ruleContextRule = associatedObject as Designer.ObjectModel.ContextRule;
                    set = ruleContextRule.Parent as Designer.ObjectModel.DestinationSet;
                    activity = set.Parent as Designer.ObjectModel.Activity;
                    // For a destination rule, the third argument is the rule's position in its
                    // set's Rules, not a name.
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_ActivityDestination, activity.DisplayName, set.Name, set.Rules.IndexOf(ruleContextRule));
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.Email:
                    activity = associatedObject as Designer.ObjectModel.Activity;
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_ActivityEmail, activity.DisplayName);
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.EscalationRule:
                    escalation = associatedObject as Designer.ObjectModel.Escalation;
                    activity = escalation.Parent as Designer.ObjectModel.Activity;
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_ActivityEscalation, activity.DisplayName, escalation.EscalationName);
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.ServerEvent:
                    activity = associatedObject as Designer.ObjectModel.Activity;
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_ActivityServerEvent, activity.DisplayName);
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.SpecificSettingsFor:
                    activity = associatedObject as Designer.ObjectModel.Activity;
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_ActivitySettings, activity.DisplayName);
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.OutcomeRule:
                    ruleContextRule = associatedObject as Designer.ObjectModel.ContextRule;
                    line = ruleContextRule.Parent as Designer.ObjectModel.Line;
                    // A line with no To target uses the undefined-target resource text in place of
                    // a display name.
                    retVal = string.Format(General.Resources.LoadPreprocessor_EnvFieldUsed_OutcomeRule, line.DisplayName, line.From.DisplayName, line.To != null ? line.To.DisplayName : General.Resources.LoadPreprocessor_EnvFieldUsed_OutcomeRuleUndefinedTo);
                    break;
                case Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.Process:
                    retVal = General.Resources.LoadPreprocessor_EnvFieldUsed_ProcessSettings;
                    break;
                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// A does-not-exist error uses its own message. The other two types are told apart by
        /// whether an associated-object type was given: None selects the plain empty message, and
        /// any other type selects the empty-and-used message. The chosen resource is formatted with
        /// the field name as argument 0 and the usage description as argument 1.
        /// </summary>
        private void AddError(string fieldName, ErrorTypes errorType, object associatedObject, Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType)
        {
            var value = string.Empty;

            if (errorType == ErrorTypes.EnvironmentFieldDoesntExist)
            {
                value = General.Resources.LoadPreprocessor_EnvironmentFieldDoesNotExist;
            }
            else
            {
                value = droppedTemplateMetaDataAssociatedObjectType == Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.None ?
                            General.Resources.LoadPreprocessor_EnvironmentFieldEmpty : General.Resources.LoadPreprocessor_EnvironmentFieldEmptyUsed;
            }

            // Font, colour and size are looked up in the application resources by key and cast, so
            // each key must be there with the matching type.
            var textBlock = new TextBlock()
            {
                Text = string.Format(value, fieldName, this.GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)),
                Foreground = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["TextFontColor"],
                FontFamily = (System.Windows.Media.FontFamily)Application.Current.Resources["TextFontName"],
                FontSize = (double)Application.Current.Resources["TextFontSize"],
                Margin = new Thickness(2, 2, 2, 2)
            };

            // ItemsStack's child count is what the completion handler checks to decide whether to
            // finish automatically.
            this.ItemsStack.Children.Add(textBlock);
        }

        private void AddError(string fieldName, ErrorTypes errorType)
        {
            this.AddError(fieldName, errorType, null, Designer.ObjectModel.Process.DroppedTemplateMetaDataAssociatedObjectTypes.None);
        }

        /// <summary>
        /// EnvironmentFieldEmpty is 0, and the other two follow as 1 and 2.
        /// </summary>
        private enum ErrorTypes
        {
            EnvironmentFieldEmpty = 0,
            EmptyEnvironmentFieldUsed,
            EnvironmentFieldDoesntExist
        }

        public override void Dispose()
        {
            base.Dispose();
            _wizardContainer = null;
        }

        #endregion
    }
}
