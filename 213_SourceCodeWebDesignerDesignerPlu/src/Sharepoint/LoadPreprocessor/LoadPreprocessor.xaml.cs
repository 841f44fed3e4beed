/*
 * Prepares a process before loading by checking its environment fields against a SOAP service.
 * Activation disables the wizard buttons and removes the last wizard page from each 'Call Sub
 * Process' activity that has more than three pages. It then reads the server and environment
 * values from the input XML and starts an asynchronous service call. The completion handler writes
 * the returned values into the process's dropped template values and lists each problem as a text
 * line through AddError. The handler then marks the step done and re-enables the third button, and
 * it finishes the wizard if nothing was listed and nothing failed. _isDone decides CanFinish, and
 * _trimmedActivities lasts across activations of the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.WebDesigner.DesignerPlugin;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer.ObjectModel.Process;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.LoadPreprocessor
{
    public partial class LoadPreprocessor : PluginControlBase
    {
        /// <summary>
        /// Set to false by OnActivate and to true only once the service call's handler has run or
        /// the setup in OnActivate has thrown. CanFinish returns it unchanged.
        /// </summary>
        private bool _isDone;
        /// <summary>
        /// Taken from the OnActivate argument and used for button states and InvokeFinish. Dispose
        /// sets it to null.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Filled from the SmartObjectServer property only while it is empty. Later activations
        /// keep the first value even if InputData changes.
        /// </summary>
        private string smoConnectionString = string.Empty;
        /// <summary>
        /// Activities whose page list has already lost its last node. HashSet.Add returns false for
        /// one already recorded, so activating the page again does not remove a second page.
        /// </summary>
        private readonly HashSet<Activity> _trimmedActivities = new HashSet<Activity>();


        #region Constructor and setters

        public LoadPreprocessor()
        {
            InitializeComponent();
            // The completion handler replaces this heading with the finished title.
            MainHeading.Text = Properties.Resources.LoadPreprocessor_Title;
        }

        /// <summary>
        /// Flag if the plugin requires the context browser
        /// </summary>
        public override bool RequiresContextBrowser
        {
            get { return false; }
        }

        /// <summary>
        /// Flag if the plugin requires an icon displayed
        /// </summary>
        public override bool RequiresIcon
        {
            get { return false; }
        }

        public override string PageTitle
        {
            get { return Properties.Resources.LoadPreprocessor_Heading; }
        }

        /// <summary>
        /// This returns false until the service call completes or fails, whatever showMessage says.
        /// </summary>
        public override bool CanFinish( bool showMessage )
        {
            return _isDone;
        }

        /// <summary>
        /// Notify the host when this step is initialized.
        /// </summary>
        public override void NotifyHostWhenInitialized( object onInitializationCompleted )
        {
            ( onInitializationCompleted as MainApplication.OnPluginInitializationCompleted ).Invoke();
        }


        /// <summary>
        /// Get BasicHttpBinding to send to web service
        /// </summary>
        /// <param name="securityMode">http or https</param>
        /// <returns>BasicHttpBinding to communicated to the web service</returns>
        private System.ServiceModel.BasicHttpBinding GetWebServiceBinding( System.ServiceModel.BasicHttpSecurityMode securityMode )
        {
            // The caller picks Transport for https addresses and None otherwise. 2147483647 is
            // int.MaxValue, so the binding sets no practical size cap on messages. The timeouts
            // are 59 minutes to close, 53 to open, 30 to receive and 21 to send.
            System.ServiceModel.BasicHttpBinding oBinding = new System.ServiceModel.BasicHttpBinding( securityMode );

            try
            {
                oBinding.MaxBufferSize = 2147483647;
                oBinding.MaxReceivedMessageSize = 2147483647;
                oBinding.CloseTimeout = new TimeSpan( 0, 59, 0 );
                oBinding.OpenTimeout = new TimeSpan( 0, 53, 0 );
                oBinding.ReceiveTimeout = new TimeSpan( 0, 30, 0 );
                oBinding.SendTimeout = new TimeSpan( 0, 21, 0 );
                
                oBinding.Security.Mode = securityMode;


                return oBinding;
            }
            finally
            {
                // Only the local variable is cleared here. The binding has already been chosen as
                // the return value and is still returned.
                if ( oBinding != null )
                {
                    oBinding = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Order matters here: reset the done flag, lock the buttons, start the loader, trim the
        /// wizard pages, and only then start the asynchronous call.
        /// </summary>
        public override void OnActivate( object wizardContainer, object parent, object[] allPages )
        {
            base.OnActivate( wizardContainer, parent, allPages );

            _isDone = false;
            _wizardContainer = wizardContainer as WizardContainer;

            // All buttons stay disabled until the service call completes or fails.
            _wizardContainer.OverrideButtonStates( false, false, false, false );

            // The loader keeps running until the completion handler or the catch below stops it.
            Loader.StartAnimation();

            //Get a uri to the silverlight web service
            string smoEndpoint = MainApplication.MainApplicationControl.RootURL +
                ( !MainApplication.MainApplicationControl.RootURL.EndsWith( "/" ) ? "/" : "" )
                + "EventWeb/SilverlightService.asmx";

              
            // Set inside the try. The finally block clears it whether the setup succeeds or
            // throws.
            System.ServiceModel.EndpointAddress oEndpointUri = null;

            
               

            //Strip the last wizard page from any 'Call Sub Process' event
            foreach ( Activity act in MainApplication.MainApplicationControl.Process.Activities )
            {
                // Activities with no wizard event XML are skipped. Only events whose root carries
                // a name attribute of "Call Sub Process" are changed.
                if ( !string.IsNullOrEmpty( act.WizardEventXml ) )
                {
                    XElement EventXml = XElement.Parse( act.WizardEventXml );
                    if ( EventXml.Attribute( "name" ).Value.Equals( "Call Sub Process" ) )
                    {
                        // The page list is expected at EventPageDetails/SilverlightWizard/Pages
                        // under the event root.
                        XElement eventWizard = EventXml.Element( "EventPageDetails" ).Element( "SilverlightWizard" );
                        XElement allpages = eventWizard.Element( "Pages" );
                        // Only a page list with more than three entries is trimmed, and by exactly
                        // one node. Each activity is trimmed at most once by this step.
                        if ( allpages.Elements().Count() > 3 && _trimmedActivities.Add( act ) )
                        {
                            // For example, a list of five pages becomes four. The activity is then
                            // recorded, so a later activation leaves those four pages alone. A
                            // list of three pages is never touched.
                            allpages.LastNode.Remove();
                            // eventWizard is a node inside EventXml's tree, so the removed page is
                            // missing from both strings written back.
                            act.SilverlightWizardXml = eventWizard.ToString();
                            act.WizardEventXml = EventXml.ToString();
                        }
                    }
                }
            }
            //First, get all the Environment Fields
            try
            {
                // InputData is read as Property elements, each holding Name and Value children.
                // For example, a Property whose Name is "SmartObjectServer" supplies its Value as
                // site.
                XDocument doc = XDocument.Parse( MainApplication.MainApplicationControl.InputData );
                // Single throws if the input has no property named SmartObjectServer or
                // CurrentEnvironment, or more than one. The catch below then shows the message,
                // marks the step done and enables the third button.
                string site = doc.Root.Elements( "Property" ).Elements().Single( tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer" ).Parent.Element( "Value" ).Value;
                // The service receives the CurrentEnvironment value as its first argument and the
                // server value as its second.
                string type = doc.Root.Elements( "Property" ).Elements().Single( tmp => tmp.Name == "Name" && tmp.Value == "CurrentEnvironment" ).Parent.Element( "Value" ).Value;

                oEndpointUri = new System.ServiceModel.EndpointAddress( smoEndpoint );
                Service.SilverlightServiceSoapClient Client = new Service.SilverlightServiceSoapClient(
                    GetWebServiceBinding( oEndpointUri.Uri.AbsoluteUri.ToLower().StartsWith( "https" ) ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None ),
                    oEndpointUri );


                if ( string.IsNullOrEmpty( smoConnectionString ) )
                {
                    XDocument inputDoc = XDocument.Parse( MainApplication.MainApplicationControl.InputData );
                    smoConnectionString = inputDoc.Root.Elements( "Property" ).Elements().Single( tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer" ).Parent.Element( "Value" ).Value;
                }

                // A new client is built on each activation, so the header behavior is added only
                // once per client.
                Client.Endpoint.Behaviors.Add( new CustomHeaderBehavior( smoConnectionString ) );
                // The handler is attached before the call starts, so the completion event always
                // reaches it.
                Client.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted += new EventHandler<Service.getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs>( soapClient_getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted );
                // The call is asynchronous. Completion, success or failure, is handled in the
                // Completed handler, which sets _isDone and re-enables a button.
                Client.getSharePointSiteAndRecordCentresEnvironmentFieldsAsync( type, site );

            }
            catch ( Exception ex )
            {
                // Reached when parsing, the Single lookups or building the endpoint throw. The
                // step ends in the same state the completion handler leaves it in.
                MainPage.ShowMessage( ex.Message, false );
                _isDone = true;
                Loader.StopAnimation();
                _wizardContainer.OverrideButtonStates( false, false, true, false );
            }
            finally
            {
                oEndpointUri = null;
            }
        }

        /// <summary>
        /// Runs once per activation. Both the error path and the success path fall through to the
        /// shared finish steps at the end.
        /// </summary>
        void soapClient_getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted( object sender, Service.getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs e )
        {
            bool failed = false;
            try
            {
                // e.Error is tested first, so Result is read only when the call itself returned.
                if ( e.Error != null || e.Result.StartsWith( "<Error>" ) )
                {
                    string errorDescription = string.Empty;

                    if ( e.Error != null )
                    {
                        errorDescription = e.Error.Message;
                    }
                    else
                    {
                        // For a reply such as "<Error>Site not found</Error>", Value gives "Site
                        // not found".
                        errorDescription = XElement.Parse( e.Result ).Value;
                    }

                    MainPage.ShowMessage( errorDescription, false );
                    failed = true;
                }
                else
                {
                    //Update the values in the DroppedTemplateMetaData that have a type of environment field
                    XDocument EnvironmentFieldsResult = XDocument.Parse( e.Result );
                    // Each returned element must have Name and Value children. A missing one
                    // throws, the catch shows the message, and the step is still marked done below.
                    foreach ( XElement envField in EnvironmentFieldsResult.Root.Elements() )
                    {
                        // Each returned field overwrites the design-time value of the same name
                        // under the "EnvironmentFields" category.
                        string value = envField.Element( "Value" ).Value;
                        string key = envField.Element( "Name" ).Value;
                        MainApplication.MainApplicationControl.Process.ChangeDroppedTemplateDesigntimeValue( "EnvironmentFields", key, value );
                        // An empty value is reported without an associated object, so its message
                        // comes from the plain empty-field resource.
                        if ( string.IsNullOrEmpty( value ) )
                        {
                            AddError( key, ErrorTypes.EnvironmentFieldEmpty );
                        }
                    }

                    //Find used environment fields and check if they have a value
                    foreach ( DroppedTemplateMetaData dtmd in MainApplication.MainApplicationControl.Process.FindDroppedTemplates( "EnvironmentFields" ) )
                    {
                        // Records whether the field named in this template's ExtraData is among
                        // the returned names.
                        bool fieldFound = false;
                        bool errorAdded = false;
                        string[] extradata = dtmd.ExtraData.Split( new char[] { '~' } );
                        // ExtraData "a~b~SiteUrl" gives siteField "SiteUrl". With fewer than three
                        // segments siteField is empty and matches only a returned field with an
                        // empty name.
                        string siteField = extradata.Length >= 3 ? extradata[2] : string.Empty;
                        foreach ( XElement envField in EnvironmentFieldsResult.Root.Elements() )
                        {
                            // This test matches on PropertyName, while fieldFound matches on
                            // siteField. One template can therefore report both an empty-field
                            // error and a missing-field error.
                            if ( envField.Element( "Name" ).Value == dtmd.PropertyName && string.IsNullOrEmpty( envField.Element( "Value" ).Value ) && !errorAdded )
                            {
                                errorAdded = true; //make sure we don't add multiple error messages for every dropped meta data
                                AddError( dtmd.PropertyName, ErrorTypes.EmptyEnvironmentFieldUsed, dtmd.AssociatedObject, dtmd.DroppedTemplateMetaDataAssociatedObjectType );
                            }
                            if ( siteField == envField.Element( "Name" ).Value )
                            {
                                fieldFound = true;
                            }
                        }
                        // A template whose named field was not returned gets one
                        // EnvironmentFieldDoesntExist line.
                        if ( !fieldFound )
                        {
                            AddError( dtmd.PropertyName, ErrorTypes.EnvironmentFieldDoesntExist, dtmd.AssociatedObject, dtmd.DroppedTemplateMetaDataAssociatedObjectType );
                        }

                    }

                }
            }
            catch ( Exception ex )
            {
                MainPage.ShowMessage( ex.Message, false );
                failed = true;
            }


            // These steps run after success, after a reported error and after a caught exception
            // alike.
            MainHeading.Text = Properties.Resources.LoadPreprocessor_TitleFinished;
            _isDone = true;
            Loader.StopAnimation();

            // Only the third button is enabled, which matches the state set in OnActivate's catch.
            _wizardContainer.OverrideButtonStates( false, false, true, false );

            //If no errors then just finished
            if ( ItemsStack.Children.Count == 0 && !failed )
            {
                // Only AddError adds children to ItemsStack in this class. With no listed problems
                // and no error message shown, the wizard finishes on its own.
                _wizardContainer.InvokeFinish();
            }
        }


        /// <summary>
        /// Given an associated object defined in DroppedTemplateMetaData find a useful user feedback message
        /// </summary>
        /// <param name="associatedObject"></param>
        /// <param name="droppedTemplateMetaDataAssociatedObjectType"></param>
        private string GetAssociatedObject( object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType )
        {
            // Builds the context text that AddError places in its message. None and unknown types
            // give an empty string.
            string dtmdExplanation = string.Empty;
            Activity Act = null;
            ContextRule CR = null;
            Line line = null;
            Destination dest = null;
            DestinationSet dest_set = null;
            Escalation esc = null;


            switch ( droppedTemplateMetaDataAssociatedObjectType )
            {
                case DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestination:
                    dest = associatedObject as Destination;
                    // Walks up from the destination to its set and then to the owning activity for
                    // the display names.
                    dest_set = dest.Parent as DestinationSet;
                    Act = dest_set.Parent as Activity;
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_ActivityDestination, Act.DisplayName, dest_set.Name, dest.Name );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestinationRule:
                    CR = associatedObject as ContextRule;
                    dest_set = CR.Parent as DestinationSet;
                    Act = dest_set.Parent as Activity;
                    // Uses the destination resource with the rule's zero-based position in place
                    // of a destination name, so the second rule shows as 1. IndexOf gives -1 if
                    // the rule is not in the set.
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_ActivityDestination, Act.DisplayName, dest_set.Name, dest_set.Rules.IndexOf( CR ) );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEmail:
                    Act = associatedObject as Activity;
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_ActivityEmail, Act.DisplayName );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEscalation:
                    esc = associatedObject as Escalation;
                    Act = esc.Parent as Activity;
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_ActivityEscalation, Act.DisplayName, esc.EscalationName );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.ActivityServerEvent:
                    Act = associatedObject as Activity;
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_ActivityServerEvent, Act.DisplayName );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.ActivitySettings:
                    Act = associatedObject as Activity;
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_ActivitySettings, Act.DisplayName );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.OutcomeRule:
                    CR = associatedObject as ContextRule;
                    line = CR.Parent as Line;
                    // A line with no To end shows a fallback resource text in its place.
                    dtmdExplanation = string.Format( Properties.Resources.LoadPreprocessor_EnvFieldUsed_OutcomeRule, line.DisplayName, line.From.DisplayName, ( line.To != null ? line.To.DisplayName : Properties.Resources.LoadPreprocessor_EnvFieldUsed_OutcomeRuleUndefinedTo ) );
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.ProcessSettings:
                    // This resource is used as it stands, with no format arguments.
                    dtmdExplanation = Properties.Resources.LoadPreprocessor_EnvFieldUsed_ProcessSettings;
                    break;
                case DroppedTemplateMetaDataAssociatedObjectTypes.None:
                default:
                    break;
            }
            return dtmdExplanation;
        }

        private enum ErrorTypes { EnvironmentFieldEmpty, EmptyEnvironmentFieldUsed, EnvironmentFieldDoesntExist }
        /// <summary>
        /// Picks the message resource first. A missing field takes precedence over everything else,
        /// and an empty field is worded by whether an associated object type was given. In the
        /// format, {0} is the field name and {1} is the context text.
        /// </summary>
        private void AddError( string fieldName, ErrorTypes errorType, object associatedObject, DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType )
        {
            string text = string.Empty;

            if ( errorType == ErrorTypes.EnvironmentFieldDoesntExist )
            {
                text = Properties.Resources.LoadPreprocessor_EnvironmentFieldDoesNotExist;
            }
            else
                if ( droppedTemplateMetaDataAssociatedObjectType == DroppedTemplateMetaDataAssociatedObjectTypes.None )
                {
                    text = Properties.Resources.LoadPreprocessor_EnvironmentFieldEmpty;
                }
                else
                {
                    text = Properties.Resources.LoadPreprocessor_EnvironmentFieldEmptyUsed;
                }


            // The style keys must exist in the application resources with these exact types, or
            // the casts throw.
            TextBlock tBlock = new TextBlock
                                   {
                                       Text = string.Format( text, fieldName, GetAssociatedObject( associatedObject, droppedTemplateMetaDataAssociatedObjectType ) ),
                                       Foreground = ( System.Windows.Media.SolidColorBrush )Application.Current.Resources[ "TextFontColor" ],
                                       FontFamily = ( System.Windows.Media.FontFamily )Application.Current.Resources[ "TextFontName" ],
                                       FontSize = ( double )Application.Current.Resources[ "TextFontSize" ],
                                   };
            tBlock.Margin = new Thickness( 2, 2, 2, 2 );
            // Each call adds exactly one child. The completion handler counts these children to
            // decide whether to finish on its own.
            ItemsStack.Children.Add( tBlock );
        }



        /// <summary>
        /// For errors with no context, passing None gives an empty context text and selects the
        /// plain empty-field wording.
        /// </summary>
        private void AddError( string fieldName, ErrorTypes errorType )
        {
            AddError( fieldName, errorType, null, DroppedTemplateMetaDataAssociatedObjectTypes.None );
        }

        /// <summary>
        /// Releases the container reference taken in OnActivate after the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _wizardContainer = null;
        }
    }
}
